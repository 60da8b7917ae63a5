/*
 * Reads single string values from one INI file through the Win32 GetPrivateProfileString call; the
 * file path is fixed at construction and the class keeps no values of its own between calls.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace ScanToDesktop
{
    class IniFileIO
    {
        /// <summary>
        /// Buffer size in characters for one value; longer values are cut to fit, leaving room for
        /// the terminating null.
        /// </summary>
        private static readonly int PARAMETER_MAX_VALUE = 1024;

        private string fileName;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(
          string lpAppName,
          string lpKeyName,
          string lpDefault,
          StringBuilder lpReturnedString,
          uint nSize,
          string lpFileName);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fileName">INIファイル名</param>
        public IniFileIO(string fileName)
        {
            this.fileName = fileName;
        }

        
        /// <summary>
        /// INIファイルから値を取得する
        /// </summary>
        /// <param name="section">セクション名</param>
        /// <param name="key">キー名</param>
        /// <param name="def">KEYが無い時の戻り値　※　省略時は必須入力チェック用"0"</param>
        public string GetValue(string section, string key, string def = "0")
        {
            StringBuilder sb = new StringBuilder(IniFileIO.PARAMETER_MAX_VALUE);
            // The returned character count is ignored; when the section, key or file is missing
            // the API copies def instead, so an omitted def yields "0".
            GetPrivateProfileString(section, key, def, sb, (uint)sb.Capacity, this.fileName);
            return sb.ToString();
        }
    }
}
