/*
 * Wraps a deserialized request root and reads its memo: the kind, the file path of a file memo,
 * and the list of contents. GetPath joins the first content's text to Dir and refuses any result
 * that resolves outside Dir. Unknown type strings and wrong calls throw a plain Exception, while a
 * memo with no content gives one empty text entry.
 */
using System;
using System.IO;
using Dorbetra.Common.Library.Entity;
using System.Collections.Generic;

namespace Dorbetra.Common.Library.Ios
{
  public class IosMemoLoader
  {
    public XmlRequestRoot Xml { get; private set; }

    public IosMemoLoader(XmlRequestRoot entity)
    {
      this.Xml = entity;
    }

    public string GetDir()
    {
      return this.Xml.Dir;
    }

    public string GetPath()
    {
      if (GetMemoType() != MemoTypes.File)
      {
        throw new Exception();
      }
      if (IsEmptyContent())
      {
        throw new Exception();
      }

      // Path.Combine keeps ".." segments and returns a rooted second part alone, so e.g. Dir
      // "C:\in" with "..\x.pdf" resolves to "C:\x.pdf" and is refused below.
      string path = Path.Combine(this.Xml.Dir, this.Xml.Memo.Content[0].Text);
      if (!IsInsideDir(this.Xml.Dir, path))
      {
        throw new InvalidXmlException("content path is outside of the directory.");
      }
      return path;
    }

    internal static bool IsInsideDir(string dir, string path)
    {
      // Empty dir means the current folder; the added separator keeps "C:\in2" from passing as
      // inside "C:\in", and case is ignored.
      string baseFull = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
      if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        baseFull += Path.DirectorySeparatorChar;
      }
      string full = Path.GetFullPath(path);
      return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
    }

    public List<RequestMemoContent> GetContents()
    {
      List<RequestMemoContent> contentList = new List<RequestMemoContent>();
      if (IsEmptyContent())
      {
        RequestMemoContent content = new RequestMemoContent()
        {
          ContentType = RequestMemoContent.ContentTypes.Text,
          ContentValue = "",
        };
        contentList.Add(content);
        return contentList;
      }

      foreach(XmlContent c in this.Xml.Memo.Content)
      {
        // A content with no text becomes an empty string; an unknown type throws from GetFileType
        // and aborts the whole list.
        RequestMemoContent content = new RequestMemoContent()
        {
          ContentType = GetFileType(c),
          ContentValue = c.Text != null ? c.Text : "",
        };
        contentList.Add(content);
      }

      return contentList;
    }

    private RequestMemoContent.ContentTypes GetFileType(XmlContent content)
    {
      switch(content.Type)
      {
        case "pdf":
          return RequestMemoContent.ContentTypes.Pdf;
        case "image":
          return RequestMemoContent.ContentTypes.Image;
        case "text":
          return RequestMemoContent.ContentTypes.Text;
      }

      // ERROR
      throw new Exception();
    }

    public MemoTypes GetMemoType()
    {
      switch(this.Xml.Memo.Type)
      {
        case "file":
          return MemoTypes.File;
        case "memo":
          return MemoTypes.Memo;
      }

      // ERROR
      throw new Exception();
    }

    private bool IsEmptyContent()
    {
      if (this.Xml.Memo.Content == null) { return true; }
      return false;
    }
  }
}
