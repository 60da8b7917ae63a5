/*
 * Root object for the contact XML: each EntityPeople in List is written as a "People" element
 * directly under "root", with no wrapping element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Common.Library
{
    /// <summary>
    /// 人
    /// </summary>
    [XmlType("root")]
    public class XmlPeopleroot
    {
        public XmlPeopleroot()
        {
            // Starting with an empty list lets items be added before any load; the setter still
            // accepts whatever list is assigned.
            list = new List<EntityPeople>();
        }

        [XmlElement("People")]
        public List<EntityPeople> List
        {
            get { return list; }
            set { list = value; }
        }

        private List<EntityPeople> list;
    }
}
