using System.Xml.Serialization;

namespace Common.Library
{
    /// <summary>
    /// Common.Library.EntityXMLVersionSerializer :
    /// バージョン情報Entityのシリアライザ
    /// </summary>
    public class EntityXMLVersionSerializer : EntitySerializer<EntityXMLVersion>
    {
    }
}
