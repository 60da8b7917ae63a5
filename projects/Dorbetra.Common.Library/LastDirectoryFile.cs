/*
 * Process-wide singleton keeping the last path recorded and whether it was a folder; SetDirectory
 * and SetFile each replace both, starting from an empty file path.
 */
namespace Dorbetra.Common.Library
{
  public class LastDirectoryFile
  {
    private static LastDirectoryFile myself = new LastDirectoryFile();

    private LastDirectoryFile()
    { }

    public static LastDirectoryFile Instance()
    {
      return LastDirectoryFile.myself;
    }

    private bool isDirectory = false;
    private string path = "";

    public string LastPath()
    {
      return this.path;
    }

    public bool IsDirectory
    {
      get
      {
        return this.isDirectory;
      }
    }

    /// <summary>
    /// Just the negation, so it is true before any path is set.
    /// </summary>
    public bool IsFile
    {
      get
      {
        return !this.isDirectory;
      }
    }

    public void SetDirectory(string dir)
    {
      this.isDirectory = true;
      this.path = dir;
    }

    public void SetFile(string filepath)
    {
      this.isDirectory = false;
      this.path = filepath;
    }
  }
}
