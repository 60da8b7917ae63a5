/*
 * Three distinct import sources; the five later names are aliases mapping onto File or Pdf.
 */
namespace Common.Library
{
    public enum ImportSourceTypeEnum
    {
        File = 0,
        Material = 1,
        Pdf = 2,
        FileImport = File,
        FromFilesByDD = File,
        PictureFile = File,
        ExtractPage = Pdf,
        FromAttached = Pdf,
    }
}
