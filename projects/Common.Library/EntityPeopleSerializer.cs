/*
 * Binds the generic entity serializer to XmlPeopleroot; the empty constructor keeps every
 * base-class setting.
 */
using Common.Library;
using log4net;
using Dorbetra.Common.Library;
using System.Xml.Serialization; 

namespace Common.Library
{
    public class EntityPeopleSerializer : EntitySerializer<XmlPeopleroot>
    {
        public EntityPeopleSerializer()
        {
        }
    }
}
