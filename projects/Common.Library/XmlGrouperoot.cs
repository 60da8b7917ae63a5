/*
 * Root object for the group file: a List<EntityGroup> serialized as repeated Group elements
 * directly under a root element, with no wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Common.Library
{
    [XmlType("root")]
    public class XmlGrouperoot
    {
        #region メンバー
        List<EntityGroup> list = null;

        #endregion

        #region コンストラクタ
        public XmlGrouperoot()
        {
            this.list = new List<EntityGroup>();
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// グループ情報リスト
        /// </summary>
        [XmlElement("Group")]
        public List<EntityGroup> List
        {
            get
            {
                return this.list;
            }
            set
            {
                // Assigns the caller's list as is, including null.
                this.list = value;
            }
        }
        #endregion
    }
}
