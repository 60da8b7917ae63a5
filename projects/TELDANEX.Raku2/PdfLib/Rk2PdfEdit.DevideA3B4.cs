/*
 * Splits double-width pages of generated PDF output into two halves and turns landscape pages
 * upright, working through the native Pgd entry point keyed by GetPgdKey. devideA3B4 loads each
 * marked page as a DIB, may rotate it by an orientation found with OCR, splits it, and saves each
 * half as a PDF in a scratch folder. pageLandscapeToPortrait finds landscape pages that were not
 * split and saves rotated copies in the same kind of folder. Each method then either puts its
 * results back into per-page files or merges every page into one PDF copied over outputFileName.
 * Both create the scratch folder with pvmtdMakeTempDir and free native buffers and the folder in
 * finally blocks.
 */
using TELDANEX.Raku2.Core.OcrLib;
#region -using
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
#endregion

namespace TELDANEX.Raku2.Core.PdfLib {
	/// <summary>
	/// Class to edit pdf files
	/// </summary>
	public partial class Rk2PdfEdit : IDisposable {
		#region -Internals
		/// <summary>
		/// separatePages selects the output layout: 0 merges everything into outputFileName, 1
		/// writes one file per page, and anything above 1 is rejected. OutOfMemoryException and a
		/// NoPgdPlugin error propagate unchanged; every other failure is wrapped as
		/// FailedA3B4Devide.
		/// </summary>
		internal void devideA3B4(string inputFileName, string outputFileName, int separatePages, List<Rk2PdfGeneratePageType> listPageType, Rk2PdfGenerateInfo generatePdfInfo, Rk2PdfProgressEventArgs eventArgs, GenSettings genSettings) {
			int ret;
			int errcode = 0;
			var pgdkey = GetPgdKey();
			String tempDir = null;
			System.IO.MemoryStream ms = null;
			// Reused for several native calls and reset after each use; the finally block passes
			// whatever it still holds to pgd_MemFree.
			var nullFileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
			var firstASpagePdf = new Rk2PdfNaPgdfile.SAVE_FILE();
			// Native DIB handles are kept in locals so the finally block can free whichever ones
			// are still live when an exception leaves the loop.
			IntPtr intptrDib = IntPtr.Zero;
			IntPtr intptrDibA = IntPtr.Zero;
			IntPtr intptrDibB = IntPtr.Zero;
			IntPtr lockDib = IntPtr.Zero;

			// Thrown before the try block, so this error is not rewrapped as FailedA3B4Devide.
			if (separatePages > 1) {
				throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.NotImplemented);
			}

			try {
				try {
					string path = Path.GetDirectoryName(outputFileName);
					path = this.pvmtToAnsiPathWithNoErr(path);
					string fileNoExt = Path.GetFileNameWithoutExtension(outputFileName);
					// Since pdf files exist for each A3B4 page, information is generated beforehand.
					var a3b4pageInfo = MakeA3B4pageInfo(outputFileName, generatePdfInfo.TotalPage, separatePages, genSettings);
					// Each split page contributes two adjacent entries (devideOn 1 and 2), so the
					// entry count exceeds TotalPage whenever any page is split.
					int a3b4pageInfoNum = a3b4pageInfo.Length;
					// The page-type list is filled before the early return, so callers get one
					// type per entry even when nothing is split.
					if (listPageType != null) {
						this.pvmtdSetPageTypeList(a3b4pageInfo, a3b4pageInfoNum, listPageType);
					}

					// Nothing else to do when A3B4 pages do not exist.
					if (a3b4pageInfoNum == generatePdfInfo.TotalPage) {
						return;
					}

					// Retrieves Pgd function information.
					Rk2PdfNaPgdfile.FUNC_INFO functionInfo = RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_PDF, true);

					// Create a temporary folder required during A3B4 page separation normalization.
					tempDir = this.pvmtdMakeTempDir(ref genSettings);
					if (tempDir == null) {
						throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedTempDir);
					}

