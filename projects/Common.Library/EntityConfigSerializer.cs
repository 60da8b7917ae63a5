/*
 * Specializes the generic entity serializer for EntityConfig and declares XmlConfigroot, which
 * maps a root element holding one Config child; the constructor fixes two inherited settings
 * instead of taking them from callers.
 */
using System;
using System.Xml;
using log4net;
using Dorbetra.Common.Library;
using System.Xml.Serialization;
namespace Common.Library
{
    public class EntityConfigSerializer : EntitySerializer<EntityConfig>
    {
        [System.SerializableAttribute()]
        [System.Xml.Serialization.XmlTypeAttribute("root")]
        public struct XmlConfigroot
        {
            /// <remarks/>
            [System.Xml.Serialization.XmlElementAttribute("Config")]
            public EntityConfig Config;
        }

        public EntityConfigSerializer()
        {
            ProgramDataPath = "Desktop.Views.";
            this.IsEmbededResource = true;
        }
    }
}
