/*
 * Holds document-level PDF metadata: a page count plus creator, producer, author, title, subtitle
 * and keywords, each exposed as a plain read/write property with no validation.
 */
namespace TELDANEX.Raku2.Core.PdfLib
{
    public class Rk2PdfFileInfo
    {
        private int m_TotalPage = 0;
        /// <summary>
        /// The string fields start as empty strings rather than null, so a default-constructed
        /// instance can be read without null checks. Passing null through a setter or the full
        /// constructor replaces that.
        /// </summary>
        private string m_Creator = "";
        private string m_Producer = "";
        private string m_Author = "";
        private string m_Title = "";
        private string m_SubTitle = "";
        private string m_Keywords = "";

        #region フレンドリ プロパティ
        public int TotalPage
        {
            get { return m_TotalPage; }
            set { m_TotalPage = value; }
        }

        public string Creator
        {
            get { return m_Creator; }
            set { m_Creator = value; }
        }

        public string Producer
        {
            get { return m_Producer; }
            set { m_Producer = value; }
        }

        public string Author
        {
            get { return m_Author; }
            set { m_Author = value; }
        }

        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        public string SubTitle
        {
            get { return m_SubTitle; }
            set { m_SubTitle = value; }
        }

        public string Keywords
        {
            get { return m_Keywords; }
            set { m_Keywords = value; }
        }
        #endregion プロパティ

        #region コンストラクタ
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public Rk2PdfFileInfo()
        { }

        /// <summary>
        /// フルコンストラクタ
        /// </summary>
        public Rk2PdfFileInfo(int TotalPage, string Creator, string Producer, string Author,
            string Title, string SubTitle, string Keywords)
        {
            // Values are stored as given. TotalPage is not checked, so zero or negative counts are
            // kept.
            m_TotalPage = TotalPage;
            m_Creator = Creator;
            m_Producer = Producer;
            m_Author = Author;
            m_Title = Title;
            m_SubTitle = SubTitle;
            m_Keywords = Keywords;
        }
        #endregion コンストラクタ
    }
}
