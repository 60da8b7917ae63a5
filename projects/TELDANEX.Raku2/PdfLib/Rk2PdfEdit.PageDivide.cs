using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Printing;
using System.Reflection;
using System.IO.Compression;
using System.Drawing.Imaging;
using TELDANEX.Raku2.Core.PdfLib;
using TELDANEX.Raku2.Core.OcrLib;

namespace TELDANEX.Raku2.Core.PdfLib
{
    /// <summary>PDF編集クラス
    /// <para>raku2の高速化対応</para>
    /// </summary>
    public partial class Rk2PdfEdit : IDisposable
    {
        /// <summary>PDFの連結・見開き分割を実施する
        /// <para>raku2の高速化対応</para>
        /// </summary>
        /// <param name="outputFileName">出力ファイル名</param>
        /// <param name="listDivideInfo">画像ファイルの見開き分割情報リスト</param>
        /// <param name="listRawData">ファイルのパス情報</param>
        /// <param name="openDirection">開く向き（左開き=true、右開き=false）</param>
        /// <param name="listSpreadPageInfo">画像ファイルの見開き情報リスト</param>
        /// <param name="generatePdfInfo">作成PDFファイルに付加する追加情報</param>
        /// <param name="isOutputText">非緑破分割データの出力対象ファイル(true:出力対象,false:出力対象外)</param>
        /// <param name="listText">非緑破分割データPCソート用ファイル</param>
        /// <exception cref="Rk2PdfEditException">PDF編集エラー</exception>
        public void GeneratePDFWithPageDivide(
            string outputFileName,
            List<Rk2PageDivideInfo> listDivideInfo,
            List<Rk2SSBookRawData> listRawData,
            bool openDirection,
            List<Rk2PdfSpreadPageInfo> listSpreadPageInfo,
            Rk2PdfGenerateInfo generatePdfInfo,
            bool isOutputText = false,
            List<string> listText = null)
        {
            // Generation calls that share objLockGeneratePDF run one at a time. The error code
            // reset and the progress events below happen inside the lock.
            lock (objLockGeneratePDF)
            {
                //大容量画像データ別プロセス作成の判定に使用する値を取得する
                string path = Assembly.GetExecutingAssembly().Location;
                GenSettings settings = new GenSettings();
                // The settings are read before any input is checked, so a config failure is
                // reported ahead of a null generatePdfInfo. The same settings are later passed to
                // AppendOCR.
                int countRet =  ReadGenSettings(path, ref settings);

                // Any non-zero result from ReadGenSettings is treated as a config file failure.
                if (countRet != 0)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedConfigFile);
                }

