/*
 * Holds the application's configuration as an object that XmlSerializer can read and write. Each
 * setting is a private field with a built-in default, exposed through a property whose XmlElement
 * name fixes the tag used in the file. Group colours are kept twice: as Color values for code and
 * as strings for XML. The constructor and the GroupColorsStr setter keep those two forms in step.
 * Two small data carriers follow: one describes a message dialog and its outcome, the other
 * bundles the callbacks and path used by stack-file export.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using Dorbetra.Common.Library;

namespace Common.Library
{
    /// <summary>
    /// 設定ファイルに記述される情報を格納するエンティティです
    /// </summary>
    [XmlType("Config")]
    public class EntityConfig
    {
        /// <summary>
        /// Equals the length of workStringTable and the number of entries in groupColors.
        /// </summary>
        private const int workBufferNum = 20;
        /// <summary>
        /// String form of each group colour, returned as-is by GroupColorsStr so the serializer
        /// writes these values; it starts as 20 empty strings and the constructor fills it.
        /// </summary>
        private string[] workStringTable = new string[]
        {
            string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,
            string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,
            string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,
            string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,
        };

        // 色変換器
        private TypeConverter convter;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EntityConfig()
        {
            // The converter for Color turns a colour into #AARRGGBB text; for example the first
            // group colour, RGB 181,24,24, becomes "#FFB51818".
            convter = TypeDescriptor.GetConverter(typeof(Color));
            // C# runs every field initializer before this body, so groupMax is already 20 and
            // groupColors already holds its 20 entries even though both are declared further down.
            // A deserializer that later sets GroupMax does not rerun this loop.
            for (int index = 0; index < this.groupMax; index++)
            {
                string buf = this.convter.ConvertToString(this.groupColors[index]);
                this.workStringTable[index] = buf;
            }
        }
        #region 変数群
        /// <summary>
        /// These initial values are the defaults: XmlSerializer creates the object through the
        /// parameterless constructor and then assigns only the elements present in the file, so any
        /// missing element keeps the value given here.
        /// </summary>
        private int groupMax = 20;
        private int groupSettingMax = 20;
        private int groupLinkedMaterialMax = 50;
        private int displayMaterialMax = 100;
        private int materialMax = 1000;
        private int stackMaterialMax = 20;
        private int peoplesMax = 500;
        private string userConfigXmlFilename = "UserConfig.XML";
        private string groupXmlFilename = "Group.XML";
        private string materialXmlFilename = "Material.XML";
        private string peopleXmlFilename = "People.XML";
        private string outputStackFilename = "SendStackfile.XML";
        private string updateFilename = "MagicUpdate.XML";
        private string versionXmlFilename = "Version.XML";
        /// <summary>
        /// Stored as a double, so versions compare numerically and are written without trailing
        /// zeros; 1.00 is serialized as 1.
        /// </summary>
        private double xmlVersion = 1.00;
        /// <summary>
        /// A culture name in language-region form.
        /// </summary>
        private string language = "ja-JP";
        private string plugin = "plugin";
        private long diskFreeSpace = 500000000;
        /// <summary>
        /// Uses the same #AARRGGBB text form that the colour converter produces.
        /// </summary>
        private string defaultBackGroundColor = "#FF465077";
        private bool defaultDisplay = true;
        private int memopadMax = 6002;
        private int memopadImageMax = 10;
        private int memopadImageSizeMax = 800;
        private int rawDirectoryMax = 1000;
        private int minWindowSize = 250;
        private int imageViewerImageSizeMax = 800;
        private int imageViewerThumbnailImageSizeMax = 85;
        private int fileContainerWindowWidth = 200;
        private int fileContainerWindowHeight = 200;
        private int maxCacheImageSize = 1200;
        private int maxImageSize = 7000;
        private int rawDataThreshold = 1024;
        private double mdSsbookVersion = 2.00;
        /// <summary>
        /// Exactly 20 colours, matching the default groupMax and the string table; index n here
        /// pairs with index n of workStringTable.
        /// </summary>
        private Color[] groupColors = { Color.FromRgb(181,24,24), Color.FromRgb(193,102,22), Color.FromRgb(197,182,13), Color.FromRgb(129,153,44), Color.FromRgb(14,138,88),
            Color.FromRgb(1,126,143), Color.FromRgb(0,88,171), Color.FromRgb(17,12,180), Color.FromRgb(102,0,153), Color.FromRgb(143,2,131),
            Color.FromRgb(128,117,3), Color.FromRgb(76,92,20), Color.FromRgb(0,83,94), Color.FromRgb(230,23,23), Color.FromRgb(230,126,23),
            Color.FromRgb(0,184,122), Color.FromRgb(25,102,255), Color.FromRgb(128,64,255), Color.FromRgb(204,0,204), Color.FromRgb(230,23,126) };
        private long delaywritetime = 300;
        private int materialInfoTitleNameMaxLength = 253;
        #endregion

        /// <summary>
        /// グループ最大数
        /// </summary>
        [XmlElement("GroupMax")]
        public int GroupMax
        {
            get { return this.groupMax; }
            set { this.groupMax = value; }
        }

        /// <summary>
        /// 資料毎グループ表示設定最大数
        /// </summary>
        [XmlElement("GroupSettingMax")]
        public int GroupSettingMax
        {
            get { return this.groupSettingMax; }
            set { this.groupSettingMax = value; }
        }

        /// <summary>
        /// グループに属する資料最大数
        /// </summary>
        [XmlElement("GroupLinkedMaterialMax")]
        public int GroupLinkedMaterialMax
        {
            get { return this.groupLinkedMaterialMax; }
            set { this.groupLinkedMaterialMax = value; }
        }

        /// <summary>
        /// 最大表示資料数
        /// </summary>
        [XmlElement("DisplayMaterialMax")]
        public int DisplayMaterialMax
        {
            get { return this.displayMaterialMax; }
            set { this.displayMaterialMax = value; }
        }

        /// <summary>
        /// 資料最大数
        /// </summary>
        [XmlElement("MaterialMax")]
        public int MaterialMax
        {
            get { return this.materialMax; }
            set { this.materialMax = value; }
        }

        /// <summary>
        /// メモパッド（付箋）最大数
        /// </summary>
        [XmlElement("MemopadMax")]
        public int MemopadMax
        {
            get { return this.memopadMax; }
            set { this.memopadMax = value; }
        }

        /// <summary>
        /// 1つのメモパッド（付箋）に貼り付けられる画像最大数
        /// </summary>
        [XmlElement("MemopadImageMax")]
        public int MemopadImageMax
        {
            get { return this.memopadImageMax; }
            set { this.memopadImageMax = value; }
        }

        /// <summary>
        /// メモパッド（付箋）に貼り付けられる画像の最大サイズ
        /// </summary>
        [XmlElement("MemopadImageSizeMax")]
        public int MemopadImageSizeMax
        {
            get { return this.memopadImageSizeMax; }
            set { this.memopadImageSizeMax = value; }
        }

        /// <summary>
        /// RAWsに保持出来るディレクトリの最大数
        /// </summary>
        [XmlElement("RawsDirectoryMax")]
        public int RawsDirectoryMax
        {
            // The file tag is RawsDirectoryMax while the field is rawDirectoryMax; the XmlElement
            // names, not the C# names, must stay stable for existing files to load.
            get { return this.rawDirectoryMax; }
            set { this.rawDirectoryMax = value; }
        }

        /// <summary>
        /// イメージビューアで表示できる画像の最大サイズ
        /// </summary>
        [XmlElement("ImageViewerImageSizeMax")]
        public int ImageViewerImageSizeMax
        {
            get { return this.imageViewerImageSizeMax; }
            set { this.imageViewerImageSizeMax = value; }
        }

        /// <summary>
        /// イメージビューアに表示できるサムネイルの最大サイズ
        /// </summary>
        [XmlElement("ImageViewerThumbnailImageSizeMax")]
        public int ImageViewerThumbnailImageSizeMax
        {
            get { return this.imageViewerThumbnailImageSizeMax; }
            set { this.imageViewerThumbnailImageSizeMax = value; }
        }

        /// <summary>
        /// （資料の縦横長の）最小ウインドウサイズ
        /// </summary>
        [XmlElement("MinWindowSize")]
        public int MinWindowSize
        {
            get { return this.minWindowSize; }
            set { this.minWindowSize = value; }
        }
        /// <summary>
        /// スタック資料の一回の取込み最大数
        /// </summary>
        [XmlElement("StackMaterialMax")]
        public int StackMaterialMax
        {
            get { return this.stackMaterialMax; }
            set { this.stackMaterialMax = value; }
        }

        /// <summary>
        /// アドレス帳の最大人数
        /// </summary>
        [XmlElement("PeoplesMax")]
        public int PeoplesMax
        {
            get { return this.peoplesMax; }
            set { this.peoplesMax = value; }
        }

        /// <summary>
        /// ユーザ設定XMLファイル名
        /// </summary>
        [XmlElement("UserConfigXMLFilename")]
        public string UserConfigXMLFilename
        {
            get { return this.userConfigXmlFilename; }
            set { this.userConfigXmlFilename = value; }
        }

        /// <summary>
        /// グループXMLファイル名
        /// </summary>
        [XmlElement("GroupXMLFilename")]
        public string GroupXMLFilename
        {
            get { return this.groupXmlFilename; }
            set { this.groupXmlFilename = value; }
        }

        /// <summary>
        /// 資料XMLファイル名
        /// </summary>
        [XmlElement("MaterialXmlFilename")]
        public string MaterialXmlFilename
        {
            get { return this.materialXmlFilename; }
            set { this.materialXmlFilename = value; }
        }

        /// <summary>
        /// アドレス帳XMLファイル名
        /// </summary>
        [XmlElement("PeopleXmlFilename")]
        public string PeopleXmlFilename
        {
            get { return this.peopleXmlFilename; }
            set { this.peopleXmlFilename = value; }
        }
        /// <summary>
        /// スタック送信XMLファイル名
        /// </summary>
        [XmlElement("OutputStackFilename")]
        public string OutputStackFilename
        {
            get { return this.outputStackFilename; }
            set { this.outputStackFilename = value; }
        }

        /// <summary>
        /// マジック自動更新XMLファイル名
        /// </summary>
        [XmlElement("UpdateFilename")]
        public string UpdateFilename
        {
            get { return this.updateFilename; }
            set { this.updateFilename = value; }
        }

        /// <summary>
        /// バージョンXMLファイル名
        /// </summary>
        [XmlElement("VersionXmlFilename")]
        public string VersionXmlFilename
        {
            get { return this.versionXmlFilename; }
            set { this.versionXmlFilename = value; }
        }

        /// <summary>
        /// XMLファイルのバージョン
        /// </summary>
        [XmlElement("XmlVersion")]
        public double XmlVersion
        {
            get { return this.xmlVersion; }
            set { this.xmlVersion = value; }
        }

        /// <summary>
        /// 言語コード
        /// </summary>
        [XmlElement("Language")]
        public string Language
        {
            get { return this.language; }
            set { this.language = value; }
        }

        /// <summary>
        /// プラグインフォルダ
        /// </summary>
        [XmlElement("Plugin")]
        public string Plugin
        {
            get { return this.plugin; }
            set { this.plugin = value; }
        }
        /// <summary>
        /// ディスクの空き容量
        /// </summary>
        [XmlElement("DiskFreeSpace")]
        public long DiskFreeSpace
        {
            get { return this.diskFreeSpace; }
            set { this.diskFreeSpace = value; }
        }

        /// <summary>
        /// デフォルトのグループカラー
        /// </summary>
        [XmlElement("DefaultBackGroundColor")]
        public string DefaultBackGroundColor
        {
            get { return this.defaultBackGroundColor; }
            set { this.defaultBackGroundColor = value; }
        }

        /// <summary>
        /// グループ表示のデフォルトの値
        /// </summary>
        [XmlElement("DefaultDisplay")]
        public bool DefaultDisplay
        {
            get { return this.defaultDisplay; }
            set { this.defaultDisplay = value; }
        }
        /// <summary>
        /// グループカラー配列　
        /// </summary>
        [XmlIgnoreAttribute()]
        public Color[] GroupColors
        {
            // Marked XmlIgnore, so colours reach the file only through GroupColorsStr; assigning a
            // new array here does not refresh the strings that property returns.
            get { return this.groupColors; }
            set { this.groupColors = value; }
        }

        /// <summary>
        /// グループカラー配列 
        /// </summary>
        [XmlElement("GBackGroundColors")]
        public string[] GroupColorsStr
        {
            get
            {
                // Returns the live array, not a copy, so a caller writing into it changes what is
                // serialized but leaves groupColors as it was.
                return this.workStringTable;
            }
            set
            {
                var buf = new Color();
                buf = Color.FromRgb(0x00, 0x00, 0x00);

                // The black instance only serves to fetch the Color converter; its value is
                // overwritten on the first iteration.
                TypeConverter convert = TypeDescriptor.GetConverter(buf);

                // Stops at the smaller of GroupMax and the supplied length: with 5 strings only
                // indexes 0 to 4 change, and indexes 5 to 19 keep their earlier colours and
                // strings.
                for (int index = 0; index < this.groupMax && index < value.Length; index++)
                {
                    // Each entry is parsed before anything is stored at its index, so if a
                    // conversion throws, that index and later ones stay unchanged while earlier
                    // indexes are already updated.
                    buf = (Color)convert.ConvertFromString(value[index]);
                    this.workStringTable[index] = value[index];
                    this.groupColors[index] = buf;
                }

            }
        }

        /// <summary>
        /// タグ書き込み遅延時間
        /// </summary>
        [XmlElement("DelayWriteTime")]
        public long DelayWriteTime
        {
            get { return this.delaywritetime; }
            set { this.delaywritetime = value; }
        }

        /// <summary>
        /// 資料情報窓タイトル文字数
        /// </summary>
        [XmlElement("MaterialInfoTitleNameMaxLength")]
        public int MaterialInfoTitleNameMaxLength
        {
            get { return this.materialInfoTitleNameMaxLength; }
            set { this.materialInfoTitleNameMaxLength = value; }
        }

        /// <summary>
        /// ファイル収納窓幅
        /// </summary>
        [XmlElement("FileContainerWindowWidth")]
        public int FileContainerWindowWidth
        {
            get { return fileContainerWindowWidth; }
            set { this.fileContainerWindowWidth = value; }
        }

        /// <summary>
        /// ファイル収納窓高さ
        /// </summary>
        [XmlElement("FileContainerWindowHeight")]
        public int FileContainerWindowHeight
        {
            get { return fileContainerWindowHeight; }
            set { this.fileContainerWindowHeight = value; }
        }

        /// <summary>
        /// 画像キャッシュ最大サイズ：このサイズを超えた画像は表示できない
        /// </summary>
        [XmlElement("MaxCacheImageSize")]
        public int MaxCacheImageSize
        {
            get { return this.maxCacheImageSize; }
            set { this.maxCacheImageSize = value; }
        }

        /// <summary>
        /// 資料として取り込める最大の画像サイズ
        /// </summary>
        [XmlElement("MaxImageSize")]
        public int MaxImageSize
        {
            get { return this.maxImageSize; }
            set { this.maxImageSize = value; }
        }

        /// <summary>
        /// RAWデータバッファリング(ボタン押下毎ではなく、終了時にすべてのデータを
        /// 書き込まなければならないしきい値)
        /// </summary>
        [XmlElement("RawDataThreshold")]
        public int RawDataThreshold
        {
            get { return this.rawDataThreshold; }
            set { this.rawDataThreshold = value; }
        }

        /// <summary>
        /// MdSsbookファイルのバージョン
        /// </summary>
        [XmlElement("MdSsbookVersion")]
        public double MdSsbookVersion
        {
            get { return this.mdSsbookVersion; }
            set { this.mdSsbookVersion = value; }
        }

    }

    /// <summary>
    /// Plain data holder with no logic: a caller fills Message, ButtonKind and Show, and Result
    /// carries back which button was pressed.
    /// </summary>
    public class DialogEntity
    {
        //画面に表示するメッセージ
        public string Message { get; set; }

        //メッセージダイアログを表示するボタンの種類
        public DialogButtonEnum ButtonKind { get; set; }

        //メッセージをダイアログ表示で表示するかどうか
        public bool Show { get; set; }

        //ダイアログの押下結果
        public DialogButtonEnum Result { get; set; }
    }

    /// <summary>
    /// スタックファイル出力処理に必要な情報をまとめたクラスです
    /// </summary>
    public class ConfigurationInformationOfStackfileExport
    {
        /// <summary>
        /// Both callbacks start null and nothing in this class invokes them, so a consumer must
        /// check for null before calling either one with its ICommandExecutor.
        /// </summary>
        public Action<_selmeTro.Common.Wpf.Manager.ICommandExecutor> CreateStackfileMaterialAction = null;
        public Action<_selmeTro.Common.Wpf.Manager.ICommandExecutor> CreateXmlFileAction = null;
        /// <summary>
        /// Has no default and stays null until a caller assigns it.
        /// </summary>
        public string xmlPath;
    }
}
