/*
 * Maps one memo entry of a response: its id and a result string.
 */
using System.Xml.Serialization;

namespace Dorbetra.Common.Library.Entity
{
  #region Entity
  public class XmlResponseMemo
  {
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("result")]
    public string Result { get; set; }
  }
  #endregion
}
