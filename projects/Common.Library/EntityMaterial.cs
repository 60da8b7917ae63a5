/*
 * Defines the XML-serializable material record and its list types. It also defines a process-wide
 * helper that launches a partner application and exchanges messages with it. EntityMaterial keeps
 * each persisted value in a private field. Most plain-typed properties marked XmlIgnore are what
 * callers bind to, and they refresh UpdateDate and raise PropertyChanged on real changes. The
 * paired XmlCDataSection properties are what XmlSerializer reads and writes: they turn image, file
 * and memo image paths into relative form on save and back into absolute form on load. Groups,
 * Materials and Raws wrap ID lists whose count attributes are recomputed from the list whenever
 * read. ApplicationCommunicator instances share one static Rk2ComClient: constructors queue
 * handlers, ClientOpen attaches them and opens the client, SendMessage starts the target when it
 * is not registered, and any Dispose closes the shared client for everyone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Serialization;

using Common.Library;
using TELDANEX.Raku2.Communication;
using TELDANEX.Raku2.Communication.Entities;

namespace Common.Library
{
    #region EntityMaterial

    /// <summary>
    /// 素材情報InformationクラスEntityBase継承クラス
    /// </summary>
    /// <remarks>
    /// エンティティクラス名:EntityMaterial.
    /// エンティティ名:EntityMaterial.
    /// </remarks>
    [XmlTypeAttribute("Material")]
    public class EntityMaterial : Common.Library.EntityXMLBase, System.ComponentModel.INotifyPropertyChanged
    {
        #region フィールド

        /// <summary>
        /// 素材種別
        /// </summary>
        private MaterialTypes materialtype;
        /// <summary>
        /// グループ情報
        /// </summary>
        private Groups grouplist = new Groups();
        /// <summary>
        /// 選択フラグ
        /// </summary>
        private bool select;
        /// <summary>
        /// 表示配置情報
        /// </summary>
        private Rectangle displayarrange;
        /// <summary>
        /// メモドキュメント情報
        /// </summary>
        private FlowDocument memoobject;
        /// <summary>
        /// 編集日時
        /// </summary>
        private System.DateTime editdate;
        /// <summary>
        /// 画像ファイル名
        /// </summary>
        private string imageobject = string.Empty;
        /// <summary>
        /// 手書きメモ情報
        /// </summary>
        private string strokecollectionobject = string.Empty;
        /// <summary>
        /// ファイル名
        /// </summary>
        private string fileobject = string.Empty;
        /// <summary>
        /// タイトル
        /// </summary>
        private string title = string.Empty;
        /// <summary>
        /// スタック
        /// </summary>
        private bool stackin;
        /// <summary>
        /// PDF対応フラグ
        /// </summary>
        private bool issupportpdf;
        /// <summary>
        /// 素材一覧
        /// </summary>
        private Materials materiallist = new Materials();
        /// <summary>
        /// Z-Index
        /// </summary>
        private int zindex = -1;
        /// <summary>
        /// ScanSnapキーワードメモを持っているか
        /// </summary>
        private bool? hasSsKeywdData = null;
        /// <summary>
        /// ScanSnapの2次情報を持っているか
        /// </summary>
        private bool? hasSsRawData = null;

        /// <summary>
        /// 2次情報のグループ情報
        /// </summary>
        private Raws rawlist;

        #endregion フィールド

        #region コンストラクタ

        /// <summary>
        /// 素材情報Informationクラスを表すInfomation新インスタンスを初期化する．
        /// </summary>
        public EntityMaterial()
        {
            // Every new instance is stamped with the current time for creation, update and edit,
            // and gets a fresh GUID in the "N" format of 32 hex digits without hyphens.
            // XmlSerializer also runs this constructor before applying stored elements, so a
            // loaded EditDate replaces the stamp set here.
            this.CreateDate = DateTime.Now;
            this.UpdateDate = DateTime.Now;
            this.EditDate = System.DateTime.Now;

            // 個々に一意のGUIDを発行
            this.GUID = System.Guid.NewGuid().ToString("N");
        }

        #endregion コンストラクタ

        /// <summary>
        /// プロパティ変更通知インスタンス
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region MaterialType
        /// <summary>
        /// 素材種別のセットやゲット
        /// </summary>
        [XmlElement("MaterialType")]
        public MaterialTypes MaterialType
        {
            // Like most setters in this class, an equal value returns early with no timestamp or
            // event. Otherwise UpdateDate is refreshed first, then the field is stored, then
            // PropertyChanged fires, so handlers already see the new UpdateDate.
            set
            {
                if (Object.Equals(this.materialtype, value))
                {
                    return;
                }

                UpdateDate = DateTime.Now;
                this.materialtype = value;
                this.NotifyPropertyChanged("MaterialType");
            }

            get
            {
                return this.materialtype;
            }
        }
        #endregion MaterialType

        #region GroupList
        /// <summary>
        /// グループ情報のセットやゲット
        /// </summary>
        public Groups GroupList
        {
            set
            {
                // Groups does not override Equals, so this is a reference check: reassigning the
                // same instance is ignored, but a different instance holding identical IDs still
                // counts as a change.
                if (Object.Equals(this.grouplist, value))
                {
                    return;
                }

                UpdateDate = DateTime.Now;
                this.grouplist = value;
                this.NotifyPropertyChanged("GroupList");
            }

            get
            {
                return this.grouplist;
            }
        }
        #endregion GroupList

        #region Select
        /// <summary>
        /// 選択フラグのセットやゲット
        /// </summary>
        [XmlElement("Select")]
        public bool Select
        {
            set
            {
                if (Object.Equals(this.select, value))
                {
                    return;
                }

                UpdateDate = DateTime.Now;
                this.select = value;
                this.NotifyPropertyChanged("Select");
            }

            get
            {
                return this.select;
            }
        }
        #endregion Select

        #region DisplayArrange
        /// <summary>
        /// 表示配置情報のセットやゲット
        /// </summary>
        [XmlElement("DisplayArrange")]
        public Rectangle DisplayArrange
        {
            set
            {
                // Rectangle compares by value, so assigning a rectangle with the same position and
                // size is ignored.
                if (Object.Equals(this.displayarrange, value))
                {
                    return;
                }

                UpdateDate = DateTime.Now;
                this.displayarrange = value;
                this.NotifyPropertyChanged("DisplayArrange");
            }

            get
            {
                return this.displayarrange;
            }
        }
        #endregion DisplayArrange

        #region MemoObject
        /// <summary>
        /// メモオブジェクトのセットやゲット
        /// </summary>
        [XmlIgnore]
        public FlowDocument MemoObject
        {
            set
            {
                // The FlowDocument lives in memory only. It is excluded from XML, and setting it
                // neither refreshes UpdateDate nor raises PropertyChanged; what gets saved is
                // built from memoDocumentString.
                memoobject = value;
            }

            get
            {
                return this.memoobject;
            }
        }
        #endregion MemoObject

        #region MemoDocument
        /// <summary>
        /// メモ情報文字列
        /// </summary>
        private string memoDocumentString = string.Empty;

        /// <summary>
        /// メモ情報文字列のセットやゲット
        /// </summary>
        [XmlIgnore]
        public string MemoDocumentString
        {
            set
            {

                // The static String.Equals accepts null on either side, so replacing an empty memo
                // with null counts as a change while null to null does not.
                if (String.Equals(this.memoDocumentString, value))
                {
                    return;
                }

                UpdateDate = DateTime.Now;
                this.memoDocumentString = value;
                this.NotifyPropertyChanged("MemoDocumentString");
            }

            get
            {
                return this.memoDocumentString;
            }
        }

        /// <summary>
        /// メモ情報文字列のセットやゲット
        /// </summary>
        [XmlElement("MemoDocument", IsNullable = false)]
        public XmlCDataSection MemoDocument
        {
            // Used by XmlSerializer on load: it scans the memo XAML for every UriSource value and
            // turns relative ones into absolute paths before storing the text. The field is
            // written directly, so loading neither refreshes UpdateDate nor raises
            // PropertyChanged.
            set
            {
                // 読込む場合は絶対パスに変換
                string xaml = value.Value;

                int start = 0;
                int end = 0;
                string result = null;
                string keyword = "UriSource=\"";
                // EntityUtility.SerachBitmapImageUriSource is called repeatedly with start and end
                // passed by reference. A null result ends the scan, and each non-null result is
                // treated as text that begins with the keyword.
                while (true)
                {
                    result = EntityUtility.SerachBitmapImageUriSource(xaml, keyword, ref start, ref end);
                    if (result != null)
                    {
                        // Skips the keyword and keeps end - start - keyword.Length characters as
                        // the path. For example, with start 10, end 31 and the 11-character
                        // keyword, 10 characters are taken.
                        string temp = result.Substring(keyword.Length, end - start - keyword.Length);
                        // Only paths beginning with "." are treated as relative and converted;
                        // anything else is left as written.
                        if (temp.IndexOf(".") == 0)
                        {
                            string tempPath = EntityUtility.ConvertAbsolutePath(temp);
                            // string.Replace rewrites every occurrence of the matched text, so an
                            // image referenced twice is converted in one pass.
                            xaml = xaml.Replace(result, keyword + tempPath + "\"");
                        }

                        // Advances end by one and loops, so the next search resumes from the
                        // updated positions.
                        end = end + 1;
                        continue;
                    }

                    break;
                }

                this.memoDocumentString = xaml;
            }

            get
            {
                // 保存する場合は相対パスに変換

                XmlCDataSection memoDocument = null;
                // Used on save. An empty memo yields null, and because the element is IsNullable =
                // false, XmlSerializer then omits MemoDocument entirely. Otherwise the scan runs
                // on a local copy in the opposite direction, and the result is wrapped in CDATA so
                // the XAML markup is stored unescaped.
                if (this.memoDocumentString != null && this.memoDocumentString.Length > 0)
                {
                    string xaml = memoDocumentString;
                    int start = 0;
                    int end = 0;
                    string result = null;
                    string keyword = "UriSource=\"";
                    while (true)
                    {
                        result = EntityUtility.SerachBitmapImageUriSource(xaml, keyword, ref start, ref end);
                        if (result != null)
                        {
                            string temp = result.Substring(keyword.Length, end - start - keyword.Length);
                            // This is the inverse of the setter's test: paths not starting with
                            // "." are made relative, and paths that already start with "." are
                            // kept.
                            if (temp.IndexOf(".") != 0)
                            {
                                string absolutePath = EntityUtility.ConvertRelativePath(temp);
                                xaml = xaml.Replace(result, keyword + absolutePath + "\"");
                            }

                            end = end + 1;
                            continue;
                        }

                        break;

                    }

                    // CDataSectionに変換
                    memoDocument = new XmlDocument().CreateCDataSection(xaml);
                }

                // Each read builds a new CDATA node; memoDocumentString itself keeps its absolute
                // paths.
                return memoDocument;
            }
        }
        #endregion MemoDocument

        #region ImageFilename
        /// <summary>
        /// 画像書類名のセットやゲット
        /// </summary>
        [XmlIgnore]
        public string ImageFilename
        {
            set
            {
                if (String.Equals(this.imageobject, value))
                {
                    return;
                }

                UpdateDate = DateTime.Now;
                this.imageobject = value;
                this.NotifyPropertyChanged("ImageFilename");
            }

            get
            {
                return this.imageobject;
            }
        }
        #endregion ImageFilename

        #region ImageDocument

        /// <summary>
        /// 画像情報のセットやゲット
        /// </summary>
        [XmlElement("ImageDocument", IsNullable = false)]
        public XmlCDataSection ImageDocument
        {
            set
            {
                // On load, the stored text is made absolute and written straight into the field
                // behind ImageFilename, bypassing UpdateDate and PropertyChanged.
                this.imageobject = EntityUtility.ConvertAbsolutePath(value.Value);
            }

            get
            {
                XmlCDataSection imageDocument = null;
                if (this.imageobject != null && this.imageobject.Length > 0)
                {
                    // On save, a non-empty ImageFilename is written as a relative path inside
                    // CDATA. An empty or null one gives null, so the element is left out.
                    imageDocument = new XmlDocument().CreateCDataSection(EntityUtility.ConvertRelativePath(this.imageobject));
                }

                return imageDocument;
            }
        }
        #endregion ImageDocument

        #region IsSupportJpegDpi
        /// <summary>
        /// JPEGのDPI情報が対応しているか
        /// XMLのNullを保存したい
        /// </summary>
        private bool? isSupportJpegDpi = null;

        /// <summary>
        /// IsSupportJpegDpi
        /// </summary>
        [XmlElement("IsSupportJpegDpi", IsNullable = true)]
        public bool? IsSupportJpegDpi
        {
            set
            {
                // Nullable == is true when both are null or both hold the same value, so null,
                // true and false are three distinct states. IsNullable = true makes XmlSerializer
                // write null as an element marked xsi:nil instead of dropping it.
                if (this.isSupportJpegDpi == value)
                {
                    return;
                }
                UpdateDate = DateTime.Now;
                this.isSupportJpegDpi = value;
                this.NotifyPropertyChanged("IsSupportJpegDpi");
            }
            get
            {
                return this.isSupportJpegDpi;
            }
        }
        #endregion IsSupportJpegDpi

        #region FileFilename
        /// <summary>
        /// ファイル名のセットやゲット
        /// </summary>
        [XmlIgnore]
        public string FileFilename
        {
            set
            {
                if (String.Equals(this.fileobject, value))
                {
                    return;
                }

                UpdateDate = DateTime.Now;
                this.fileobject = value;
                this.NotifyPropertyChanged("FileFilename");
            }

            get
            {
                return this.fileobject;
            }
        }
        #endregion FileFilename

        #region FileDocument

        /// <summary>
        /// ファイル情報のセットやゲット
        /// </summary>
        [XmlElement("FileDocument", IsNullable = false)]
        public XmlCDataSection FileDocument
        {
            set
            {
                // Same pattern as ImageDocument: load makes the path absolute for FileFilename,
                // and the getter makes it relative again for saving.
                this.fileobject = EntityUtility.ConvertAbsolutePath(value.Value);
            }

            get
            {
                XmlCDataSection FileDocument = null;
                // An empty or null file name yields null, so FileDocument is omitted from the XML.
                if (!string.IsNullOrEmpty(this.fileobject))
                {
                    FileDocument = new XmlDocument().CreateCDataSection(EntityUtility.ConvertRelativePath(this.fileobject));
                }

                return FileDocument;
            }
        }
        #endregion FileDocument

        #region TitleString
        /// <summary>
        /// タイトルのセットやゲット
        /// </summary>
        [XmlIgnore]
        public string TitleString
        {
            set
            {
                if (String.Equals(this.title, value))
                {
                    return;
                }

                UpdateDate = DateTime.Now;
                this.title = value;
                this.NotifyPropertyChanged("TitleString");
            }

            get
            {
                return this.title;
            }
        }
        #endregion TitleString

        #region Title

        /// <summary>
        /// タイトルのセットやゲット
        /// </summary>
        [XmlElement("Title", IsNullable = false)]
        public XmlCDataSection Title
        {
            set
            {
                // The title text is copied as is, with no path conversion, and without refreshing
                // UpdateDate or raising PropertyChanged.
                this.title = value.Value;
            }

            get
            {
                XmlCDataSection title = null;
                // An empty or null title yields null, so the Title element is omitted.
                if (!string.IsNullOrEmpty(this.title))
                {
                    title = new XmlDocument().CreateCDataSection(this.title);
                }

                return title;
            }
        }
        #endregion Title

        #region EditDate
        /// <summary>
        /// 編集日時のセットやゲット
        /// </summary>
        [XmlElement("EditDate")]
        public System.DateTime EditDate
        {
            set
            {
                // Unlike most setters here, EditDate has no equality check, timestamp refresh or
                // change notification.
                this.editdate = value;
            }

            get
            {
                return this.editdate;
            }
        }
        #endregion EditDate

        #region Stroke
        /// <summary>
        /// 手書きメモ情報のセットやゲット
        /// </summary>
        [XmlIgnore]
        public StrokeCollection Stroke
        {
            set
            {
                // There is no equality check, so every assignment refreshes UpdateDate and raises
                // PropertyChanged. The collection is stored as XAML text from XamlWriter.Save, so
                // later edits to the passed object are not kept unless it is assigned again.
                UpdateDate = DateTime.Now;
                this.strokecollectionobject = XamlWriter.Save(value);
                this.NotifyPropertyChanged("Stroke");
            }

            get
            {
                // Each read parses the stored XAML into a new StrokeCollection, so changes to the
                // returned object are lost unless it is assigned back. An empty store gives an
                // empty collection, and text containing types outside the ink assembly throws
                // XamlParseException.
                if (this.strokecollectionobject.Length > 0)
                {
                    return ParseStrokeCollection(this.strokecollectionobject);
                }
                else
                {
                    return new StrokeCollection();
                }
            }
        }
        #endregion Stroke

        #region Strokes

        /// <summary>
        /// 手書きメモ情報のセットやゲット
        /// </summary>
        [XmlElement("Strokes", IsNullable = false)]
        public XmlCDataSection Strokes
        {
            set
            {
                // A null section clears the strokes to an empty string, which keeps the backing
                // string non-null for the Length check in the Stroke getter.
                this.strokecollectionobject = (value == null) ? string.Empty : value.Value;
            }

            get
            {
                System.Xml.XmlCDataSection strokes = null;
                // Strokes are saved as raw XAML in CDATA; an empty value yields null and the
                // element is omitted.
                if (this.strokecollectionobject != null && this.strokecollectionobject.Length > 0)
                {
                    // CDataSectionに変換
                    strokes = new XmlDocument().CreateCDataSection(this.strokecollectionobject);
                }

                return strokes;
            }
        }
        #endregion Strokes

        #region Stackin

        /// <summary>
        /// スタックインフラグのセットやゲット
        /// スタックへ
        /// </summary>
        [XmlElement("Stackin")]
        public bool Stackin
        {
            set
            {
                if (Object.Equals(this.stackin, value))
                {
                    return;
                }

                UpdateDate = DateTime.Now;
                this.stackin = value;
                this.NotifyPropertyChanged("Stackin");
            }

            get
            {
                return this.stackin;
            }
        }
        #endregion Stackin

        #region MateriaList
        /// <summary>
        /// スタック場合は、素材の情報
        /// </summary>
        [XmlElement(IsNullable = false)]
        public Materials MaterialList
        {
            set
            {
                // This is a reference comparison, as for GroupList, since Materials does not
                // override Equals.
                if (Object.Equals(this.materiallist, value))
                {
                    return;
                }
                UpdateDate = DateTime.Now;
                this.materiallist = value;
                this.NotifyPropertyChanged("MaterialList");
            }

            get
            {
                // The list is exposed only for STACK materials; any other type reads as null while
                // the backing list is kept. With IsNullable = false, XmlSerializer then leaves
                // MaterialList out, so set MaterialType to STACK before relying on this list.
                if (materialtype == MaterialTypes.STACK)
                {
                    return this.materiallist;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion MateriaList

        #region ZIndex
        /// <summary>
        /// 素材管理のZ-Indexのセットやゲット
        /// </summary>
        [XmlElement("ZIndex")]
        public int ZIndex
        {
            set
            {
                // zindex starts at -1, so a new material reports -1 until a value is assigned.
                if (Object.Equals(this.zindex, value))
                {
                    return;
                }

                UpdateDate = DateTime.Now;
                this.zindex = value;
                this.NotifyPropertyChanged("ZIndex");
            }

            get
            {
                return this.zindex;
            }
        }
        #endregion ZIndex

        #region IsSupportPDF

        /// <summary>
        /// PDF対応フラグのセットやゲット
        /// </summary>
        [XmlElement("IsSupportPDF")]
        public bool IsSupportPDF
        {
            set
            {
                // Plain storage with no equality check, UpdateDate refresh or PropertyChanged.
                this.issupportpdf = value;
            }

            get
            {
                return this.issupportpdf;
            }
        }
        #endregion IsSupportPDF

        #region HasScanSnapKeyoWrdData
        /// <summary>
        /// ScanSnapキーワードメモを持っているか
        /// </summary>
        [XmlIgnore]
        public bool HasScanSnapKeywordData
        {
            set
            {
                // The bool is boxed and compared with the nullable field. While the field is still
                // null, even false counts as a change, so the first assignment always stores a
                // value and notifies.
                if (Object.Equals(this.hasSsKeywdData, value))
                {
                    return;
                }
                UpdateDate = DateTime.Now;
                this.hasSsKeywdData = value;
                this.NotifyPropertyChanged("HasScanSnapKeywordData");
            }
            get
            {
                // An unset flag reads as false here, while HasSsKeywdData still tells unset apart
                // from false.
                if (hasSsKeywdData == null)
                {
                    return false;
                }
                else
                {
                    return (bool)hasSsKeywdData;
                }
            }
        }

        /// <summary>
        /// ScanSnapキーワードメモを持っているか XML
        /// </summary>
        [XmlElement("HasSsKeywdData", IsNullable = false)]
        public string HasSsKeywdData
        {
            set
            {
                // Loading goes through the notifying property. bool.Parse accepts "True" or
                // "False" in any letter case and throws FormatException on other text.
                HasScanSnapKeywordData = bool.Parse(value);
            }
            get
            {
                // Returns null while unset, so the element is omitted on save; otherwise the
                // nullable's ToString gives "True" or "False".
                if (hasSsKeywdData == null)
                {
                    return null;
                }
                else
                {
                    return hasSsKeywdData.ToString();
                }
            }
        }
        #endregion HasScanSnapKeyoWrdData

        #region HasScanSnapRawData
        /// <summary>
        /// ScanSnapの2次情報を持っているか
        /// </summary>
        [XmlIgnore]
        public bool HasScanSnapRawData
        {
            get
            {
                // Read-only; the value comes from the RawList setter, and a list that was never
                // assigned reads as false.
                if (hasSsRawData == null)
                {
                    return false;
                }
                else
                {
                    return (bool)hasSsRawData;
                }
            }
        }
        #endregion HasScanSnapRawData

        #region RawIDList
        /// <summary>
        /// ScanSnapの2次情報の情報
        /// </summary>
        [XmlElement("RawIDList", IsNullable = false)]
        public Raws RawList
        {
            set
            {
                // Assigning RawList is the only place the raw-data flag changes. Any non-null
                // Raws, even an empty one, sets it true, and null sets it false; no UpdateDate
                // refresh or PropertyChanged happens here.
                this.rawlist = value;
                if (this.rawlist != null)
                {
                    hasSsRawData = true;
                }
                else
                {
                    hasSsRawData = false;
                }
            }

            get
            {
                return this.rawlist;
            }
        }
        #endregion RawIDList

        #region private

        /// <summary>
        /// プロパティ変更通知処理
        /// </summary>
        /// <param name="info">プロパティ名</param>
        private void NotifyPropertyChanged(String info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// 手書きメモ情報(XAML)を読み込む。インク関連の型以外を含む場合は例外とする。
        /// </summary>
        /// <param name="xaml">手書きメモ情報</param>
        /// <returns>手書きメモ</returns>
        private static StrokeCollection ParseStrokeCollection(string xaml)
        {
            // Validates before building anything. A XAML node reader walks the whole text, and
            // every object node must have a resolved type defined in the assembly that holds
            // StrokeCollection, otherwise XamlParseException is thrown. Only text that passes
            // reaches XamlReader.Parse.
            Assembly inkAssembly = typeof(StrokeCollection).Assembly;
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xaml)))
            using (System.Xaml.XamlXmlReader reader = new System.Xaml.XamlXmlReader(xmlReader, XamlReader.GetWpfSchemaContext()))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xaml.XamlNodeType.StartObject)
                    {
                        // A type the WPF schema context cannot resolve gives null and is rejected
                        // just like a type from another assembly.
                        Type type = reader.Type == null ? null : reader.Type.UnderlyingType;
                        if (type == null || type.Assembly != inkAssembly)
                        {
                            throw new XamlParseException("手書きメモ情報に不明な型が含まれています。");
                        }
                    }
                }
            }

            // The cast throws InvalidCastException if the root object is another ink type instead
            // of a StrokeCollection.
            return (StrokeCollection)XamlReader.Parse(xaml);
        }

        #endregion

        #region CheckSupportFile

        /// <summary>
        /// サポートするファイル
        /// </summary>
        /// <param name="extension">ファイルタイプ</param>
        /// <param name="importSourceType">利用するデータの参照元</param>
        /// <param name="type">素材種別</param>
        /// <returns>True:サポートファイル</returns>
        public static bool CheckSupportFile(string extension, ImportSourceTypeEnum importSourceType, ref MaterialTypes type)
        {
            // Lower-cases the input and tests it with EndsWith, so a full name such as "Scan.JPG"
            // works as well as ".jpg". Checks run in order: image extensions win for every source,
            // then a Material source gives IMAGE for anything, then a .pdf from a Pdf source gives
            // IMAGE. After that, office formats and .pdf give FILE and .mdrt gives MEMO. So
            // "Report.pdf" becomes IMAGE from a Pdf or Material source and FILE from any other.
            extension = extension.ToLower();
            if (extension.EndsWith(".png") ||
                extension.EndsWith(".jpg") ||
                extension.EndsWith(".jpeg") ||
                extension.EndsWith(".bmp"))
            {
                type = EntityMaterial.MaterialTypes.IMAGE;
                return true;
            }
            else if (importSourceType == ImportSourceTypeEnum.Material)
            {
                // クラウド素材
                type = EntityMaterial.MaterialTypes.IMAGE;
                return true;
            }
            else if (importSourceType == ImportSourceTypeEnum.Pdf && extension.EndsWith(".pdf"))
            {
                // PDFから取り出したページは画像素材
                type = EntityMaterial.MaterialTypes.IMAGE;
                return true;
            }
            else
            {
                // ここからファイル
                if (extension.EndsWith(".pdf") ||
                    extension.EndsWith(".docx") ||
                    extension.EndsWith(".doc") ||
                    extension.EndsWith(".xlsx") ||
                    extension.EndsWith(".xls") ||
                    extension.EndsWith(".pptx") ||
                    extension.EndsWith(".ppt"))
                {
                    type = EntityMaterial.MaterialTypes.FILE;
                    return true;
                }
                else if (extension.EndsWith(".mdrt"))
                {
                    type = EntityMaterial.MaterialTypes.MEMO;
                    return true;
                }
            }
            // An unsupported name returns false and leaves type as the caller passed it.
            return false;
        }
        #endregion CheckSupportFile

        #region MaterialTypes
        /// <summary>
        /// 素材の種別
        /// </summary>
        public enum MaterialTypes
        {
            /// <summary>
            /// メモ
            /// </summary>
            MEMO = 0,
            /// <summary>
            /// 画像
            /// </summary>
            IMAGE = 1,
            /// <summary>
            /// スタック
            /// </summary>
            STACK = 2,
            /// <summary>
            /// Gizmoのスタック素材タイプ
            /// </summary>
            Stack_DUMMY = 3,
            /// <summary>
            /// ファイル
            /// </summary>
            FILE = 4,

            // 他の呼び出し側が別の綴りで使う同じ種別
            Memo = MEMO,
            /// <summary>
            /// Each alias has the same numeric value as the member it names, so, for example,
            /// MaterialTypes.Text == MaterialTypes.MEMO, and parsing an alias yields its target's
            /// value.
            /// </summary>
            Memopad = MEMO,
            Text = MEMO,
            Image = IMAGE,
            IMAGED = IMAGE,
            StackFile = STACK,
            Stackfile = STACK,
            STACKFILE = STACK,
            STACKDUMMY = Stack_DUMMY,
            File = FILE,
            /// <summary>
            /// PDF-related names and WebShare all map to FILE (4), not to a separate type.
            /// </summary>
            PDF = FILE,
            PDFViewer = FILE,
            ClassicPDF = FILE,
            WebShare = FILE,
        }

        #endregion
    }
    #endregion EntityMaterial

    #region XmlMaterialroot

    /// <summary>
    /// 素材情報一覧XMLルート要素定義クラス
    /// </summary>
    /// <remarks>
    /// エンティティクラス名:XmlMaterialroot.
    /// エンティティ名:XmlMaterialroot.
    /// </remarks>
    [XmlTypeAttribute("root")]
    public class XmlMaterialroot
    {
        #region フィールド
        /// <summary>
        /// 素材情報一覧
        /// </summary>
        private List<Common.Library.EntityMaterial> list;
        /// <summary>
        /// 2次情報一覧
        /// </summary>
        private Raws rawlist;

        #endregion フィールド

        #region コンストラクタ
        /// <summary>
        /// 素材情報一覧XMLルート要素定義クラスを表すインスタンスを初期化する．
        /// </summary>
        public XmlMaterialroot()
        {
            // Both members start non-null, so List is usable on a new root before any Material is
            // added.
            this.list = new List<EntityMaterial>();
            this.rawlist = new Raws();
        }
        #endregion コンストラクタ
        #region List
        /// <summary>
        /// 素材情報一覧プロパティ
        /// </summary>
        [XmlElement("Material")]
        public List<Common.Library.EntityMaterial> List
        {
            // XmlElement on a list makes each entry a repeated Material element directly under
            // root, with no wrapping element.
            get
            {
                return this.list;
            }

            set
            {
                this.list = value;
            }
        }
        #endregion List

    }
    #endregion XmlMaterialroot

    #region Groups
    /// <summary>
    /// 素材情報をグループでまとめる
    /// </summary>
    /// <remarks>
    /// エンティティクラス名:Groups.
    /// エンティティ名:Groups.
    /// </remarks>
    [XmlTypeAttribute("Groups")]
    public class Groups
    {
        #region フィールド
        /// <summary>
        /// グループ数
        /// </summary>
        private int groupcount = 0;
        /// <summary>
        /// グループIDリスト
        /// </summary>
        private List<string> groupid = new List<string>();
        #endregion フィールド
        #region コンストラクタ
        /// <summary>
        /// 素材情報Groupsクラスを表すInfomation新インスタンスを初期化する．
        /// </summary>
        public Groups()
        {
        }

        #endregion コンストラクタ
        #region GroupCount

        /// <summary>
        /// グループ数のセットやゲット
        /// </summary>
        [XmlAttribute("GroupCount")]
        public int GroupCount
        {
            set
            {
                this.groupcount = value;
            }

            get
            {
                // Each read resyncs the count from GroupID, so the written GroupCount attribute
                // always matches the list. A value set through the setter, including one read from
                // XML, lasts only until the next read.
                this.groupcount = this.groupid.Count;
                return this.groupcount;
            }
        }
        #endregion GroupCount
        #region GroupID
        /// <summary>
        /// 素材情報グループIDのセットやゲット
        /// </summary>
        [XmlElement("GroupID")]
        public List<string> GroupID
        {
            set
            {
                // Entries serialize as repeated GroupID elements directly inside Groups.
                this.groupid = value;
            }

            get
            {
                return this.groupid;
            }
        }
        #endregion GroupID
    }
    #endregion Groups
    #region Materials
    /// <summary>
    /// スタック素材をまとめる
    /// </summary>
    /// <remarks>
    /// エンティティクラス名:Materials.
    /// エンティティ名:Materials.
    /// </remarks>
    [XmlTypeAttribute("Materials")]
    public class Materials
    {
        #region フィールド
        /// <summary>
        /// 素材数
        /// </summary>
        private int materialscount = 0;

        /// <summary>
        /// IDs of the materials gathered in a stack; each is written as a MaterialID element.
        /// </summary>
        private List<string> materialid = new List<string>();
        #endregion フィールド
        #region コンストラクタ
        /// <summary>
        /// 素材情報Materialsクラスを表すInfomation新インスタンスを初期化する．
        /// </summary>
        public Materials()
        {
        }

        #endregion コンストラクタ
        #region MaterialCount

        /// <summary>
        /// 素材数のセットやゲット
        /// </summary>
        [XmlAttribute("MaterialCount")]
        public int MaterialCount
        {
            set
            {
                this.materialscount = value;
            }

            get
            {
                // The count is recomputed from MaterialID on every read, as in Groups.
                this.materialscount = this.materialid.Count;
                return this.materialscount;
            }
        }
        #endregion MaterialCount
        #region MaterialID
        /// <summary>
        /// 素材IDのセットやゲット
        /// </summary>
        [XmlElement("MaterialID")]
        public List<string> MaterialID
        {
            set
            {
                this.materialid = value;
            }

            get
            {
                return this.materialid;
            }
        }
        #endregion MaterialID
    }
    #endregion Materials

    #region Raws

    /// <summary>
    /// 2次情報一覧
    /// </summary>
    [XmlTypeAttribute("Raws")]
    public class Raws
    {
        #region フィールド
        /// <summary>
        /// 2次情報数
        /// </summary>
        private int rawcount = 0;
        #endregion フィールド

        #region RawCount
        /// <summary>
        /// 2次情報数
        /// </summary>
        [XmlAttribute("RawCount")]
        public int RawCount
        {
            set
            {
                this.rawcount = value;
            }
            get
            {
                // Same resync as GroupCount: the RawCount attribute written on save equals the
                // number of RawID entries.
                this.rawcount = this.rawidlist.Count;
                return this.rawcount;
            }
        }
        #endregion RawCount

        #region RawID
        /// <summary>
        /// 2次情報IDリスト
        /// </summary>
        [XmlElement("RawID")]
        public List<RawID> RawIDList
        {
            set
            {
                this.rawidlist = value;
            }
            get
            {
                return this.rawidlist;
            }
        }
        /// <summary>
        /// Field initializers run before the constructor whatever their position in the class, so
        /// RawCount can read this list on any instance.
        /// </summary>
        private List<RawID> rawidlist = new List<RawID>();
        #endregion RawID
    }
    #endregion Raws

    #region RawID
    /// <summary>
    /// 2次情報
    /// </summary>
    [XmlTypeAttribute("RawID")]
    public class RawID
    {
        #region フィールド
        /// <summary>
        /// RAWファイルのGUID
        /// </summary>
        private string rawid;
        #endregion フィールド

        #region Path
        /// <summary>
        /// 相対パス
        /// </summary>
        private string path;

        /// <summary>
        /// パス
        /// </summary>
        [XmlAttribute("Path")]
        public string Path
        {
            set
            {
                // Path is written as an attribute and Id as the element text, giving <RawID
                // Path="p">id</RawID>.
                this.path = value;
            }

            get
            {
                return this.path;
            }
        }
        #endregion Path

        #region Id
        /// <summary>
        /// RAW ID
        /// </summary>
        [XmlText(typeof(string))]
        public string Id
        {
            set
            {
                this.rawid = value;
            }
            get
            {
                return this.rawid;
            }
        }
        #endregion RawID
    }
    #endregion RawID

    #region ApplicationCommunicatorInfo
    /// <summary>
    /// 通信情報
    /// </summary>
    public class ApplicationCommunicatorInfo
    {
        /// <summary>
        /// 通信クライアント情報:送信元
        /// </summary>
        public TELDANEX.Raku2.Communication.Entities.Rk2ComClientType user;

        /// <summary>
        /// 通信クライアント情報:送信先
        /// </summary>
        public TELDANEX.Raku2.Communication.Entities.Rk2ComClientType target;

        /// <summary>
        /// 通信相手の実行ファイルパス
        /// </summary>
        public string targetPath;

        /// <summary>
        /// 受信時動作：メッセージ受信時自動でイベントを起動するスレッド
        /// </summary>
        public TELDANEX.Raku2.Communication.Events.ReceivedMessageEventHandler ReceivedMessageAction;

        /// <summary>
        /// 受信時動作：登録クライアント数変更時自動でイベントを起動するスレッド
        /// </summary>
        public TELDANEX.Raku2.Communication.Events.RegisteredClientChangedEventHandle RegisteredClientsChangedAction;
    }
    #endregion

    #region ApplicationCommunicator
    /// <summary>
    /// 汎用通信クラス
    /// </summary>
    /// <remarks>
    /// 通信を行う前に<see cref="ClientOpen"/>を一回呼び出してください。
    /// 通信クライアントはプロセス内で共有されます。
    /// </remarks>
    public class ApplicationCommunicator : IDisposable
    {
        // ロガー
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One client serves the whole process. It is created by the first constructed instance and
        /// cleared by ClientClose, and every instance sends through it.
        /// </summary>
        private static Rk2ComClient client = null;
        /// <summary>
        /// Handlers from every constructed instance accumulate here. They are attached to the
        /// client only when ClientOpen calls SetAction.
        /// </summary>
        private static List<TELDANEX.Raku2.Communication.Events.ReceivedMessageEventHandler> receivedMessageActions = new List<TELDANEX.Raku2.Communication.Events.ReceivedMessageEventHandler>();
        private static List<TELDANEX.Raku2.Communication.Events.RegisteredClientChangedEventHandle> registeredClientsChangedActions = new List<TELDANEX.Raku2.Communication.Events.RegisteredClientChangedEventHandle>();
        /// <summary>
        /// Holds the process started by RunApplication; it stays null until that method launches
        /// something.
        /// </summary>
        private System.Diagnostics.Process p;
        private ApplicationCommunicatorInfo appComInfo;
        // 通信相手の起動最長待ち時間5分
        private static readonly long APP_RUN_TOTAL_TIMEOUT = 5 * 60 * 1000;
        /// <summary>
        /// RunApplication polls once per 1000 ms for up to 5 * 60 * 1000 = 300000 ms, so at most
        /// 300 checks.
        /// </summary>
        private static readonly int APP_RUN_ONE_TIMEOUT = 1000;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="appCommunicatorInfo">通信情報</param>
        public ApplicationCommunicator(ApplicationCommunicatorInfo appCommunicatorInfo)
        {
            // Stores the info, creates the shared client from this info's user only if no client
            // exists, and queues this info's handlers. Later instances therefore share the first
            // instance's user. Handlers queued after ClientOpen stay unattached, because SetAction
            // runs only from there.
            this.appComInfo = appCommunicatorInfo;

            // 通信クライアント取得
            if (client == null)
            {
                client = new Rk2ComClient(this.appComInfo.user);
            }

            // アクション登録
            receivedMessageActions.Add(appCommunicatorInfo.ReceivedMessageAction);
            registeredClientsChangedActions.Add(appCommunicatorInfo.RegisteredClientsChangedAction);
        }

        /// <summary>
        /// 静的OpenClient（親アプリで一回クライアントをオープンできれば良い）
        /// </summary>
        /// <remarks>※起動最初に一回だけ呼び出すこと</remarks>
        public static void ClientOpen()
        {
            // Does nothing while no instance has created the client, and SetAction picks up only
            // the handlers queued so far, so call it after constructing those instances. Each call
            // attaches every queued handler again.
            if (client != null)
            {
                // アクション登録
                SetAction();
                client.Open(-1);
                logger.Info("通信クライアント開始ClientOpen()");
            }
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~ApplicationCommunicator()
        {
            // The finalizer reaches ClientClose through Dispose, which closes the shared static
            // client. Disposing or collecting any single instance therefore ends communication for
            // all instances.
            Dispose();
        }

        /// <summary>
        /// 相手先アプリケーションが起動しているかのチェック
        /// </summary>
        /// <remarks>
        /// true:起動 false:停止
        /// クライアントはOpen状態であること。
        /// </remarks>
        /// <returns>true:起動 false:停止</returns>
        public bool IsApplicationRunning()
        {
            logger.Debug("IsApplicationRunning");
            // Running means the target type is among the clients the shared client reports as
            // registered, not that a process exists; the client must be open.
            if (client.RegisteredClients.Any(registeredClient => Object.Equals(registeredClient.Type, this.appComInfo.target)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 通信相手にメッセージの送信を行う
        /// </summary>
        /// <remarks>
        /// クライアントはOpen状態であること。
        /// <see cref="IsApplicationRunning"/>で通信クライアントが登録されていない場合は<see cref="RunApplication"/>で起動させる。
        /// 応答のチェックは<see cref="TranslateExceptionAndThrow"/>で行う。
        /// </remarks>
        /// <param name="message">送信データ</param>
        /// <returns>応答の戻り値</returns>
        /// <exception cref="ApplicationCommunicatorTargetExecutionFailedException">起動に失敗した場合</exception>
        public List<Rk2ComResult> SendMessage(Object message)
        {
            logger.Debug("SendMessage Start");

            // 起動されていない場合は起動する
            if (!this.IsApplicationRunning())
            {
                // An unregistered target is launched and awaited, and RunApplication throws on
                // failure, so Request runs only once the target is registered.
                this.RunApplication();
            }

            // メッセージの送信
            List<TELDANEX.Raku2.Communication.Entities.Rk2ComResult> resultList = client.Request(this.appComInfo.target, message, -1);
            logger.Debug("SendMessage End");
            return resultList;
        }

        /// <summary>
        /// <see cref="SendMessage"/>の応答チェックを行う
        /// </summary>
        /// <remarks>
        /// 通信エラーは<see cref="ApplicationCommunicatorLostTargetException"/>,それ以外は受信した応答メッセージ内の物
        /// </remarks>
        /// <param name="Rk2result"><see cref="SendMessage"/>の戻り値</param>
        /// <exception cref="ApplicationCommunicatorLostTargetException">エラーが発生した場合</exception>
        public void TranslateExceptionAndThrow(List<Rk2ComResult> Rk2result)
        {
            // Any non-empty list is treated as a failure, and only the first entry's Error is
            // examined; a null or empty list returns normally.
            if (Rk2result != null && Rk2result.Count > 0)
            {
                logger.Error("データ送信中にエラーが発生しました。", Rk2result[0].Error);

                // Communication failures, including EndpointNotFoundException, which derives from
                // CommunicationException, become ApplicationCommunicatorLostTargetException with
                // the original error as the inner exception.
                if (Rk2result[0].Error is System.ServiceModel.EndpointNotFoundException ||
                    Rk2result[0].Error is System.ServiceModel.CommunicationException)
                {
                    throw new ApplicationCommunicatorLostTargetException("通信相手がみつかりませんでした。", Rk2result[0].Error);
                }

                // Any other error is rethrown as the same exception object.
                throw Rk2result[0].Error;
            }
        }

        /// <summary>
        /// 通信相手アプリケーション起動
        /// </summary>
        /// <remarks>
        /// <list type="number">
        /// <listheader>処理内容</listheader>
        /// <item>指定されたパスのファイルを起動（シェル実行）</item>
        /// <item>通信クライアントに登録されているか確認し、通信クライアントに登録されたら起動と判定</item>
        /// </list>
        /// </remarks>
        /// <exception cref="ApplicationCommunicatorTargetExecutionFailedException">起動に失敗した場合</exception>
        public void RunApplication()
        {
            // isRunning stays false when targetPath is null, so the method then skips launching
            // and throws below.
            bool isRunning = false;
            long totalTime = 0;

            logger.Debug("RunApplication Start");

            if (appComInfo.targetPath != null)
            {
                System.Diagnostics.ProcessStartInfo pi = new System.Diagnostics.ProcessStartInfo()
                {
                    // シェル起因にすることでXP,win7での引数指定の差を吸収
                    FileName = this.appComInfo.targetPath,
                    WorkingDirectory = Path.GetDirectoryName(appComInfo.targetPath),
                    UseShellExecute = true,
                    Verb = "open"
                };

                #region アプリ起動
                try
                {
                    // Any failure to start is wrapped in
                    // ApplicationCommunicatorTargetExecutionFailedException with the cause as the
                    // inner exception.
                    this.p = System.Diagnostics.Process.Start(pi);
                }
                catch (System.Exception ex)
                {
                    throw new ApplicationCommunicatorTargetExecutionFailedException("通信相手の起動に失敗しました。", ex);
                }
                #endregion

                // 通信クライアントに登録されるまで待機
                do
                {
                    // Each pass waits before checking. The loop stops when the process has exited,
                    // 300000 ms have passed, or the target registers; a target that registers
                    // after 2.5 s is seen on the third check, at 3000 ms.
                    System.Threading.Thread.Sleep(APP_RUN_ONE_TIMEOUT);
                    totalTime += APP_RUN_ONE_TIMEOUT;
                    // DoEvents processes pending Windows Forms messages between checks, so a UI
                    // thread running this keeps handling input while it waits.
                    System.Windows.Forms.Application.DoEvents();
                    isRunning = this.IsApplicationRunning();
                } while (!this.p.HasExited && totalTime < APP_RUN_TOTAL_TIMEOUT && !isRunning);
            }

            // Reached with isRunning false after an exit, a timeout or a null targetPath; the
            // message records the path, whether the process exited and the time waited.
            if (!isRunning)
            {
                throw new ApplicationCommunicatorTargetExecutionFailedException(String.Format("通信相手の起動に失敗しました。targetPath={0},p.HasExited={1},totalTime ={2}",
                                        appComInfo.targetPath, this.p != null && this.p.HasExited, totalTime));
            }

            logger.Debug("RunApplication End");
        }

        /// <summary>
        /// インスタンス破棄処理
        /// </summary>
        public void Dispose()
        {
            ClientClose();
        }

        /// <summary>
        /// 通信クライアントのクローズ
        /// </summary>
        public static void ClientClose()
        {
            // 通信クライアント削除（他のメソッド呼び出し不可）
            if (client != null)
            {
                // Nulling the field lets a later constructor create a new client, which then needs
                // ClientOpen again before use.
                client.Close(-1);
                client = null;
                logger.Info("通信クライアント終了Close()");
            }
        }

        /// <summary>
        /// アクションの設定
        /// </summary>
        private static void SetAction()
        {
            // Subscribes every queued handler to the shared client's events, in the order the
            // instances were constructed.
            foreach (TELDANEX.Raku2.Communication.Events.ReceivedMessageEventHandler receiveAction in receivedMessageActions)
            {
                client.ReceivedMessage += receiveAction;
            }

            foreach (TELDANEX.Raku2.Communication.Events.RegisteredClientChangedEventHandle registeredClientsChangedAction in registeredClientsChangedActions)
            {
                client.RegisteredClientsChanged += registeredClientsChangedAction;
            }
        }
    }
    #endregion

    #region ApplicationCommunicatorTargetExecutionFailedException

    /// <summary>
    /// アプリケーション起動失敗時の例外
    /// </summary>
    public class ApplicationCommunicatorTargetExecutionFailedException : System.Exception
    {
        /// <summary>
        /// 例外クラスのコンストラクタ
        /// </summary>
        /// <param name="msg">メッセージ</param>
        public ApplicationCommunicatorTargetExecutionFailedException(string msg)
            : base(msg)
        {
            // 何もしない
        }

        /// <summary>
        /// 例外クラスのコンストラクタ
        /// </summary>
        /// <param name="msg">メッセージ</param>
        /// <param name="innerException">元の例外スロー元</param>
        public ApplicationCommunicatorTargetExecutionFailedException(string msg, System.Exception innerException)
            : base(msg, innerException)
        {
            // 何もしない
        }
    }

    #endregion

    #region ApplicationCommunicatorLostTargetException

    /// <summary>
    /// 通信相手が見つからない場合の例外
    /// </summary>
    public class ApplicationCommunicatorLostTargetException : System.Exception
    {
        /// <summary>
        /// 例外クラスのコンストラクタ
        /// </summary>
        /// <param name="msg">メッセージ</param>
        public ApplicationCommunicatorLostTargetException(string msg)
            : base(msg)
        {
            // 何もしない
        }

        /// <summary>
        /// 例外クラスのコンストラクタ
        /// </summary>
        /// <param name="msg">メッセージ</param>
        /// <param name="innerException">元の例外スロー元</param>
        public ApplicationCommunicatorLostTargetException(string msg, System.Exception innerException)
            : base(msg, innerException)
        {
            // 何もしない
        }
    }
    #endregion
}
