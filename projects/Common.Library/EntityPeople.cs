/*
 * Contact record that serializes to an XML "People" element and reports edits to data-bound views.
 * Each string setter ignores a value equal to the current one; otherwise it stamps UpdateDate with
 * the current time, stores the value, then raises PropertyChanged through NotifyPropertyChanged.
 * Mail and Url are kept out of plain serialization. They are written instead through MailAddress
 * and UrlAddress as CDATA sections, whose setters fill the fields directly during loading. The
 * constructor gives each new instance its timestamps and a GUID before any property is set.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Common.Library
{
    /// <summary>
    /// 連絡先
    /// </summary>
    [XmlType("People")]
    public class EntityPeople : EntityXMLBase, INotifyPropertyChanged
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ インスタンス生成時に値を代入
        /// </summary>
        public EntityPeople()
        {
            // Creation and update times start equal; later edits through the property setters move
            // UpdateDate forward, while these setters never touch CreateDate.
            CreateDate = System.DateTime.Now;
            UpdateDate = System.DateTime.Now;
            // Format "N" gives 32 hexadecimal digits with no hyphens or braces, so each new
            // contact gets a distinct identifier string.
            GUID       = System.Guid.NewGuid().ToString("N");
        }
        #endregion

        #region public event
        /// <summary>
        /// PropertyChanged :
        /// PropertyChanged イベントを宣言する
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region プロパティ

        /// <summary>
        /// Shimei :
        /// 名前
        /// </summary>
        [XmlElement("Shimei")]
        public string Shimei
        {
            // Getters return the field as is, which stays null until a value is assigned or
            // loaded.
            get { return shimei;}
            set
            {
                // The static string.Equals compares by value and treats two nulls as equal, so
                // assigning the same text, or null to a null field, returns before the timestamp
                // or the event changes.
                if (string.Equals(shimei, value)) return;
                // UpdateDate is stamped before the field is stored, so a PropertyChanged handler
                // already sees the new update time alongside the new value.
                UpdateDate = System.DateTime.Now;
                shimei = value;
                // The name passed must match the property name exactly, since bindings compare it
                // with their path; a mismatch leaves bound controls showing the old value.
                NotifyPropertyChanged("Shimei");
            }
        }
        
        /// <summary>
        /// Reading :
        /// よみがな
        /// </summary>
        [XmlElement("Reading")]
        public string Reading
        {
            get { return reading;}
            set
            {
                // Same guard, stamp, store and notify order as Shimei; every string property below
                // repeats it with its own field and name.
                if (string.Equals(reading, value)) return;
                UpdateDate = System.DateTime.Now;
                reading = value;
                NotifyPropertyChanged("Reading");
            }
        }

        /// <summary>
        /// Company :
        /// 会社
        /// </summary>
        [XmlElement("Company")]
        public string Company
        {
            get { return company;}
            set
            {
                if (string.Equals(company, value)) return;
                UpdateDate = System.DateTime.Now;
                company = value;
                NotifyPropertyChanged("Company");
            }
        }

        /// <summary>
        /// CompanyReading :
        /// 会社 よみがな
        /// </summary>
        [XmlElement("CompanyReading")]
        public string CompanyReading
        {
            get { return companyreading;}
            set
            {
                if (string.Equals(companyreading, value)) return;
                UpdateDate = System.DateTime.Now;
                companyreading = value;
                NotifyPropertyChanged("CompanyReading");
            }
        }

        /// <summary>
        /// Department :
        /// 部署
        /// </summary>
        [XmlElement("Department")]
        public string Department
        {
            get { return department;}
            set
            {
                if (string.Equals(department, value)) return;
                UpdateDate = System.DateTime.Now;
                department = value;
                NotifyPropertyChanged("Department");
            }
        }

        /// <summary>
        /// Title :
        /// 職種
        /// </summary>
        [XmlElement("Title")]
        public string Title
        {
            get { return title;}
            set
            {
                if (string.Equals(title, value)) return;
                UpdateDate = System.DateTime.Now;
                title = value;
                NotifyPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Postcode :
        /// 郵便番号
        /// </summary>
        [XmlElement("Postcode")]
        public string Postcode
        {
            get { return postcode;}
            set
            {
                if (string.Equals(postcode, value)) return;
                UpdateDate = System.DateTime.Now;
                postcode = value;
                NotifyPropertyChanged("Postcode");
            }
        }

        /// <summary>
        /// Address :
        /// 住所
        /// </summary>
        [XmlElement("Address")]
        public string Address
        {
            get { return address;}
            set
            {
                // Address and the other contact fields accept any string, including empty; no
                // trimming or format check is applied before storing.
                if (string.Equals(address, value)) return;
                UpdateDate = System.DateTime.Now;
                address = value;
                NotifyPropertyChanged("Address");
            }
        }

        /// <summary>
        /// Country :
        /// 国家
        /// </summary>
        [XmlElement("Country")]
        public string Country
        {
            get { return country;}
            set
            {
                if (string.Equals(country, value)) return;
                UpdateDate = System.DateTime.Now;
                country = value;
                NotifyPropertyChanged("Country");
            }
        }

        /// <summary>
        /// Tel :
        /// 電話番号
        /// </summary>
        [XmlElement("Tel")]
        public string Tel
        {
            get { return tel;}
            set
            {
                // Phone numbers are stored as text, so leading zeros and separators survive
                // serialization unchanged.
                if (string.Equals(tel, value)) return;
                UpdateDate = System.DateTime.Now;
                tel = value;
                NotifyPropertyChanged("Tel");
            }
        }

        /// <summary>
        /// Fax :
        /// FAX番号
        /// </summary>
        [XmlElement("Fax")]
        public string Fax
        {
            get { return fax;}
            set
            {
                if (string.Equals(fax, value)) return;
                UpdateDate = System.DateTime.Now;
                fax = value;
                NotifyPropertyChanged("Fax");
            }
        }

        /// <summary>
        /// Mobile :
        /// 携帯番号
        /// </summary>
        [XmlElement("Mobile")]
        public string Mobile
        {
            get { return mobile;}
            set
            {
                if (string.Equals(mobile, value)) return;
                UpdateDate = System.DateTime.Now;
                mobile = value;
                NotifyPropertyChanged("Mobile");
            }
        }

        /// <summary>
        /// Mail :
        /// アドレス
        /// </summary>
        [XmlIgnore]
        public string Mail
        {
            // Mail carries no XML element of its own; MailAddress below reads and writes the same
            // mail field for serialization.
            get { return mail;}
            set
            {
                if (string.Equals(mail, value)) return;
                UpdateDate = System.DateTime.Now;
                mail = value;
                NotifyPropertyChanged("Mail");
            }
        }

        /// <summary>
        /// Serialized as element "Mail" holding a CDATA section, so characters such as &lt; or
        /// &amp; in the address are written raw instead of as entities.
        /// </summary>
        [XmlElement("Mail", IsNullable = true)]
        public XmlCDataSection MailAddress
        {
            get
            {
                // Each read builds a throwaway XmlDocument only to create the CDATA node from the
                // current mail text.
                return new XmlDocument().CreateCDataSection(mail);
            }
            set
            {
                // Writes the field directly, so values loaded from XML neither change UpdateDate
                // nor raise PropertyChanged, unlike assignments through Mail.
                mail = value.Value;
            }
        }

        /// <summary>
        /// Url :
        /// URL
        /// </summary>
        [XmlIgnore]
        public string Url
        {
            // Like Mail, Url itself is excluded from serialization and reaches the XML only
            // through UrlAddress.
            get { return url;}
            set
            {
                if (string.Equals(url, value)) return;
                UpdateDate = System.DateTime.Now;
                url = value;
                NotifyPropertyChanged("Url");
            }
        }

        /// <summary>
        /// Element "Url" with the address wrapped in CDATA, mirroring MailAddress.
        /// </summary>
        [XmlElement("Url", IsNullable = true)]
        public XmlCDataSection UrlAddress
        {
            get
            {
                // As with MailAddress, a fresh CDATA node is built on every read from the current
                // url field.
                return new XmlDocument().CreateCDataSection(url);
            }
            set
            {
                // Same direct field write as MailAddress: loading a URL skips the timestamp and
                // change notification.
                url = value.Value;
            }
        }

        /// <summary>
        /// Memo :
        /// メモ
        /// </summary>
        [XmlElement("Memo")]
        public string Memo
        {
            get { return memo;}
            set
            {
                // Memo text goes out as a normal element, so unlike Mail and Url any markup
                // characters in it are escaped by the serializer.
                if (string.Equals(memo, value)) return;
                UpdateDate = System.DateTime.Now;
                memo = value;
                NotifyPropertyChanged("Memo");
            }
        }

        /// <summary>
        /// Facebook :
        /// Facebook
        /// </summary>
        [XmlElement("Facebook")]
        public string Facebook
        {
            get { return facebook;}
            set
            {
                if (string.Equals(facebook, value)) return;
                UpdateDate = System.DateTime.Now;
                facebook = value;
                NotifyPropertyChanged("Facebook");
            }
        }

        /// <summary>
        /// Twitter :
        /// Twitter
        /// </summary>
        [XmlElement("Twitter")]
        public string Twitter
        {
            get { return twitter;}
            set
            {
                if (string.Equals(twitter, value)) return;
                UpdateDate = System.DateTime.Now;
                twitter = value;
                NotifyPropertyChanged("Twitter");
            }
        }

        /// <summary>
        /// Linkedin :
        /// Linkedin
        /// </summary>
        [XmlElement("Linkedin")]
        public string Linkedin
        {
            get { return linkedin;}
            set
            {
                if (string.Equals(linkedin, value)) return;
                UpdateDate = System.DateTime.Now;
                linkedin = value;
                NotifyPropertyChanged("Linkedin");
            }
        }

        #endregion

        #region private field
        /// <summary>
        /// 名前
        /// </summary>
        private string shimei;

        /// <summary>
        /// よみがな
        /// </summary>
        private string reading;

        /// <summary>
        /// 会社
        /// </summary>
        private string company;

        /// <summary>
        /// 会社よみがな
        /// </summary>
        private string companyreading;

        /// <summary>
        /// 部署
        /// </summary>
        private string department;

        /// <summary>
        /// 職種
        /// </summary>
        private string title;

        /// <summary>
        /// 郵便番号
        /// </summary>
        private string postcode;

        /// <summary>
        /// 住所
        /// </summary>
        private string address;

        /// <summary>
        /// 国家
        /// </summary>
        private string country;

        /// <summary>
        /// 電話番号
        /// </summary>
        private string tel;

        /// <summary>
        /// FAX番号
        /// </summary>
        private string fax;

        /// <summary>
        /// 携帯番号
        /// </summary>
        private string mobile; 

        /// <summary>
        /// アドレス
        /// </summary>
        private string mail;

        /// <summary>
        ///　URL
        /// </summary>
        private string url;

        /// <summary>
        /// メモ
        /// </summary>
        private string memo;

        /// <summary>
        /// Facebook
        /// </summary>
        private string facebook;

        /// <summary>
        /// Twitter
        /// </summary>
        private string twitter;

        /// <summary>
        /// Linkedin
        /// </summary>
        private string linkedin;
        #endregion

        #region private method
        /// <summary>
        /// NotifyPropertyChanged :
        /// プロパティの値が変更された事を通知
        /// </summary>
        /// <param name="info">通知を行うプロパティの情報</param>
        private void NotifyPropertyChanged(string info)
        {
            // PropertyChanged is null while nobody has subscribed, so the check skips the call
            // instead of throwing when the entity is used outside a binding.
            if (PropertyChanged != null)
            {
                // The sender is the entity itself and the argument carries only the property name;
                // handlers read the new value back from the property.
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
