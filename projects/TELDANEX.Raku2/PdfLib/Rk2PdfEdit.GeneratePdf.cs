/*
 * Converts an input file into PDF output through the native Rk2PdfNaPgdfile entry point and can
 * return rendered page bitmaps; it also holds printer, lock-file and file-extension helpers.
 * GeneratePdfByConvert checks the input, reads its page information, copies one FILE_INFO per page
 * into unmanaged memory and asks the library to save them as PDF. Afterwards it may split A3/B4
 * pages, turn landscape pages and append OCR text. Native handles inside FILE_INFO are released
 * through pgd_MemFree, and page arrays through pgd_FileInfoArrayFree followed by FreeCoTaskMem.
 * Progress is reported through OnProgress by changing the Status of one shared event-args object
 * in sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace TELDANEX.Raku2.Core.PdfLib
{
	public partial class Rk2PdfEdit : IDisposable
	{
		private const string cnstRk2PRINTERNAMESmart = "Raku2 Smart ImageWriter";
		private const string cnstRk2PRINTERNAME = "Raku2 ImageWriter";
		private const string cnstRk2IWrtREGKEY = "Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\RKiwrtK.exe";
		private const string cnstRk2IWrtREGVAL = "Path";
		private const string cnstRk2IWrtINISubfolder0 = "TELDANEX\\Raku2SImageWriter";
		private const string cnstRk2IWrtINISubfolder1 = "UserProfile";
		private const string cnstRk2IWrtININame = "sbiwrt.rki";
		private const string cnstRk2IWrtActionPrint = "print";
		private const string cnstRk2IWrtActionPrintJ = "印刷";
		private const string cnstRk2IWrtActionPrintTo = "printTo";
		private const string cnstRk2IWrtLockFile = "~Write.Locked";

		/// <summary>
		/// Returned by MakeImageWriteLockedFile when the last attempt to create the lock file
		/// failed with an IO or access error.
		/// </summary>
		private const int ERRORWRITELOCKBUSY = -16;
		private const int IWrtDEFALUTSTATUS = -9;

		internal const int ERR_OFFICEOPE_OK = 0;
		internal const int ERR_OFFICEOPE_NOREG = (-1);
		internal const int ERR_OFFICEOPE_FAILED = (-3);
		internal const int ERR_OFFICEOPE_CANCEL = (-9);

		private const double COVER_SPREAD_RATE = 0.7;

		private const string cs_LeadstrTempDir = "_rk2_smrt_";
		private const string cs_LeadstrTempFile = "_rk2s_";

		internal const long OTHERPROC_IMG_SIZE = 104410404;

		internal const string RK2PDFLIBEXE_EXE = "Rk2PdfLibExe.exe";
		internal const int RK2PDFLIBEXE_MP_SIZE = 1048576;

		private static int sm_InitCount;
		private static int sm_InitThreadId;
		private string m_OpenFilePath;
		private CopyFileToTempDirInfo m_OpenFilePathCopyInfo;
		private List<PageCacheData> m_PageCache;
		private Rk2PdfEditException.PdfEdtError m_LastErrorCode;
		private int m_ErrorDetaile;
		private int m_LogMode;

		public int LastErrorCodeGeneratePDF { get; set; }

		/// <summary>
		/// Runs generation through StartGeneratePdf, which also returns the settings and native key
		/// used below. When isReturnBitmapImage is set, it then renders up to nReturnBitmapImage
		/// pages, starting at startPageNumber, into listBitmapImage. Any failure other than
		/// OutOfMemoryException is wrapped as FailedGenExportOrBitmapImage.
		/// </summary>
		[Obsolete( "使わないでください。Unicode対応等メンテされていません。" )]
		public void GeneratePDF( string inputFileName, string outputFileName, int separatePages = 1, bool isOutputText = false, List<string>? listText = null, bool isReturnBitmapImage = false, int startPageNumber = 1, int nReturnBitmapImage = 1, int widthBitmapImage = 0, int heightBitmapImage = 0, List<BitmapImage>? listBitmapImage = null, Rk2PdfGenerateInfo? generatePdfInfo = null )
		{
			// Calls that share objLockGeneratePDF run one at a time, so their generation steps and
			// progress events do not interleave.
			lock( objLockGeneratePDF ) {
				GenSettings genSettings;
				int pgdKey;
				Rk2PdfProgressEventArgs eventArgs = StartGeneratePdf( ref inputFileName, ref outputFileName, separatePages,
					isOutputText, listText, null, generatePdfInfo, out genSettings, out pgdKey );
				int iRet;

				if( isReturnBitmapImage ) {
					try {
						int iErrCode = 0;
						int bitmapWidth = widthBitmapImage;
						int bitmapHeight = heightBitmapImage;

						string outputDir = System.IO.Path.GetDirectoryName( outputFileName )!;
						string outputBase = System.IO.Path.GetFileNameWithoutExtension( outputFileName );

						// Split output files are named from the output path without its extension,
						// passed through pvmtToAnsiPathWithNoErr.
						string tempOutputFileName = System.IO.Path.Combine( outputDir, outputBase );
						tempOutputFileName = pvmtToAnsiPathWithNoErr( tempOutputFileName );

						Rk2PdfNaPgdfile.FILE_INFO fi = default( Rk2PdfNaPgdfile.FILE_INFO );

						for( int i = 0; i < nReturnBitmapImage; ++i ) {
							int p = startPageNumber + i;
							// generatePdfInfo must be non-null whenever bitmaps are requested.
							// Page numbers beyond TotalPage end the loop early, so the list can
							// hold fewer than nReturnBitmapImage images.
							if( p > generatePdfInfo!.TotalPage ) {
								break;
							}

							string genPdfName = outputFileName;
							if( separatePages > 0 ) {
								// Maps a global page to its split file and its page within that
								// file. For example, separatePages 3, startPageNumber 5 and i 0
								// give index 4: p = 4 % 3 + 1 = 2 and file index 4 / 3 + 1 = 2, so
								// page 2 of "<base>_0002.pdf" is used.
								p = ( ( startPageNumber - 1 + i ) % separatePages ) + 1;
								int filePageIndex = ( ( startPageNumber - 1 + i ) / separatePages ) + 1;
								genPdfName = string.Format( "{0}_{1:D4}.pdf",
									tempOutputFileName, filePageIndex );
							}

							// A zero width or height means the native page size is used. It is
							// read from the bitmap header of that page in the generated file.
							if( widthBitmapImage == 0 || heightBitmapImage == 0 ) {

								fi = default( Rk2PdfNaPgdfile.FILE_INFO );
								fi.filename = genPdfName;
								fi.page = p;
								iRet = Rk2PdfNaPgdfile.PgdFileEntry( Rk2PdfNaPgdfile.eFuncId.PGDF_GET_PDFFILEINFO, pgdKey, ref fi );
								// PgdFileEntry returns zero on failure. The native error code is
								// then fetched and shown, and the page info is freed before the
								// exception is thrown.
								if( iRet == 0 ) {

									iRet = Rk2PdfNaPgdfile.PgdFileEntry( Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdKey, ref iErrCode );
									Rk2PdfNaPgdfile.PgdFileEntryErrDisp( iErrCode );

									pgd_MemFree( ref fi );

									throw new Rk2PdfEditException(
										Rk2PdfEditException.PdfEdtError.RunTime );
								}

								// The size is copied out first, because pgd_MemFree releases the
								// native buffers that belong to fi.
								bitmapWidth = fi.bih.biWidth;
								bitmapHeight = fi.bih.biHeight;

								pgd_MemFree( ref fi );
							}

							// A switchDIBmethod of 0 opens the generated PDF in a separate
							// Rk2PdfEdit and renders the page there. Any other value renders
							// through GetBitmapImageByPgdfile.
							if( genSettings.switchDIBmethod == 0 ) {
								BitmapImage bitmap = new BitmapImage();
								using( Rk2PdfEdit pdf = new Rk2PdfEdit() ) {
									pdf.OpenPDF( genPdfName );
									try {
										bitmap = pdf.GetAsBitmapImage( p, bitmapWidth, bitmapHeight, true );
									}
									finally {
										pdf.ClosePDF();
									}
								}

								if( bitmap == null ) {
									throw new Rk2PdfEditException( Rk2PdfEditException.PdfEdtError.Unexpected );
								}
								listBitmapImage!.Add( bitmap );
							}
							else {
								int nWidth = 1;
								BitmapImage bmpImg =
									GetBitmapImageByPgdfile( genPdfName, p, false, true, nWidth, genSettings );
								// dispose StreamSource
								bmpImg.StreamSource.Close();
								listBitmapImage!.Add( bmpImg );
							}
						}
					}
					catch( Exception e ) {
						// OutOfMemoryException is rethrown unchanged. Every other exception
						// becomes FailedGenExportOrBitmapImage, which keeps the original exception
						// as its inner exception.
						if( e is OutOfMemoryException ) {
							throw;
						}

						throw new Rk2PdfEditException( e, Rk2PdfEditException.PdfEdtError.FailedGenExportOrBitmapImage );
					}
				}

				// The final event reports TotalPage as both the pages done and the page total. It
				// dereferences generatePdfInfo even when no bitmaps were requested.
				eventArgs.Status = Rk2PdfProgressEventArgs.EventStatus.EndGenerate;
				eventArgs.PageDoned = generatePdfInfo.TotalPage;
				eventArgs.PageTotal = generatePdfInfo.TotalPage;
				OnProgress( eventArgs );
			}
		}

		/// <summary>
		/// Direct conversion path. It checks that the input is supported, reads its page info,
		/// saves all pages as PDF in a single native call and sets TotalPage. It then runs optional
		/// A3/B4 division, landscape turning and OCR. Only separatePages of 1 or less is handled;
		/// larger values throw NotImplemented.
		/// </summary>
		internal void GeneratePdfByConvert( string? inputFileName, string outputFileName, int separatePages, bool isOutputText, List<string>? listText, List<Rk2PdfGeneratePageType>? listPageType, Rk2PdfGenerateInfo? generatePdfInfo, Rk2PdfProgressEventArgs? eventArgs, string dllPath, GenSettings genSettings )
		{
			int iErrCode = 0;
			int iPageNumber = 0;
			int pgdKey = GetPgdKey();

			Rk2PdfNaPgdfile.FILE_INFO pgdFileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
			pgdFileInfo.filename = inputFileName!;
			pgdFileInfo.page = 1;
			// If the support check fails, the exception depends on the input. A name with a PDF
			// extension, or native code 1521 or 1505, gives UnSupportedFormatAndContinue. Any
			// other code gives Unexpected.
			int iRet = Rk2PdfNaPgdfile.PgdFileEntry( Rk2PdfNaPgdfile.eFuncId.PGDF_CHECK_SUPPORTED, pgdKey, ref pgdFileInfo );
			if( iRet == 0 ) {

				iRet = Rk2PdfNaPgdfile.PgdFileEntry( Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdKey, ref iErrCode );
				Rk2PdfNaPgdfile.PgdFileEntryErrDisp( iErrCode );

				pgd_MemFree( ref pgdFileInfo );

				if( CheckIsPDFFile( inputFileName!, genSettings ) ) {
					throw new Rk2PdfEditException(
						Rk2PdfEditException.PdfEdtError.UnSupportedFormatAndContinue );
				}

				if( iErrCode == 1521 ) {

					throw new Rk2PdfEditException(
						Rk2PdfEditException.PdfEdtError.UnSupportedFormatAndContinue );
				}
				else if( iErrCode == 1505 ) {
					
					throw new Rk2PdfEditException(
						Rk2PdfEditException.PdfEdtError.UnSupportedFormatAndContinue );
				}
				else {

					throw new Rk2PdfEditException(
						Rk2PdfEditException.PdfEdtError.Unexpected );
				}
			}

			string lpConvImgName = null!;
			try {

				bool retryConvImg = false;
				// The loop runs at most twice. The second pass happens only after a PNG has been
				// converted to 24 bits, and the retryConvImg flag stops a second conversion.
				while( true ) {

					pgdFileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
					pgdFileInfo.filename = inputFileName!;
					pgdFileInfo.page = 1;
					iRet = Rk2PdfNaPgdfile.PgdFileEntry( Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO, pgdKey, ref pgdFileInfo );
					if( iRet == 0 ) {

						iRet = Rk2PdfNaPgdfile.PgdFileEntry( Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdKey, ref iErrCode );
						Rk2PdfNaPgdfile.PgdFileEntryErrDisp( iErrCode );

						pgd_MemFree( ref pgdFileInfo );

						// Failures here are classified in this order: PDF extension first, then
						// code 1521 with the one-time PNG retry, then 1505. Anything else becomes
						// RunTime, not the Unexpected used by the support check.
						if( CheckIsPDFFile( inputFileName!, genSettings ) ) {

							throw new Rk2PdfEditException(
								Rk2PdfEditException.PdfEdtError.UnSupportedFormatAndContinue );
						}
						else if( iErrCode == 1521 ) {

							// PNG: convert to 24bit and retry once
							if( !retryConvImg && CheckIsPng( inputFileName! ) ) {
								// The converted copy replaces inputFileName for every later step,
								// including page reads, GetPDFInfo and OCR. The finally block at
								// the end deletes its directory.
								lpConvImgName = GetConvertedFileName( inputFileName! );
								ConvertImageTo24bit( inputFileName!, lpConvImgName );
								retryConvImg = true;

								inputFileName = lpConvImgName;
								continue;
							}
							else {

								throw new Rk2PdfEditException(
									Rk2PdfEditException.PdfEdtError.UnSupportedFormatAndContinue );
							}
						}
						else if( iErrCode == 1505 ) {

							throw new Rk2PdfEditException(
								Rk2PdfEditException.PdfEdtError.UnSupportedFormatAndContinue );
						}
						else {

							throw new Rk2PdfEditException(
								Rk2PdfEditException.PdfEdtError.RunTime );
						}
					}

					break;
				}
				// The page count in pgdFileInfo.total stays readable after this call, because only
				// the native handles are released.
				pgd_MemFree( ref pgdFileInfo );

				// Listeners first receive NotifyPageCount and then StartGenerate, both carrying
				// the input page count.
				eventArgs!.Status = Rk2PdfProgressEventArgs.EventStatus.NotifyPageCount;
				eventArgs.PageTotal = pgdFileInfo.total;
				OnProgress( eventArgs );

				eventArgs.Status = Rk2PdfProgressEventArgs.EventStatus.StartGenerate;
				eventArgs.PageTotal = pgdFileInfo.total;
				eventArgs.TypeProc = Rk2PdfProgressEventArgs.ConverType.DirectConvert;
				OnProgress( eventArgs );

				Rk2PdfNaPgdfile.FUNC_INFO pgdFunkInfo = RetrievePgdFuncInfo( Rk2PdfNaPgdfile.PIMG_PDF, true );

				Rk2PdfNaPgdfile.FILE_INFO fileInfoForPages = new Rk2PdfNaPgdfile.FILE_INFO();

                // Inside this branch, separatePages > 0 means exactly 1. That value turns on
                // sequence-numbered output, and 0 or less produces a single file.
                if( separatePages <= 1 )
				{
					IntPtr pFileInfoForPages = (System.IntPtr)(0);
					int iFileInfoCntForPages = 0;

#pragma warning disable
					Rk2PdfNaPgdfile.FILE_INFO? fileInfoBufferForPages = null;
					bool objSaveFileReleaseMem = false;
#pragma warning restore
					Rk2PdfNaPgdfile.SAVE_FILE objSaveFile = default( Rk2PdfNaPgdfile.SAVE_FILE );
					try {

						// The buffer holds total consecutive FILE_INFO structs, so its size is the
						// page count times the struct size.
						pFileInfoForPages = Marshal.AllocCoTaskMem( pgdFileInfo.total * Marshal.SizeOf( pgdFileInfo ) );
						IntPtr lpr = pFileInfoForPages;

						iFileInfoCntForPages = 0;
						for( int i = 0; i < pgdFileInfo.total; ++i ) {

							fileInfoForPages = new Rk2PdfNaPgdfile.FILE_INFO();
							fileInfoForPages.filename = inputFileName!;
							fileInfoForPages.page = ( i + 1 );
							// PDF inputs are read page by page with PGDF_GET_PDFFILEINFO. Every
							// other format uses PGDF_GET_FILEINFO.
							if( pgdFileInfo.id == Rk2PdfNaPgdfile.PIMG_PDF ) {
								iRet = Rk2PdfNaPgdfile.PgdFileEntry( Rk2PdfNaPgdfile.eFuncId.PGDF_GET_PDFFILEINFO, pgdKey, ref fileInfoForPages );
							}
							else {

								iRet = Rk2PdfNaPgdfile.PgdFileEntry( Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO, pgdKey, ref fileInfoForPages );
							}
							if( iRet == 0 ) {

								iRet = Rk2PdfNaPgdfile.PgdFileEntry( Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdKey, ref iErrCode );
								Rk2PdfNaPgdfile.PgdFileEntryErrDisp( iErrCode );

								throw new Rk2PdfEditException(
									Rk2PdfEditException.PdfEdtError.RunTime );
							}

							// A page wider than it is tall gets genSettings.turnLandscape, but
							// only when rotation is requested and A3/B4 division is not. When
							// division is on, turning is done later by pageLandscapeToPortrait.
							if( generatePdfInfo!.IsRotate90IfLandscape && !generatePdfInfo.IsDivideA3B4 &&
								fileInfoForPages.bih.biWidth > fileInfoForPages.bih.biHeight ) {
								fileInfoForPages.turn = genSettings.turnLandscape;
							}
							// While the struct is being copied, fileInfoBufferForPages holds it so
							// the finally block can free its handles if the copy throws. The
							// reference is cleared once the count includes the entry, because from
							// then on pgd_FileInfoArrayFree frees that entry's handles.
							fileInfoBufferForPages = fileInfoForPages;
							Marshal.StructureToPtr( fileInfoForPages, lpr, false );
							++iFileInfoCntForPages;

							fileInfoBufferForPages = null;

							// Moves the write pointer forward by one struct, so entry i sits at
							// offset i times the struct size.
							lpr = lpr + Marshal.SizeOf( pgdFileInfo );
						}

						objSaveFile = default( Rk2PdfNaPgdfile.SAVE_FILE );

						objSaveFile.mode = 4;
						objSaveFile.filename = outputFileName;
						objSaveFile.num = pgdFileInfo.total;
						objSaveFile.pFileInfo = pFileInfoForPages;
						objSaveFile.funcinfo = pgdFunkInfo;
						objSaveFile.over_write = 1;

						if( separatePages > 0 ) {
							// Sequence numbering starts at 1, steps by 1 and uses four digits
							// (keta 4). That is the same width as the D4 format GeneratePDF uses
							// to rebuild split file names.
							objSaveFile.seqinfo.start_num = 1;
							objSaveFile.seqinfo.increment = 1;
							objSaveFile.seqinfo.keta = 4;
							objSaveFile.seqinfo.save_seq = 1;
						}

						iRet = Rk2PdfNaPgdfile.PgdFileEntry( Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, pgdKey, ref objSaveFile );
						if( iRet == 0 ) {

							iRet = Rk2PdfNaPgdfile.PgdFileEntry( Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdKey, ref iErrCode );
							Rk2PdfNaPgdfile.PgdFileEntryErrDisp( iErrCode );

							// On a failed save, any enumfile memory returned by the library is
							// released before the exception is chosen.
							if( objSaveFile.enumfile != IntPtr.Zero ) {

								Rk2PdfNaWin32.GlobalFree( objSaveFile.enumfile );
								objSaveFile.enumfile = (System.IntPtr)(System.IntPtr)( 0 );
							}

							if( CheckIsPDFFile( inputFileName!, genSettings ) ) {

								throw new Rk2PdfEditException(
									Rk2PdfEditException.PdfEdtError.UnSupportedFormatAndContinue );
							}

							throw new Rk2PdfEditException(
								Rk2PdfEditException.PdfEdtError.RunTime );
						}
						// dispose objSaveFile.enumfile
						objSaveFileReleaseMem = true;

						// With sequence numbering, the page count is the library's result_num.
						// Otherwise it is the input page count.
						if( separatePages > 0 ) {
							iPageNumber = objSaveFile.result_num;
						}
						else {
							iPageNumber = pgdFileInfo.total;
						}

						// The success path releases enumfile, the per-page handles and the buffer
						// itself. It zeroes each count and pointer so the finally block does not
						// free them a second time.
						if( objSaveFile.enumfile != IntPtr.Zero ) {
							Rk2PdfNaWin32.GlobalFree( objSaveFile.enumfile );
							objSaveFile.enumfile = (System.IntPtr)(System.IntPtr)( 0 );

							objSaveFileReleaseMem = false;
						}

						if( iFileInfoCntForPages != 0 ) {

							pgd_FileInfoArrayFree(
								 iFileInfoCntForPages, pFileInfoForPages );
							iFileInfoCntForPages = 0;
						}

						if( pFileInfoForPages != IntPtr.Zero ) {
							Marshal.FreeCoTaskMem( pFileInfoForPages );
							pFileInfoForPages = (System.IntPtr)( 0 );
						}

						// Called after the save so that generatePdfInfo is refreshed from the
						// input, which may be the converted PNG.
						GetPDFInfo( inputFileName, generatePdfInfo, genSettings );
					}
					finally {
						// This block repeats the releases only for what an exception left
						// unreleased, using the same flags, counts and pointers that the success
						// path clears.
						if( objSaveFileReleaseMem ) {
							if( objSaveFile.enumfile != IntPtr.Zero ) {
								Rk2PdfNaWin32.GlobalFree( objSaveFile.enumfile );
								objSaveFile.enumfile = (System.IntPtr)( 0 );
							}
							objSaveFileReleaseMem = false;
						}

						if( fileInfoBufferForPages != null ) {
							Rk2PdfNaPgdfile.FILE_INFO fiTemp = (Rk2PdfNaPgdfile.FILE_INFO)fileInfoBufferForPages;
							pgd_MemFree( ref fiTemp );
							fileInfoBufferForPages = null;
						}

						if( iFileInfoCntForPages != 0 ) {

							pgd_FileInfoArrayFree(
								 iFileInfoCntForPages, pFileInfoForPages );
							iFileInfoCntForPages = 0;
						}

						if( pFileInfoForPages != IntPtr.Zero ) {
							Marshal.FreeCoTaskMem( pFileInfoForPages );
							pFileInfoForPages = (System.IntPtr)( 0 );
						}
					}

					// TotalPage receives the saved page count. With sequence numbering this can
					// differ from the input page count.
					generatePdfInfo!.TotalPage = iPageNumber;
				}
				else {

					throw new Rk2PdfEditException( Rk2PdfEditException.PdfEdtError.NotImplemented );
				}

				// Division writes the page types it finds into a local list and copies them into
				// the caller's list when one was passed. If rotation is also requested, those
				// types drive pageLandscapeToPortrait on the output.
				if( generatePdfInfo!.IsDivideA3B4 ) {

					List<Rk2PdfGeneratePageType> listLocalPageType = new List<Rk2PdfGeneratePageType>();
					devideA3B4( inputFileName!, outputFileName, separatePages,
						listLocalPageType, generatePdfInfo, eventArgs, genSettings );

					if( listPageType != null ) {

						for( int i = 0; i < listLocalPageType.Count; ++i ) {
							listPageType.Add( listLocalPageType[i] );
						}
					}

					if( generatePdfInfo.IsRotate90IfLandscape ) {

						pageLandscapeToPortrait( null, outputFileName,
							separatePages, generatePdfInfo, listLocalPageType,
							eventArgs, genSettings );
					}
				}

				// EndConvert reports the input page count, not iPageNumber.
				eventArgs.Status = Rk2PdfProgressEventArgs.EventStatus.EndConvert;
				eventArgs.PageTotal = pgdFileInfo.total;
				eventArgs.PageDoned = pgdFileInfo.total;
				OnProgress( eventArgs );

				if( generatePdfInfo.IsProcOCR ) {

					int retOcrPageNum;
					// The OCR page count returned in retOcrPageNum is not used here.
					AppendOCR( inputFileName, outputFileName,
						separatePages, isOutputText, listText,
						generatePdfInfo, eventArgs, genSettings,
						out retOcrPageNum );
				}
			}
			finally {
				// The temporary directory of a converted PNG is removed whether conversion
				// succeeded or threw.
				if( lpConvImgName != null ) {
					pvmtdDeleteTempDirByName( Path.GetDirectoryName( lpConvImgName )! );
				}
			}
		}

		/// <summary>
		/// Releases each of the four native global handles that is non-zero and sets it to zero.
		/// The struct is passed by ref so the zeroing reaches the caller's copy, and a repeated
		/// call on the same copy frees nothing twice.
		/// </summary>
		internal void pgd_MemFree( ref Rk2PdfNaPgdfile.FILE_INFO pgdFileInfo )
		{
			if( pgdFileInfo.hAnt != (System.IntPtr)(System.IntPtr)( 0 ) ) {
				Rk2PdfNaWin32.GlobalFree( pgdFileInfo.hAnt );
				pgdFileInfo.hAnt = (System.IntPtr)(System.IntPtr)( 0 );
			}
			if( pgdFileInfo.hBuff != (System.IntPtr)(System.IntPtr)( 0 ) ) {
				Rk2PdfNaWin32.GlobalFree( pgdFileInfo.hBuff );
				pgdFileInfo.hBuff = (System.IntPtr)(System.IntPtr)( 0 );
			}
			if( pgdFileInfo.hText != (System.IntPtr)(System.IntPtr)( 0 ) ) {
				Rk2PdfNaWin32.GlobalFree( pgdFileInfo.hText );
				pgdFileInfo.hText = (System.IntPtr)(System.IntPtr)( 0 );
			}
			if( pgdFileInfo.hPdfImgInfos != (System.IntPtr)(System.IntPtr)( 0 ) ) {
				Rk2PdfNaWin32.GlobalFree( pgdFileInfo.hPdfImgInfos );
				pgdFileInfo.hPdfImgInfos = (System.IntPtr)(System.IntPtr)( 0 );
			}
		}

		/// <summary>
		/// Reads ArrayCount consecutive FILE_INFO structs from the unmanaged block and frees their
		/// native handles. The zeroing happens only in local copies, so the block keeps the old
		/// handle values and must go through this method at most once. The block itself must still
		/// be released with FreeCoTaskMem.
		/// </summary>
		internal void pgd_FileInfoArrayFree( int ArrayCount, IntPtr pFileInfoForPages )
		{
			Rk2PdfNaPgdfile.FILE_INFO fi = default( Rk2PdfNaPgdfile.FILE_INFO );

			IntPtr lpr = pFileInfoForPages;
			for( int j = 0; j < ArrayCount; ++j ) {
				fi = default( Rk2PdfNaPgdfile.FILE_INFO );
				fi = (Rk2PdfNaPgdfile.FILE_INFO)Marshal.PtrToStructure( lpr, typeof( Rk2PdfNaPgdfile.FILE_INFO ) );

				pgd_MemFree( ref fi );

				lpr = lpr + Marshal.SizeOf( typeof( Rk2PdfNaPgdfile.FILE_INFO ) );
			}
		}

#pragma warning disable 0219
		internal void GeneratePdfByImageWriter( string inputFileName, string outputFileName, int separatePages, bool isOutputText, List<string>? listText, List<Rk2PdfGeneratePageType>? listPageType, Rk2PdfGenerateInfo? generatePdfInfo, Rk2PdfProgressEventArgs? eventArgs, string dllPath, GenSettings genSettings )
#pragma warning restore 0219
		{
			// IWrtDisable
		}

		/// <summary>
		/// Uses the first queue that the local print server enumerates, not necessarily the default
		/// queue, and returns null when there are none. Starting from that queue's default ticket,
		/// it sets collation, long-edge duplex and dual-left stapling only where the capabilities
		/// list them.
		/// </summary>
		private PrintTicket? GetPrintTicketFromPrinter()
		{
			PrintQueue? pq = null;

			LocalPrintServer cLPS = new LocalPrintServer();
			PrintQueueCollection cPQs = cLPS.GetPrintQueues();

			System.Collections.IEnumerator cEnum = cPQs.GetEnumerator();
			if( !cEnum.MoveNext() ) {
				return null;
			}

			pq = (PrintQueue)cEnum.Current;

			PrintTicket pt = pq.DefaultPrintTicket;
			PrintCapabilities pc = pq.GetPrintCapabilities();

			if( pc.CollationCapability.Contains( Collation.Collated ) ) {
				pt.Collation = Collation.Collated;
			}
			if( pc.DuplexingCapability.Contains( Duplexing.TwoSidedLongEdge ) ) {
				pt.Duplexing = Duplexing.TwoSidedLongEdge;
			}
			if( pc.StaplingCapability.Contains( Stapling.StapleDualLeft ) ) {
				pt.Stapling = Stapling.StapleDualLeft;
			}

			return pt;
		}

		/// <summary>
		/// Sets the printer, then confirms by reading back the default queue name with a
		/// case-sensitive comparison. Retries sleep waitTimeSetDefPrt first. The do-while makes at
		/// least one attempt even when retryCountSetDefPrt is 0. Any exception stops retrying and
		/// the method returns false.
		/// </summary>
		internal bool ChangeDefaultPrinter( string printerName, GenSettings genSettings )
		{
			int iRetryCount = 0;
			bool isSetDefaultPrinter = false;
			do {

				try {

					if( iRetryCount != 0 ) {
						Thread.Sleep( genSettings.waitTimeSetDefPrt );
					}

					Rk2PdfNaWin32Printer.SetDefaultPrinterW( printerName );

					String checkPrtName = System.Printing.LocalPrintServer.GetDefaultPrintQueue().Name;
					if( checkPrtName.Equals( printerName ) ) {

						isSetDefaultPrinter = true;
						break;
					}
				}
				catch( Exception ) {
					break;
				}

				iRetryCount++;
			} while( iRetryCount < genSettings.retryCountSetDefPrt );

			if( !isSetDefaultPrinter ) {
				return false;
			}

			UIntPtr dwResult = System.UIntPtr.Zero;
			// Runs only after the change is confirmed. It sends a message with a 10 ms timeout,
			// and the result in dwResult is not checked.
			Rk2PdfNaWin32.SendMessageTimeout( (IntPtr)0xFFFF, (uint)0x001A, (UIntPtr)0, (IntPtr)0, Rk2PdfNaWin32.SendMessageTimeoutFlags.SMTO_NORMAL, 10, out dwResult );

			return true;
		}

		internal void SetDefaultPrinter( string printerName )
		{
			// Sets the default printer through the late-bound WScript.Network COM object, invoking
			// its SetDefaultPrinter method by name.
			Type t = System.Type.GetTypeFromProgID( "WScript.Network" );

			Object n = Activator.CreateInstance( t );

			t.InvokeMember( "SetDefaultPrinter", BindingFlags.InvokeMethod, null, n, new object[] { printerName } );
		}

		/// <summary>
		/// Makes up to retryCountLockIWRT + 1 attempts to create the lock file with FileShare.None;
		/// for example, a count of 2 gives three attempts, with waits before the second and third.
		/// On success the open stream is returned through fStream, and the lock is held until the
		/// caller closes it. The return value is 0 on success, ERRORWRITELOCKBUSY if the last
		/// failure was an IO or access error, and -1 otherwise.
		/// </summary>
		internal int MakeImageWriteLockedFile( string wrtlockPath, GenSettings genSettings, ref FileStream? fStream )
		{
			int iErrCode = 1;
			for( int i = 0; i <= genSettings.retryCountLockIWRT; ++i ) {
				try {

					if( i != 0 ) {
						Thread.Sleep( genSettings.waitTimeLockIWRT );
					}

					fStream = File.Open(
						wrtlockPath,
						FileMode.Create,
						FileAccess.Write,
						FileShare.None );

					iErrCode = 0;
				}
				catch( IOException ) {

					iErrCode = ERRORWRITELOCKBUSY;

					continue;
				}
				catch( UnauthorizedAccessException ) {

					iErrCode = ERRORWRITELOCKBUSY;

					continue;
				}
				catch( Exception ) {

					iErrCode = 1;
					continue;
				}

				break;
			}

			if( iErrCode == 0 ) {
				return 0;
			}

			if( iErrCode == ERRORWRITELOCKBUSY ) {
				return ERRORWRITELOCKBUSY;
			}
			else {

				return ( -1 );
			}
		}

		/// <summary>
		/// Returns 1 when opening the file for reading throws IOException. FileNotFoundException
		/// derives from IOException, so a missing file also returns 1. Any other exception, or a
		/// successful open, returns 0. The test stream is always closed.
		/// </summary>
		internal int CheckLockedFileStatus( string inputFilename, GenSettings genSettings )
		{
			FileStream? fsTest = null;
			try {
				fsTest = File.Open(
						inputFilename, FileMode.Open,
						FileAccess.Read,
						FileShare.Delete );
			}
			catch( IOException ) {
				// WriteFileLocked
				return 1;
			}
			catch( Exception ) {

				return 0;
			}
			finally {

				if( fsTest != null ) {
					fsTest.Close();
				}
			}

			return 0;
		}

		internal void OutputPrintQueue( System.Printing.PrintQueue prtQueue )
		{
		}

		/// <summary>
		/// Each of these checks passes the name to CheckFileExt, using either an extension list
		/// from genSettings or a fixed extension.
		/// </summary>
		private bool CheckIsPDFFile( string inputFileName, GenSettings genSettings )
		{
			return CheckFileExt( inputFileName, genSettings.pdfExtends );
		}

		private bool CheckIsExcelFile( string inputFileName, GenSettings genSettings )
		{
			return CheckFileExt( inputFileName, genSettings.excelExtends );
		}

		private bool CheckIsWordFile( string inputFileName, GenSettings genSettings )
		{
			return CheckFileExt( inputFileName, genSettings.wordExtends );
		}

		private bool CheckIsPowerPointFile( string inputFileName, GenSettings genSettings )
		{
			return CheckFileExt( inputFileName, genSettings.powerpointExtends );
		}

		private bool CheckIsRaku2TextViewerFile( string inputFileName, GenSettings genSettings )
		{
			return CheckFileExt( inputFileName, ".rk2t" );
		}

		private bool CheckIsPng( string inputFileName )
		{
			return CheckFileExt( inputFileName, ".png" );
		}
	}
}
