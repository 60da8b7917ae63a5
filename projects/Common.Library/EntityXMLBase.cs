/*
 * Base class for XML entities. Each new instance gets a fresh identifier and the current
 * timestamps, which XML deserialization then replaces with the values found in the document.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Common.Library
{
    public class EntityXMLBase
    {
       private string guid;
       [XmlAttribute("GUID")]
       public string GUID
       {
           get { return guid; }
           set { guid = value; }
       }
       private DateTime createdate;
       [XmlElement("CreateDate")]
        public DateTime CreateDate
       {
           get { return createdate; }
           set { createdate = value; }
       }
       private DateTime updatedate;
       [XmlElement("UpdateDate")]
       public DateTime UpdateDate
       {
           get { return updatedate; }
           set { updatedate = value; }
       }
       public EntityXMLBase()
       {
            // The "N" format gives 32 hex digits with no hyphens; both dates use local time, not
            // UTC.
            GUID = System.Guid.NewGuid().ToString( "N" );
            CreateDate = DateTime.Now;
            UpdateDate = DateTime.Now;
       }
    }
}
