/*
 * Maps a memo element with type and id attributes; every content child element, repeated without a
 * wrapper, goes into the Content array.
 */
using System.Xml.Serialization;

namespace Dorbetra.Common.Library.Entity
{
  #region Entity
  /// <summary>
  /// typeがfileの時は、contentは１個
  /// typeがmemoの時はcontentが複数ある
  /// </summary>
  public class XmlMemo
  {
    [XmlAttribute("type")]
    public string Type { get; set; }

    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlElement("content")]
    public XmlContent[] Content { get; set; }
  }
  #endregion
}
