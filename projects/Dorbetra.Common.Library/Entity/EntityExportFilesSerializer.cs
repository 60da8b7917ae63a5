/*
 * Writes an XmlExportFiles object to a file as XML and reads one back, using XmlSerializer over a
 * FileStream.
 */
using System.IO;
using System.Xml.Serialization;

namespace Dorbetra.Common.Library.Entity
{
  public class EntityExportFilesSerializer
  {
    /// <summary>
    /// Creates or truncates the file; any I/O or serialization failure throws, so true is the only
    /// value returned.
    /// </summary>
    public bool Serialize(XmlExportFiles entity, string filepath)
    {
      using(FileStream fs = File.Open(filepath, FileMode.Create))
      {
        XmlSerializer xs = new XmlSerializer(typeof(XmlExportFiles));
        xs.Serialize(fs, entity);
        fs.Close();
      }
      return true;
    }

    public bool Deserialize(out XmlExportFiles entity, string filepath)
    {
      entity = new XmlExportFiles();
      XmlSerializer xs = new XmlSerializer(typeof(XmlExportFiles));
      using(FileStream fs = File.Open(filepath, FileMode.Open))
      {
        entity = xs.Deserialize(fs) as XmlExportFiles;
        fs.Close();
      }
      return true;
    }
  }
}
