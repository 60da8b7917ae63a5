/*
 * Defines XML-serializable records for a send stackfile. Each record carries a list of material
 * strings written as Material elements, a title, and the GUID and dates inherited from
 * EntityXMLBase. It also holds per-material extension info that is kept only in memory.
 * XmlOutputStackfileroot wraps a list of these records, each written as a SendStackfile element.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace Common.Library
{
    [XmlType("SendStackfile")]
    public class EntityOutputStackfile : EntityXMLBase
    {
        /// <summary>
        /// Extra data for one material; the list that holds it here is marked XmlIgnore, so it is
        /// not written to XML.
        /// </summary>
        public class MaterialExInfo
        {
            /// <summary>スキャンスナップ キーワードファイル有無</summary>
            public bool hasScanSnapKeywordData;
            /// <summary>スキャンスナップ 複合文章ファイル有無</summary>
            public bool hasScanSnapRawData;
            /// <summary>表示順情報</summary>
            public Raws RawList;
            /// <summary>表示用題名</summary>
            public string title;
            /// <summary>結果情報ディレクトリ</summary>
            public string resultIniDir;
        }

        private List<string> material;
        [XmlElement("Materials")]
        [XmlAttribute("Count")]
        public int MaterialCount
        {
            // Derived from the list rather than stored, so it cannot drift from the number of
            // Material entries.
            get { return material.Count; }
        }
        [XmlElement("Material")]
        public List<string> Material
        {
            get { return material; }
            set { material = value; }
        }

        /// <summary>ファイルごとに付与される拡張情報</summary>
        [XmlIgnore]
        public List<MaterialExInfo> MaterialExtendInfo
        {
            get;
            set;
        }

        private string title;
        [XmlElement("Title")]
        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        /// <summary>
        /// Both lists start empty so callers can add to them at once, and MaterialCount reads 0 on
        /// a new instance instead of failing.
        /// </summary>
        public EntityOutputStackfile()
        {
            material = new List<string>();
            MaterialExtendInfo = new List<MaterialExInfo>();
        }
    }

    [XmlType("root")]
    public class XmlOutputStackfileroot
    {
        private List<EntityOutputStackfile> list;
        [XmlElement("SendStackfile")]
        public List<EntityOutputStackfile> List
        {
            get { return list; }
            set { list = value; }
        }
        public XmlOutputStackfileroot()
        {
            list = new List<EntityOutputStackfile>();
        }
    }
}
