/*
 * Holds per-user settings that are saved as XML: display and help flags, a background color, the
 * last update-check time, a download link, the default material-window size, recent colors, a sort
 * choice and raw-data import flags. Every property except the two dates and Key raises
 * PropertyChanged, so bound UI follows changes. Display, HelpDesktopDisplay, HelpStackDisplay and
 * BackGroundColor skip equal values and stamp UpdateDate. The later setters leave UpdateDate
 * alone, and several of them notify even when the value is unchanged. Key is kept out of the XML
 * and defaults to USER_CONFIG.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml.Serialization;
using _selmeTro.Common.Wpf.Manager;

namespace Common.Library
{
    /// <summary>
    /// Serialized under the XML type name UserConfig.
    /// </summary>
    [XmlType("UserConfig")]
    public class EntityUserConfig : INotifyPropertyEntity,
        INotifyPropertyChanged
    {
        #region メンバー
        /// <summary>
        /// 登録日
        /// </summary>
        DateTime createdate;

        /// <summary>
        /// 更新日
        /// </summary>
        DateTime updatedate;

        /// <summary>
        /// 表示フラグ
        /// </summary>
        bool display;
        /// <summary>
        /// 背景色
        /// </summary>
        Color backgroundcolor;

        /// <summary> ストック操作ヘルプ表示 </summary>
        private bool helpStackdisplay = true;
        /// <summary> デスクトップ操作ヘルプ表示 </summary>
        private bool helpDesktopdisplay = true;
        /// <summary> 角度補正画面/補正コマヘルプ表示 </summary>
        private bool helpBookCorrectionDisplay = true;

        /// <summary>最後に最新情報の確認を行った時刻を表します。</summary>
        private DateTime confirmLastUpdateTime = DateTime.MinValue;

        /// <summary> MagicDesktopDLリンク </summary>
        private string urlMagicDesktopDown = _Application.Resource.Properties.Resource.MagicDesktopUpdateXml;

        ///<summary> MaterialWindow初期サイズ横 </summary>
        int materialWindowBaseWidth = 300;
        ///<summary> MaterialWindow初期サイズ縦 </summary>
        int materialWindowBaseHeight = 300;

        /// <summary>
        /// Starts with one entry rather than empty, so a fresh instance already has one recent
        /// color.
        /// </summary>
        string[] recentColorTable = new string[]{"#00000000"};
        /// <summary>
        /// Sort name and direction are free strings; nothing here checks them against real property
        /// names or direction values.
        /// </summary>
        string sortPropertyName = "CreateDate";
        string sortDirection = "Descending";
        bool isImportRawData = true;
        bool isImportedRawData = false;

        public struct GroupColor {

            public Color BGColor;
        }
        #endregion

        #region イベント

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region コンストラクタ
        /// <summary>
        /// Unlike EntityGroup, no GUID is assigned here; XML loading overwrites both dates when the
        /// file contains them.
        /// </summary>
        public EntityUserConfig()
        {
            this.CreateDate = DateTime.Now;
            this.UpdateDate = DateTime.Now;
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// ENum
        /// </summary>
        [XmlIgnore]
        public Enum Key
        {
            // XmlIgnore keeps Key out of the file, so a loaded instance still holds the
            // USER_CONFIG initializer value.
            get;set;
        } = GlobalVariableKeyEnum.USER_CONFIG; 

        /// <summary>
        /// getter setter 登録日
        /// </summary>
        [XmlElement("CreateDate")]
        public DateTime CreateDate
        {
            get { return this.createdate; }
            // Plain assignment with no event, so the serializer can restore the stored date
            // without side effects.
            set { this.createdate = value; }
        }

        /// <summary>
        /// getter setter 更新日
        /// </summary>
        [XmlElement("UpdateDate")]
        public DateTime UpdateDate
        {
            get { return this.updatedate; }
            set { this.updatedate = value; }
        }

        /// <summary>
        /// getter setter 表示フラグ
        /// </summary>
        [XmlElement("Display")]
        public bool Display
        {
            get { return this.display; }
            set 
            {
                // Deserialization also runs this setter. A stored true differs from the default
                // false, so it stamps UpdateDate with the load time at that moment.
                if (object.Equals(this.display, value)) { return; }
                this.UpdateDate = DateTime.Now;
                this.display = value;
                this.NotifyPropertyChanged("Display");
            }
        }

        /// <summary>
        /// getter setter デスクトップ支援ヘルプ表示フラグ
        /// </summary>
        [XmlElement("HelpDesktopDisplay")]
        public bool HelpDesktopDisplay
        {
            get { return this.helpDesktopdisplay; }
            set
            {
                // The help flags default to true, so during loading a stored false is what
                // triggers the UpdateDate stamp here.
                if (object.Equals(this.helpDesktopdisplay, value)) { return; }
                this.UpdateDate = DateTime.Now;
                this.helpDesktopdisplay = value;
                this.NotifyPropertyChanged("HelpDesktopDisplay");
            }
        }

        /// <summary>
        /// getter setter ストック支援ヘルプ表示フラグ
        /// </summary>
        [XmlElement("HelpStackDisplay")]
        public bool HelpStackDisplay
        {
            get { return this.helpStackdisplay; }
            set
            {
                if (object.Equals(this.helpStackdisplay, value)) { return; }
                this.UpdateDate = DateTime.Now;
                this.helpStackdisplay = value;
                this.NotifyPropertyChanged("HelpStackDisplay");
            }
        }

        /// <summary>
        /// getter setter 角度補正画面/補正コマ支援ヘルプ表示フラグ
        /// </summary>
        [XmlElement("HelpBookCorrectionDisplay")]
        public bool HelpBookCorrectionDisplay
        {
            get { return this.helpBookCorrectionDisplay; }
            set
            {
                // Unlike the two help flags above, this setter has no equality check and does not
                // touch UpdateDate: every assignment raises PropertyChanged, even with the same
                // value.
                this.helpBookCorrectionDisplay = value;
                this.NotifyPropertyChanged("HelpBookCorrectionDisplay");
            }
        }

        /// <summary>
        /// getter setter 背景色
        /// </summary>
        [XmlElement("BackGroundColor")]
        public Color BackGroundColor
        {
            get { return this.backgroundcolor; }
            set 
            {
                // The static Color.Equals compares the channel values, so assigning an equal color
                // changes nothing.
                if (Color.Equals(backgroundcolor, value)) { return; }
                this.UpdateDate = DateTime.Now;
                this.backgroundcolor = value;
                this.NotifyPropertyChanged("BackGroundColor");
            }
        }

        /// <summary>
        /// getter setter 背景色文字列
        /// </summary>
        [XmlElement("GBackGroundColors")]
        public string BackGroundColorStr
        {
            // Exposes backgroundcolor as text through the Color type converter in the #AARRGGBB
            // form; for example, opaque red becomes #FFFF0000.
            get 
            {
                var c= TypeDescriptor.GetConverter(typeof(Color));
                string str = c.ConvertToString(this.backgroundcolor);
                return str;
            }
            set 
            {
                var c= TypeDescriptor.GetConverter(typeof(Color));
                // Writes the field directly, so there is no UpdateDate stamp and no
                // PropertyChanged for either BackGroundColor or this property. A string the
                // converter cannot parse throws here.
                this.backgroundcolor=(Color)c.ConvertFromString(value); 
            }
        }

        /// <summary>
        /// getter setter 最終最新情報確認時刻
        /// </summary>
        [XmlElement("ConfirmLastUpdateTime")]
        public DateTime ConfirmLastUpdateTime
        {
            get{return this.confirmLastUpdateTime;}
            set 
            {
                // From here on, setters leave UpdateDate unchanged; this one still skips equal
                // values before notifying.
                if (this.confirmLastUpdateTime == value) { return; }
                this.confirmLastUpdateTime = value;
                this.NotifyPropertyChanged("ConfirmLastUpdateTime");
            }                
        }

        /// <summary>
        /// getter setter MagicDesktopDLリンク
        /// </summary>
        [XmlElement("UrlMagicDesktopDownload")]
        public string UrlMagicDesktopDownload
        {
            // Defaults to the link in the application resources; a value stored in the XML
            // replaces it on load.
            get{return this.urlMagicDesktopDown;}
            set 
            {
                if (this.urlMagicDesktopDown == value) { return; }
                this.urlMagicDesktopDown = value;
                this.NotifyPropertyChanged("UrlMagicDesktopDownload");
            }                
        }

        /// <summary>
        /// getter setter MateriaWindow初期サイズ横
        /// </summary>
        [XmlElement("MaterialWindowBaseWidth")]
        public int MaterialWindowBaseWidth
        {
            get { return this.materialWindowBaseWidth; }
            set
            {
                // No range check is made, so zero or negative widths are stored and announced as
                // given.
                if (this.materialWindowBaseWidth == value) { return; }
                this.materialWindowBaseWidth = value;
                this.NotifyPropertyChanged("MaterialWindowBaseWidth");
            }
        }

        /// <summary>
        /// getter setter MateriaWindow初期サイズ縦
        /// </summary>
        [XmlElement("MaterialWindowBaseHeight")]
        public int MaterialWindowBaseHeight
        {
            get { return this.materialWindowBaseHeight; }
            set
            {
                // Same rule as the width: any int is accepted, and the default of 300 stays only
                // when the XML has no stored value.
                if (this.materialWindowBaseHeight == value) { return; }
                this.materialWindowBaseHeight = value;
                this.NotifyPropertyChanged("MaterialWindowBaseHeight");
            }
        }

        /// <summary>
        /// getter setter 最近使用した色テーブル
        /// </summary>
        [XmlElement("RecentColors")]
        public string[] RecentColors
        {
            get { return this.recentColorTable; }
            set
            {
                // Stores the caller's array reference and always notifies; editing the array in
                // place afterwards raises nothing.
                this.recentColorTable = value;
                this.NotifyPropertyChanged("RecentColors");
            }
        }

        /// <summary>
        /// getter setter 
        /// </summary>
        [XmlElement("SortPropertyName")]
        public string SortPropertyName
        {
            get { return this.sortPropertyName; }
            set
            {
                // No equality check, so assigning the same name still raises PropertyChanged.
                this.sortPropertyName = value;
                this.NotifyPropertyChanged("SortPropertyName");
            }
        }
        
        /// <summary>
        /// getter setter
        /// </summary>
        [XmlElement("SortDirection")]
        public string SortDirection
        {
            get { return this.sortDirection; }
            set
            {
                this.sortDirection = value;
                this.NotifyPropertyChanged("SortDirection");
            }
        }
        
        /// <summary>
        /// getter setter
        /// </summary>
        [XmlElement("IsImportRawData")]
        public bool IsImportRawData
        {
            get { return this.isImportRawData; }
            set
            {
                // The remaining setters follow the same pattern: an unconditional store and
                // notify, with no UpdateDate stamp.
                this.isImportRawData = value;
                this.NotifyPropertyChanged("IsImportRawData");
            }
        }

        /// <summary>
        /// 生データを取込んだことがあるかを取得/設定します。
        /// </summary>
        [XmlElement("IsImportedRawData")]
        public bool IsImportedRawData
        {
            get { return this.isImportedRawData; }
            set
            {
                this.isImportedRawData = value; 
                this.NotifyPropertyChanged("IsImportedRawData");
            }
        }

        #endregion

        #region private function

        /// <summary>
        /// プロパティ変更時発行処理
        /// </summary>
        /// <param name="info"></param>
        private void NotifyPropertyChanged(string info)
        {
            // Shared by every notifying setter; the string passed in must match the public
            // property name for bindings to refresh.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

    }
}