					// Split each A3B4 page image into two pages.
					for (int i = 0; i < a3b4pageInfoNum; i++) {
						// An entry with a non-zero devideOn is the first half of a pair. The body
						// consumes it and the entry after it, so halves must be adjacent with the
						// first half first.
						if (a3b4pageInfo[i].devideOn == 0) {
							continue;
						}

						// Retrieve the image information.
						Rk2PdfNaPgdfile.FILE_INFO naAgdFileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
						naAgdFileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
						naAgdFileInfo.filename = Path.Combine(path, a3b4pageInfo[i].fileName);
						naAgdFileInfo.page = a3b4pageInfo[i].pageNo;
						ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO, pgdkey, ref naAgdFileInfo);

						if (ret == 0) {
							ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdkey, ref errcode);
							throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
						}

						// Rough byte size of the page image as width × height × bytes per pixel.
						// For example, 6000 × 4000 at 24 bits gives 72,000,000 bytes.
						long imgSize = naAgdFileInfo.bih.biWidth * naAgdFileInfo.bih.biHeight * (naAgdFileInfo.bih.biBitCount / 8);
						// Pages over the limit are split by ExecCreateDevideA3B4PerPage instead of
						// the in-memory DIB path below. Both halves are then renamed, and i is
						// advanced past the second half.
						if (imgSize > OTHERPROC_IMG_SIZE) {
							// Split and pde.
							ExecCreateDevideA3B4PerPage(path, tempDir, a3b4pageInfo[i], i, generatePdfInfo.IsTurnDivideA3B4, ConvertOcrLanguage(generatePdfInfo));
							// The copy and merge steps below look for split halves in tempDir
							// under these names. For example, i = 4 gives N_0005.pdf for the first
							// half and N_0006.pdf for the second.
							a3b4pageInfo[i].fileName = String.Format("N_{0:D4}.pdf", (i + 1));
							i++;
							a3b4pageInfo[i].fileName = String.Format("N_{0:D4}.pdf", (i + 1));
							continue;
						}

						//Get DIB data from File information.
						uint turn = 0;
						// Orientation is detected only when requested; otherwise turn stays 0 and
						// no rotation is done.
						if (generatePdfInfo.IsTurnDivideA3B4) {
							// Retrieves the direction of the image.
							int thresholdMethod = 1;
							int autothreshold = 0;
							ms = GetImageMemStreamByPgdfile(Path.Combine(path, a3b4pageInfo[i].fileName), a3b4pageInfo[i].pageNo, false, false, thresholdMethod, true, ref autothreshold, genSettings);
							RotateFlipType rotType = Rk2Ocr.GetImageDirection(ms, ConvertOcrLanguage(generatePdfInfo));
							ms.Close();
							ms = null;
							GC.Collect();
							// Maps the detected orientation to the turn passed to PGDF_MAKE_DIB.
							// 180 stays 180, while the 90 and 270 cases are swapped
							// (Rotate90FlipNone gives 270).
							switch (rotType) {
							case RotateFlipType.Rotate180FlipNone:
								turn = 180;
								break;
							case RotateFlipType.Rotate270FlipNone:
								turn = 90;
								break;
							case RotateFlipType.Rotate90FlipNone:
								turn = 270;
								break;
							default:
								turn = 0;
								break;
							}
						}

