/*
 * Builds a response for a device: its id plus a success or failed result per memo id, written as
 * XML and then zipped. Serialize maps Memos into an XmlResponseRoot, records each path it writes
 * in LastDirectoryFile, and returns the zip path. RequestMemoContent and ResponseMemoContent are
 * the plain records that the loader hands out and this writer takes in.
 */
using Dorbetra.Common.Library.Entity;
using TELDANEX.Raku2.ConvertData;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;


namespace Dorbetra.Common.Library.Ios
{
  public class ResponseIosMemo
  {
    private List<ResponseMemoContent> memos = new List<ResponseMemoContent>();

    public string DeviceId { get; set; }
    public List<ResponseMemoContent> Memos
    {
      get { return this.memos; }
      set { this.memos = value; }
    }

    public string Serialize(string path)
    {
      XmlResponseRoot entity = CreateEntity();
      // 保存先のディレクトリを覚える
      LastDirectoryFile.Instance().SetFile(path);

      // FileMode.Create overwrites any earlier file at path.
      using(FileStream fs = File.Open(path, FileMode.Create))
      {
        XmlSerializer xs = new XmlSerializer(typeof(XmlResponseRoot));
        xs.Serialize(fs, entity);
        fs.Close();
      }

      // zip化
      {
        List<string> srclist = new List<string>();
        srclist.Add(path);

        // The zip reuses the XML name, e.g. C:\r\out.xml gives C:\r\out.zip, the path Serialize
        // returns.
        string zippath = Path.ChangeExtension(path, "zip");
        LastDirectoryFile.Instance().SetFile(zippath);
        DotNetZip.Zip(null, srclist, zippath, null, null);
        return zippath;
      }
    }

    private XmlResponseRoot CreateEntity()
    {
      XmlResponseRoot entity = new XmlResponseRoot();

      entity.Device = new XmlDevice();
      entity.Device.Id = this.DeviceId;

      List<XmlResponseMemo> xmlMemos = new List<XmlResponseMemo>();

      // 処理結果を書く
      foreach(ResponseMemoContent item in Memos)
      {
        XmlResponseMemo xmlitem = new XmlResponseMemo();
        xmlitem.Id = item.MemoId;
        // Results other than Success and Failed map to null, and XmlSerializer then omits the
        // result attribute.
        xmlitem.Result = this.GetResultString(item.Result);

        xmlMemos.Add(xmlitem);
      }
      // The memo list is set even when Memos is empty, so a memos element is always written.
      entity.Memos = new XmlMemoList();
      entity.Memos.Memo = xmlMemos.ToArray();

      return entity;
    }

    private string GetActionString(ResponseMemoContent.ActionTypes action)
    {
      switch(action)
      {
        case ResponseMemoContent.ActionTypes.Delete:
          return "delete";
        case ResponseMemoContent.ActionTypes.Nothing:
          return "nothing";
      }
      // ERROR
      return null;
    }

    private string GetResultString(ResponseMemoContent.ResultTypes result)
    {
      switch(result)
      {
        case ResponseMemoContent.ResultTypes.Success:
          return "success";
        case ResponseMemoContent.ResultTypes.Failed:
          return "failed";
      }
      // ERROR
      return null;
    }
  }

  public class RequestMemoContent
  {
    /// <summary>
    /// These match the "pdf", "image" and "text" content types that IosMemoLoader reads.
    /// </summary>
    public enum ContentTypes { Pdf, Image, Text };
    public ContentTypes ContentType { get; set; }

    /// <summary>
    /// contentがテキストの時は、そのテキストをContentValueに入れる。
    /// </summary>
    public string ContentValue { get; set; }
  }

  public class ResponseMemoContent
  {
    public string MemoId { get; set; }

    /// <summary>
    /// INTERNAL_SERVER_ERROR has Failed's value, so it is written as "failed".
    /// </summary>
    public enum ResultTypes { Success, Failed, INTERNAL_SERVER_ERROR = Failed };
    public ResultTypes Result { get; set; }

    public enum ActionTypes { Delete, Nothing };
  }
}
