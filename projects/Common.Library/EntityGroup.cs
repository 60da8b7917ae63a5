/*
 * Holds one group record that can be saved as XML: a title, a selection flag, a sort index and an
 * integer theme color, on top of the creation date, update date and GUID inherited from
 * EntityXMLBase. Each property setter returns early when the value is unchanged. Otherwise it
 * stamps UpdateDate with the current time, stores the value and raises PropertyChanged with the
 * property name, so bound views refresh and the record keeps its last edit time. XmlGrouperoot
 * collects these records into one list for EntityGroupSerializer.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Common.Library
{
    /// <summary>
    /// Serialized under the XML type name Group, and XmlGrouperoot also names each of its list
    /// elements Group.
    /// </summary>
    [XmlType("Group")]
    public class EntityGroup : EntityXMLBase,
        INotifyPropertyChanged
    {
        #region メンバー

        /// <summary>
        /// 資料グループ名称
        /// </summary>
        string title;

        /// <summary>
        /// 選択状態
        /// </summary>
        bool select;

        /// <summary>
        /// ソート用index
        /// </summary>
        int displayindex;

        /// <summary>
        /// テーマカラー
        /// </summary>
        int themecolor;
        #endregion

        #region イベント

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        
        #region コンストラクタ

        public EntityGroup()
        {

            //初期化　生成日、更新日、GUID
            this.CreateDate = DateTime.Now;
            this.UpdateDate = DateTime.Now;
            // Format N gives 32 hexadecimal digits with no hyphens or braces, and every new
            // instance gets its own value.
            this.GUID = Guid.NewGuid().ToString("N");
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// getter setter Title
        /// </summary>
        [XmlElement("Title")]
        public string Title
        {
            get { return this.title; }
            set 
            {
                // string.Equals treats two nulls as equal, so setting null over null changes
                // nothing and raises no event.
                if (string.Equals(title, value)) { return; }
                this.UpdateDate = DateTime.Now;
                this.title = value;
                this.NotifyPropertyChanged("Title");
            }
        }

        /// <summary>
        /// getter setter 選択状態
        /// </summary>
        [XmlElement("Select")]
        public bool Select
        {
            get { return this.select; }
            set { 
                // Comparing through the getter boxes both bools; an equal value leaves UpdateDate
                // and listeners untouched.
                if(object.Equals(Select,value)){return;}
                this.UpdateDate = DateTime.Now;
                this.select = value;
                this.NotifyPropertyChanged("Select");
            }
        }

        /// <summary>
        /// getter setter 表示index
        /// </summary>
        [XmlElement("Index")]
        public int Index
        {
            get { return this.displayindex; }
            set { 
                if (object.Equals(Index, value)) { return; }
                this.UpdateDate = DateTime.Now;
                this.displayindex = value;
                this.NotifyPropertyChanged("Index");
            }
        }

        /// <summary>
        /// getter setter
        /// </summary>
        [XmlElement("Color")]
        public int Color
        {
            get { return this.themecolor; }
            set { 
                if (object.Equals(Color, value)) { return; }
                this.UpdateDate = DateTime.Now;
                this.themecolor = value;
                this.NotifyPropertyChanged("Color");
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
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

    }
}
