/*
 * Maps the response root element with data format, device and memo list; a new instance already
 * carries the VALID_VERSION and VALID_PATCH constants.
 */
using System.Xml.Serialization;

namespace Dorbetra.Common.Library.Entity
{
  #region Entity
  [XmlRoot("root")]
  public class XmlResponseRoot
  {
    [XmlElement("dataformat")]
    public XmlDataFormat DataFormat { get; set; }

    [XmlElement("device")]
    public XmlDevice Device { get; set; }

    [XmlElement("memos")]
    public XmlMemoList Memos { get; set; }

    public XmlResponseRoot()
    {
      XmlDataFormat format = new XmlDataFormat();
      format.Version = XmlVersion.VALID_VERSION;
      format.Patch = XmlVersion.VALID_PATCH;
      this.DataFormat = format;
    }

    /// <summary>
    /// Same check as the request side: version must match exactly, patch may be equal or newer.
    /// </summary>
    public bool IsValidVersion()
    {
      if (this.DataFormat.Version != XmlVersion.VALID_VERSION || this.DataFormat.Patch < XmlVersion.VALID_PATCH)
      {
        return false;
      }
      return true;
    }
  }
  #endregion
}
