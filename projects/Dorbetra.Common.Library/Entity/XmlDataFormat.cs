/*
 * Maps the dataformat element, whose version and patch attributes are parsed as integers.
 */
using System.Xml.Serialization;

namespace Dorbetra.Common.Library.Entity
{
  #region Entity
  public class XmlDataFormat
  {
    [XmlAttribute("version")]
    public int Version { get; set; }

    [XmlAttribute("patch")]
    public int Patch { get; set; }
  }
  #endregion
}
