namespace _selmeTro.Common.Wpf.Utility
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// 文字列のユーティリティ
    /// </summary>
    public static class StringUtility
    {
        /// <summary>
        /// 文字列を UTF-8 のストリームにする（XamlReader.Load 用）
        /// </summary>
        public static MemoryStream ConvertString2Stream(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }
    }
}
