// Stand-in for Rk2Util of the maker's TELDANEX.Raku2.Mobile.Utility (not in this repository):
// only the members Rk2MSmart calls. The ini readers parse the file in managed code (kernel32's
// GetPrivateProfile* rules: sections and keys without case, first match wins, quotes stripped).
using System;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace TELDANEX.Raku2.Mobile.Utility.common
{
    public static class Rk2Util
    {
        private static readonly object logLock = new object();
        private static string logFile;

        public static void startLog()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TELDANEX", "Raku2Smart", "Log");
            Directory.CreateDirectory(dir);
            logFile = Path.Combine(dir, Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log");
        }

        public static void writeInformationLog(string title, string message) { write("INFO", title, message); }
        public static void writeTraceLog(string title, string message) { write("TRACE", title, message); }
        public static void writeWarningLog(string title, string message) { write("WARN", title, message); }
        public static void writeErrorLog(string title, string message) { write("ERROR", title, message); }

        private static void write(string level, string title, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}", DateTime.Now, level, title, message);
            if (level == "ERROR" || level == "WARN")
            {
                Console.Error.WriteLine(line);
            }
            if (logFile == null)
            {
                return;
            }
            lock (logLock)
            {
                try { File.AppendAllText(logFile, line + Environment.NewLine, Encoding.UTF8); }
                catch (IOException) { }
            }
        }

        // The user's UI language, e.g. "ja" or "en".
        public static string getLocale()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        public static void setUICulture(string locale)
        {
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(locale);
            }
            catch (CultureNotFoundException)
            {
                writeWarningLog("setUICulture", "unknown locale " + locale);
            }
        }

        public static bool IsGuestAccount()
        {
            return WindowsIdentity.GetCurrent().IsGuest;
        }

        public static uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName)
        {
            string value = readValue(lpAppName, lpKeyName, lpFileName) ?? lpDefault ?? string.Empty;
            if (nSize == 0)
            {
                return 0;
            }
            if (value.Length > nSize - 1)
            {
                value = value.Substring(0, (int)nSize - 1);
            }
            lpReturnedString.Clear().Append(value);
            return (uint)value.Length;
        }

        public static uint GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault, string lpFileName)
        {
            string value = readValue(lpAppName, lpKeyName, lpFileName);
            if (value == null)
            {
                return (uint)nDefault;
            }
            // leading decimal digits; a negative or non-numeric value gives 0
            uint number = 0;
            for (int i = 0; i < value.Length && char.IsDigit(value[i]); i++)
            {
                number = unchecked(number * 10 + (uint)(value[i] - '0'));
            }
            return number;
        }

        // The value of key in section, or null when the file, section or key is not there.
        private static string readValue(string section, string key, string fileName)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(fileName))
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                {
                    int end = line.IndexOf(']');
                    inSection = end > 0 && string.Equals(line.Substring(1, end - 1).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (!inSection || line.StartsWith(";") || eq <= 0
                    || !string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string value = line.Substring(eq + 1).Trim();
                if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                {
                    value = value.Substring(1, value.Length - 2);
                }
                return value;
            }
            return null;
        }
    }
}