						nullFileInfo.filename = Path.Combine(path, a3b4pageInfo[i].fileName);
						nullFileInfo.page = a3b4pageInfo[i].pageNo;
						// On success, nullFileInfo.hBuff holds a global memory handle to the page
						// DIB, and intptrDib takes ownership of it.
						ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, pgdkey, ref nullFileInfo);
						if (ret == 0) {
							ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdkey, ref errcode);
							Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errcode);
							throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
						}
						intptrDib = nullFileInfo.hBuff;
						// hBuff is cleared before pgd_MemFree, so the DIB handle now held in
						// intptrDib is not passed to it.
						nullFileInfo.hBuff = IntPtr.Zero;
						pgd_MemFree(ref nullFileInfo);
						// Reset so the next use, and the finally block's pgd_MemFree, start from
						// an empty struct.
						nullFileInfo = new Rk2PdfNaPgdfile.FILE_INFO();

						// PGDF_MAKE_DIB returns the rotated image as a new buffer in
						// rotinfo.hBuff. The unrotated buffer is freed and replaced.
						if (turn != 0) {
							// Because the images are rotated and provided, the image must be rotated first.
							var rotinfo = new Rk2PdfNaPgdfile.MAKE_DIB();
							rotinfo.fileinfo.hBuff = intptrDib;
							rotinfo.fileinfo.turn = (int)turn;
							ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MAKE_DIB, pgdkey, ref rotinfo);
							if (ret == 0) {
								ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdkey, ref errcode);
								Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errcode);
								throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
							}

							Rk2PdfNaWin32.GlobalFree(intptrDib);
							intptrDib = rotinfo.hBuff;
						}

						// The source DIB goes in hBuff1, and on success the two halves come back
						// in hBuff2 and hBuff3.
						var devideinfo = new Rk2PdfNaPgdfile.MARGE_DEVIDE();
						devideinfo.hBuff1 = intptrDib;
						devideinfo.mode = 0;

						Rk2PdfNaWin32.BITMAPINFOHEADER bmpInfoHeader = new Rk2PdfNaWin32.BITMAPINFOHEADER();
						// The DIB block starts with its BITMAPINFOHEADER, so it is locked only
						// long enough to copy the header out. lockDib is cleared so the finally
						// block does not unlock it again.
						lockDib = Rk2PdfNaWin32.GlobalLock(intptrDib);
						if (lockDib == IntPtr.Zero) {
							throw new OutOfMemoryException();
						}

						bmpInfoHeader = (Rk2PdfNaWin32.BITMAPINFOHEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(lockDib, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
						Rk2PdfNaWin32.GlobalUnlock(intptrDib);
						lockDib = IntPtr.Zero;
						// Chooses the split position from the image shape: 4000 × 6000 (taller)
						// gives 1, and 6000 × 4000 (wider) gives 3. A square image also gives 1.
						if (bmpInfoHeader.biHeight >= bmpInfoHeader.biWidth) {
							devideinfo.position = 1;
						} else {
							devideinfo.position = 3;
						}

						ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MARGE_DEVIDE, pgdkey, ref devideinfo);
						if (ret == 0) {
							ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdkey, ref errcode);
							Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errcode);
							throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
						}
						intptrDibA = devideinfo.hBuff2;
						intptrDibB = devideinfo.hBuff3;
						// Unnecessary since it is not used anymore.
						Rk2PdfNaWin32.GlobalFree(intptrDib);
						intptrDib = IntPtr.Zero;
						// For position 1, both halves are rotated by genSettings.turnLandscape.
						// Each old buffer is freed, and intptrDibA/B are updated so the finally
						// block frees the current buffer.
						if (devideinfo.position == 1) {
							IntPtr ptr = IntPtr.Zero;
							ptr = this.RotateDIBByPgd(devideinfo.hBuff2, genSettings.turnLandscape, pgdkey);
							if (ptr == IntPtr.Zero) {
								throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
							}
							Rk2PdfNaWin32.GlobalFree(devideinfo.hBuff2);
							devideinfo.hBuff2 = ptr;
							intptrDibA = devideinfo.hBuff2;

							ptr = IntPtr.Zero;
							ptr = this.RotateDIBByPgd(devideinfo.hBuff3, genSettings.turnLandscape, pgdkey);
							if (ptr == IntPtr.Zero) {
								throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
							}
							Rk2PdfNaWin32.GlobalFree(devideinfo.hBuff3);
							devideinfo.hBuff3 = ptr;
							intptrDibB = devideinfo.hBuff3;
						}

						// Each half is saved and freed immediately, and its tracking pointer is
						// zeroed so the finally block skips it.
						a3b4pageInfo[i].fileName = String.Format("N_{0:D4}.pdf", (i + 1));
						this.SavePdfByPgdFromHDIB(devideinfo.hBuff2, Path.Combine(tempDir, a3b4pageInfo[i].fileName), ref functionInfo);
						Rk2PdfNaWin32.GlobalFree(devideinfo.hBuff2);
						intptrDibA = IntPtr.Zero;

						// The second half belongs to the next entry. Together with the loop's own
						// increment, the next pass starts after the pair.
						i++;
						a3b4pageInfo[i].fileName = String.Format("N_{0:D4}.pdf", (i + 1));
						this.SavePdfByPgdFromHDIB(devideinfo.hBuff3, Path.Combine(tempDir, a3b4pageInfo[i].fileName), ref functionInfo);
						Rk2PdfNaWin32.GlobalFree(devideinfo.hBuff3);
						intptrDibB = IntPtr.Zero;
					}

					// Always true at this point, because values above 1 were rejected on entry.
					if (separatePages <= 1) {
						if (separatePages == 1) {
							// If it is 1, do a copy on the spot.
							for (int i = a3b4pageInfoNum - 1; i >= 0; i--) {
								string copyFile = Path.Combine(path, String.Format("{0}_{1:D4}.pdf", fileNoExt, (i + 1)));
								if (a3b4pageInfo[i].devideOn == 0) {
									string originalPath = Path.Combine(path, a3b4pageInfo[i].fileName);
									// The comparison ignores case. Once an unsplit entry's file
									// already has its target name, all lower entries are taken to
									// be in place and the loop stops.
									if (originalPath.Equals(copyFile, System.StringComparison.CurrentCultureIgnoreCase)) {
										// The remaining files are already in place.
										break;
									}

									File.Copy(originalPath, copyFile, true);
									File.Delete(originalPath);
								} else {
									String tmpPath = Path.Combine(tempDir, a3b4pageInfo[i].fileName);
									File.Copy(tmpPath, copyFile, true);
									File.Delete(tmpPath);
								}
							}

							// The page count now reflects split pages as separate pages.
							generatePdfInfo.TotalPage = a3b4pageInfoNum;
						} else {
							// Integrate into a single PDF.
							int unitSize = System.Runtime.InteropServices.Marshal.SizeOf(nullFileInfo);
							firstASpagePdf.pFileInfo = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(a3b4pageInfoNum * unitSize);
							IntPtr savePointer = firstASpagePdf.pFileInfo;
							for (int i = 0; i < a3b4pageInfoNum; i++) {
								if (a3b4pageInfo[i].devideOn == 0) {
									nullFileInfo.filename = Path.Combine(path, a3b4pageInfo[i].fileName);
									nullFileInfo.page = a3b4pageInfo[i].pageNo;
								} else {
									nullFileInfo.filename = Path.Combine(tempDir, a3b4pageInfo[i].fileName);
									nullFileInfo.page = 1;
								}

								ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_PDFFILEINFO, pgdkey, ref nullFileInfo);
								if (ret == 0) {
									ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdkey, ref errcode);
									Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errcode);
									throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
								}

								// num is incremented only after a slot is written, so
								// pgd_FileInfoArrayFree in the finally block releases only filled
								// slots.
								System.Runtime.InteropServices.Marshal.StructureToPtr(nullFileInfo, savePointer, false);
								// Reset after copying, so only the copy in the array is freed, by
								// pgd_FileInfoArrayFree.
								nullFileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
								firstASpagePdf.num = firstASpagePdf.num + 1;
								savePointer = savePointer + unitSize;
							}

							// The merged PDF is written inside tempDir first, with over_write set,
							// and only copied over outputFileName after the save succeeds.
							String pdfFileName = Path.Combine(tempDir, "Pdf_0000.pdf");
							firstASpagePdf.mode = 4;
							firstASpagePdf.filename = pdfFileName;
							firstASpagePdf.funcinfo = functionInfo;
							firstASpagePdf.over_write = 1;
							firstASpagePdf.seqinfo.save_seq = 0;
							ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, pgdkey, ref firstASpagePdf);
							if (ret == 0) {
								ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdkey, ref errcode);
								Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errcode);
								throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
							}

							// Free the array of PDF file information.
							if (firstASpagePdf.enumfile != IntPtr.Zero) {
								Rk2PdfNaWin32.GlobalFree(firstASpagePdf.enumfile);
								firstASpagePdf.enumfile = IntPtr.Zero;
							}
							if (firstASpagePdf.num != 0) {
								this.pgd_FileInfoArrayFree(firstASpagePdf.num, firstASpagePdf.pFileInfo);
								firstASpagePdf.num = 0;
							}
							if (firstASpagePdf.pFileInfo != IntPtr.Zero) {
								System.Runtime.InteropServices.Marshal.FreeCoTaskMem(firstASpagePdf.pFileInfo);
								firstASpagePdf.pFileInfo = IntPtr.Zero;
							}

							File.Copy(pdfFileName, outputFileName, true);
							generatePdfInfo.TotalPage = a3b4pageInfoNum;
						}
					}
				} catch (Exception ex) {
					// Only out-of-memory and a missing Pgd plugin pass through unchanged;
					// everything else becomes FailedA3B4Devide with the original as inner
					// exception.
					if (ex is System.OutOfMemoryException) {
						throw;
					}
					if (ex is Rk2PdfEditException) {
						Rk2PdfEditException rk2PdfEX = (Rk2PdfEditException)ex;
						if (rk2PdfEX.ErrorDetail == Rk2PdfEditException.PdfEdtError.NoPgdPlugin) {
							throw;
						}
					}

					throw new Rk2PdfEditException(ex, Rk2PdfEditException.PdfEdtError.FailedA3B4Devide);
				}
			} finally {
				// A DIB that is still locked is unlocked before being freed.
				if (intptrDib != IntPtr.Zero) {
					if (lockDib != IntPtr.Zero) {
						Rk2PdfNaWin32.GlobalUnlock(intptrDib);
						lockDib = IntPtr.Zero;
					}

					Rk2PdfNaWin32.GlobalFree(intptrDib);
					intptrDib = IntPtr.Zero;
				}

				if (intptrDibA != IntPtr.Zero) {
					Rk2PdfNaWin32.GlobalFree(intptrDibA);
					intptrDibA = IntPtr.Zero;
				}

				if (intptrDibB != IntPtr.Zero) {
					Rk2PdfNaWin32.GlobalFree(intptrDibB);
					intptrDibB = IntPtr.Zero;
				}

				if (firstASpagePdf.enumfile != IntPtr.Zero) {
					Rk2PdfNaWin32.GlobalFree(firstASpagePdf.enumfile);
					firstASpagePdf.enumfile = IntPtr.Zero;
				}

				pgd_MemFree(ref nullFileInfo);
				if (firstASpagePdf.num != 0) {
					this.pgd_FileInfoArrayFree(firstASpagePdf.num, firstASpagePdf.pFileInfo);
					firstASpagePdf.num = 0;
				}

				if (firstASpagePdf.pFileInfo != IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.FreeCoTaskMem(firstASpagePdf.pFileInfo);
					firstASpagePdf.pFileInfo = IntPtr.Zero;
				}

				// Delete the temporary folder.
				if (tempDir != null) {
					// tempDir stays null on the early-return path, so no folder is deleted there.
					this.pvmtdDeleteTempDirByName(tempDir);
				}

				if (ms != null) {
					ms.Close();
					ms = null;
				}
			}
		}

		/// <summary>
		/// Appends one type per entry without clearing the list, so any existing items stay ahead
		/// of the new ones. For example, devideOn values 0, 1, 2 append Normal, Piece1, Piece2.
		/// </summary>
		private void pvmtdSetPageTypeList(Rk2PdfEdit.A3B4page[] A3B4pageInfo, int A3B4pageInfoNum, List<Rk2PdfGeneratePageType> listPageType) {
			for (int i = 0; i < A3B4pageInfoNum; i++) {
				if (A3B4pageInfo[i].devideOn == 1) {
					listPageType.Add(Rk2PdfGeneratePageType.Piece1);
				} else if (A3B4pageInfo[i].devideOn == 2) {
					listPageType.Add(Rk2PdfGeneratePageType.Piece2);
				} else {
					listPageType.Add(Rk2PdfGeneratePageType.Normal);
				}
			}
		}

		/// <summary>
		/// Change horizontally written pdf and save them as vertical pdf.
		/// </summary>
		internal void pageLandscapeToPortrait(string inputFileName, string outputFileName,
											  int separatePages,
											  Rk2PdfGenerateInfo generatePdfInfo,
											  List<Rk2PdfGeneratePageType> listPageType,
											  Rk2PdfProgressEventArgs eventArgs, GenSettings genSettings) {
			// Checks the size of every output page and marks wide pages whose listPageType entry
			// is Normal, so split halves are left alone. Marked pages are re-saved rotated by
			// genSettings.turnLandscape. listPageType must have at least TotalPage entries,
			// indexed by page. Only OutOfMemoryException escapes unwrapped; all other failures,
			// including plugin errors, become FailedLandscapeToPortrait.
			int ret;
			int errcode = 0;
			var pgdkey = GetPgdKey();
			bool isCreatedTempDir = false;
			String tempPath = null;
			IntPtr ptrSavedFileInfoArray = IntPtr.Zero;
			int savedNumberOfPdfFiles = 0;
			// Holds a FILE_INFO between its retrieval and its copy into the array, so the finally
			// block can free it if a failure occurs in between.
			System.Nullable<Rk2PdfNaPgdfile.FILE_INFO> nullFileInfo = null;
			bool bIsRetrievedFileInfo = false;
			var saveFileInfo = new Rk2PdfNaPgdfile.SAVE_FILE();
			try {
				// Generate information on pages that require rotation.
				var landscPage = new Rk2PdfEdit.LandscPage[generatePdfInfo.TotalPage];
				int LandscNum = 0;
				int fileNum = 0;
				string fileNamenonExt = Path.GetFileNameWithoutExtension(outputFileName);
				string path = Path.GetDirectoryName(outputFileName);
				path = this.pvmtToAnsiPathWithNoErr(path);
				var fileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
				bool isPortrait = false;
				for (int i = 0; i < generatePdfInfo.TotalPage; i++) {
					string generateFile;
					int page;
					// Maps a page index to a file and a page within it. With separatePages 3, i =
					// 7 gives file _0003 page 2. With 0, every page is page i+1 of outputFileName.
					if (separatePages > 0) {
						fileNum = i / separatePages + 1;
						page = i % separatePages + 1;
						generateFile = Path.Combine(path, String.Format("{0}_{1:D4}.pdf", fileNamenonExt, fileNum));
					} else {
						fileNum = 0;
						page = i + 1;
						generateFile = outputFileName;
					}
					fileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
					fileInfo.filename = generateFile;
					fileInfo.page = page;
					ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_PDFFILEINFO, pgdkey, ref fileInfo);
					if (ret == 0) {
						ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdkey, ref errcode);
						Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errcode);
						throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
					}
					// Only the bih size fields are read after this, so the rest is released at
					// once.
					this.pgd_MemFree(ref fileInfo);
					if (fileInfo.bih.biWidth > fileInfo.bih.biHeight && listPageType[i] == Rk2PdfGeneratePageType.Normal) {
						// Landscape pages that were not split are rotated.
						isPortrait = true;
						landscPage[LandscNum].portraitOn = 1;
						landscPage[LandscNum].fileNo = fileNum;
						landscPage[LandscNum].pageNo = page;
						landscPage[LandscNum].fileName = Path.GetFileName(generateFile);
						LandscNum++;
					} else {
						landscPage[LandscNum].portraitOn = 0;
						landscPage[LandscNum].fileNo = fileNum;
						landscPage[LandscNum].pageNo = page;
						landscPage[LandscNum].fileName = Path.GetFileName(generateFile);
						LandscNum++;
					}
				}

				// Returns before creating a temp folder when no page needs rotation.
				if (!isPortrait) {
					// When there is no page to be rotated, everything is fine.
					return;
				}

				// Retrieves Pgd function information.
				Rk2PdfNaPgdfile.FUNC_INFO saveFileFunctionInfo = RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_PDF, true);
				// Create a file in a temporary directory to edit.
				tempPath = this.pvmtdMakeTempDir(ref genSettings);
				if (tempPath == null) {
					throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedTempDir);
				}
				isCreatedTempDir = true;

				// Save the rotated pages as PDFs in the temporary directory.
				int i3 = 0;
				// Each marked entry's fileName is replaced by its N_ temp name, which the merge
				// step below combines with tempPath. With separatePages 1, the rotated file is
				// copied back over its source right away.
				for (i3 = 0; i3 < LandscNum; i3++) {
					if (landscPage[i3].portraitOn == 0) {
						continue;
					}

					int turnLand = genSettings.turnLandscape;
					String tempstr = Path.Combine(path, landscPage[i3].fileName);
					landscPage[i3].fileName = String.Format("N_{0:D4}.pdf", (i3 + 1));
					String outTempStr = Path.Combine(tempPath, landscPage[i3].fileName);
					this.SavePdfByPgdFromPdf(tempstr, outTempStr, landscPage[i3].pageNo, turnLand, ref saveFileFunctionInfo);
					if (separatePages == 1) {
						File.Copy(outTempStr, tempstr, true);
						File.Delete(outTempStr);
					}
				}

				// Reached only after the rotation work; the error is then wrapped as
				// FailedLandscapeToPortrait by the catch block.
				if (separatePages > 1) {
					throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.NotImplemented);
				}

				if (separatePages != 1) {
					// Integrate into a single PDF.
					int unitSize = System.Runtime.InteropServices.Marshal.SizeOf(fileInfo);
					// One slot per page, filled in page order, so the merged PDF keeps the
					// original page sequence.
					ptrSavedFileInfoArray = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(LandscNum * unitSize);
					IntPtr savePointer = ptrSavedFileInfoArray;
					savedNumberOfPdfFiles = 0;
					for (int i4 = 0; i4 < LandscNum; i4++) {
						fileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
						if (landscPage[i4].portraitOn == 0) {
							fileInfo.filename = Path.Combine(path, landscPage[i4].fileName);
							fileInfo.page = landscPage[i4].pageNo;
						} else {
							fileInfo.filename = Path.Combine(tempPath, landscPage[i4].fileName);
							fileInfo.page = 1;
						}
						ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_PDFFILEINFO, pgdkey, ref fileInfo);
						if (ret == 0) {
							ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdkey, ref errcode);
							Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errcode);
							// Frees the filled slots and the array before throwing, and zeroes the
							// counters so the finally block does not free them again.
							if (savedNumberOfPdfFiles != 0) {
								this.pgd_FileInfoArrayFree(savedNumberOfPdfFiles, ptrSavedFileInfoArray);
								savedNumberOfPdfFiles = 0;
							}
							System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptrSavedFileInfoArray);
							ptrSavedFileInfoArray = IntPtr.Zero;
							throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
						}
						nullFileInfo = fileInfo;
						System.Runtime.InteropServices.Marshal.StructureToPtr(fileInfo, savePointer, false);
						savedNumberOfPdfFiles++;
						nullFileInfo = null;
						savePointer = savePointer + unitSize;
					}

					String pdfFileName = Path.Combine(tempPath, "Pdf_0000.pdf");
					saveFileInfo = new Rk2PdfNaPgdfile.SAVE_FILE();
					saveFileInfo.mode = 4;
					saveFileInfo.filename = pdfFileName;
					saveFileInfo.num = LandscNum;
					saveFileInfo.pFileInfo = ptrSavedFileInfoArray;
					saveFileInfo.funcinfo = saveFileFunctionInfo;
					saveFileInfo.over_write = 1;
					saveFileInfo.seqinfo.save_seq = 0;
					ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, pgdkey, ref saveFileInfo);
					if (ret == 0) {
						ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdkey, ref errcode);
						Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errcode);
						if (saveFileInfo.enumfile != IntPtr.Zero) {
							Rk2PdfNaWin32.GlobalFree(saveFileInfo.enumfile);
							saveFileInfo.enumfile = IntPtr.Zero;
						}
						throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
					}

					// Since enumfile is used, release it.
					bIsRetrievedFileInfo = true;
					if (saveFileInfo.enumfile != IntPtr.Zero) {
						Rk2PdfNaWin32.GlobalFree(saveFileInfo.enumfile);
						saveFileInfo.enumfile = IntPtr.Zero;
						bIsRetrievedFileInfo = false;
					}
					// Free the array of PDF file information.
					if (savedNumberOfPdfFiles != 0) {
						this.pgd_FileInfoArrayFree(savedNumberOfPdfFiles, ptrSavedFileInfoArray);
						savedNumberOfPdfFiles = 0;
					}
					if (ptrSavedFileInfoArray != IntPtr.Zero) {
						System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptrSavedFileInfoArray);
						ptrSavedFileInfoArray = IntPtr.Zero;
					}
					// The merged result replaces outputFileName only after the save in tempPath
					// has succeeded.
					File.Copy(pdfFileName, outputFileName, true);
				}
			} catch (Exception ex) {
				if (ex is System.OutOfMemoryException) {
					throw;
				}
				throw new Rk2PdfEditException(ex, Rk2PdfEditException.PdfEdtError.FailedLandscapeToPortrait);
			} finally {
				if (bIsRetrievedFileInfo) {
					if (saveFileInfo.enumfile != IntPtr.Zero) {
						Rk2PdfNaWin32.GlobalFree(saveFileInfo.enumfile);
						saveFileInfo.enumfile = IntPtr.Zero;
					}

					bIsRetrievedFileInfo = false;
				}

				if (nullFileInfo != null) {
					// Unwraps the nullable into a local, because pgd_MemFree takes its argument by
					// ref.
					var nullInfo = (nullFileInfo ?? default(Rk2PdfNaPgdfile.FILE_INFO));
					pgd_MemFree(ref nullInfo);
					nullFileInfo = null;
				}

				if (savedNumberOfPdfFiles != 0) {
					this.pgd_FileInfoArrayFree(savedNumberOfPdfFiles, ptrSavedFileInfoArray);
					savedNumberOfPdfFiles = 0;
				}

				if (ptrSavedFileInfoArray != IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptrSavedFileInfoArray);
					ptrSavedFileInfoArray = IntPtr.Zero;
				}

				if (isCreatedTempDir) {
					// Delete the temporary folder.
					this.pvmtdDeleteTempDirByName(tempPath);
					isCreatedTempDir = false;
				}
			}
		}

		/// <summary>
		/// Create a temporary folder
		/// </summary>
		private String pvmtdMakeTempDir(ref GenSettings genSettings) {
			// Makes up to 10 attempts at a new folder named cs_LeadstrTempDir plus a random name
			// under the system temp path. A name that already exists, or a creation that throws,
			// moves on to the next attempt. Returns null if the temp path cannot be read or
			// converted, or if all attempts fail.
			int itry = 0;
			int maxitry = 10;
			string drive = String.Empty;
			String ret = String.Empty;
			// Get the temporary folder.
			try {
				drive = Path.GetTempPath();
			} catch {
				return null;
			}
			drive = this.pvmtToAnsiPath(drive);
			if (drive == null) {
				return null;
			}

			for (itry = 0; itry < maxitry; ++itry) {
				try {
					ret = Path.Combine(drive, cs_LeadstrTempDir + Path.GetRandomFileName());
					if (Directory.Exists(ret)) {
						continue;
					}
					DirectoryInfo directoryInfo = Directory.CreateDirectory(ret);
				} catch {
					continue;
				}
				break;
			}

			// itry stays below maxitry only when the loop ended by break. For example, success on
			// the third attempt leaves itry = 2, while ten failures leave itry = 10 and return
			// null.
			if (itry < maxitry) {
				return ret;
			}
			return null;
		}
		#endregion
	}
}
