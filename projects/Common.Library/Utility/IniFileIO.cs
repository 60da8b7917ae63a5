using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.IO;
using Common.Library;
using Common.Library.Setting;


namespace Common.Library.Utility
{
  /// <summary>
  /// ini ファイルを参照するクラス
  /// </summary>
  class IniFileIO
  {
    /// <summary>
    /// ini ファイル名
    /// </summary>
    private string fileName;

    /// <summary>
    /// DLLを使用してINIファイルを操作するUtility
    /// </summary>
    WinIniFileUtility iniFileUtil;

    /// <summary>
    /// 任意のセクションの任意のキー項目を参照する
    /// </summary>
    /// <param name="lpAppName">参照するセクション</param>
    /// <param name="lpKeyName">参照するキー名</param>
    /// <param name="lpDefault">nullを返した場合の文字列</param>
    /// <param name="lpReturnedString">参照した結果</param>
    /// <param name="nSize">出力する文字列の長さ</param>
    /// <param name="lpFileName">iniファイルのパス</param>
    /// <returns></returns>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern uint GetPrivateProfileString(
              string lpAppName,
              string lpKeyName,
              string lpDefault,
              StringBuilder lpReturnedString,
              uint nSize,
              string lpFileName);

    /// <summary>
    /// Writes go straight to the file through Win32 and leave iniFileUtil's cache untouched.
    /// GetValue on this instance keeps returning what was loaded at construction.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern bool WritePrivateProfileString(
              string section,
              string key,
              string newText,
              string filepath);


    /// <summary>
    /// コンストラクタ ANSI 設定で生成する
    /// </summary>
    /// <param name="fileName"></param>
    public IniFileIO(string fileName) : this(fileName, Encoding.Default) { }

    /// <summary>
    /// コンストラクタ 指定したエンコード設定で生成する
    /// </summary>
    /// <param name="fileName">対象のiniファイルパス</param>
    /// <param name="encoding">エンコード</param>
    public IniFileIO(string fileName,Encoding encoding)
    {
      this.fileName = fileName;
      // WinIniFileUtility reads the whole file once here. Later reads come from that snapshot.
      this.iniFileUtil = new WinIniFileUtility(fileName,encoding);
    }

    /// <summary>
    /// 任意のセクションの任意のキー項目を参照する
    /// </summary>
    /// <param name="section">セクション</param>
    /// <param name="key">キー</param>
    /// <param name="def">参照した内容がnullだった場合の文字列</param>
    /// <returns>iniファイルから読み込んだ結果</returns>
    public string GetValue(string section, string key, String def = "0") 
    {
      // 先にiniFileUtilでGetValueしてみる
      string keyValue = this.iniFileUtil.GetValue(section, key);

      //instanceが空の時はDefaultを設定
      if (String.IsNullOrEmpty(keyValue))
      {
        // A missing key and an empty value both give def ("0" unless a default is passed), so
        // callers cannot tell the two apart.
        keyValue = def;
      }

      return keyValue;
    }

    /// <summary>
    /// 任意のセクションの任意のキー項目に書き込む。
    /// </summary>
    /// <param name="section">セクション</param>
    /// <param name="key">キー</param>
    /// <param name="newText">書き込むテキスト</param>
    public void SetValue(string section, string key, string newText)
    {
      bool result = WritePrivateProfileString(section, key, newText, this.fileName);
      // The error code must be read right after the call, before any other API call can overwrite
      // it. That is why SetLastError is true on the import.
      int errorNo = Marshal.GetLastWin32Error();

      if (result)
      {
        return;
      }

      // DLLの異常終了を検知した場合
      // 一定時間待ってからリトライする
      for (int i = 0; i < ApplicationConfig.FA_RETRY_COUNT; ++i)
      {
        // After the first failure there are up to FA_RETRY_COUNT more tries, each preceded by a
        // sleep of FA_RETRY_INTERVAL milliseconds.
        Thread.Sleep(ApplicationConfig.FA_RETRY_INTERVAL);

        result = WritePrivateProfileString(section, key, newText, this.fileName);
        errorNo = Marshal.GetLastWin32Error();;
        if (result)
        {
          return;
        }
      }

      // The exception message is the last attempt's Win32 error number as text.
      throw new IOException(errorNo.ToString());
    }

    /// <summary>
    /// 指定したセクションのキー一覧を取得する
    /// </summary>
    /// <param name="section">セクション</param>
    /// <returns>キー一覧</returns>
    public string[] GetKeys(string section) 
    {
      // Returns null rather than an empty array for a missing section, or one with no keys.
      return this.iniFileUtil.GetKeys(section);
    }

  }
}
