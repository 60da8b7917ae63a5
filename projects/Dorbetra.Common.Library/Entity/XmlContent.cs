/*
 * Maps a content element: its type attribute and its inner text, bound to Text.
 */
using System.Xml.Serialization;

namespace Dorbetra.Common.Library.Entity
{
  #region Entity
  /// <summary>
  /// ファイルの時は、zipファイルの相対パス
  /// memoのテキスト本体
  /// </summary>
  public class XmlContent
  {
    [XmlAttribute("type")]
    public string Type { get; set; }

    [XmlText]
    public string Text { get; set; }
  }
  #endregion
}
