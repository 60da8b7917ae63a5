/*
 * Maps the request root: data format, application, device and one memo; Dir has no XML attribute,
 * so XmlSerializer treats it as a Dir element.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Dorbetra.Common.Library.Entity
{
  #region Entity
  [XmlRoot("root")]
  public class XmlRequestRoot
  {
    [XmlElement("dataformat")]
    public XmlDataFormat DataFormat { get; set; }

    [XmlElement("application")]
    public XmlApplication Application { get; set; }

    [XmlElement("device")]
    public XmlDevice Device { get; set; }

    [XmlElement("memo")]
    public XmlMemo Memo { get; set; }

    public string Dir { get; set; }

    /// <summary>
    /// Accepts only an exact version and a patch at or above the minimum.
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
