/*
 * Maps the application element, with id and version read as string attributes.
 */
using System.Xml.Serialization;

namespace Dorbetra.Common.Library.Entity
{
  #region Entity
  public class XmlApplication
  {
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("version")]
    public string Version { get; set; }
  }
  #endregion
}
