/*
 * Maps the memos wrapper, whose repeated memo children fill the Memo array.
 */
using System.Xml.Serialization;

namespace Dorbetra.Common.Library.Entity
{
  #region Entity
  public class XmlMemoList
  {
    [XmlElement("memo")]
    public XmlResponseMemo[] Memo { get; set; }
  }
  #endregion
}