                // This is checked before any event is raised or file written, because TotalPage
                // and IsProcOCR are read from it at the end.
                if (generatePdfInfo == null)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.InvalidParameter);
                }

                //エラーコード初期化
                this.LastErrorCodeGeneratePDF = 0;

                //進捗状況
                Rk2PdfProgressEventArgs eventArgsEvent = new Rk2PdfProgressEventArgs();
                eventArgsEvent.Status = Rk2PdfProgressEventArgs.EventStatus.StartGenerate;
                OnProgress(eventArgsEvent);

                // 最初に出現する画像ファイルでパスワード付きPDFかどうかを判定する。
                string checkFileName = null;
                // Only the first entry that has any image is checked. ImageFile1 is tried before
                // ImageFile2 within an entry. Later files are not checked for passwords.
                for (int i = 0; i < listDivideInfo.Count; i++)
                {
                    if (listDivideInfo[i].ImageFile1 != null)
                    {
                        checkFileName = listDivideInfo[i].ImageFile1;
                        break;
                    }
                    else if (listDivideInfo[i].ImageFile2 != null)
                    {
                        checkFileName = listDivideInfo[i].ImageFile2;
                        break;
                    }
                }
                //1ファイル目がPDFのとき
                if ((checkFileName != null) && (Path.GetExtension(checkFileName).Equals(".pdf", StringComparison.OrdinalIgnoreCase)))
                {
                    // PDFを開く
                    Rk2PdfEdit pdfEdit = new Rk2PdfEdit();
                    pdfEdit.OpenPDF(checkFileName);

                    // パスワード付きPDFかどうかを判定する。
                    Rk2PdfPermissionInfo permissionInfo = new Rk2PdfPermissionInfo();
                    try
                    {
                        // A true result from CheckSecurityPDF stops the whole run before any page
                        // file is written.
                        if (pdfEdit.CheckSecurityPDF(permissionInfo))
                        {
                            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.CannotProcessPasswordPDF);
                        }
                    }
                    finally
                    {
                        // The PDF is closed even when the password exception is thrown, so the
                        // check never leaves the file open.
                        pdfEdit.ClosePDF();
                    }
                }

                int nDivideCount = listDivideInfo.Count;
                
                // 表紙が欠落している場合の表裏表紙を判定。
                if (listDivideInfo[0].Status == Rk2PageDivideInfo.Rk2PageStatus.Add && listDivideInfo[0].PageType == Rk2PdfSpreadPageInfo.Rk2PageType.Cover)
                {
                    if (openDirection) // 左開き
                    {
                        listDivideInfo[0].RestoreSide = 2;		// 表紙
                    }
                    else			// 右開き
                    {
                        listDivideInfo[0].RestoreSide = 1;		// 表紙
                    }
                }
                // The back cover takes the opposite side from the front cover. Count > 1 keeps a
                // single-entry list from being treated as both front and back cover, in which case
                // the front-cover rule above wins.
                if (nDivideCount > 1 && listDivideInfo[nDivideCount - 1].Status == Rk2PageDivideInfo.Rk2PageStatus.Add
                    && listDivideInfo[nDivideCount - 1].PageType == Rk2PdfSpreadPageInfo.Rk2PageType.Cover)
                {
                    if (openDirection) // 左開き
                    {
                        listDivideInfo[nDivideCount - 1].RestoreSide = 1;		// 裏表紙
                    }
                    else			// 右開き
                    {
                        listDivideInfo[nDivideCount - 1].RestoreSide = 2;	// 裏表紙
                    }
                }

                // 表裏表紙見開き情報の順序正規化。
                // PageDivideType は Rk2PageDivideInfo.Rk2BookPageDivideType なので
                // OpenDirection に合うように設定する。
                for (int i = 0; i < listDivideInfo.Count; i++)
                {
                    if (listDivideInfo[i].Status == Rk2PageDivideInfo.Rk2PageStatus.Add || listDivideInfo[i].Status == Rk2PageDivideInfo.Rk2PageStatus.Updated)
                    {
                        if (listDivideInfo[i].PageType == Rk2PdfSpreadPageInfo.Rk2PageType.Cover)
                        {
                            if (listDivideInfo[i].RestoreSide == 1) // 表紙(左)
                            {
                                if (listDivideInfo[i].PageDivideType == Rk2PageDivideInfo.Rk2BookPageDivideType.PairNotDivided)
                                {
                                    listDivideInfo[i].PageDivideType = Rk2PageDivideInfo.Rk2BookPageDivideType.Left;
                                }
                                else if (listDivideInfo[i].PageDivideType == Rk2PageDivideInfo.Rk2BookPageDivideType.PairDivided)
                                {
                                    if (!String.IsNullOrEmpty(listDivideInfo[i].ImageFile1) && !String.IsNullOrEmpty(listDivideInfo[i].ImageFile2))
                                    {
                                        listDivideInfo[i].PageDivideType = Rk2PageDivideInfo.Rk2BookPageDivideType.CombineToLeft;
                                    }
                                    else if (!String.IsNullOrEmpty(listDivideInfo[i].ImageFile1))
                                    {
                                        listDivideInfo[i].PageDivideType = Rk2PageDivideInfo.Rk2BookPageDivideType.Left;
                                    }
                                    else if (!String.IsNullOrEmpty(listDivideInfo[i].ImageFile2))
                                    {
                                        // A left cover with only the second image present moves
                                        // that image into slot 1, with its page number and
                                        // original file. Slot 2 is cleared to null and 0 so no
                                        // later step sees the image twice.
                                        listDivideInfo[i].PageDivideType = Rk2PageDivideInfo.Rk2BookPageDivideType.Left;
                                        listDivideInfo[i].ImageFile1 = listDivideInfo[i].ImageFile2;
                                        listDivideInfo[i].ImageFile1PageNo = listDivideInfo[i].ImageFile2PageNo;
                                        listDivideInfo[i].OrgImageFile1 = listDivideInfo[i].OrgImageFile2;
                                        listDivideInfo[i].ImageFile2 = null;
                                        listDivideInfo[i].ImageFile2PageNo = 0;
                                        listDivideInfo[i].OrgImageFile2 = null;
                                        // listRawData is indexed by the same i as listDivideInfo,
                                        // so the two lists must have the same length and order.
                                        // The raw image moves with it because the Left case later
                                        // sets rawData.ImgFile from ImgFile1.
                                        if (!String.IsNullOrEmpty(listRawData[i].ImgFile2))
                                        {
                                            listRawData[i].ImgFile1 = listRawData[i].ImgFile2;
                                            listRawData[i].ImgFile2 = null;
                                        }
                                    }
                                }
                            }
                            else if (listDivideInfo[i].RestoreSide == 2) // 表紙(右)
                            {
                                if (listDivideInfo[i].PageDivideType == Rk2PageDivideInfo.Rk2BookPageDivideType.PairNotDivided)
                                {
                                    listDivideInfo[i].PageDivideType = Rk2PageDivideInfo.Rk2BookPageDivideType.Right;
                                    if (!String.IsNullOrEmpty(listDivideInfo[i].ImageFile1))
                                    {
                                        // A right cover kept as an undivided spread becomes a
                                        // single Right page. The whole spread image is moved into
                                        // slot 2, because the Right case reads only ImageFile2.
                                        listDivideInfo[i].ImageFile2 = listDivideInfo[i].ImageFile1;
                                        listDivideInfo[i].ImageFile2PageNo = listDivideInfo[i].ImageFile1PageNo;
                                        listDivideInfo[i].OrgImageFile2 = listDivideInfo[i].OrgImageFile1;
                                        listDivideInfo[i].ImageFile1 = null;
                                        listDivideInfo[i].ImageFile1PageNo = 0;
                                        listDivideInfo[i].OrgImageFile1 = null;
                                        if (!String.IsNullOrEmpty(listRawData[i].ImgFile1))
                                        {
                                            listRawData[i].ImgFile2 = listRawData[i].ImgFile1;
                                            listRawData[i].ImgFile1 = null;
                                        }
                                    }
                                }
                                else if (listDivideInfo[i].PageDivideType == Rk2PageDivideInfo.Rk2BookPageDivideType.PairDivided)
                                {
                                    if (!String.IsNullOrEmpty(listDivideInfo[i].ImageFile1) && !String.IsNullOrEmpty(listDivideInfo[i].ImageFile2))
                                    {
                                        // A cover with both images becomes one merged page.
                                        // Whether it counts as the left or right side follows
                                        // RestoreSide.
                                        listDivideInfo[i].PageDivideType = Rk2PageDivideInfo.Rk2BookPageDivideType.CombineToRight;
                                    }
                                    else if (!String.IsNullOrEmpty(listDivideInfo[i].ImageFile1))
                                    {
                                        listDivideInfo[i].PageDivideType = Rk2PageDivideInfo.Rk2BookPageDivideType.Right;
                                        listDivideInfo[i].ImageFile2 = listDivideInfo[i].ImageFile1;
                                        listDivideInfo[i].ImageFile2PageNo = listDivideInfo[i].ImageFile1PageNo;
                                        listDivideInfo[i].OrgImageFile2 = listDivideInfo[i].OrgImageFile1;
                                        listDivideInfo[i].ImageFile1 = null;
                                        listDivideInfo[i].ImageFile1PageNo = 0;
                                        listDivideInfo[i].OrgImageFile1 = null;
                                        if (!String.IsNullOrEmpty(listRawData[i].ImgFile1))
                                        {
                                            listRawData[i].ImgFile2 = listRawData[i].ImgFile1;
                                            listRawData[i].ImgFile1 = null;
                                        }
                                    }
                                    else if (!String.IsNullOrEmpty(listDivideInfo[i].ImageFile2))
                                    {
                                        listDivideInfo[i].PageDivideType = Rk2PageDivideInfo.Rk2BookPageDivideType.Right;
                                    }
                                }
                            }
                        }
                    }
                }

                // nPageNo counts generated per-page PDFs and names them <output>_NNNN.pdf.
                // nLeftPageNo is the last book page number assigned, and entries that are not
                // updated advance it too. nFlag and nRightPageNo are the left and right offsets
                // within a spread.
                int nPageNo = 0;
                int nFlag = 0;
                int nLeftPageNo = 0;
                int nRightPageNo = 0;
                string tmpFileNameLeft = null;
                string tmpFileNameRight = null;

                try
                {
                    // 出力ファイル名からパスを抽出
                    string outputFilePath = Path.GetDirectoryName(outputFileName);
                    // 出力ファイル名（拡張子無し）
                    string outputFileNoExt = Path.GetFileNameWithoutExtension(outputFileName);
                    Rk2PageDivideInfo.Rk2PageStatus pageStatus = Rk2PageDivideInfo.Rk2PageStatus.NotUpdated;
                    
                    // These offsets set the reading order inside a spread for every branch below.
                    // A left opening reads the left half first (+1) and the right half second
                    // (+2), and a right opening does the reverse. nLeftPageNo starts at 0, so the
                    // first spread gives pages 1 and 2.
                    if (openDirection == true)
                    {
                        nFlag = 1;
                        nRightPageNo = 2;
                    }
                    else
                    {
                        nFlag = 2;
                        nRightPageNo = 1;
                    }

                    for (int i = 0; i < listDivideInfo.Count; i++)
                    {
                        // divideInfo and rawData may have been rewritten by the cover step above,
                        // and the branches below read the rewritten slots.
                        Rk2PageDivideInfo divideInfo = listDivideInfo[i];
                        // This throws ArgumentOutOfRangeException when listRawData is shorter than
                        // listDivideInfo.
                        Rk2SSBookRawData rawData = listRawData[i];

                        // 進捗
                        eventArgsEvent.Status = Rk2PdfProgressEventArgs.EventStatus.StartGenerate;
                        OnProgress(eventArgsEvent);


                        // Entries that are neither Add nor Updated produce no file and no spread
                        // info. They still move nLeftPageNo on by one so that later page numbers
                        // stay in place.
                        pageStatus = divideInfo.Status;
                        if (pageStatus == Rk2PageDivideInfo.Rk2PageStatus.Add || pageStatus == Rk2PageDivideInfo.Rk2PageStatus.Updated)
                        {
                            switch (divideInfo.PageDivideType)
                            {
                                case Rk2PageDivideInfo.Rk2BookPageDivideType.PairNotDivided:
                                    {
                                        Rk2PdfSpreadPageInfo spreadPageInfoLeft = new Rk2PdfSpreadPageInfo();
                                        Rk2PdfSpreadPageInfo spreadPageInfoRight = new Rk2PdfSpreadPageInfo();
                                        // {1:D4} pads to at least four digits, so "book.pdf" with
                                        // nPageNo 0 gives "book_0001.pdf" and "book_0002.pdf".
                                        // Past 9999 the names grow to five digits and no longer
                                        // sort as text. Both names are reserved before it is known
                                        // which halves survive.
                                        tmpFileNameLeft = Path.Combine(outputFilePath, string.Format("{0}_{1:D4}.pdf", outputFileNoExt, (nPageNo + 1)));
                                        tmpFileNameRight = Path.Combine(outputFilePath, string.Format("{0}_{1:D4}.pdf", outputFileNoExt, (nPageNo + 2)));

                                        string targetImgPath = null;
                                        int targetImgPage = 0;
                                        bool chkLeft = false;
                                        bool chkRight = false;

                                        if (!String.IsNullOrEmpty(divideInfo.ImageFile1))
                                        {
                                            // 検索可能Pdfファイルの識別
                                            Rk2PdfEdit InFileEditL = new Rk2PdfEdit();
                                            // A searchable PDF page is replaced by the raw scan
                                            // image, page 1, for both the size check and the
                                            // split.
                                            if (InFileEditL.CheckIsSearchablePDF(divideInfo.ImageFile1, divideInfo.ImageFile1PageNo))
                                            {
                                                //検索可能Pdfファイルが見つかった場合
                                                targetImgPath = rawData.ImgFile1;
                                                // The raw image is treated as a single-page file, so
                                                // page 1 is always used.
                                                targetImgPage = 1;
                                            }
                                            else
                                            {
                                                //それ以外
                                                targetImgPath = divideInfo.ImageFile1;
                                                targetImgPage = divideInfo.ImageFile1PageNo;
                                            }

                                            // 大容量画像データ別プロセス作成の判定に使用する値を取得する
                                            Rk2PdfNaPgdfile.FILE_INFO lpfi = new Rk2PdfNaPgdfile.FILE_INFO();
                                            lpfi = new Rk2PdfNaPgdfile.FILE_INFO();
                                            lpfi.filename = targetImgPath; // PDFファイルの場合は無いが念のため
                                            lpfi.page = targetImgPage;
                                            int pgdKey = GetPgdKey();
                                            int yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                    Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO,
                                                    pgdKey,
                                                    ref lpfi);
                                            int errcode = 0;
                                            // A return of 0 from PgdFileEntry is treated as
                                            // failure. The error code is read into errcode, and
                                            // RunTime is thrown whatever that code is, so the page
                                            // is never produced from an unknown size.
                                            if (yupi_ret == 0)
                                            {
                                                yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE,
                                                        pgdKey,
                                                        ref errcode);
                                                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                                            }

                                            // This is an estimate of the uncompressed pixel size:
                                            // width × height × bytes per pixel. Example: 4000 ×
                                            // 3000 at 24 bits gives 4000 × 3000 × 3 = 36,000,000.
                                            // biBitCount/8 is integer division, so depths under 8
                                            // bits (for example 1-bit images) give 0. Above
                                            // OTHERPROC_IMG_SIZE the Exec-prefixed variant is
                                            // used, per the separate-process note above.
                                            Int64 imgFileSize = lpfi.bih.biWidth * lpfi.bih.biHeight * (lpfi.bih.biBitCount/8);

                                            if (imgFileSize > OTHERPROC_IMG_SIZE)
                                            {
                                                //見開き分割
                                                ExecCreatePdfWithPageDivide(
                                                        targetImgPath,
                                                        targetImgPage,
                                                        divideInfo,
                                                        tmpFileNameLeft,
                                                        tmpFileNameRight,
                                                        spreadPageInfoLeft,
                                                        spreadPageInfoRight,
                                                        ref chkLeft,
                                                        ref chkRight);
                                            }else
                                            {
                                                //見開き分割
                                                CreatePdfWithPageDivide(
                                                        targetImgPath,
                                                        targetImgPage,
                                                        divideInfo,
                                                        tmpFileNameLeft,
                                                        tmpFileNameRight,
                                                        spreadPageInfoLeft,
                                                        spreadPageInfoRight,
                                                        ref chkLeft,
                                                        ref chkRight);
                                            }
                                        }
                                        else
                                        {
                                            // An undivided spread needs its image in slot 1. The
                                            // cover step moves a right-only cover into slot 2 and
                                            // retypes it as Right, so that case never reaches
                                            // here.
                                            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.Unexpected);
                                        }

                                        // 見開き画像情報（左）の作成。
                                        if ((divideInfo.RestoreSide & 1) > 0)
                                        {
                                            // chkLeft and chkRight are set by the divide call and
                                            // say whether that half was written. An unwritten half
                                            // is recorded as Deleted with zero size and no image.
                                            if (chkLeft)
                                            {
                                                spreadPageInfoLeft.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Left;
                                                spreadPageInfoLeft.PageImage = tmpFileNameLeft;
                                                spreadPageInfoLeft.OriginalImage = divideInfo.OrgImageFile1;
                                                nPageNo += 1;
                                            }
                                            else
                                            {
                                                spreadPageInfoLeft.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Deleted;
                                                spreadPageInfoLeft.PageWidth = 0;
                                                spreadPageInfoLeft.PageHeight = 0;
                                                spreadPageInfoLeft.Resolution = 0;
                                                spreadPageInfoLeft.PageImage = null;
                                                spreadPageInfoLeft.OriginalImage = null;
                                            }
                                            spreadPageInfoLeft.PageID = divideInfo.ImageFile1PageID;
                                            // PageNo is the book page number, counted separately
                                            // from nPageNo, which counts only the PDF files
                                            // produced. With a left opening (nFlag 1, nRightPageNo
                                            // 2) the left half of a spread is page nLeftPageNo+1
                                            // and the right half nLeftPageNo+2. With a right
                                            // opening the offsets swap. Example: right opening and
                                            // nLeftPageNo 4 gives left page 6 and right page 5.
                                            spreadPageInfoLeft.PageNo = nLeftPageNo + nFlag;
                                            spreadPageInfoLeft.HavePair = true;
                                            spreadPageInfoLeft.SpreadNo = i + 1;
                                            // The status is converted by underlying value between
                                            // two separate enums, so Add and Updated must keep the
                                            // same values in both.
                                            spreadPageInfoLeft.Status = (Rk2PdfSpreadPageInfo.Rk2PageStatus)pageStatus;
                                            spreadPageInfoLeft.PageType = divideInfo.PageType;
                                            listSpreadPageInfo.Add(spreadPageInfoLeft);
                                        }
                                        // 見開き画像情報（右）の作成
                                        if ((divideInfo.RestoreSide & 2) > 0)
                                        {
                                            if (chkRight)
                                            {
                                                // Both sides get their file names before either is
                                                // written, so the right page was written under
                                                // _{nPageNo+2}. When the left page was dropped or
                                                // not kept, nPageNo rose by 0 instead of 1, and this
                                                // recomputed name is one lower. Copying the page
                                                // down keeps the kept pages numbered without gaps.
                                                // Example: nPageNo 6 and left dropped means the
                                                // right page is written as _0008 and copied to
                                                // _0007. When both sides are kept the names match
                                                // and no copy is made.
                                                string keptFileNameRight = Path.Combine(outputFilePath, string.Format("{0}_{1:D4}.pdf", outputFileNoExt, (nPageNo + 1)));
                                                if (!String.Equals(keptFileNameRight, tmpFileNameRight, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    File.Copy(tmpFileNameRight, keptFileNameRight, true);
                                                    tmpFileNameRight = keptFileNameRight;
                                                }
                                                spreadPageInfoRight.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Right;
                                                spreadPageInfoRight.PageImage = tmpFileNameRight;
                                                // Both halves of an undivided spread come from the
                                                // one spread image, so the right half also records
                                                // OrgImageFile1.
                                                spreadPageInfoRight.OriginalImage = divideInfo.OrgImageFile1;
                                                nPageNo += 1;
                                            }
                                            else
                                            {
                                                spreadPageInfoRight.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Deleted;
                                                spreadPageInfoRight.PageWidth = 0;
                                                spreadPageInfoRight.PageHeight = 0;
                                                spreadPageInfoRight.Resolution = 0;
                                                spreadPageInfoRight.PageImage = null;
                                                spreadPageInfoRight.OriginalImage = null;
                                            }
                                            spreadPageInfoRight.PageID = divideInfo.ImageFile2PageID;
                                            spreadPageInfoRight.PageNo = nLeftPageNo + nRightPageNo;
                                            spreadPageInfoRight.HavePair = true;
                                            spreadPageInfoRight.SpreadNo = i + 1;
                                            spreadPageInfoRight.Status = (Rk2PdfSpreadPageInfo.Rk2PageStatus)pageStatus;
                                            spreadPageInfoRight.PageType = divideInfo.PageType;
                                            listSpreadPageInfo.Add(spreadPageInfoRight);

                                        }
                                        bool bDivSuccess = false;
                                        // The page image stored in rawData.ImgFile is cut from the
                                        // spread ImgFile1 at StartPointX. It is written next to
                                        // the source as "<name>_<ext>", for example "p012.jpg"
                                        // becomes "p012_.jpg". A null output stands for the half
                                        // that is not wanted.
                                        if (divideInfo.RestoreSide == 1) // 左のみ保存
                                        {
                                            string leftPath = Path.Combine(Path.GetDirectoryName(rawData.ImgFile1), Path.GetFileNameWithoutExtension(rawData.ImgFile1) + "_" + Path.GetExtension(rawData.ImgFile1));
                                            //見開きから左ページの切り出し
                                            bDivSuccess = DivideImageVertical(rawData.ImgFile1, leftPath, null, divideInfo.StartPointX);
                                            // On success the raw image of the spread becomes the
                                            // cut half, and the page counter moves to the kept
                                            // page's number.
                                            if (bDivSuccess == true)
                                            {
                                                rawData.ImgFile = leftPath;
                                                // Only the left half was kept, so the counter moves
                                                // to the number just given to that page. Right
                                                // opening from 4: the left page is 6 and the counter
                                                // becomes 6. Left opening from 4: the left page is 5
                                                // and the counter becomes 5.
                                                nLeftPageNo += nFlag;
                                            }
                                        }
                                        else if (divideInfo.RestoreSide == 2) // 右のみ保存
                                        {
                                            string rightPath = Path.Combine(Path.GetDirectoryName(rawData.ImgFile1), Path.GetFileNameWithoutExtension(rawData.ImgFile1) + "_" + Path.GetExtension(rawData.ImgFile1));
                                            //見開きから右ページの切り出し
                                            bDivSuccess = DivideImageVertical(rawData.ImgFile1, null, rightPath, divideInfo.StartPointX);
                                            if (bDivSuccess == true)
                                            {
                                                rawData.ImgFile = rightPath;
                                                // Only the right half was kept, so the counter moves
                                                // to the right page's number: +2 with a left opening
                                                // and +1 with a right opening.
                                                nLeftPageNo += nRightPageNo;
                                            }
                                        }

                                        //分割に失敗したので分割前の見開きファイルを設定する
                                        if (bDivSuccess != true)
                                        {
                                            rawData.ImgFile = rawData.ImgFile1;
                                            // When the split fails, or RestoreSide keeps both
                                            // halves (neither 1 nor 2), the whole spread image
                                            // stands in, and it uses both page numbers of the
                                            // pair.
                                            nLeftPageNo += 2;
                                        }
                                    }
                                    break;
                                // In a divided pair each kept half becomes its own page file. Each
                                // file is named from nPageNo when it is created.
                                case Rk2PageDivideInfo.Rk2BookPageDivideType.PairDivided:
                                    {
                                        bool bResult1 = false;
                                        bool bResult2 = false;
                                        bool bResult3 = false;
                                        bool bResult4 = false;

                                        Rk2PdfSpreadPageInfo spreadPageInfo1 = new Rk2PdfSpreadPageInfo();
                                        // 見開き画像情報（左）の作成
                                        if ((divideInfo.RestoreSide & 1) > 0)
                                        {
                                            if (!String.IsNullOrEmpty(divideInfo.ImageFile1))
                                            {
                                                spreadPageInfo1.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Left;
                                                // The name uses nPageNo at this moment. When the
                                                // left half is skipped, the right half takes the
                                                // next free file number rather than leaving a gap.
                                                tmpFileNameLeft = Path.Combine(outputFilePath, string.Format("{0}_{1:D4}.pdf", outputFileNoExt, (nPageNo + 1)));


                                                // 検索可能Pdfファイルの識別
                                                string targetImgPath = null;
                                                int targetImgPage = 0;
                                                Rk2PdfEdit InFileEdit = new Rk2PdfEdit();
                                                if (InFileEdit.CheckIsSearchablePDF(divideInfo.ImageFile1, divideInfo.ImageFile1PageNo))
                                                {
                                                    //検索可能Pdfファイルが見つかった場合
                                                    targetImgPath = rawData.ImgFile1;
                                                    targetImgPage = 1;
                                                }
                                                else
                                                {
                                                    //それ以外
                                                    targetImgPath = divideInfo.ImageFile1;
                                                    targetImgPage = divideInfo.ImageFile1PageNo;
                                                }

                                                // 大容量画像データ別プロセス作成の判定に使用する値を取得する
                                                Rk2PdfNaPgdfile.FILE_INFO lpfi = new Rk2PdfNaPgdfile.FILE_INFO();
                                                lpfi = new Rk2PdfNaPgdfile.FILE_INFO();
                                                lpfi.filename = targetImgPath; // PDFファイルの場合は無いが念のため
                                                // For a searchable PDF this is page 1 of the raw
                                                // image, otherwise the page inside ImageFile1.
                                                lpfi.page = targetImgPage;
                                                int pgdKey = GetPgdKey();
                                                int yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO,
                                                        pgdKey,
                                                        ref lpfi);
                                                int errcode = 0;
                                                if (yupi_ret == 0)
                                                {
                                                    yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                            Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE,
                                                            pgdKey,
                                                            ref errcode);
                                                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                                                }

                                                Int64 imgFileSize = lpfi.bih.biWidth * lpfi.bih.biHeight * (lpfi.bih.biBitCount / 8);

                                                if (imgFileSize > OTHERPROC_IMG_SIZE)
                                                {
                                                    ExecCreatePdfWithNoPageDivide(
                                                            targetImgPath,
                                                            targetImgPage,
                                                            tmpFileNameLeft,
                                                            spreadPageInfo1);
                                                }
                                                else
                                                {
                                                    CreatePdfWithNoPageDivide(
                                                            targetImgPath, 
                                                            targetImgPage, 
                                                            tmpFileNameLeft, 
                                                            spreadPageInfo1);
                                                }

                                                spreadPageInfo1.PageImage = tmpFileNameLeft;
                                                spreadPageInfo1.OriginalImage = divideInfo.OrgImageFile1;
                                                spreadPageInfo1.Status = (Rk2PdfSpreadPageInfo.Rk2PageStatus)pageStatus;
                                                nPageNo += 1;
                                                bResult1 = true;

                                                // ファイルの拡張子判定
                                                if (Path.GetExtension(rawData.ImgFile1).Equals(".tif", StringComparison.OrdinalIgnoreCase) ||
                                                    Path.GetExtension(rawData.ImgFile1).Equals(".tiff", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    //tif画像のとき
                                                    bResult3 = true;
                                                }
                                                else
                                                {
                                                    //jpeg画像のとき
                                                    bResult3 = false;
                                                }
                                            }
                                            else
                                            {
                                                // 見開き画像情報（左）の作成
                                                spreadPageInfo1.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Deleted;
                                                spreadPageInfo1.PageWidth = 0;
                                                spreadPageInfo1.PageHeight = 0;
                                                spreadPageInfo1.Resolution = 0;
                                                spreadPageInfo1.PageImage = null;
                                                spreadPageInfo1.OriginalImage = null;
                                                // A missing image here records the half as Deleted,
                                                // overriding the entry's Add or Updated status. The
                                                // entry is still added, so SpreadNo and PageNo stay
                                                // aligned for the pair.
                                                spreadPageInfo1.Status = Rk2PdfSpreadPageInfo.Rk2PageStatus.Deleted;
                                            }

                                            spreadPageInfo1.PageID = divideInfo.ImageFile1PageID;
                                            spreadPageInfo1.PageNo = nLeftPageNo + nFlag;
                                            spreadPageInfo1.HavePair = true;
                                            spreadPageInfo1.SpreadNo = i + 1;
                                            spreadPageInfo1.PageType = divideInfo.PageType;
                                            listSpreadPageInfo.Add(spreadPageInfo1);

                                        }
                                        Rk2PdfSpreadPageInfo spreadPageInfo2 = new Rk2PdfSpreadPageInfo();
                                        // 見開き画像情報（右）の作成
                                        if ((divideInfo.RestoreSide & 2) > 0)
                                        {
                                            if (!String.IsNullOrEmpty(divideInfo.ImageFile2))
                                            {
                                                spreadPageInfo2.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Right;
                                                tmpFileNameRight = Path.Combine(outputFilePath, string.Format("{0}_{1:D4}.pdf", outputFileNoExt, (nPageNo + 1)));


                                                // 検索可能Pdfファイルの識別
                                                string targetImgPath = null;
                                                int targetImgPage = 0;
                                                Rk2PdfEdit InFileEdit = new Rk2PdfEdit();
                                                if (InFileEdit.CheckIsSearchablePDF(divideInfo.ImageFile2, divideInfo.ImageFile2PageNo))
                                                {
                                                    //検索可能Pdfファイルが見つかった場合
                                                    targetImgPath = rawData.ImgFile2;
                                                    targetImgPage = 1;
                                                }
                                                else
                                                {
                                                    //それ以外
                                                    targetImgPath = divideInfo.ImageFile2;
                                                    targetImgPage = divideInfo.ImageFile2PageNo;
                                                }

                                                // 大容量画像データ別プロセス作成の判定に使用する値を取得する
                                                Rk2PdfNaPgdfile.FILE_INFO lpfi = new Rk2PdfNaPgdfile.FILE_INFO();
                                                lpfi = new Rk2PdfNaPgdfile.FILE_INFO();
                                                lpfi.filename = targetImgPath; // PDFファイルの場合は無いが念のため
                                                lpfi.page = targetImgPage;
                                                int pgdKey = GetPgdKey();
                                                int yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO,
                                                        pgdKey,
                                                        ref lpfi);
                                                int errcode = 0;
                                                if (yupi_ret == 0)
                                                {
                                                    yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                            Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE,
                                                            pgdKey,
                                                            ref errcode);
                                                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                                                }

                                                Int64 imgFileSize = lpfi.bih.biWidth * lpfi.bih.biHeight * (lpfi.bih.biBitCount / 8);

                                                if (imgFileSize > OTHERPROC_IMG_SIZE)
                                                {
                                                    ExecCreatePdfWithNoPageDivide(
                                                            targetImgPath,
                                                            targetImgPage,
                                                            tmpFileNameRight,
                                                            spreadPageInfo2);
                                                }
                                                else
                                                {
                                                    CreatePdfWithNoPageDivide(
                                                            targetImgPath,
                                                            targetImgPage,
                                                            tmpFileNameRight,
                                                            spreadPageInfo2);
                                                }

                                                spreadPageInfo2.PageImage = tmpFileNameRight;
                                                spreadPageInfo2.OriginalImage = divideInfo.OrgImageFile2;
                                                spreadPageInfo2.Status = (Rk2PdfSpreadPageInfo.Rk2PageStatus)pageStatus;
                                                nPageNo += 1;
                                                bResult2 = true;

                                                // ファイルの拡張子判定
                                                if (Path.GetExtension(rawData.ImgFile2).Equals(".tif", StringComparison.OrdinalIgnoreCase) ||
                                                    Path.GetExtension(rawData.ImgFile2).Equals(".tiff", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    //tif画像のとき
                                                    bResult4 = true;
                                                }
                                                else
                                                {
                                                    //jpeg画像のとき
                                                    bResult4 = false;
                                                }
                                            }
                                            else
                                            {
                                                // 見開き画像情報（右）の作成
                                                spreadPageInfo2.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Deleted;
                                                spreadPageInfo2.PageWidth = 0;
                                                spreadPageInfo2.PageHeight = 0;
                                                spreadPageInfo2.Resolution = 0;
                                                spreadPageInfo2.PageImage = null;
                                                spreadPageInfo2.OriginalImage = null;
                                                spreadPageInfo2.Status = Rk2PdfSpreadPageInfo.Rk2PageStatus.Deleted;
                                            }
                                            spreadPageInfo2.PageID = divideInfo.ImageFile2PageID;
                                            spreadPageInfo2.PageNo = nLeftPageNo + nRightPageNo;
                                            spreadPageInfo2.HavePair = true;
                                            spreadPageInfo2.SpreadNo = i + 1;
                                            spreadPageInfo2.PageType = divideInfo.PageType;
                                            listSpreadPageInfo.Add(spreadPageInfo2);
                                        }

                                        //個別の画像ファイル名
                                        string tmpImageFileNameCombine = null;
                                        ImageFormat imageFormateCombine = ImageFormat.Jpeg;

                                        // 一時ワークファイルのファイル形式を決める。
                                        if (bResult1 && bResult2 != false)
                                        {
                                            if (bResult3 && bResult4 != false)
                                            {
                                                // The merged work image is TIFF only when both raw
                                                // files end in .tif or .tiff, ignoring case. Any
                                                // other mix falls back to JPEG. Example:
                                                // "scan01.tif" plus "scan02.tif" gives
                                                // "scan01_.tif", while "scan01.tif" plus
                                                // "scan02.jpg" gives "scan01_.jpg".
                                                tmpImageFileNameCombine = Path.Combine(Path.GetDirectoryName(rawData.ImgFile1), Path.GetFileNameWithoutExtension(rawData.ImgFile1) + "_" + ".tif");
                                                imageFormateCombine = ImageFormat.Tiff;
                                            }
                                            else
                                            {
                                                tmpImageFileNameCombine = Path.Combine(Path.GetDirectoryName(rawData.ImgFile1), Path.GetFileNameWithoutExtension(rawData.ImgFile1) + "_" + ".jpg");
                                                imageFormateCombine = ImageFormat.Jpeg;
                                            }

                                            // 大容量画像データ別プロセス作成の判定に使用する値を取得する
                                            // パスを指定してのみ画像サイズを取得する
                                            Rk2PdfNaPgdfile.FILE_INFO lpfi1 = new Rk2PdfNaPgdfile.FILE_INFO();
                                            lpfi1 = new Rk2PdfNaPgdfile.FILE_INFO();
                                            lpfi1.filename = rawData.ImgFile1; // PDFファイルの場合は無いが念のため
                                            lpfi1.page = 1;
                                            int pgdKey = GetPgdKey();
                                            int yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                    Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO,
                                                    pgdKey,
                                                    ref lpfi1);
                                            int errcode = 0;
                                            if (yupi_ret == 0)
                                            {
                                                yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE,
                                                        pgdKey,
                                                        ref errcode);
                                                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                                            }

                                            // パスを指定してのみ画像サイズを取得する
                                            Rk2PdfNaPgdfile.FILE_INFO lpfi2 = new Rk2PdfNaPgdfile.FILE_INFO();
                                            lpfi2 = new Rk2PdfNaPgdfile.FILE_INFO();
                                            lpfi2.filename = rawData.ImgFile2; // PDFファイルの場合は無いが念のため
                                            lpfi2.page = 1;
                                            yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                    Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO,
                                                    pgdKey,
                                                    ref lpfi2);
                                            if (yupi_ret == 0)
                                            {
                                                yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE,
                                                        pgdKey,
                                                        ref errcode);
                                                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                                            }

                                            // The two halves are merged into one image, so the
                                            // threshold is checked against the sum of both sizes.
                                            // Example: two 2000 × 3000 24-bit pages give
                                            // 18,000,000 + 18,000,000 = 36,000,000.
                                            Int64 imgFileSize = (lpfi1.bih.biWidth * lpfi1.bih.biHeight * (lpfi1.bih.biBitCount / 8)) + 
                                                (lpfi2.bih.biWidth * lpfi2.bih.biHeight * (lpfi2.bih.biBitCount / 8));

                                            if (imgFileSize > OTHERPROC_IMG_SIZE)
                                            {
                                                ExecMergeImage(
                                                        rawData.ImgFile1,
                                                        rawData.ImgFile2,
                                                        tmpImageFileNameCombine,
                                                        imageFormateCombine,
                                                        true);
                                            }
                                            else
                                            {
                                                MergeImage(
                                                        rawData.ImgFile1,
                                                        rawData.ImgFile2,
                                                        tmpImageFileNameCombine,
                                                        imageFormateCombine,
                                                        true);
                                            }
                                            // rawData.ImgFile is set only after the merge call has
                                            // returned.
                                            rawData.ImgFile = tmpImageFileNameCombine;

                                        }
                                        else if (bResult1 && !bResult2)
                                        {

                                            rawData.ImgFile = rawData.ImgFile1;
                                        }
                                        else if (!bResult1 && bResult2 != false)
                                        {

                                            rawData.ImgFile = rawData.ImgFile2;
                                        }
                                        else
                                        {
                                            rawData.ImgFile = null;
                                        }
                                        // A divided pair always uses two book page numbers, even
                                        // when one or both halves were missing.
                                        nLeftPageNo += 2;
                                    }
                                    break;
                                // A Right page must have ImageFile2. The cover step moves
                                // single-image right covers into that slot.
                                case Rk2PageDivideInfo.Rk2BookPageDivideType.Right:
                                    {
                                        Rk2PdfSpreadPageInfo spreadPageInfo = new Rk2PdfSpreadPageInfo();
                                        if (!String.IsNullOrEmpty(divideInfo.ImageFile2))
                                        {
                                            tmpFileNameRight = Path.Combine(outputFilePath, string.Format("{0}_{1:D4}.pdf", outputFileNoExt, (nPageNo + 1)));


                                            // 検索可能Pdfファイルの識別
                                            string targetImgPath = null;
                                            int targetImgPage = 0;
                                            Rk2PdfEdit InFileEdit = new Rk2PdfEdit();
                                            if (InFileEdit.CheckIsSearchablePDF(divideInfo.ImageFile2, divideInfo.ImageFile2PageNo))
                                            {
                                                //検索可能Pdfファイルが見つかった場合
                                                targetImgPath = rawData.ImgFile2;
                                                targetImgPage = 1;
                                            }
                                            else
                                            {
                                                //それ以外
                                                targetImgPath = divideInfo.ImageFile2;
                                                targetImgPage = divideInfo.ImageFile2PageNo;
                                            }

                                            // 大容量画像データ別プロセス作成の判定に使用する値を取得する
                                            Rk2PdfNaPgdfile.FILE_INFO lpfi = new Rk2PdfNaPgdfile.FILE_INFO();
                                            lpfi = new Rk2PdfNaPgdfile.FILE_INFO();
                                            lpfi.filename = targetImgPath; // PDFファイルの場合は無いが念のため
                                            lpfi.page = targetImgPage;
                                            int pgdKey = GetPgdKey();
                                            int yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                    Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO,
                                                    pgdKey,
                                                    ref lpfi);
                                            int errcode = 0;
                                            if (yupi_ret == 0)
                                            {
                                                yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE,
                                                        pgdKey,
                                                        ref errcode);
                                                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                                            }

                                            Int64 imgFileSize = lpfi.bih.biWidth * lpfi.bih.biHeight * (lpfi.bih.biBitCount / 8);

                                            if (imgFileSize > OTHERPROC_IMG_SIZE)
                                            {
                                                ExecCreatePdfWithNoPageDivide(
                                                        targetImgPath,
                                                        targetImgPage,
                                                        tmpFileNameRight,
                                                        spreadPageInfo);
                                            }
                                            else
                                            {
                                                CreatePdfWithNoPageDivide(
                                                        targetImgPath, 
                                                        targetImgPage, 
                                                        tmpFileNameRight, 
                                                        spreadPageInfo);
                                            }

                                            spreadPageInfo.PageImage = tmpFileNameRight;
                                            spreadPageInfo.OriginalImage = divideInfo.OrgImageFile2;
                                            nPageNo += 1;
                                        }
                                        else
                                        {
                                            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.Unexpected);
                                        }
                                        spreadPageInfo.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Right;
                                        spreadPageInfo.PageID = divideInfo.ImageFile2PageID;
                                        // A single page uses one book page number. The
                                        // pre-increment stores the new counter value.
                                        spreadPageInfo.PageNo = ++nLeftPageNo;
                                        if (divideInfo.PairState == Rk2PageDivideInfo.Rk2PagePairState.HavePair)
                                        {
                                            spreadPageInfo.HavePair = true;
                                        }
                                        else
                                        {
                                            spreadPageInfo.HavePair = false;
                                        }
                                        spreadPageInfo.SpreadNo = i + 1;
                                        spreadPageInfo.Status = (Rk2PdfSpreadPageInfo.Rk2PageStatus)pageStatus;
                                        spreadPageInfo.PageType = divideInfo.PageType;
                                        listSpreadPageInfo.Add(spreadPageInfo);

                                        // A single right page uses its raw image as it is, with no
                                        // merge or cut.
                                        rawData.ImgFile = rawData.ImgFile2;
                                    }
                                    break;
                                // Both images are required here. A cover is retyped to Combine
                                // only when both are present.
                                case Rk2PageDivideInfo.Rk2BookPageDivideType.CombineToLeft:
                                case Rk2PageDivideInfo.Rk2BookPageDivideType.CombineToRight:
                                    {
                                        // Either slot empty means the entry was labelled Combine
                                        // without two images, so the run stops with Unexpected.
                                        if (String.IsNullOrEmpty(divideInfo.ImageFile1) || String.IsNullOrEmpty(divideInfo.ImageFile2))
                                        {
                                            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.Unexpected);
                                        }

                                        Rk2PdfSpreadPageInfo spreadPageInfo3 = new Rk2PdfSpreadPageInfo();
                                        tmpFileNameLeft = Path.Combine(outputFilePath, string.Format("{0}_{1:D4}.pdf", outputFileNoExt, (nPageNo + 1)));

                                        // ファイルの拡張子判定
                                        bool bTemp1 = false;
                                        bool bTemp2 = false;

                                        if (Path.GetExtension(rawData.ImgFile1).Equals(".tif", StringComparison.OrdinalIgnoreCase) ||
                                            Path.GetExtension(rawData.ImgFile1).Equals(".tiff", StringComparison.OrdinalIgnoreCase))
                                        {
                                            //tif画像のとき
                                            bTemp1= true;
                                        }
                                        else
                                        {
                                            //jpeg画像のとき
                                            bTemp1 = false;
                                        }

                                        if (Path.GetExtension(rawData.ImgFile2).Equals(".tif", StringComparison.OrdinalIgnoreCase) ||
                                            Path.GetExtension(rawData.ImgFile2).Equals(".tiff", StringComparison.OrdinalIgnoreCase))
                                        {
                                            //tif画像のとき
                                            bTemp2 = true;
                                        }
                                        else
                                        {
                                            //jpeg画像のとき
                                            bTemp2 = false;
                                        }

                                        //個別の画像ファイル名
                                        string imageFileNameCombine = null;
                                        ImageFormat imageFormateCombine = ImageFormat.Jpeg;

                                        // 一時ワークファイルのファイル形式を決める。
                                        if (bTemp1 && bTemp2 != false)
                                        {
                                            imageFileNameCombine = Path.Combine(Path.GetDirectoryName(rawData.ImgFile1), Path.GetFileNameWithoutExtension(rawData.ImgFile1) + "_" + ".tif");
                                            imageFormateCombine = ImageFormat.Tiff;

                                        }
                                        else
                                        {
                                            imageFileNameCombine = Path.Combine(Path.GetDirectoryName(rawData.ImgFile1), Path.GetFileNameWithoutExtension(rawData.ImgFile1) + "_" + ".jpg");
                                            imageFormateCombine = ImageFormat.Jpeg;
                                        }
                                        string targetImgPath1 = null;
                                        string targetImgPath2 = null;
                                        int targetImgPage1 = 0;
                                        int targetImgPage2 = 0;
                                        // OCR付きPDF画像の場合はOCR元画像を利用する。
                                        Rk2PdfEdit InFileEdit = new Rk2PdfEdit();
                                        // If either half is a searchable PDF page, both halves
                                        // switch to their raw images, page 1. This keeps the
                                        // merged page from mixing the two kinds of source.
                                        if (InFileEdit.CheckIsSearchablePDF(divideInfo.ImageFile1, divideInfo.ImageFile1PageNo)
                                            || InFileEdit.CheckIsSearchablePDF(divideInfo.ImageFile2, divideInfo.ImageFile2PageNo))
                                        {
                                            targetImgPath1 = rawData.ImgFile1;
                                            targetImgPage1 = 1;
                                            targetImgPath2 = rawData.ImgFile2;
                                            targetImgPage2 = 1;
                                        }
                                        else
                                        { 
                                            targetImgPath1 = divideInfo.ImageFile1;
                                            targetImgPage1 = divideInfo.ImageFile1PageNo;
                                            targetImgPath2 = divideInfo.ImageFile2;
                                            targetImgPage2 = divideInfo.ImageFile2PageNo;
                                        }

                                        // 大容量画像データ別プロセス作成の判定に使用する値を取得する
                                        Rk2PdfNaPgdfile.FILE_INFO lpfi1 = new Rk2PdfNaPgdfile.FILE_INFO();
                                        lpfi1 = new Rk2PdfNaPgdfile.FILE_INFO();
                                        lpfi1.filename = targetImgPath1; // PDFファイルの場合は無いが念のため
                                        lpfi1.page = targetImgPage1;
                                        int pgdKeyW = GetPgdKey();
                                        int yupi_retW = Rk2PdfNaPgdfile.PgdFileEntry(
                                                Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO,
                                                pgdKeyW,
                                                ref lpfi1);
                                        int errcodeW = 0;
                                        if (yupi_retW == 0)
                                        {
                                            yupi_retW = Rk2PdfNaPgdfile.PgdFileEntry(
                                                    Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE,
                                                    pgdKeyW,
                                                    ref errcodeW);
                                            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                                        }

                                        // The size of the second half is taken under the same key
                                        // as the first. The sum below uses both sizes.
                                        Rk2PdfNaPgdfile.FILE_INFO lpfi2 = new Rk2PdfNaPgdfile.FILE_INFO();
                                        lpfi2 = new Rk2PdfNaPgdfile.FILE_INFO();
                                        lpfi2.filename = targetImgPath2; // PDFファイルの場合は無いが念のため
                                        lpfi2.page = targetImgPage2;
                                        yupi_retW = Rk2PdfNaPgdfile.PgdFileEntry(
                                                Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO,
                                                pgdKeyW,
                                                ref lpfi2);

                                        Int64 imgFileSizeW = (lpfi1.bih.biWidth * lpfi1.bih.biHeight * (lpfi1.bih.biBitCount / 8)) + 
                                                (lpfi2.bih.biWidth * lpfi2.bih.biHeight * (lpfi2.bih.biBitCount / 8));

                                        if (imgFileSizeW > OTHERPROC_IMG_SIZE)
                                        {
                                            //２ページを貼り合わせた画像を作る。
                                            ExecCreatePdfWithPageMerge(
                                                    targetImgPath1,
                                                    targetImgPage1,
                                                    targetImgPath2,
                                                    targetImgPage2,
                                                    tmpFileNameLeft,
                                                    spreadPageInfo3);
                                        }
                                        else
                                        {
                                            //２ページを貼り合わせた画像を作る。
                                            CreatePdfWithPageMerge(
                                                    targetImgPath1, 
                                                    targetImgPage1, 
                                                    targetImgPath2, 
                                                    targetImgPage2, 
                                                    tmpFileNameLeft, 
                                                    spreadPageInfo3);
                                        }

                                        nPageNo += 1;
                                        spreadPageInfo3.PageID = divideInfo.ImageFile1PageID;
                                        // A combined page uses only one book page number, unlike a
                                        // divided pair, which uses two.
                                        spreadPageInfo3.PageNo = ++nLeftPageNo;
                                        spreadPageInfo3.Status = (Rk2PdfSpreadPageInfo.Rk2PageStatus)pageStatus;
                                        if (divideInfo.PairState == Rk2PageDivideInfo.Rk2PagePairState.HavePair)
                                        {
                                            spreadPageInfo3.HavePair = true;
                                        }
                                        else
                                        {
                                            spreadPageInfo3.HavePair = false;
                                        }
                                        spreadPageInfo3.SpreadNo = i + 1;
                                        if (divideInfo.PageDivideType == Rk2PageDivideInfo.Rk2BookPageDivideType.CombineToLeft)
                                        {
                                            spreadPageInfo3.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Left;
                                        }
                                        else
                                        {
                                            spreadPageInfo3.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Right;
                                        }
                                        // A combined page yields exactly one output file. It is
                                        // stored under the left-side name, with the first image's
                                        // PageID and original file, whether it combines to the
                                        // left or to the right.
                                        spreadPageInfo3.PageImage = tmpFileNameLeft;
                                        spreadPageInfo3.OriginalImage = divideInfo.OrgImageFile1;
                                        spreadPageInfo3.PageType = divideInfo.PageType;
                                        listSpreadPageInfo.Add(spreadPageInfo3);

                                        //大容量画像データ別プロセス作成の判定に使用する値を取得する
                                        //パスを指定してのみ画像サイズを取得する
                                        lpfi1 = new Rk2PdfNaPgdfile.FILE_INFO();
                                        lpfi1.filename = rawData.ImgFile1; // PDFファイルの場合は無いが念のため
                                        lpfi1.page = 1;
                                        yupi_retW = Rk2PdfNaPgdfile.PgdFileEntry(
                                                Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO,
                                                pgdKeyW,
                                                ref lpfi1);
                                        if (yupi_retW == 0)
                                        {
                                            yupi_retW = Rk2PdfNaPgdfile.PgdFileEntry(
                                                    Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE,
                                                    pgdKeyW,
                                                    ref errcodeW);
                                            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                                        }

                                        //パスを指定してのみ画像サイズを取得する
                                        lpfi2 = new Rk2PdfNaPgdfile.FILE_INFO();
                                        lpfi2.filename = rawData.ImgFile2; // PDFファイルの場合は無いが念のため
                                        lpfi2.page = 1;
                                        yupi_retW = Rk2PdfNaPgdfile.PgdFileEntry(
                                                Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO,
                                                pgdKeyW,
                                                ref lpfi2);

                                        // As above, the threshold is compared with the sum of both
                                        // raw image sizes, since they are merged into one file.
                                        imgFileSizeW = (lpfi1.bih.biWidth * lpfi1.bih.biHeight * (lpfi1.bih.biBitCount / 8)) +
                                                (lpfi2.bih.biWidth * lpfi2.bih.biHeight * (lpfi2.bih.biBitCount / 8));

                                        //一時ワークファイルのファイル形式で繋ぎ画像を作る。
                                        if (imgFileSizeW > OTHERPROC_IMG_SIZE)
                                        {
                                            //２ページを貼り合わせた画像を作る。
                                            ExecMergeImage(
                                                    rawData.ImgFile1,
                                                    rawData.ImgFile2,
                                                    imageFileNameCombine,
                                                    imageFormateCombine,
                                                    true);
                                        }
                                        else
                                        {
                                            //２ページを貼り合わせた画像を作る。 
                                            MergeImage(
                                                    rawData.ImgFile1, 
                                                    rawData.ImgFile2, 
                                                    imageFileNameCombine, 
                                                    imageFormateCombine, 
                                                    true);  // 比較しやすいように白挿入指定。
                                        }

                                        // The merged image becomes the raw image for this entry,
                                        // in place of the two separate files.
                                        rawData.ImgFile = imageFileNameCombine;
                                    }
                                    break;
                                case Rk2PageDivideInfo.Rk2BookPageDivideType.Left:
                                    {
                                        Rk2PdfSpreadPageInfo spreadPageInfo = new Rk2PdfSpreadPageInfo();
                                        // A Left page must have ImageFile1. The cover step moves
                                        // single-image left covers into that slot.
                                        if (!String.IsNullOrEmpty(divideInfo.ImageFile1))
                                        {
                                            tmpFileNameLeft = Path.Combine(outputFilePath, string.Format("{0}_{1:D4}.pdf", outputFileNoExt, (nPageNo + 1)));


                                            // 検索可能Pdfファイルの識別
                                            string targetImgPath = null;
                                            int targetImgPage = 0;
                                            Rk2PdfEdit InFileEdit = new Rk2PdfEdit();
                                            if (InFileEdit.CheckIsSearchablePDF(divideInfo.ImageFile1, divideInfo.ImageFile1PageNo))
                                            {
                                                //検索可能Pdfファイルが見つかった場合
                                                targetImgPath = rawData.ImgFile1;
                                                targetImgPage = 1;
                                            }
                                            else
                                            {
                                                //それ以外
                                                targetImgPath = divideInfo.ImageFile1;
                                                targetImgPage = divideInfo.ImageFile1PageNo;
                                            }

                                            // 大容量画像データ別プロセス作成の判定に使用する値を取得する
                                            Rk2PdfNaPgdfile.FILE_INFO lpfi = new Rk2PdfNaPgdfile.FILE_INFO();
                                            lpfi = new Rk2PdfNaPgdfile.FILE_INFO();
                                            lpfi.filename = targetImgPath; // PDFファイルの場合は無いが念のため
                                            lpfi.page = targetImgPage;
                                            int pgdKey = GetPgdKey();
                                            int yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                    Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO,
                                                    pgdKey,
                                                    ref lpfi);
                                            int errcode = 0;
                                            if (yupi_ret == 0)
                                            {
                                                yupi_ret = Rk2PdfNaPgdfile.PgdFileEntry(
                                                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE,
                                                        pgdKey,
                                                        ref errcode);
                                                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                                            }

                                            Int64 imgFileSize = lpfi.bih.biWidth * lpfi.bih.biHeight * (lpfi.bih.biBitCount/8);

                                            if (imgFileSize > OTHERPROC_IMG_SIZE)
                                            {
                                                ExecCreatePdfWithNoPageDivide(
                                                        targetImgPath,
                                                        targetImgPage,
                                                        tmpFileNameLeft,
                                                        spreadPageInfo);
                                            }
                                            else
                                            {
                                                CreatePdfWithNoPageDivide(
                                                        targetImgPath, 
                                                        targetImgPage, 
                                                        tmpFileNameLeft, 
                                                        spreadPageInfo);
                                            }

                                            spreadPageInfo.PageImage = tmpFileNameLeft;
                                            spreadPageInfo.OriginalImage = divideInfo.OrgImageFile1;
                                            nPageNo += 1;
                                        }
                                        else
                                        {
                                            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.Unexpected);
                                        }
                                        // This cast goes by underlying value. It relies on Left
                                        // having the same numeric value in Rk2BookPageDivideType
                                        // and Rk2BookPageSide.
                                        spreadPageInfo.PageSide = (Rk2PdfSpreadPageInfo.Rk2BookPageSide)divideInfo.PageDivideType;
                                        spreadPageInfo.PageID = divideInfo.ImageFile1PageID;
                                        spreadPageInfo.PageNo = ++nLeftPageNo;
                                        if (divideInfo.PairState == Rk2PageDivideInfo.Rk2PagePairState.HavePair)
                                        {
                                            spreadPageInfo.HavePair = true;
                                        }
                                        else
                                        {
                                            spreadPageInfo.HavePair = false;
                                        }
                                        spreadPageInfo.SpreadNo = i + 1;
                                        spreadPageInfo.Status = (Rk2PdfSpreadPageInfo.Rk2PageStatus)pageStatus;
                                        spreadPageInfo.PageType = divideInfo.PageType;
                                        listSpreadPageInfo.Add(spreadPageInfo);

                                        // A single left page uses its raw image as it is.
                                        rawData.ImgFile = rawData.ImgFile1;
                                    }
                                    break;

                                // NoInfo and any other divide type become one undivided page from
                                // ImageFile1. ImageFile1 must be non-empty.
                                case Rk2PageDivideInfo.Rk2BookPageDivideType.NoInfo:
                                default:
                                    {
                                        Rk2PdfSpreadPageInfo spreadPageInfo = new Rk2PdfSpreadPageInfo();
                                        if (!String.IsNullOrEmpty(divideInfo.ImageFile1))
                                        {
                                            tmpFileNameLeft = Path.Combine(outputFilePath, string.Format("{0}_{1:D4}.pdf", outputFileNoExt, (nPageNo + 1)));


                                            // 検索可能Pdfファイルの識別
                                            string targetImgPath = null;
                                            int targetImgPage = 0;
                                            Rk2PdfEdit InFileEdit = new Rk2PdfEdit();
                                            if (InFileEdit.CheckIsSearchablePDF(divideInfo.ImageFile1, divideInfo.ImageFile1PageNo))
                                            {
                                                //検索可能Pdfファイルが見つかった場合
                                                targetImgPath = rawData.ImgFile1;
                                                targetImgPage = 1;
                                            }
                                            else
                                            {
                                                //それ以外
                                                targetImgPath = divideInfo.ImageFile1;
                                                targetImgPage = divideInfo.ImageFile1PageNo;
                                            }


                                            // This branch has no size lookup. The in-process call
                                            // is used whatever the image size.
                                            CreatePdfWithNoPageDivide(
                                                    targetImgPath, 
                                                    targetImgPage, 
                                                    tmpFileNameLeft, 
                                                    spreadPageInfo);

                                            spreadPageInfo.PageImage = tmpFileNameLeft;
                                            spreadPageInfo.OriginalImage = divideInfo.OrgImageFile1;
                                            nPageNo += 1;

                                            // ImgFile is set here, inside the branch that has just
                                            // produced the page.
                                            rawData.ImgFile = rawData.ImgFile1;
                                        }
                                        else
                                        {
                                            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.Unexpected);
                                        }
                                        if (divideInfo.RestoreSide == 1) // 左のみ保存
                                        {
                                            spreadPageInfo.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Left;
                                        }
                                        else if (divideInfo.RestoreSide == 2) // 右のみ保存
                                        {
                                            spreadPageInfo.PageSide = Rk2PdfSpreadPageInfo.Rk2BookPageSide.Right;
                                        }
                                        else
                                        {
                                            // When RestoreSide is neither 1 nor 2, the side comes
                                            // from casting PageDivideType by underlying value, as
                                            // in the Left case.
                                            spreadPageInfo.PageSide = (Rk2PdfSpreadPageInfo.Rk2BookPageSide)divideInfo.PageDivideType;
                                        }
                                        // The PageID comes from the first image when it is
                                        // positive, otherwise from the second.
                                        if (divideInfo.ImageFile1PageID > 0)
                                        {
                                            spreadPageInfo.PageID = divideInfo.ImageFile1PageID;
                                        }
                                        else
                                        {
                                            spreadPageInfo.PageID = divideInfo.ImageFile2PageID;
                                        }
                                        spreadPageInfo.PageNo = ++nLeftPageNo;
                                        if (divideInfo.PairState == Rk2PageDivideInfo.Rk2PagePairState.HavePair)
                                        {
                                            spreadPageInfo.HavePair = true;
                                        }
                                        else
                                        {
                                            spreadPageInfo.HavePair = false;
                                        }
                                        spreadPageInfo.SpreadNo = i + 1;
                                        spreadPageInfo.Status = (Rk2PdfSpreadPageInfo.Rk2PageStatus)pageStatus;
                                        spreadPageInfo.PageType = divideInfo.PageType;
                                        listSpreadPageInfo.Add(spreadPageInfo);

                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // 見開きページ数
                            nLeftPageNo++;
                        }

                        // 進捗
                        eventArgsEvent.Status = Rk2PdfProgressEventArgs.EventStatus.EndConvert;
                        // PageTotal and PageDoned both carry the number of files produced so far,
                        // not a final total.
                        eventArgsEvent.PageTotal = nPageNo;
                        eventArgsEvent.PageDoned = nPageNo;
                        OnProgress(eventArgsEvent);
                        // 処理完了
                        eventArgsEvent.Status = Rk2PdfProgressEventArgs.EventStatus.NotifyPageCount;
                        OnProgress(eventArgsEvent);
                    }

                    // TotalPage counts generated page files only. Unchanged entries are not
                    // included.
                    generatePdfInfo.TotalPage = nPageNo;
                    // OCR実行
                    eventArgsEvent.Status = Rk2PdfProgressEventArgs.EventStatus.StartOCR;
                    OnProgress(eventArgsEvent);

                    if (generatePdfInfo.IsProcOCR)
                    {
                        int nRet;
                        // OCR reads from and writes to the same outputFileName, starting at page
                        // 1.
                        AppendOCR(outputFileName, outputFileName, 1, isOutputText, listText, generatePdfInfo, eventArgsEvent, settings, out nRet);
                    }

                    // OCR中
                    eventArgsEvent.Status = Rk2PdfProgressEventArgs.EventStatus.EndOCR;
                    OnProgress(eventArgsEvent);
                    // 完成
                    eventArgsEvent.Status = Rk2PdfProgressEventArgs.EventStatus.EndGenerate;
                    OnProgress(eventArgsEvent);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }
    }
}
