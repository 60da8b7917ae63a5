/*
 * Maps a root element to one files element that lists path strings as repeated path elements. The
 * constructor creates Files but leaves Paths null.
 */
using System.Xml.Serialization;

namespace Dorbetra.Common.Library.Entity
{
  #region Entity
  /// <summary>
  /// エクスポートしたファイルの一覧 (OutputFiles.xml)
  /// </summary>
  [XmlRoot("root")]
  public class XmlExportFiles
  {
    [XmlElement("files")]
    public XmlExportFileList Files { get; set; }

    public XmlExportFiles()
    {
      this.Files = new XmlExportFileList();
    }
  }

  public class XmlExportFileList
  {
    [XmlElement("path")]
    public string[] Paths { get; set; }
  }
  #endregion
}
