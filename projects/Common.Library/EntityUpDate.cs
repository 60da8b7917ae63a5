/*
 * Describes update information for XML serialization. The root element holds one Product with a
 * name and new version, a Configuration list of Config entries, and a TargetVL list of VL version
 * strings. Every field starts with a non-null default. If the XML has no element for a member, the
 * serializer leaves that member alone, so the defaults remain. A Config element maps its key
 * attribute to Key and its text content to Value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Common.Library
{
    /// <summary>
    /// アップデート情報用データクラス
    /// </summary>
    [XmlRoot("Root")]
    public class EntityUpDate
    {
        ///<summary>
        /// 製品情報
        /// </summary>
        private Product product = new Product();
        ///<summary>
        /// コンフィグファイル変更情報
        /// </summary>
        private List<Configuration> config = new List<Configuration>();
        ///<summary>
        /// 想定バージョン
        /// </summary>
        private List<string> targetversion = new List<string>();

        /// <summary>
        /// 製品情報プロパティ
        /// </summary>
        [XmlElement("Product")]
        public Product ProductProp
        {
            // Starts as a new Product with its built-in defaults, so ProductProp is not null even
            // when the XML has no Product element.
            get { return this.product; }
            set { this.product = value; }
        }

        /// <summary>
        /// コンフィグファイル変更リスト
        /// </summary>
        [XmlArray("Configuration")]
        [XmlArrayItem("Config")]
        public List<Configuration> ConfigProp
        {
            // Starts as an empty list, so a file with no Configuration element gives zero entries
            // rather than null.
            get { return this.config; }
            set { this.config = value; }
        }

        /// <summary>
        /// 想定バージョンリスト
        /// </summary>
        [XmlArray("TargetVL")]
        [XmlArrayItem("VL")]
        public List<string> VL
        {
            // Each VL child of TargetVL becomes one string here; if TargetVL is absent, the
            // initial empty list remains.
            get { return this.targetversion; }
            set { this.targetversion = value; }
        }

        /// <summary>
        /// 製品情報用データクラス
        /// </summary>
        public class Product
        {
            ///<summary>
            /// 製品名
            /// </summary>
            private string name = "MagicDesktop";
            ///<summary>
            /// 更新後バージョン
            /// </summary>
            private string newversion = "V1.0L01";            

            /// <summary>
            /// 製品名
            /// </summary>
            [XmlElement("Name")]
            public string Name
            {
                // Defaults to the built-in product name when the Product element has no Name
                // child.
                get { return this.name; }
                set { this.name = value; }
            }           

            /// <summary>
            /// 更新後バージョン
            /// </summary>
            [XmlElement("Version")]
            public string NewVersion
            {
                // Likewise defaults to the built-in version string when no Version child is
                // present.
                get { return this.newversion; }
                set { this.newversion = value; }
            }            
        }

        /// <summary>
        /// コンフィグファイル変更情報用データクラス
        /// </summary>
        [XmlType("Config")]
        public class Configuration
        {
            ///<summary>
            /// 項目名
            /// </summary>
            private string key = string.Empty;
            ///<summary>
            /// 変更後の値
            /// </summary>
            private string value = string.Empty;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public Configuration()
            {
            }

            /// <summary>
            /// コンストラクタ(引数付)
            /// </summary>
            /// <param name="keyname">項目名</param>
            /// <param name="keyvalue">変更後の値</param>
            public Configuration(string keyname, string keyvalue)
            {
                // Builds an entry in code; XmlSerializer uses the parameterless constructor
                // instead, which leaves both strings empty rather than null.
                this.key = keyname;
                this.value = keyvalue;
            }

            /// <summary>
            /// 項目名
            /// </summary>
            [XmlAttribute("key")]
            public string Key
            {
                // Written as the key attribute of the Config element, not as a child element.
                get { return this.key; }
                set { this.key = value; }
            }

            /// <summary>
            /// 変更後の値
            /// </summary>
            [XmlText()]
            public string Value
            {
                // Written as the text content of the Config element, so an entry reads as the key
                // attribute followed by its value text.
                get { return this.value; }
                set { this.value = value; }
            }
        }
    }
}
