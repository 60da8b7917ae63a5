/*
 * Maps the device element, carrying only its id attribute.
 */
using System.Xml.Serialization;

namespace Dorbetra.Common.Library.Entity
{
  #region Entity
  public class XmlDevice
  {
    [XmlAttribute("id")]
    public string Id { get; set; }
  }
  #endregion
}
