/*
 * Maps an XML type named root that holds one UserConfig element, nested in a serializer subclass
 * for user configuration.
 */
using System.Xml.Serialization;
namespace Common.Library
{

    public class EntityUserConfigSerializer : EntitySerializer<EntityUserConfig>
    {
        [XmlType("root")]
        public struct XmlConfigroot
        {
            [XmlElement("UserConfig")]
            public EntityUserConfig UserConfig;
        }
    }
}
