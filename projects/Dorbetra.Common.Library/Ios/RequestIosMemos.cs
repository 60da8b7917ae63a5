/*
 * Unpacks a received archive into a folder beside it and reads every XML file found there as one
 * request. Each request is wrapped in a memo that can later be written out as files. The device id
 * is taken from the first request that carries one. ToFiles on the collection runs each memo in
 * turn, and each memo catches its own exceptions, so one bad memo does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Dorbetra.Common.Library.Entity;
using TELDANEX.Raku2.ConvertData;

namespace Dorbetra.Common.Library.Ios
{
  /// <summary>
  /// iOSから受信したメモ一式 (rk_memoData.zip)
  /// zip を展開し、中の要求XML (XmlRequestRoot) 1つを1メモとして読む
  /// </summary>
  public class RequestIosMemos
  {
    private List<RequestIosMemo> memos = new List<RequestIosMemo>();

    public string DeviceId { get; private set; }

    public List<RequestIosMemo> Memos
    {
      get { return this.memos; }
    }

    /// <param name="zipPath">受信した zip ファイル</param>
    public RequestIosMemos(string zipPath)
    {
      // The folder is the archive path without its extension, e.g. in\data.zip unpacks to in\data.
      string dir = Path.Combine(Path.GetDirectoryName(zipPath), Path.GetFileNameWithoutExtension(zipPath));
      DotNetZip.Unzip(zipPath, dir, null, null);

      XmlSerializer xs = new XmlSerializer(typeof(XmlRequestRoot));
      // An ordinal sort of full paths, subfolders included, fixes the memo order regardless of
      // enumeration order and culture.
      foreach (string xml in Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
      {
        XmlRequestRoot entity;
        using (FileStream fs = File.OpenRead(xml))
        {
          entity = (XmlRequestRoot)xs.Deserialize(fs);
        }
        entity.Dir = Path.GetDirectoryName(xml);
        // Later requests never replace the id, and it stays null if no request has a Device
        // element.
        if (this.DeviceId == null && entity.Device != null)
        {
          this.DeviceId = entity.Device.Id;
        }
        this.memos.Add(new RequestIosMemo(new IosMemoLoader(entity)));
      }
    }

    /// <summary>
    /// 各メモをファイルにして指定フォルダに置く。失敗したメモは Result が Failed になり、例外を LastException に持つ
    /// </summary>
    public void ToFiles(string dir)
    {
      foreach (RequestIosMemo memo in this.memos)
      {
        memo.ToFiles(dir);
      }
    }
  }

  /// <summary>
  /// iOSから受信したメモ1件
  /// </summary>
  public class RequestIosMemo
  {
    private readonly IosMemoLoader loader;

    public RequestIosMemo(IosMemoLoader loader)
    {
      this.loader = loader;
      this.MemoId = loader.Xml.Memo != null ? loader.Xml.Memo.Id : null;
      // Every memo starts as Success, and only a failing ToFiles sets Failed.
      this.Result = ResponseMemoContent.ResultTypes.Success;
    }

    public string MemoId { get; private set; }

    public ResponseMemoContent.ResultTypes Result { get; set; }

    public Exception LastException { get; private set; }

    public bool HasException
    {
      get { return this.LastException != null; }
    }

    internal void ToFiles(string dir)
    {
      try
      {
        if (!this.loader.Xml.IsValidVersion())
        {
          throw new InvalidXmlException("unsupported data format version.");
        }
        // A file-type memo is a single file copied as is, and its content entries are not read.
        if (this.loader.GetMemoType() == MemoTypes.File)
        {
          string src = this.loader.GetPath();
          CopyInto(src, dir);
          return;
        }
        // メモ：テキストは1つのテキストファイルにまとめ、pdf/画像はファイルとして置く
        StringBuilder text = new StringBuilder();
        // Null Content counts as empty. Text entries are joined one per line in document order,
        // and every other entry is a file name relative to the loader folder.
        foreach (XmlContent content in this.loader.Xml.Memo.Content ?? new XmlContent[0])
        {
          if (content.Type == "text")
          {
            text.AppendLine(content.Text);
            continue;
          }
          string src = Path.Combine(this.loader.GetDir(), content.Text ?? "");
          if (!IosMemoLoader.IsInsideDir(this.loader.GetDir(), src))
          {
            throw new InvalidXmlException("content path is outside of the directory.");
          }
          CopyInto(src, dir);
        }
        // Files copied before a later failure stay in dir. The text file is written only when some
        // text was gathered and nothing failed.
        if (text.Length > 0)
        {
          File.WriteAllText(IO.IOHelper.CreateUniqueFileName(dir, ".txt").FullName, text.ToString(), Encoding.UTF8);
        }
      }
      catch (Exception e)
      {
        this.Result = ResponseMemoContent.ResultTypes.Failed;
        this.LastException = e;
      }
    }

    /// <summary>元のファイル名で置く (同名があれば一意な名前)</summary>
    private static void CopyInto(string src, string dir)
    {
      // For example, when dir already holds a.pdf, the copy gets a unique name with the .pdf
      // extension instead of its own name.
      string dst = Path.Combine(dir, Path.GetFileName(src));
      if (File.Exists(dst))
      {
        dst = IO.IOHelper.CreateUniqueFileName(dir, Path.GetExtension(src)).FullName;
      }
      File.Copy(src, dst);
    }
  }

  /// <summary>
  /// iOSとやり取りするメモの生成
  /// </summary>
  public class MemoFactory
  {
    public ResponseIosMemo CreateResponseIosMemo()
    {
      return new ResponseIosMemo();
    }
  }
}
