/*
 * Reads and writes Windows-style INI files through an in-memory cache of section to key to value.
 * The constructor fills that cache with the whole file, and GetKeys and GetValue answer from it.
 * SetValue rewrites the file line by line, replacing or inserting the key in the first matching
 * section (matched case-insensitively) while keeping comments and blank lines, then updates the
 * cache. SetValueOnMemory and DeleteKey change only the cache, and Save writes the whole cache
 * back as plain section and key lines. Cache lookups use the trimmed names exactly as given, with
 * case.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Common.Library.Utility
{
    /// <summary>
    /// Windows INIファイルを読み/書き/削するユーティリティクラス。
    /// </summary>
    public class WinIniFileUtility
    {
        /// <summary>
        /// When this is null, construction loads nothing and the read and write methods return null
        /// or do nothing.
        /// </summary>
        private string iniPath;
        /// <summary>
        /// Encoding.Default is the system ANSI code page when the one-argument constructor is used.
        /// </summary>
        private Encoding encoding;
        /// <summary>
        /// WinIniFileコンストラクタ
        /// </summary>
        public WinIniFileUtility(string iniPath)
            : this(iniPath, Encoding.Default)
        { }
        /// <summary>
        /// Keys are section names as read from the file; a repeated section header replaces the
        /// earlier section's dictionary, and a repeated key keeps its last value.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> hashsect = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// ファイルのエンコーディングを指定してインスタンスを生成するコンストラクタ
        /// </summary>
        /// <param name="iniPath">INIファイルのフルパス</param>
        /// <param name="encoding">INIファイルのエンコーディング</param>
        public WinIniFileUtility(string iniPath, Encoding encoding)
        {
            this.iniPath = iniPath;
            this.encoding = encoding;
            // Load reads the file once, so the cache shows the file as it was at construction;
            // reads after that never look at the file again.
            Load();
        }
        /// <summary>
        /// Matches the section name exactly, with case and untrimmed. It returns null for an
        /// unknown section and also for a section with no keys, never an empty array.
        /// </summary>
        public string[] GetKeys(string section)
        {
            if (hashsect == null)
                return null;
            if (string.IsNullOrEmpty(section))
                return null;
            List<string> lstkyes = new List<string>();
            foreach (string sec in hashsect.Keys)
            {
                if (sec.Equals(section))
                {
                    Dictionary<string, string> dickys = hashsect[sec];
                    // keyを追加
                    foreach (string key in dickys.Keys)
                    {
                        lstkyes.Add(key);
                    }
                    break;
                }
            }
            if (lstkyes.Count > 0)
                return lstkyes.ToArray();
            return null;
        }
        /// <summary>
        /// A file line " Size = 10 " under "[Main]" is returned for GetValue(" Main ", "Size"), but
        /// GetValue("main", "Size") gives null because the lookup is case-sensitive.
        /// </summary>
        public string GetValue(string section, string key)
        {
            if (iniPath == null) return null;
            if (section == null || key == null) return null;
            // Falls back to scanning the file only when no cache exists.
            if (hashsect == null)
                return Read(section, key);

            if (!hashsect.ContainsKey(section.Trim())) return null;
            Dictionary<string, string> params_ = hashsect[section.Trim()];
            if (params_ == null) return null;
            if (!params_.ContainsKey(key.Trim())) return null;
            return params_[key.Trim()];
        }
        private void Load()
        {
            // Passing two nulls puts Read into load mode, which fills hashsect instead of
            // searching.
            if (iniPath == null) return;
            Read(null, null);
        }
        /// <summary>
        /// INIファイルの指定したセクションの指定したキーの値を読み取ります。
        /// </summary>
        /// <param name="findSection">セクション名</param>
        /// <param name="findKey">キー名</param>
        /// <returns>指定したキーの値</returns>
        private string Read(string findSection, string findKey)
        {
            if (this.iniPath == null) return null;

            //見つかったパラメータの値を返す用
            string sFindKeyValue = null;
            // A section parsed from the file can never contain ']', so in load mode the "[]"
            // placeholder never matches and every pair is cached.
            string work = (findSection == null ? "[]" : findSection.Trim());
            string findKeyWork = (findKey == null ? "[]" : findKey.Trim());
            // An empty or whitespace-only section or key name finds nothing.
            if (work.Length == 0 || findKeyWork.Length == 0) return null;
            // mode is true for a full load.
            bool mode = (findSection == null || findKey == null);
            using (StreamReader sr = IOHelper.OpenStreamReader(this.iniPath, this.encoding))
            {
                string line = null;

                // iMode 1 is looking for a section header, 2 is inside a section reading key=value
                // lines, and 0 stops reading.
                int iMode = 1;
                string lineTmp = null;
                int iPos;
                string section = null;
                string sKey = null;
                string sValue = null;
                Dictionary<string, string> params_ = null;
                while (iMode != 0)
                {
                    //INIファイルを1行づつ読み込む。
                    line = sr.ReadLine();
                    if (line == null) break;
                    lineTmp = line.Trim();
                    //空白行、若しくは先頭が";"場合は読み飛ばす。
                    if (lineTmp.Length == 0 || lineTmp.StartsWith(";")) continue;

                    //次のセクション
                    if (iMode == 2 && lineTmp.StartsWith("[")) iMode = 1;
                    // Inside a section, a line starting with "[" switches back to header mode, so
                    // it is parsed as the next section.
                    switch (iMode)
                    {
                        case 1://セクション位置検出状態
                            iPos = lineTmp.IndexOf("]");
                            // While looking for a header, any other line, such as key=value before
                            // the first section, sets iMode to 0 and stops the scan. A file that
                            // starts with "a=1" therefore loads nothing.
                            if (!lineTmp.StartsWith("[") || iPos < 1)
                            {
                                iMode = 0;
                                continue;
                            }
                            // The name is the text between "[" and the first "]", trimmed; "[]"
                            // gives an empty name.
                            section = lineTmp.Substring(1, iPos - 1).Trim();
                            if (mode)
                            {
                                // Each header gets a new dictionary, so keys never carry over
                                // between sections.
                                params_ = new Dictionary<string, string>();
                                this.hashsect[section] = params_;
                            }
                            iMode = 2;
                            continue;
                        case 2:
                            break;
                        default:
                            continue;
                    }

                    //指定したキー名のval取得
                    iPos = lineTmp.IndexOf("=");
                    // Lines without "=" inside a section are skipped. The split is at the first
                    // "=", so "a = b=c" gives key "a" and value "b=c".
                    if (iPos >= 0)
                    {
                        sKey = lineTmp.Substring(0, iPos).Trim();
                        sValue = lineTmp.Substring(iPos + 1).Trim();
                        // Section and key are both compared case-insensitively; a match ends the
                        // scan with that value.
                        if (findKeyWork.ToUpper().Equals(sKey.ToUpper()) &&
                            work.ToUpper().Equals(section.ToUpper()))
                        {
                            sFindKeyValue = sValue;
                            iMode = 0;
                            continue;
                        }
                        else
                        {
                            // Only load mode stores pairs; a search uses no cache.
                            if (mode)
                                params_[sKey] = sValue;
                        }
                    }
                }
            }
            // null when the key or section was not found.
            return sFindKeyValue;
        }
        /// <summary>
        /// INIファイルの指定したセクションの指定したキーの値を書き込みます。
        /// </summary>
        /// <param name="section">セクション名を指定してください。</param>
        /// <param name="key">キー名を指定してください</param>
        /// <param name="value"></param>
        public void SetValue(string section, string key, string value)
        {
            // With no path this does nothing; an empty section throws, while a null key is allowed
            // and means "clear the section's keys".
            if (this.iniPath == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(section))
            {
                throw new System.ArgumentNullException();
            }

            string section2 = section.Trim();
            string key2 = (key != null ? key.Trim() : null);
            // A null value is written as an empty string, and any other value is trimmed.
            if (value == null)
            {
                value = "";
            }
            else
            {
                value = value.Trim();
            }

            //INTファイル内容の行単位格納用
            string line = null;
            //編集用内容格納用
            StringBuilder sbBuffer = null;
            //セクション内部位置検索用
            string sLineTmp = null;

            // Header text used when the section must be appended at the end of the file.
            StringBuilder sbKeyWork = new StringBuilder("[").Append(section2).Append(']');
            // Null when key is null; then no key line is written, and a missing section is not
            // added to the file.
            StringBuilder parameterSb = (key2 != null ? new StringBuilder(key2).Append('=') : null);

            // Every copied line is ended with Environment.NewLine, so the rewritten file uses the
            // platform's line endings throughout.
            string vbCrLf = Environment.NewLine;
            //******************************
            //ファイルが存在しない場合は新規作成
            if (!File.Exists(this.iniPath))
            {
                //新規データ作成
                using (IOHelper.CreateFile(new FileInfo(this.iniPath)))
                { }
            }
            //******************************
            //INTファイルを読み込む
            using (StreamReader sr = IOHelper.OpenStreamReader(this.iniPath, this.encoding))
            {
                string linet = null;
                // count_ is 0 only before the first line, which is when sbBuffer is created.
                int count_ = 0;
                while (true)
                {
                    linet = sr.ReadLine();
                    // Reaching the end without finding the section appends a new one. A file "[A]"
                    // / "x=1" with SetValue("B","y","2") ends as "[A]", "x=1", "[B]", "y=2". For
                    // an empty file the buffer is the header builder itself.
                    if (linet == null)
                    {
                        //対象パラメータ名が無い場合の処理
                        if (parameterSb == null)
                        {
                            break;
                        }
                        if (sbBuffer == null)
                        {
                            sbBuffer = sbKeyWork.Append(vbCrLf).Append(parameterSb).Append(value).Append(vbCrLf);
                        }
                        else
                        {
                            sbBuffer.Append(sbKeyWork).Append(vbCrLf).Append(parameterSb).Append(value).Append(vbCrLf);
                        }
                        break;
                    }
                    line = linet;
                    if (count_ == 0)
                    {
                        sbBuffer = new StringBuilder(line).Append(vbCrLf);
                    }
                    else
                    {
                        sbBuffer.Append(line).Append(vbCrLf);
                    }

                    sLineTmp = line.Trim();
                    int iPos = sLineTmp.IndexOf("]");
                    if (sLineTmp.StartsWith("[") && iPos >= 1)
                    {
                        //セクション指定部を検出
                        sLineTmp = line.Substring(1, iPos - 1).Trim();
                        // Only the first section whose name matches case-insensitively is edited;
                        // the rest of the file is copied unchanged.
                        if (section2.ToLower().Equals(sLineTmp.ToLower()))
                        {
                            //セクション内部を検出
                            while (true)
                            {
                                linet = sr.ReadLine();
                                // The section runs to the end of the file, so the new key is added
                                // as its last line.
                                if (linet == null)
                                {
                                    if (parameterSb == null)
                                        break;
                                    //セクション部分の処理
                                    sbBuffer.Append(parameterSb).Append(value).Append(vbCrLf);
                                    break;
                                }
                                line = linet;
                                sLineTmp = line.Trim();
                                //空白行、又は先頭が";"であった場合
                                if (sLineTmp.Length == 0 || sLineTmp.StartsWith(";"))
                                {
                                    sbBuffer.Append(line).Append(vbCrLf);
                                    continue;
                                }

                                // The next header was reached without a match, so the key line
                                // goes just before that header.
                                if (sLineTmp.StartsWith("["))
                                {
                                    if (parameterSb != null)
                                        sbBuffer.Append(parameterSb).Append(value).Append(vbCrLf);

                                    sbBuffer.Append(line).Append(vbCrLf);
                                    break;
                                }

                                //セクション内部での処理
                                iPos = sLineTmp.IndexOf("=");
                                // When key is null, lines containing "=" match neither branch and
                                // are left out, so that section's key lines are dropped from the
                                // file, matching the Clear of the cache below.
                                if (iPos < 0)
                                {
                                    sbBuffer.Append(line).Append(vbCrLf);
                                    continue;
                                }
                                else if (parameterSb != null)
                                {
                                    string sParammeterWork = sLineTmp.Substring(0, iPos).Trim();
                                    // The existing line is replaced by the trimmed key as passed
                                    // in, so its original spelling and spacing are lost.
                                    if (key != null && key2.ToLower().Equals(sParammeterWork.ToLower()))
                                    {
                                        sbBuffer.Append(parameterSb).Append(value).Append(vbCrLf);
                                        break;
                                    }
                                    else
                                    {
                                        sbBuffer.Append(line).Append(vbCrLf);
                                        continue;
                                    }
                                }
                            }//end of inner-while

                            //残りを取り込む
                            while ((line = sr.ReadLine()) != null)
                            {
                                // Everything after the edited section is copied unchanged.
                                sbBuffer.Append(line).Append(vbCrLf);
                            }
                            break;//先に抜ける
                        }
                    }
                    // Counts copied lines only outside the target section; its only effect is
                    // creating sbBuffer once.
                    count_++;
                }//end of while
            }
            //******************************
            //INIファイルを書きする
            if (sbBuffer != null)
            {
                //対象パラメータ情報更新
                this.WriteIniFile(sbBuffer.ToString());
            }

            //現在、保持している情報を更新
            if (this.hashsect != null)
            {
                // The cache gets the trimmed section name with its case, so a file section "Main"
                // updated through "main" gets a separate "main" entry in the cache.
                Dictionary<string, string> params_ = null;
                if (!this.hashsect.ContainsKey(section2) && params_ == null)
                {
                    params_ = new Dictionary<string, string>();
                    this.hashsect[section2] = params_;
                }
                params_ = this.hashsect[section2];
                if (key2 != null)
                    params_[key2] = value;
                else
                    params_.Clear();
            }
        }
        /// <summary>
        /// メモリー上のみで、Win iniファイルのパラメータを変更する。
        /// </summary>
        /// <param name="section">セクション</param>
        /// <param name="key">キー</param>
        /// <param name="value">値</param>
        public void SetValueOnMemory(string section, string key, string value)
        {

            // Changes only the cache and needs no path; Save must be called to write it out.
            if (string.IsNullOrEmpty(section))
            {
                throw new System.ArgumentNullException();
            }

            string section2 = section.Trim();
            string key2 = (key != null ? key.Trim() : null);
            if (value == null)
            {
                // A null value with a key deletes that key; with a null key it clears the whole
                // section further down.
                if (key2 != null)
                {
                    this.DeleteKey(section2, key2);
                    return;
                }
            }
            else
            {
                // Trimmed like SetValue, so cache and file hold the same text.
                value = value.Trim();
            }

            //現在、保持している情報を更新
            if (this.hashsect != null)
            {
                Dictionary<string, string> params_ = null;
                if (!this.hashsect.ContainsKey(section2) && params_ == null)
                {
                    params_ = new Dictionary<string, string>();
                    this.hashsect[section2] = params_;
                }
                // Creates the section when missing, then sets the key or empties the section.
                params_ = this.hashsect[section2];
                if (key2 != null)
                    params_[key2] = value;
                else
                    params_.Clear();
            }
        }
        /// <summary>
        /// Rewrites the whole file from the cache in the dictionary's enumeration order. Comments,
        /// blank lines and sections with no keys are not written, and an empty cache leaves the
        /// file untouched.
        /// </summary>
        public void Save()
        {
            if (iniPath == null) return;

            //******************************
            //INIファイルを書きする
            ICollection sectionsets = this.hashsect.Keys;
            if (sectionsets.Count > 0)
            {
                // The false argument is passed to IOHelper.OpenStreamWriter, where it selects
                // truncation rather than append.
                using (StreamWriter sw = IOHelper.OpenStreamWriter(iniPath, false, encoding))
                {
                    Dictionary<string, string> params_ = null;
                    foreach (string sections in sectionsets)
                    {
                        params_ = hashsect[sections];
                        if (params_.Count > 0)
                        {
                            sw.WriteLine(string.Format("[{0}]", sections));
                            foreach (string keys in params_.Keys)
                            {
                                sw.WriteLine(string.Format("{0}={1}", keys, params_[keys]));
                            }
                        }
                    }
                } // パラメータ情報更新
            }

        }
        /// <summary>
        /// Cache only; an unknown section or key is ignored.
        /// </summary>
        private void DeleteKey(string sec, string key)
        {
            if (this.hashsect != null)
            {
                Dictionary<string, string> params_ = null;
                if (this.hashsect.ContainsKey(sec))
                {
                    params_ = this.hashsect[sec];
                    params_.Remove(key);
                }
            }
        }
        /// <summary>
        /// INIファイルを書き出します
        /// </summary>
        /// <param name="fileBuffer">書き出す内容を格納したStringBuffer</param>
        private bool WriteIniFile(string fileBuffer)
        {
            // Replaces the whole file with the built text; SetValue does not use the returned
            // value.
            StreamWriter txtWriter = null;
            using (txtWriter = IOHelper.OpenStreamWriter(this.iniPath, false, this.encoding))
            {
                txtWriter.Write(fileBuffer);
                return true;
            }
        }


    }
}
