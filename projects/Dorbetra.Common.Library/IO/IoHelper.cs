/*
 * File-system helpers for unique temporary files and folders, RTF loading into a FlowDocument, and
 * copying with retries. Each name generator loops until its path does not exist, and most methods
 * record the path they made or opened in the LastDirectoryFile singleton. The file-name generators
 * create nothing, so a name stays unique only once the caller writes the file.
 */
using System;
using System.IO;
using System.Windows.Documents;
using System.Windows;
using Dorbetra.Common.Library;

namespace Dorbetra.Common.Library.IO
{
  public class IOHelper
  {
    /// <param name="dir">フルパスでディレクトリを指定する。</param>
    public static string CreateTempFileName(string dir, string extension=null)
    {
      string tmpPath = null;
      bool isExist = false;

      // Retries random names in dir, extension applied, until one is free, waiting 10 ms after a
      // clash.
      while(!isExist)
      {
        tmpPath = Path.Combine(dir, Path.GetRandomFileName());

        // 拡張子を変更
        if (extension != null)
        {
          tmpPath = Path.ChangeExtension(tmpPath, extension);
        }


        if (File.Exists(tmpPath))
        { 
          // 同じファイル名が有ったので作りなおしになった
          System.Threading.Thread.Sleep(10);
        }
        else
        {
          isExist = true;
        }
      }

      return tmpPath;
    }


    /// <summary>
    /// Names the folder by the current time in hex, joining an optional prefix and suffix with
    /// dots, e.g. p.&lt;hex&gt;.s.
    /// </summary>
    public static string CreateTempDir(string prefix=null, string suffix= null)
    {
      string systemTemp = System.IO.Path.GetTempPath();
      bool isExist = false;
      while (!isExist)
      {
        string parent = System.IO.Path.Combine(systemTemp, "ExampleVendor", "MagicDesktop");

        // ToBinary packs ticks and kind into one long, so the retry after 10 ms gets a new name.
        string dirname = Convert.ToString(DateTime.Now.ToBinary(), 16);

        if (prefix != null)
        {
          dirname = prefix + "." + dirname;
        }
        if (suffix != null)
        {
          dirname = dirname + "." + suffix;
        }

        string tmpDir = System.IO.Path.Combine(parent, dirname);

        if (System.IO.Directory.Exists(tmpDir))
        {
          System.Threading.Thread.Sleep(10);
        }
        else
        {
          // 最後に作成したディレクトリを覚える
          LastDirectoryFile.Instance().SetDirectory(tmpDir);

          // CreateDirectory also creates missing parent folders.
          System.IO.Directory.CreateDirectory(tmpDir);
          // systemTemp now holds the result, so the new folder's path is returned, not the temp
          // root.
          systemTemp = tmpDir;
          isExist = true;
        }
      }

      return systemTemp;
    }

    /// <summary>
    /// Office互換形式で保存されたテキストファイルからFlowDocumentを作る
    /// </summary>
    public static FlowDocument GetFlowDocumentFromFile(string file)
    {
      // A TextRange spanning the empty document loads the RTF stream into it; a missing file or
      // non-RTF content throws.
      FlowDocument flowDocument = new FlowDocument();
      TextRange textRange = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
      LastDirectoryFile.Instance().SetFile(file);
      using(System.IO.FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Open))
      {
        textRange.Load(fs, System.Windows.DataFormats.Rtf);
        fs.Close();
      }
      return flowDocument;
    }


    /// <summary>
    /// 指定したディレクトリに新ファイル名で作成する
    /// extensionに"jpg"等を入れるとそのファイルを作れる
    /// </summary>
    public static System.IO.FileInfo CreateUniqueFileName(string basepath, string extension)
    {
      string filename;
      string filepath;
      System.IO.FileInfo fileInfo;
      // Records every candidate, even a clashing one; a null or empty extension keeps the random
      // one.
      do
      {
        filename = System.IO.Path.GetRandomFileName();

        // 拡張子を変更
        if (!string.IsNullOrEmpty(extension))
        {
          filename = Path.ChangeExtension(filename, extension);
        }

        filepath = System.IO.Path.Combine(basepath, filename);
        LastDirectoryFile.Instance().SetFile(filepath);
        fileInfo = new System.IO.FileInfo(filepath);
      }
      while (fileInfo.Exists); // 重複したファイル名の場合は何度でもやり直す
      return fileInfo;
    }

    /// <summary>
    /// 一意となる名前をつけて返す。
    /// ファイル名は時間を文字列にして、そこに拡張子とフルパスをくっつける。
    /// 重複しないように、最初に作った時間に+1msした文字列を作ってキリよく作る。
    /// </summary>
    public static System.IO.FileInfo CreateUniqueFileNameFromTime(string basepath, string extension)
    {
      while (true)
      {
        // A 17-digit millisecond timestamp; extension is appended as given, so it needs its dot,
        // e.g. ".jpg".
        string filename = System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
        if (!String.IsNullOrEmpty(extension))
        {
          filename = filename + extension;
        }

        string filepath = System.IO.Path.Combine(basepath, filename);
        LastDirectoryFile.Instance().SetFile(filepath);
        System.IO.FileInfo fileInfo = new System.IO.FileInfo(filepath);
        if (!fileInfo.Exists)
        {
          return fileInfo;
        }
        System.Threading.Thread.Sleep(1);
      }
    }

    /// <summary>
    /// ファイルコピー
    /// </summary>
    /// <param name="srcfilepath">コピー元ファイルパス</param>
    /// <param name="tgtfilepath">コピー先ファイルパス</param>
    /// <param name="overwrite">上書き許可</param>
    public static void CopyFile(string srcfilepath, string tgtfilepath, bool overwrite)
    {
      // Four tries at most: UnauthorizedAccessException or IOException, including a missing
      // source, waits one second and retries, and the fourth is rethrown; other exceptions escape
      // at once.
      for (int retry = 0; retry <= 3; retry++)
      {
        Exception exception = null;

        try
        {
          System.IO.File.Copy(srcfilepath, tgtfilepath, overwrite);
          // finally still runs after break with exception null, so success exits without waiting.
          break;
        }
        catch (System.UnauthorizedAccessException e)
        {
          exception = e;
        }
        catch (System.IO.IOException e)
        {
          exception = e;
        }
        finally
        {
          if (exception != null)
          {
            if (retry == 3)
            {
              throw exception;
            }
            else
            {
              System.Threading.Thread.Sleep(1 * 1000);
            }
          }
        }
      }
    }
  }
}
