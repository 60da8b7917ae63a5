/*
 * Turns a PDF or JPEG file into JPEG files in a save folder and returns their paths. A PDF is
 * opened with Rk2PdfEdit and either every page or one chosen page is exported, each to a fresh
 * timestamp-named .jpg, while a JPEG is copied under such a name. PDF library errors are
 * translated into this file's exception types or standard .NET ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.IO;
using Dorbetra.Common.Library.IO;

using TELDANEX.Raku2.Core.PdfLib;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;


namespace Dorbetra.Common.Library
{
  public class JpgMaker
  {
    /// <summary>
    /// Pdfから任意ページのJPGファイルを作成する。
    /// </summary>
    /// <param name="pageNumber">JPGを作成したいpageの番号を指定する。</param>
    /// <returns>作成したファイルのパス。</returns>
    public static List<string> MakeJpg(string filePath, string saveFolder, int pageNumber = -1)
    {
      List<string> jpgFiles = new List<string>();
      // The extension is lowercased, so "A.PDF" and "b.Jpeg" pass; any other, or none, throws
      // JpgMakerUnSupportFileException.
      switch(Path.GetExtension(filePath).ToLower())
      {
        case ".pdf":
          jpgFiles.AddRange(CreateJpgFromPdf(filePath, saveFolder, pageNumber));
          break;
        case ".jpg":
        case ".jpeg":
          jpgFiles.Add(JpgMaker.CopyJpeg(filePath, saveFolder));
          break;
        default:
          throw new JpgMakerUnSupportFileException("サポートされない拡張子です。");
      }
      return jpgFiles;
    }

    /// <summary>
    /// JPG画像を指定したフォルダにコピーし、ファイル名を返す
    /// </summary>
    public static string CopyJpeg(string sourceFileName, string saveFilePath)
    {
      string jpgFile = IOHelper.CreateUniqueFileNameFromTime(saveFilePath, ".jpg").FullName;
      // File.Copy without overwrite throws if the chosen name appeared since it was checked.
      File.Copy(sourceFileName, jpgFile);
      return jpgFile;
    }

    public static List<string> CreateJpgFromPdf(string pdfFilePath, string saveFilePath, int pageNumber = -1)
    {
      List<string> jpgFiles = new List<string>();
      try
      {
        jpgFiles = CreateJpgFromSupportPdf(pdfFilePath, saveFilePath, pageNumber);
      }
      catch(Rk2PdfEditException e)
      {
        // Resource errors become JpgMakerUnSupportPdfException, format errors
        // UnauthorizedAccessException and parameter errors IOException; any other ErrorDetail is
        // dropped and an empty list returns.
        if (e.ErrorDetail == Rk2PdfEditException.PdfEdtError.PdfEdtErrorResource)
        {
          throw new JpgMakerUnSupportPdfException("サポートされないPDFです。", e);
        }
        else if (e.ErrorDetail == Rk2PdfEditException.PdfEdtError.PdfEdtErrorFormat)
        {
          throw new UnauthorizedAccessException("PDFファイルが開けません。", e);
        }
        else if (e.ErrorDetail == Rk2PdfEditException.PdfEdtError.PdfEdtErrorParam)
        {
          throw new IOException("JpgMakerでRunTimeErrorが発生しました。", e);
        }
      }
      catch(ExternalException e)
      {
        // ExternalException covers native and COM interop failures; it is rethrown as IOException
        // with the original inside.
        throw new IOException("JpgMakerでExternalExceptionが発生しました。", e);
      }
      return jpgFiles;
    }

    private static List<string> CreateJpgFromSupportPdf(string pdfFilePath, string saveFilePath, int pageNumber = -1)
    {
      List<string> jpgFiles = new List<string>();
      // using disposes the PDF object even when opening or exporting throws.
      using(Rk2PdfEdit rk2PdfEdit = new Rk2PdfEdit())
      {

        rk2PdfEdit.OpenPDF(pdfFilePath);
        // -1 selects all pages, numbered from 1, so a 3-page PDF yields files for pages 1, 2 and 3
        // in that order.
        if (pageNumber == -1)
        {
          //Page数取得
          Rk2PdfFileInfo fileinfo = rk2PdfEdit.GetFileInfo();
          int pageTotal = fileinfo.TotalPage;

          for (int page = 1; page <= pageTotal; ++page)
          {
            // Each page file is written before the next name is drawn, so the existence check sees
            // it and names stay distinct within one millisecond.
            string outputFile = IOHelper.CreateUniqueFileNameFromTime(saveFilePath, ".jpg").FullName;
            rk2PdfEdit.ExportImage(page, System.Drawing.Imaging.ImageFormat.Jpeg, outputFile, true);
            jpgFiles.Add(outputFile);
          }
        }
        else
        {
          string outputFile = IOHelper.CreateUniqueFileNameFromTime(saveFilePath, ".jpg").FullName;
          rk2PdfEdit.ExportImage(pageNumber, System.Drawing.Imaging.ImageFormat.Jpeg, outputFile, true);
          jpgFiles.Add(outputFile);
        }
      }
      return jpgFiles;
    }
  }

  public class JpgMakerUnSupportPdfException : Exception
  {
    public JpgMakerUnSupportPdfException(string msg) : base(msg)
    { }

    public JpgMakerUnSupportPdfException(string msg, Exception innerException) : base(msg, innerException)
    { }
  }

  public class JpgMakerUnSupportFileException : Exception
  {
    public JpgMakerUnSupportFileException(string msg) : base(msg)
    { }

    public JpgMakerUnSupportFileException(string msg, Exception innerException) : base(msg, innerException)
    { }
  }
}
