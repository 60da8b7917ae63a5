/*
 * Defines the XML-serialized settings the dashboard keeps. Per-SNS login entries (name, help
 * display flag and access token) sit under an SNSConfig root, and SNS-to-group assignments sit
 * under a root element. Each root is paired with an EntitySerializer subclass that fixes its type
 * parameter. Entity properties raise PropertyChanged only when the value actually changes, and the
 * roots refresh UpdateDate whenever their whole list is replaced.
 */
using Common.Library;

using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Facebook.Models
{
    /// <summary>
    /// SNSグループ情報シリアル化クラス
    /// </summary>
    public class EntitySNSGroupSerializer : EntitySerializer<XmlSNSGrouproot>
    {
    }

    /// <summary>
    /// ダッシュボード情報シリアル化クラス
    /// </summary>
    public class EntityDashboardSerializer : EntitySerializer<XmlDashboardroot>
    {
    }

    /// <summary>
    /// ダッシュボードログイン要素クラス
    /// SNSName：対象のSNS名称
    /// Help_Display：ダッシュボードのヘルプ表示の有無 true:表示　false:非表示
    /// AC_Token：アクセストークン
    /// </summary>
    [XmlType("Dashboard")]
    public class EntityDashboard : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the serialized properties; FacebookCommonModel copies AC_Token into
        /// its client before each request, taking it from the entry whose SNSName is "Facebook".
        /// </summary>
        private string snsName;
        private string accessToken;
        private bool helpDisplay;

        [XmlElement("SNSName")]
        public string SNSName
        {
            get { return snsName; }
            set
            {
                // Object.Equals handles null on either side, so setting null over null, or a
                // string equal in value, raises no notification.
                if (Object.Equals(this.snsName, value))
                    return;

                snsName = value;
                NotifyPropertyChanged("SNSName");
            }
        }

        [XmlElement("Help_Display")]
        public bool Help_Display
        {
            get { return helpDisplay; }
            set
            {
                // The bools are boxed for Object.Equals, which compares their values, so setting
                // the current value again is a no-op.
                if (Object.Equals(this.helpDisplay, value))
                    return;

                helpDisplay = value;
                NotifyPropertyChanged("Help_Display");
            }
        }

        [XmlElement("AC_Token")]
        public string AC_Token
        {
            get { return accessToken; }
            set
            {
                if (Object.Equals(this.accessToken, value))
                    return;

                accessToken = value;
                NotifyPropertyChanged("AC_Token");
            }
        }
        #region INotifyPropertyChanged メンバ

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raises PropertyChanged with the given name only when at least one handler is attached;
        /// the names passed by the setters match the property names exactly.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
    /// <summary>
    /// ダッシュボードXMLクラス
    /// </summary>
    [XmlType("SNSConfig")]
    public class XmlDashboardroot : EntityXMLBase
    {
        //SNS情報
        private List<EntityDashboard> list;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public XmlDashboardroot()
        {
            // A new root is stamped with the current local time for both dates and starts with an
            // empty list, so serializing it yields a root with no SNS entries.
            CreateDate = DateTime.Now;
            UpdateDate = DateTime.Now;
            list = new List<EntityDashboard>();
        }


        /// <summary>
        /// With XmlElement on a list, XmlSerializer writes each entry as its own SNS element
        /// directly under the root, with no wrapping list element.
        /// </summary>
        [XmlElement("SNS")]
        public List<EntityDashboard> List
        {
            get { return list; }
            set
            {
                // Replacing the whole list refreshes UpdateDate; adding to or removing from the
                // existing list through the getter does not.
                UpdateDate = DateTime.Now;
                list = value;
            }
        }
    }
     /// <summary>
    /// SNSグループXMLクラス
    /// </summary>
    [XmlType("SNSGroup")]
    public class EntitySNSGroup : EntityXMLBase, INotifyPropertyChanged
    {
        //グループ情報
        private string snsId;//SNS名称
        private string groupId;//SNSグループID

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EntitySNSGroup()
        {
            CreateDate = DateTime.Now;
            UpdateDate = DateTime.Now;
        }
        #endregion

        [XmlElement("SNSID")]
        public string SNSID
        {
            get { return snsId; }
            set
            {
                if (Object.Equals(this.snsId, value))
                    return;

                snsId = value;
                // Same change-only notification rule as the other setters: an equal value, null
                // included, is ignored.
                NotifyPropertyChanged("SNSID");
            }
        }

        [XmlElement("GroupID")]
        public string GroupID
        {
            get { return groupId; }
            set
            {
                if (Object.Equals(this.groupId, value))
                    return;

                groupId = value;
                NotifyPropertyChanged("GroupID");
            }
        }
     
        #region INotifyPropertyChanged メンバ

        public event PropertyChangedEventHandler PropertyChanged;
        
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

    }

    /// <summary>
    /// SNSグループXMLクラス
    /// </summary>
    [XmlType("root")]
    public class XmlSNSGrouproot : EntityXMLBase
    {
        //グループ情報
        private List<EntitySNSGroup> list;

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public XmlSNSGrouproot()
        {
            // Unlike XmlDashboardroot, this constructor sets only the list and leaves CreateDate
            // and UpdateDate untouched.
            list = new List<EntitySNSGroup>();
        }
        #endregion

        /// <summary>
        /// Each EntitySNSGroup is written as a repeated SNSGroup element directly under the root
        /// element.
        /// </summary>
        [XmlElement("SNSGroup")]
        public List<EntitySNSGroup> List
        {
            get { return list; }
            set
            {
                UpdateDate = DateTime.Now;
                list = value;
            }
        }
    }
}
