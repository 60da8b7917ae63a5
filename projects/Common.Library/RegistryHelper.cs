/*
 * Static helpers for reading values under HKEY_LOCAL_MACHINE and for turning a packed integer
 * version into text and back into its major number. The readers return false instead of throwing
 * when the key or value is missing, leaving a default in the out parameter. CreateVersionString
 * builds a "V<major>.<minor>L<nn>" string whose major part GetMajorVersion can parse.
 */
using System;
using System.Globalization;
using System.Windows;
using Microsoft.Win32;

namespace Common.Library
{
    /// <summary>
    /// Common.Library.RegistryHelper :
    /// レジストリからキーを取得する
    /// </summary>
    public class RegistryHelper
    {
        /// <summary>
        /// 指定レジストリから指定キーの値を取得
        /// </summary>
        /// <param name="resultString">取得したStringの戻り値</param>
        /// <param name="KeyName">取得したいキー名</param>
        /// <returns>成否</returns>
        public static bool GetValueRegistryKey(out string resultString, string registryPath, string KeyName)
        {
            // Empty is the out value on every failure path, so callers can use it without a null
            // check.
            resultString = string.Empty;

            try
            {
                // OpenSubKey returns null when the path does not exist; the following GetValue
                // then throws NullReferenceException, which the catch turns into false.
                RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath);
                resultString = (string)myKey.GetValue(KeyName);

                // A missing value name yields null from GetValue; it is reset to empty before
                // reporting failure.
                if (resultString == null)
                {
                    resultString = string.Empty;
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (System.NullReferenceException e)
            {
                return false;
            }
        }

        /// <summary>
        /// 指定レジストリから指定キーの値を取得 (Integer)
        /// </summary>
        /// <param name="resultInt">取得したInt32の戻り値</param>
        /// <param name="KeyName">取得したいキー名</param>
        /// <returns>成否</returns>
        public static bool GetValueRegistryKey(out int resultInt, string registryPath, string KeyName)
        {
            // -1 is what the caller keeps when the key or value is missing.
            resultInt = -1;

            try
            {
                RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath);
                object tempObject = myKey.GetValue(KeyName);

                if (tempObject == null)
                {
                    return false;
                }

                // The unboxing cast expects a REG_DWORD value, which GetValue returns as an int.
                resultInt = (int)tempObject;

                return true;
            }
            catch (System.NullReferenceException e)
            {
                return false;
            }
        }

        /// <summary>
        /// 指定の文字列形式のバージョンを作成
        /// </summary>
        /// <param name="versionInt">int型のバージョン</param>
        /// <param name="resultString">文字列形式のバージョン</param>
        /// <returns>成否</returns>
        public static bool CreateVersionString(int versionInt, out string resultString)
        {
            resultString = string.Empty;

            try
            {
                // Eight hex digits split into two bytes and a 16-bit word: 0x01020005 gives
                // "01020005", so major "01" becomes 1, minor "02" becomes 2, and "0005" read as
                // hex becomes 5, giving "V1.2L05".
                string versionHex = versionInt.ToString("X8");
                string vMajorString = versionHex.Substring(0, 2);
                // The two high byte pairs are parsed as decimal text, not hex, and printed without
                // padding.
                int vMajor = int.Parse(vMajorString);
                vMajorString = vMajor.ToString("D1");

                string vMinorString = versionHex.Substring(2, 2);
                int vMinor = int.Parse(vMinorString);
                vMinorString = vMinor.ToString("D1");

                string lMajorString = versionHex.Substring(4, 4);
                int lMajor = int.Parse(lMajorString, NumberStyles.AllowHexSpecifier);
                // D2 pads to at least two digits, so 5 becomes 05 while 123 stays 123.
                lMajorString = lMajor.ToString("D2");

                resultString = "V" + vMajorString + "." + vMinorString + "L" + lMajorString;

                if (resultString == null)
                {
                    resultString = string.Empty;
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (System.NullReferenceException e)
            {
                return false;
            }
        }

        /// <summary>
        /// 指定の文字列形式のバージョンのメジャーバージョンを取得
        /// </summary>
        /// <param name="version">文字列形式のバージョン</param>
        /// <returns>取得失敗 -1を返す</returns>
        public static int GetMajorVersion(string version)
        {
            int resultInt = -1;
            try
            {
                // Takes the text between 'V' and the first '.'; for "V1.2L05" the indexes are 0
                // and 2, so Substring(1, 1) yields "1".
                int iSrtart = version.IndexOf('V');
                int iEnd = version.IndexOf('.');

                //メジャーバージョンでintしたの数値のみを抜き出す
                string majorVersion = version.Substring(iSrtart + 1, iEnd - 1);
                int convertVer;

                // Non-numeric text and out-of-range indexes both leave the -1 failure value.
                if (int.TryParse(majorVersion, out convertVer))
                {
                    resultInt = convertVer;
                }
            }
            catch (System.ArgumentOutOfRangeException e)
            {
            }
            return resultInt;
        }
    }
}
