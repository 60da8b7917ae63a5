/*
 * Adds a recognized-text layer to PDF output files page by page, and turns one PDF page into a WPF
 * bitmap. AppendOCR walks every page of the generated output. At the first page of each output
 * part it reads the existing page texts and leaves the part alone when no page text is empty.
 * Otherwise it moves the part into a temp input file and rebuilds it one page at a time, either
 * re-appending the original page or merging an OCR result page with it. Progress events bracket
 * each page, and a cancel carries the part's remaining pages over unchanged.
 * GetBitmapImageByPgdfile fetches a page image through the native Pgd entry point, optionally
 * deskews it or makes it monochrome, and wraps the pixels in a frozen BitmapImage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TELDANEX.Raku2.Core.OcrLib;
using RotateFlipType = System.Drawing.RotateFlipType;

namespace TELDANEX.Raku2.Core.PdfLib
{
    public partial class Rk2PdfEdit : IDisposable
    {
        /// <summary>
        /// Rebuilds each existing output file in place, so the files named by outputFileName (or
        /// its split names) must already exist. When isOutputText is set, listText gets one string
        /// per page in page order, with an empty string for pages skipped by a cancel.
        /// </summary>
        internal void AppendOCR(
            string inputFileName,
            string outputFileName,
            int separatePages,
            bool isOutputText,
            List<string> listText,
            Rk2PdfGenerateInfo generatePdfInfo,
            Rk2PdfProgressEventArgs eventArgs,
            GenSettings genSettings,
            out int rtnCnt)
        {
            // Each Active flag marks an object that the finally block must still dispose; it is
            // cleared wherever the object is disposed early.
            bool bOcrActive = false;
            Rk2Ocr ocr = null;
            bool bPdfEditActive = false;
            Rk2PdfEdit pdf = null;

            bool bCreateTempDir = false;
            MemoryStream imageStream = null;
            string szTempDir = null;
            rtnCnt = 0;

            try
            {
                // A null path means the temp directory could not be made. bCreateTempDir is set
                // only after success, so the finally block deletes only a directory that exists.
                szTempDir = pvmtdMakeTempDir(ref genSettings);

                if (szTempDir == null)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedTempDir);
                }

                bCreateTempDir = true;

                // InOcr holds the untouched pages of the current part, OutOcr the engine's
                // one-page result, OutOcrRota a rotated copy of it, and MrgOcr the output being
                // grown one page at a time.
                String szInputTempFile = Path.Combine(szTempDir, @"InOcr.pdf");
                String szOutputTempFile = Path.Combine(szTempDir, @"OutOcr.pdf");
                String szRotaTempFile = Path.Combine(szTempDir, @"OutOcrRota.pdf");
                String szAppendTempFile = Path.Combine(szTempDir, @"MrgOcr.pdf");
                // funcInfo is shared by reference with every SavePdfByPgd call below.
                Rk2PdfNaPgdfile.FUNC_INFO funcInfo = RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_PDF, true);

                // Base path without extension, used only to build split file names. It is
                // converted to an ANSI-safe path before use.
                string no_ext_file = Path.Combine(Path.GetDirectoryName(outputFileName),
                    Path.GetFileNameWithoutExtension(outputFileName));
                no_ext_file = pvmtToAnsiPathWithNoErr(no_ext_file);

                int page_index;
                string output_file;
                int file_no, inner_page_no;
                bool is_cancel = false;

                pdf = new Rk2PdfEdit();
                bPdfEditActive = true;
                List<string> texts = new List<string>();

                // page_index counts pages across all parts. The already-has-text branch below also
                // advances it inside the loop.
                for (page_index = 0; page_index < generatePdfInfo.TotalPage; page_index++)
                {
                    //Start OCR.
                    eventArgs.Status = Rk2PdfProgressEventArgs.EventStatus.StartOCR;
                    eventArgs.PageDoned = page_index;
                    eventArgs.PageTotal = generatePdfInfo.TotalPage;
                    OnProgress(eventArgs);
                    // Cancel is only recorded here. output_file and inner_page_no are still worked
                    // out first, so the cancel branch knows which part it is in.
                    if (eventArgs.Canceled)
                    {
                        is_cancel = true;
                    }

                    //if specitied separate
                    if (separatePages > 0)
                    {
                        // output file index maybe 0~n
                        file_no = page_index / separatePages + 1;
                        // inner_page_no is the 1-based position of the page inside its part file;
                        // file_no numbers the parts from 1.
                        inner_page_no = page_index % separatePages + 1;
                        // Example: separatePages 3 and page_index 4 give file_no 4/3+1 = 2 and
                        // inner_page_no 4%3+1 = 2, so the page is page 2 of "{base}_0002.pdf".
                        output_file = String.Format("{0}_{1:D4}.pdf", no_ext_file, file_no);
                    }
                    else
                    {
                        output_file = outputFileName;
                        // With no split there is one part, so the inner page number is the global
                        // page number.
                        inner_page_no = page_index + 1;
                    }

                    //if request cancel
                    if (is_cancel)
                    {
                        // Pads listText so that it still has one entry per page.
                        if (isOutputText)
                        {
                            for (int z = page_index; z < generatePdfInfo.TotalPage; z++)
                            {
                                listText.Add("");
                            }
                        }
                        //it not the first page,
                        //we just keep other page without ocr
                        if (inner_page_no != 1)
                        {
                            // Past the first page of a part, that part has already been moved to
                            // InOcr and only partly rebuilt. Its remaining pages must be copied
                            // back unchanged. At inner page 1 the part file has not been touched
                            // yet and is left as it is.
                            int total = 0;
                            //the remaining page number of current part
                            if (separatePages == 0)
                            {
                                total = (generatePdfInfo.TotalPage - page_index);
                            }
                            else
                            {
                                // Example: separatePages 3 at inner page 2 leaves 3-1 = 2 pages.
                                // If TotalPage is 5 and page_index is 4, the clamp below cuts this
                                // to 5-4 = 1 because the last part is short.
                                total = separatePages - (inner_page_no - 1);
                                if (total > generatePdfInfo.TotalPage - page_index)
                                {
                                    total = generatePdfInfo.TotalPage - page_index;
                                }
                            }

                            //just append rest part
                            for (int toadd = 0; toadd < total; toadd++)
                            {
                                //build temp file
                                SavePdfByPgdAddPage(output_file, szInputTempFile, inner_page_no, szAppendTempFile,
                                    ref funcInfo);
                                //delete and rename temp file
                                File.Delete(output_file);
                                // SavePdfByPgdAddPage writes the current output plus one page of
                                // InOcr into MrgOcr, which then replaces the output file.
                                File.Copy(szAppendTempFile, output_file, true);
                                File.Delete(szAppendTempFile);
                                inner_page_no += 1;
                            }
                        }
                        //I'm done~
                        break;
                    }


                    #region do ocr per page
                    // The first page of each part decides for the whole part. texts holds one
                    // entry per page of this part file and is reused by the following pages of the
                    // same part.
                    if (inner_page_no == 1)
                    {
                        pdf.OpenPDF(output_file);
                        try
                        {
                            //texts containes all text of all pages in pdf file
                            texts = pdf.GetText(0);
                        }
                        finally
                        {
                            // Closed in finally so that the file can be copied and deleted below
                            // even if GetText throws.
                            pdf.ClosePDF();
                        }

                        //check if the pdf file already have text,
                        //if all pages contained text, we just retval
                        bool noOCR = true;
                        // A single page with empty text is enough to send the whole part through
                        // the rebuild path.
                        foreach (string text in texts)
                        {
                            if (text.Equals(string.Empty) || text.Length == 0)
                            {
                                //OCR is needed
                                //break
                                noOCR = false;
                                break;
                            }
                        }

                        // Every page already has text: the file is kept untouched and only texts
                        // and progress are reported. page_index moves forward one per page of the
                        // part.
                        if (noOCR)
                        {
                            int pageDone = 0;
                            foreach (string text in texts)
                            {
                                // The first page's StartOCR was already raised at the top of the
                                // outer loop, so it is raised here only for later pages.
                                if (pageDone > 0)
                                {
                                    eventArgs.Status = Rk2PdfProgressEventArgs.EventStatus.StartOCR;
                                    eventArgs.PageDoned = page_index + 1;
                                    eventArgs.PageTotal = generatePdfInfo.TotalPage;
                                    OnProgress(eventArgs);
                                    if (eventArgs.Canceled)
                                    {
                                        is_cancel = true;
                                    }
                                }
                                if (is_cancel)
                                {
                                    break;
                                }

                                if (isOutputText)
                                {
                                    listText.Add(text);
                                }
                                eventArgs.Status = Rk2PdfProgressEventArgs.EventStatus.EndOCR;
                                eventArgs.PageDoned = page_index + 1;
                                eventArgs.PageTotal = generatePdfInfo.TotalPage;
                                OnProgress(eventArgs);
                                if (eventArgs.Canceled)
                                {
                                    is_cancel = true;
                                }
                                // Advances past this page so that the outer loop does not visit it
                                // again.
                                page_index++;
                                pageDone++;
                                if (is_cancel)
                                {
                                    break;
                                }
                            }
                            // A cancel stopped the reporting early. Pages from page_index on get
                            // empty text entries and the whole job ends. page_index already points
                            // past the last reported page, because a cancel seen at EndOCR
                            // increments it before breaking.
                            if (pageDone < texts.Count)
                            {
                                if (isOutputText)
                                {
                                    for (int z = page_index; z < generatePdfInfo.TotalPage; z++)
                                    {
                                        listText.Add("");
                                    }
                                }
                                break;
                            }
                            // Undoes the last increment so the loop's own ++ lands on the next
                            // part. Example: a 3-page part starting at page_index 3 leaves it at
                            // 6, it is set to 5 here, and the loop moves it to 6.
                            page_index = page_index - 1;
                            continue;
                        }
                        else
                        {
                            //output file just equal input file
                            bool isOver = true;
                            // The part's pages now live only in InOcr. output_file is deleted and
                            // rebuilt from scratch page by page below.
                            File.Copy(output_file, szInputTempFile, isOver);
                            File.Delete(output_file);
                        }
                    }

                    // Pages whose existing text is empty go through OCR; the rest are copied back
                    // unchanged in the else branch.
                    if (texts[inner_page_no - 1].Equals(string.Empty) || texts[inner_page_no - 1].Length == 0)
                    {
                        int isDeskew = 0;
                        int dpi = 0;
                        RotateFlipType direction = RotateFlipType.RotateNoneFlipNone;
                        if (generatePdfInfo.IsTurnOCR)
                        {
                            // When IsTurnOCR is set, a first rendering is used only to detect the
                            // page orientation and is released before the recognition rendering.
                            isDeskew = 1; //direction can not be recognized if not deskew
                            imageStream = GetImageMemStreamByPgdfile(szInputTempFile, inner_page_no,
                                generatePdfInfo.IsDeskewOCR, false, isDeskew, true, ref dpi, genSettings);
                            if (imageStream == null)
                            {
                                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.Unexpected);
                            }
                            direction = Rk2Ocr.GetImageDirection(imageStream, ConvertOcrLanguage(generatePdfInfo));
                            imageStream.Close();
                            imageStream = null;
                            // Forces a collection so the large image buffer is reclaimed before
                            // the next page image is rendered.
                            GC.Collect();
                        }
                        else
                        {
                            direction = RotateFlipType.RotateNoneFlipNone;
                        }

                        // The recognition rendering takes its mono setting from genSettings. It
                        // also refills dpi, which picks the pixel format below.
                        isDeskew = genSettings.isOCRMonoOff;
                        imageStream = GetImageMemStreamByPgdfile(szInputTempFile, inner_page_no,
                            generatePdfInfo.IsDeskewOCR, false, isDeskew, true, ref dpi, genSettings);
                        if (imageStream == null)
                        {
                            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.Unexpected);
                        }

                        ocr = new Rk2Ocr();
                        bOcrActive = true;

                        // The engine writes its result PDF for the chosen language into the OutOcr
                        // temp file.
                        Dictionary<Rk2OcrLanguage, string> outputFile = new Dictionary<Rk2OcrLanguage, string>();
                        outputFile.Add(ConvertOcrLanguage(generatePdfInfo), szOutputTempFile);

                        Rect rcRecog = new Rect();
                        rcRecog = Rect.Empty;

                        System.Drawing.Imaging.PixelFormat format = System.Drawing.Imaging.PixelFormat.Format1bppIndexed;
                        // Only a dpi value of 1 from the rendering call keeps the 1-bit indexed
                        // format; any other value selects 24-bit RGB.
                        if (dpi != 1)
                        {
                            format = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                        }

                        ocr.RecogImage(imageStream, format, rcRecog, direction,
                            Rk2Ocr.Rk2RecogInfo.EnableDetectImageDirectionLR, outputFile);

                        // Recognized text is added even when it is empty, keeping one listText
                        // entry per page.
                        String tmptxt = ocr.GetResultText(ConvertOcrLanguage(generatePdfInfo));
                        if (isOutputText)
                        {
                            listText.Add(tmptxt);
                        }
                        imageStream.Close();
                        imageStream = null;
                        GC.Collect();

                        //if it's not OCR-ed pages, the output just a pure copy except it's first page
                        if (tmptxt == string.Empty || tmptxt.Length == 0)
                        {
                            //build temp file
                            if (inner_page_no != 1)
                            {
                                // No text was recognized, so the original page is appended as it
                                // is. At inner page 1 a null base is passed so that MrgOcr starts
                                // with this page alone. At later pages it is appended to the
                                // output built so far.
                                SavePdfByPgdAddPage(output_file, szInputTempFile, inner_page_no, szAppendTempFile,
                                    ref funcInfo);
                                //delete temp file
                                File.Delete(output_file);
                            }
                            else
                            {
                                SavePdfByPgdAddPage(null, szInputTempFile, inner_page_no, szAppendTempFile,
                                    ref funcInfo);
                            }

                            //rename append temp file
                            File.Copy(szAppendTempFile, output_file, true);
                            //delete temp file
                            File.Delete(szAppendTempFile);
                        }
                        else
                        {
                            //rotate
                            int rotate;
                            // Converts the orientation applied before recognition into degrees.
                            // Any value other than these three counts as 0.
                            if (direction == RotateFlipType.Rotate90FlipNone)
                            {
                                rotate = 90;

                            }
                            else if (direction == RotateFlipType.Rotate180FlipNone)
                            {
                                rotate = 180;

                            }
                            else if (direction == RotateFlipType.Rotate270FlipNone)
                            {
                                rotate = 270;

                            }
                            else
                            {
                                rotate = 0;
                            }

                            int resultdirection = ocr.GetResultDirection(ConvertOcrLanguage(generatePdfInfo));

                            // Subtracts the direction the engine reports from the direction
                            // applied earlier, with 360 added to keep the result non-negative.
                            // Example: applied 90 and reported 270 give (90+360-270)%360 = 180;
                            // applied 90 and reported 90 give 0, so no rotation is done.
                            rotate = rotate + 360 - resultdirection;
                            rotate = (rotate % 360);



                            if (rotate != 0)
                            {
                                // Rotates page 1 of the OCR result into OutOcrRota, then moves it
                                // back over OutOcr so the merge always reads the same path.
                                SavePdfByPgdFromPdf(szOutputTempFile, szRotaTempFile, 1, rotate, ref funcInfo);
                                File.Delete(szOutputTempFile);
                                File.Move(szRotaTempFile, szOutputTempFile);
                            }

                            // The coincide merge combines page inner_page_no of the original with
                            // page 1 of the OCR result and writes to output_file. Any nonzero
                            // return fails the whole job with RunTime.
                            Rk2PdfNaImageFileIo.PAGE_MERGE_PARA para = new Rk2PdfNaImageFileIo.PAGE_MERGE_PARA();
                            para.iMergeMode = Rk2PdfNaImageFileIo.MergeMode.MERGE_MODE_COINCIDE;
                            para.szPagePath1 = szInputTempFile;
                            para.iPageIndex1 = inner_page_no;
                            para.szPagePath2 = szOutputTempFile;
                            para.iPageIndex2 = 1;
                            para.szOutputPath = output_file;
                            int rtn = Rk2PdfNaImageFileIo.ImageIO_MergeTwoPage(ref para);

                            if (rtn != 0)
                            {
                                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                            }

                            File.Delete(szAppendTempFile);
                            File.Delete(szOutputTempFile);
                        }
                        // The engine is created and disposed for each OCR'd page. The flag is
                        // cleared so the finally block does not dispose it a second time.
                        ocr.Dispose();
                        bOcrActive = false;
                        ocr = null;
                    }
                    else
                    {
                        // The page already had text: its existing text is reported, and the page
                        // is copied back from InOcr the same way as a page with no recognized
                        // text.
                        if (isOutputText)
                        {
                            listText.Add(texts[inner_page_no - 1]);
                        }
                        if (inner_page_no != 1)
                        {
                            SavePdfByPgdAddPage(output_file, szInputTempFile, inner_page_no, szAppendTempFile,
                                ref funcInfo);
                            File.Delete(output_file);
                        }
                        else
                        {
                            SavePdfByPgdAddPage(null, szInputTempFile, inner_page_no, szAppendTempFile, ref funcInfo);
                        }
                        File.Copy(szAppendTempFile, output_file, true);
                        File.Delete(szAppendTempFile);
                    }
                    //End manually
                    eventArgs.Status = Rk2PdfProgressEventArgs.EventStatus.EndOCR;
                    // EndOCR reports page_index+1 pages done. A cancel set here takes effect at
                    // the top of the next iteration.
                    eventArgs.PageDoned = page_index + 1;
                    eventArgs.PageTotal = generatePdfInfo.TotalPage;
                    OnProgress(eventArgs);
                    if (eventArgs.Canceled)
                    {
                        is_cancel = true;
                    }

                    #endregion
                }

                // Normal completion: disposes early and removes the temp files. The finally block
                // then deletes the directory.
                pdf.Dispose();
                bPdfEditActive = false;
                pdf = null;
                File.Delete(szAppendTempFile);
                File.Delete(szOutputTempFile);
                File.Delete(szRotaTempFile);
                File.Delete(szInputTempFile);
            }
            catch (Exception e)
            {
                // OutOfMemoryException passes through unchanged. Every other failure, including
                // the Rk2PdfEditException thrown above, is wrapped as FailedOcrProcess.
                if ((e is OutOfMemoryException))
                {
                    throw;
                }
                else
                {
                    throw new Rk2PdfEditException(e, Rk2PdfEditException.PdfEdtError.FailedOcrProcess);
                }
            }
            finally
            {
                // Runs on success, failure and cancel alike, releasing only what the flags and
                // null checks show is still held.
                if (imageStream != null)
                {
                    imageStream.Close();
                    imageStream = null;
                }

                //delete Temporary Directory
                if (bCreateTempDir == true)
                {
                    pvmtdDeleteTempDirByName(szTempDir);
                    bCreateTempDir = false;
                }

                if (bOcrActive)
                {
                    ocr.Dispose();
                    bOcrActive = false;
                    ocr = null;
                }

                if (bPdfEditActive)
                {
                    pdf.Dispose();
                    bPdfEditActive = false;
                    pdf = null;
                }
            }
        }

        /// <summary>
        /// Only the first entry of OcrLanguages is used. Unlisted values fall back to Local, as
        /// does OcrLangLocal itself.
        /// </summary>
        internal Rk2OcrLanguage ConvertOcrLanguage(Rk2PdfGenerateInfo generatePdfInfo)
        {
            switch (generatePdfInfo.OcrLanguages[0])
            {
                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangLocal:
                    return Rk2OcrLanguage.Local;

                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangEnglishAmerican:
                    return Rk2OcrLanguage.EnglishAmerican;

                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangFrench:
                    return Rk2OcrLanguage.French;

                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangGerman:
                    return Rk2OcrLanguage.German;

                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangItalian:
                    return Rk2OcrLanguage.Italian;

                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangSpanish:
                    return Rk2OcrLanguage.Spanish;

                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangRussian:
                    return Rk2OcrLanguage.Russian;

                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangPortugueseBrazilian:
                    return Rk2OcrLanguage.PortugueseBrazilian;

                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangChineseSimplified:
                    return Rk2OcrLanguage.ChineseSimplified;

                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangChineseTraditional:
                    return Rk2OcrLanguage.ChineseTraditional;

                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangKorean:
                    return Rk2OcrLanguage.Korean;

                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangJapanese:
                    return Rk2OcrLanguage.Japanese;

                default:
                    return Rk2OcrLanguage.Local;
            }
        }

        /// <summary>
        /// Returns a frozen BitmapImage of one page. dpiZero forces a resolution of 0, and
        /// isMonoOff 0 asks for a 1-bit conversion.
        /// </summary>
        internal BitmapImage GetBitmapImageByPgdfile(
            String tgtFileName,
            int tgtPage,
            bool doDeskew,
            bool dpiZero,
            int isMonoOff,
            GenSettings genSettings)
        {
            int iRet;
            int errorCode = 0;
            // The key is passed to every PgdFileEntry call in this method.
            int iPgdKey = GetPgdKey();
            MemoryStream memoryStream = null;

            // tmpFileInfo tracks the native buffer this method still owns, so the finally block
            // can free it on failure. It is cleared once the success path frees the buffer itself.
            Rk2PdfNaPgdfile.FILE_INFO? tmpFileInfo = null;
            IntPtr bufferPtr = IntPtr.Zero;

            try
            {
                Rk2PdfNaPgdfile.FILE_INFO bmpInfo = new Rk2PdfNaPgdfile.FILE_INFO();
                bmpInfo.filename = tgtFileName;
                bmpInfo.page = tgtPage;

                // A return of 0 means failure. The native error code is fetched and shown, then
                // RunTime is thrown.
                iRet = Rk2PdfNaPgdfile.PgdFileEntry (Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, iPgdKey, ref bmpInfo);

                if (iRet == 0)
                {
                    iRet = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, iPgdKey, ref errorCode);
                    Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                }

                tmpFileInfo = bmpInfo;

                // Deskew runs only when the caller asks for it and the settings do not disable it.
                if (doDeskew == true && genSettings.ignoreDeskew == 0)
                {
                    Rk2PdfNaPgdfile.MAKE_DIB mk_deskew = new Rk2PdfNaPgdfile.MAKE_DIB();
                    mk_deskew.fileinfo.hBuff = bmpInfo.hBuff;
                    mk_deskew.fileinfo.deskew = 1;
                    iRet = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MAKE_DIB, iPgdKey, ref mk_deskew);

                    if (iRet == 0)
                    {
                        iRet = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, iPgdKey, ref errorCode);
                        Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }

                    // The source buffer is freed only after the new one exists. bmpInfo and
                    // tmpFileInfo then point at the new buffer, so later steps and the finally
                    // block use it.
                    Rk2PdfNaWin32.GlobalFree(bmpInfo.hBuff);

                    bmpInfo.hBuff = mk_deskew.hBuff;
                    tmpFileInfo = bmpInfo;

                    // The header is re-read from the new buffer because the deskewed image can
                    // differ in size and depth.
                    IntPtr buff = Rk2PdfNaWin32.GlobalLock(mk_deskew.hBuff);
                    if (buff == IntPtr.Zero)
                    {
                        throw new OutOfMemoryException();
                    }

                    bufferPtr = buff;

                    Rk2PdfNaWin32.BITMAPINFOHEADER entryInfo = new Rk2PdfNaWin32.BITMAPINFOHEADER();
                    entryInfo = (Rk2PdfNaWin32.BITMAPINFOHEADER)Marshal.PtrToStructure(buff, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
                    bmpInfo.bih = entryInfo;
                    Rk2PdfNaWin32.GlobalUnlock(mk_deskew.hBuff);
                    // Cleared after unlocking so that the finally block does not unlock again.
                    bufferPtr = IntPtr.Zero;
                }

                //切换成单色色
                if (isMonoOff == 0 && bmpInfo.bih.biBitCount != 1)
                {
                    // Mono conversion is skipped when the image is already 1 bit per pixel.
                    Rk2PdfNaPgdfile.MAKE_DIB mk_mono = new Rk2PdfNaPgdfile.MAKE_DIB();
                    mk_mono.fileinfo.hBuff = bmpInfo.hBuff;
                    mk_mono.fileinfo.halftone = 6;
                    iRet = Rk2PdfNaPgdfile.PgdFileEntry (Rk2PdfNaPgdfile.eFuncId.PGDF_MAKE_DIB, iPgdKey, ref mk_mono);

                    if (iRet == 0)
                    {
                        iRet = Rk2PdfNaPgdfile.PgdFileEntry (Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, iPgdKey, ref errorCode);
                        Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }

                    Rk2PdfNaWin32.GlobalFree(bmpInfo.hBuff);

                    bmpInfo.hBuff = mk_mono.hBuff;
                    tmpFileInfo = bmpInfo;

                    IntPtr buff = Rk2PdfNaWin32.GlobalLock(mk_mono.hBuff);
                    if (buff == IntPtr.Zero)
                    {
                        throw new OutOfMemoryException();
                    }

                    bufferPtr = buff;

                    Rk2PdfNaWin32.BITMAPINFOHEADER entryInfo = new Rk2PdfNaWin32.BITMAPINFOHEADER();
                    entryInfo = (Rk2PdfNaWin32.BITMAPINFOHEADER)Marshal.PtrToStructure(buff, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
                    bmpInfo.bih = entryInfo;
                    Rk2PdfNaWin32.GlobalUnlock(mk_mono.hBuff);
                    bufferPtr = IntPtr.Zero;
                }


                #region genarete dib bitmap
                IntPtr pMapBuffer = Rk2PdfNaWin32.GlobalLock(bmpInfo.hBuff);
                if (pMapBuffer == IntPtr.Zero)
                {
                    throw new OutOfMemoryException();
                }

                bufferPtr = pMapBuffer;

                // DIB rows are padded to a multiple of 4 bytes. Example: width 1000 at 1 bpp gives
                // ((1000+31)/32)*4 = 128 bytes, and at 24 bpp gives ((24000+31)/32)*4 = 3000
                // bytes.
                int nBytePerLine = ((bmpInfo.bih.biWidth * bmpInfo.bih.biBitCount + 31) / 32) * 4;
                int imageSize = nBytePerLine * bmpInfo.bih.biHeight;
                // Pixels follow the header and, at 8 bpp or less, a color table of 2^bitcount
                // RGBQUAD entries. For example, 8 bpp adds 256 entries.
                int offSet = Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
                if (bmpInfo.bih.biBitCount <= 8)
                {
                    offSet += Marshal.SizeOf(typeof(Rk2PdfNaWin32.RGBQUAD)) << bmpInfo.bih.biBitCount;
                }

                // The pixel rows are processed in place by v_reversDIB before BitmapSource.Create
                // reads them. A nonzero return is treated as failure.
                iRet = v_reversDIB(pMapBuffer + offSet, nBytePerLine, bmpInfo.bih.biHeight);
                if (iRet != 0)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                }


                #region set wpf parameters
                // Define parameters used to create the BitmapSource.
                PixelFormat pf = PixelFormats.Bgr24;
                // Bit depths of 24 and above use Bgr24; depths below 24 other than 1, 2, 4 and 8
                // are rejected.
                if (bmpInfo.bih.biBitCount < 24)
                {
                    if (bmpInfo.bih.biBitCount == 1)
                    {
                        pf = PixelFormats.Indexed1;
                    }
                    else if (bmpInfo.bih.biBitCount == 2)
                    {
                        pf = PixelFormats.Indexed2;
                    }
                    else if (bmpInfo.bih.biBitCount == 4)
                    {
                        pf = PixelFormats.Indexed4;
                    }
                    else if (bmpInfo.bih.biBitCount == 8)
                    {
                        pf = PixelFormats.Indexed8;
                    }
                    else
                    {
                        //不识别的内部格式
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnSupportedFormat);
                    }
                }

                BitmapPalette palette = null;
                if (bmpInfo.bih.biBitCount < 24)
                {
                    List<Color> colors = new List<Color>();
                    unsafe
                    {
                        // The color table starts right after the header. Each entry is stored
                        // blue, green, red, reserved, hence the byte offsets 2, 1, 0.
                        byte* colorTable = (byte*)((IntPtr)pMapBuffer + Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPINFOHEADER)));
                        for (int loop = 0; loop < 1 << bmpInfo.bih.biBitCount; loop++)
                        {
                            colors.Add(Color.FromRgb(*(colorTable + 2), *(colorTable + 1), *(colorTable + 0)));
                            colorTable += Marshal.SizeOf(typeof(Rk2PdfNaWin32.RGBQUAD));
                        }
                    }
                    palette = new BitmapPalette(colors);
                }

                // Resolution comes from the header's pixels-per-metre values unless dpiZero forces
                // 0.
                double dpiX = ConvertperMtoDPI(bmpInfo.bih.biXPelsPerMeter);
                double dpiY = ConvertperMtoDPI(bmpInfo.bih.biYPelsPerMeter);

                if (dpiZero == true)
                {
                    dpiX = 0;
                    dpiY = 0;
                }
                BitmapSource bmpSource = BitmapSource.Create(bmpInfo.bih.biWidth, bmpInfo.bih.biHeight, dpiX, dpiY, pf, palette, pMapBuffer + offSet, imageSize, nBytePerLine);
                #endregion


                // The source is BMP-encoded into memory and loaded with OnLoad, so decoding
                // finishes in EndInit. Freeze then lets the image be used from other threads.
                BitmapImage image = new BitmapImage();
                BmpBitmapEncoder bmpEncoder = new BmpBitmapEncoder();
                bmpEncoder.Frames.Add(BitmapFrame.Create(bmpSource));
                memoryStream = new MemoryStream();
                bmpEncoder.Save(memoryStream);

                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = memoryStream;
                image.EndInit();
                image.Freeze();

                // The success path unlocks and frees the buffer itself, then clears bufferPtr and
                // tmpFileInfo so that the finally block has nothing left to release.
                if (bmpInfo.hBuff != IntPtr.Zero)
                {
                    Rk2PdfNaWin32.GlobalUnlock(bmpInfo.hBuff);
                    bufferPtr = IntPtr.Zero;
                    Rk2PdfNaWin32.GlobalFree(bmpInfo.hBuff);
                    bmpInfo.hBuff = IntPtr.Zero;
                }
                pgd_MemFree(ref bmpInfo);
                tmpFileInfo = null;
                return image;
                #endregion
            }
            catch
            {
                // On failure only the stream is closed here. The rethrow keeps the original
                // exception, and native memory is handled by the finally block.
                if (memoryStream != null)
                {
                    memoryStream.Close();
                    memoryStream = null;
                }
                throw;
            }
            finally
            {
                // Unlocks the buffer only if it is still locked, then frees it and calls
                // pgd_MemFree on the info.
                if (tmpFileInfo != null)
                {
                    Rk2PdfNaPgdfile.FILE_INFO exInfo = (Rk2PdfNaPgdfile.FILE_INFO)tmpFileInfo;

                    if (bufferPtr != IntPtr.Zero)
                    {
                        Rk2PdfNaWin32.GlobalUnlock(exInfo.hBuff);
                        bufferPtr = IntPtr.Zero;
                    }

                    if (exInfo.hBuff != IntPtr.Zero)
                    {
                        Rk2PdfNaWin32.GlobalFree(exInfo.hBuff);
                        exInfo.hBuff = IntPtr.Zero;
                        pgd_MemFree(ref exInfo);
                        tmpFileInfo = null;
                    }
                }
            }
        }
    }

}
