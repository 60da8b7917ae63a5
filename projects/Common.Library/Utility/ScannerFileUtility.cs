/*
 * Reads and writes the sections and keys of a scan result INI file through one WinIniFileUtility
 * created in the constructor. Numeric getters turn missing or unparseable values into 0 or a
 * default. Most setters write with SetValueOnMemory, and Save calls WinIni.Save. Scanned material
 * sits in numbered Raw sections counted by InfoCount in the Book section. Normalize drops sections
 * whose page count is 0, shifts later sections down to close the gaps and sets page links from a
 * running page total. Deleting a section can also pass its raw and dat files and their folder to
 * IOHelper for deletion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Common.Library.Utility.NormalizeIni;

namespace Common.Library.Utility
{
    public class ScannerFileUtility
    {
        /// <summary>
        /// Section and key names of the scan result INI. The public ones let other code address the
        /// same entries directly through WinIni.
        /// </summary>
        public static readonly string SEC_INFO = "INFO";
        public static readonly string KEYNAME_SCANNERTYPE = "ScannerType";

        public static readonly string SEC_SCAN = "SCAN";

        public static readonly string SEC_FILES = "FILES";
        public static readonly string KEYNAME_FILE = "File";
        public static readonly string KEYNAME_FILECOUNT = "FileCount";
        public static readonly string KEYNAME_KEYWORDFILE = "KeywordFile";
        public static readonly string KEYNAME_TOTALPAGECOUNT = "TotalPageCount";
        /// <summary>
        /// Formatted with the file number unpadded, for example file 2 gives File2_PageCount in the
        /// FILES section.
        /// </summary>
        public static readonly string KEYNAME_FORMAT_FILEPAGECOUNT = "File{0}_PageCount";

        public static readonly string SEC_BOOK = "Book";
        public static readonly string KEYNAME_INFOCOUNT = "InfoCount";

        /// <summary>
        /// Raw section names carry a four-digit number, for example info number 3 gives section
        /// Raw0003.
        /// </summary>
        public static readonly string SEC_FORMAT_RAW = "Raw{0:D4}";
        public static readonly string KEYNAME_RAW = "Raw";
        public static readonly string KEYNAME_DAT = "Dat";
        public static readonly string KEYANAME_DIVWIDTH = "DivWidth";
        public static readonly string KEYNAME_IMG = "Img";
        /// <summary>
        /// Page keys inside a Raw section also use four digits, for example page 1 gives
        /// Page0001_Img. The other Page formats below follow the same pattern.
        /// </summary>
        static readonly string KEYNAME_FORMAT_IMG = "Page{0:D4}_Img";
        public static readonly string KEYNAME_PAGECOUNT = "PageCount";
        public static readonly string KEYNAME_FORMAT_LINKPAGE = "Page{0:D4}_LinkPage";
        static readonly string KEYNAME_FORMAT_DIVWIDTH = "Page{0:D4}_DivWidth";
        static readonly string KEYNAME_FORMAT_IMGWIDTH = "Page{0:D4}_ImgWidth";
        static readonly string KEYNAME_FORMAT_IMGHEIGHT = "Page{0:D4}_ImgHeight";
        static readonly string KEYNAME_FORMAT_ROTATIONANGLE = "Page{0:D4}_RotationAngle";
        static readonly string KEYNAME_BOOKDIVIDETYPE = "BookDivideType";
        static readonly string KEYNAME_BOOK = "Book";

        /// <summary>
        /// SetKeyword(int, string[]) appends a 1-based three-digit index to this, giving
        /// keyword001, keyword002 and so on.
        /// </summary>
        public static readonly string KEYNAME_KEYWORD = "keyword";
        /// <summary>
        /// Per-file keyword sections are named File plus the unpadded file number, for example
        /// section File2. This is separate from the File2 key inside the FILES section.
        /// </summary>
        public static readonly string SEC_FILE = "File";
        private string scanResultFilePath;
        /// <summary>
        /// The one INI accessor shared by every getter and setter. It is public, so outside code
        /// reads and changes the same data.
        /// </summary>
        public WinIniFileUtility WinIni;

        /// <summary>
        /// Delegates to the two-argument constructor with Encoding.Default as the INI encoding.
        /// </summary>
        public ScannerFileUtility(string scanResultFilePath)
            : this(scanResultFilePath, Encoding.Default)
        {
        }

        public ScannerFileUtility(string scanResultFilePath, Encoding encoding)
        {
            this.scanResultFilePath = scanResultFilePath;
            WinIni = new WinIniFileUtility(this.scanResultFilePath, encoding);
        }

        /// <summary>
        /// Resolves the INI path from the material with EntityUtility.GetScanResultIniPath, then
        /// uses Encoding.Default.
        /// </summary>
        public ScannerFileUtility(EntityMaterial material)
            : this(EntityUtility.GetScanResultIniPath(material), Encoding.Default)
        {
        }

        /// <summary>
        /// SV600 is an alias with the same value as OVERHEAD, so Enum.Parse of either name gives 3.
        /// </summary>
        public enum ScannerTypes
        {
            ADF_BOTH_SIDE = 1,
            ADF_ONE_SIDE = 2,
            OVERHEAD = 3,
            SV600 = OVERHEAD
        }

        /// <summary>
        /// Enum.Parse accepts a member name or a number. A number with no member, such as 7, parses
        /// without error but fails IsDefined. That case, and a missing, empty or unparseable value,
        /// all fall back to ADF_BOTH_SIDE.
        /// </summary>
        public ScannerTypes GetScannerType()
        {
            var scannerType = WinIni.GetValue(SEC_INFO, KEYNAME_SCANNERTYPE);
            if (!String.IsNullOrEmpty(scannerType))
            {
                try
                {
                    var scannerTypeResult = (ScannerTypes)Enum.Parse(typeof(ScannerTypes), scannerType);
                    if (Enum.IsDefined(typeof(ScannerTypes), scannerTypeResult) is false)
                    {
                        return ScannerTypes.ADF_BOTH_SIDE;
                    }
                    return scannerTypeResult;
                }
                catch
                {
                    return ScannerTypes.ADF_BOTH_SIDE;
                }
            }
            else
            {
                return ScannerTypes.ADF_BOTH_SIDE;
            }
        }

        /// <summary>
        /// A missing, empty or non-integer value reads as 0, so 0 cannot be told apart from an
        /// absent key. Most numeric getters below follow the same pattern.
        /// </summary>
        public int GetFileCount()
        {
            var retVal = WinIni.GetValue(SEC_FILES, KEYNAME_FILECOUNT);
            if (!String.IsNullOrEmpty(retVal))
            {
                try
                {
                    return int.Parse(retVal);
                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public void SetFileCount(int count)
        {
            WinIni.SetValueOnMemory(SEC_FILES, KEYNAME_FILECOUNT, count.ToString());
        }

        public string GetKeywordFilepath()
        {
            return WinIni.GetValue(SEC_FILES, KEYNAME_KEYWORDFILE);
        }

        public void SetKeywordFilepath(string filepath)
        {
            WinIni.SetValueOnMemory(SEC_FILES, KEYNAME_KEYWORDFILE, filepath);
        }

        /// <summary>
        /// The key is File plus the unpadded number, for example 2 reads key File2 in the FILES
        /// section.
        /// </summary>
        public string GetFilePath(int number)
        {
            return WinIni.GetValue(SEC_FILES, KEYNAME_FILE + number);
        }

        public void SetFilePath(int number, string filepath)
        {
            WinIni.SetValueOnMemory(SEC_FILES, KEYNAME_FILE + number, filepath);
        }

        public int GetFilePageCount(int number)
        {
            var retVal = WinIni.GetValue(SEC_FILES, String.Format(KEYNAME_FORMAT_FILEPAGECOUNT, number));
            if (!String.IsNullOrEmpty(retVal))
            {
                try
                {
                    return int.Parse(retVal);
                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public void SetFilePageCount(int number, int pagecount)
        {
            WinIni.SetValueOnMemory(SEC_FILES, String.Format(KEYNAME_FORMAT_FILEPAGECOUNT, number), pagecount.ToString());
        }

        /// <summary>
        /// Returns null when GetKeys returns null for the File section. Otherwise it returns a
        /// dictionary, possibly empty, holding only keys whose values are non-empty.
        /// </summary>
        public Dictionary<string, string> GetKeywordDictionary(int number)
        {
            var keys = WinIni.GetKeys(SEC_FILE + number);
            if (keys != null)
            {
                var dict = new Dictionary<string, string>();
                foreach (var key in keys)
                {
                    var value = WinIni.GetValue(SEC_FILE + number, key);
                    if (!String.IsNullOrEmpty(value))
                    {
                        dict[key] = value;
                    }
                }
                return dict;
            }
            return null;
        }

        /// <summary>
        /// The section first receives a null key and value, the same call DeleteRawInfo uses to
        /// reset a Raw section. A null or empty dictionary stops after that call.
        /// </summary>
        public void SetKeyword(int number, Dictionary<string, string> keywordDict)
        {
            WinIni.SetValueOnMemory(SEC_FILE + number, null, null);
            if (keywordDict == null || keywordDict.Count == 0)
            {
                return;
            }
            foreach (var key in keywordDict.Keys)
            {
                WinIni.SetValueOnMemory(SEC_FILE + number, key, keywordDict[key]);
            }
        }

        /// <summary>
        /// Values are collected in the order GetKeys returns them, and empty values are skipped.
        /// The result is null both when there are no keys and when every value is empty, never an
        /// empty array.
        /// </summary>
        public string[] GetKeyword(int number)
        {
            var keywords = new List<string>();
            var keys = WinIni.GetKeys(SEC_FILE + number);
            if (keys != null)
            {
                foreach (var key in keys)
                {
                    var value = WinIni.GetValue(SEC_FILE + number, key);
                    if (!String.IsNullOrEmpty(value))
                    {
                        keywords.Add(value);
                    }
                }
                if (keywords.Count > 0)
                {
                    return keywords.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// Both branches first reset the section with a null key and value. Each element is then
        /// stored under a 1-based three-digit key, for example two keywords give keyword001 and
        /// keyword002.
        /// </summary>
        public void SetKeyword(int number, string[] keyword)
        {
            if (keyword == null || keyword.Length == 0)
            {
                WinIni.SetValueOnMemory(SEC_FILE + number, null, null);
                return;
            }

            WinIni.SetValueOnMemory(SEC_FILE + number, null, null);
            for (var index = 1; index <= keyword.Length; index++)
            {
                WinIni.SetValueOnMemory(SEC_FILE + number, KEYNAME_KEYWORD + string.Format("{0:D3}", index), keyword[index - 1]);
            }
        }

        /// <summary>
        /// Unlike the other numeric getters this has no try block, so a non-integer InfoCount
        /// passes the FormatException from int.Parse to the caller. Normalize and the delete
        /// methods call this. A missing or empty value gives 0.
        /// </summary>
        public int GetBookInfoCount()
        {
            var infocount = WinIni.GetValue(SEC_BOOK, KEYNAME_INFOCOUNT);
            if (!String.IsNullOrEmpty(infocount))
            {
                return int.Parse(infocount);
            }
            return 0;
        }

        public void SetBookInfoCount(int infocount)
        {
            WinIni.SetValueOnMemory(SEC_BOOK, KEYNAME_INFOCOUNT, infocount.ToString());
        }

        /// <summary>
        /// Reads key Raw in the four-digit Raw section, for example info 1 reads Raw in Raw0001.
        /// The folder name of this path serves as the raw ID in the DeleteRawInfo methods.
        /// </summary>
        public string GetRawFilePath(int infoNumber)
        {
            return WinIni.GetValue(String.Format(SEC_FORMAT_RAW, infoNumber), KEYNAME_RAW);
        }

        public void SetRawFilePath(int infoNumber, string filepath)
        {
            WinIni.SetValueOnMemory(String.Format(SEC_FORMAT_RAW, infoNumber), KEYNAME_RAW, filepath);
        }

        public string GetDatFilePath(int infoNumber)
        {
            return WinIni.GetValue(String.Format(SEC_FORMAT_RAW, infoNumber), KEYNAME_DAT);
        }

        public void SetDatFilePath(int infoNumber, string filepath)
        {
            WinIni.SetValueOnMemory(String.Format(SEC_FORMAT_RAW, infoNumber), KEYNAME_DAT, filepath);
        }

        public int GetRawPageCount(int infoNumber)
        {
            var retVal = WinIni.GetValue(String.Format(SEC_FORMAT_RAW, infoNumber), KEYNAME_PAGECOUNT);
            if (!String.IsNullOrEmpty(retVal))
            {
                try
                {
                    return int.Parse(retVal);
                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public void SetRawPageCount(int infoNumber, int pagecount)
        {
            WinIni.SetValueOnMemory(String.Format(SEC_FORMAT_RAW, infoNumber), KEYNAME_PAGECOUNT, pagecount.ToString());
        }

        /// <summary>
        /// Reads the overall page number linked to one page of a Raw section, for example info 2,
        /// page 1 reads Page0001_LinkPage in Raw0002. Normalize writes these links.
        /// </summary>
        public int GetPageLinkPage(int infoNumber, int rawpagenumber)
        {
            var retVal = WinIni.GetValue(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format(KEYNAME_FORMAT_LINKPAGE, rawpagenumber));
            if (!String.IsNullOrEmpty(retVal))
            {
                try
                {
                    return int.Parse(retVal);
                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public void SetPageLinkPage(int infoNumber, int rawpagenumber, int pagelinkpage)
        {
            WinIni.SetValueOnMemory(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format(KEYNAME_FORMAT_LINKPAGE, rawpagenumber), pagelinkpage.ToString());
        }

        /// <summary>
        /// The key format is written inline rather than as a constant, so this getter and
        /// SetPageFaceType must keep Page{0:D4}_FaceType identical.
        /// </summary>
        public int GetPageFaceType(int infoNumber, int rawpagenumber)
        {
            var retVal = WinIni.GetValue(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format("Page{0:D4}_FaceType", rawpagenumber));
            if (!String.IsNullOrEmpty(retVal))
            {
                try
                {
                    return int.Parse(retVal);
                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public void SetPageFaceType(int infoNumber, int rawpagenumber, int facetypeval)
        {
            WinIni.SetValueOnMemory(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format("Page{0:D4}_FaceType", rawpagenumber), facetypeval.ToString());
        }

        public string GetRawPageImg(int infoNumber, int pageNumber)
        {
            return WinIni.GetValue(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format(KEYNAME_FORMAT_IMG, pageNumber));
        }

        public void SetRawPageImg(int infoNumber, int pageNumber, string filePath)
        {
            WinIni.SetValueOnMemory(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format(KEYNAME_FORMAT_IMG, pageNumber), filePath);
        }

        public int GetRawDivWidth(int infoNumber, int pageNumber)
        {
            var retVal = WinIni.GetValue(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format(KEYNAME_FORMAT_DIVWIDTH, pageNumber));
            if (!String.IsNullOrEmpty(retVal))
            {
                try
                {
                    return int.Parse(retVal);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public void SetRawDivWidth(int infoNumber, int pageNumber, int width)
        {
            WinIni.SetValueOnMemory(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format(KEYNAME_FORMAT_DIVWIDTH, pageNumber), width.ToString());
        }

        public int GetRawPageImgWidth(int infoNumber, int pageNumber)
        {
            var retVal = WinIni.GetValue(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format(KEYNAME_FORMAT_IMGWIDTH, pageNumber));
            if (!String.IsNullOrEmpty(retVal))
            {
                try
                {
                    return int.Parse(retVal);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public void SetRawPageImgWidth(int infoNumber, int pageNumber, int width)
        {
            WinIni.SetValueOnMemory(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format(KEYNAME_FORMAT_IMGWIDTH, pageNumber), width.ToString());
        }

        public int GetRawPageImgHeight(int infoNumber, int pageNumber)
        {
            var retVal = WinIni.GetValue(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format(KEYNAME_FORMAT_IMGHEIGHT, pageNumber));
            if (!String.IsNullOrEmpty(retVal))
            {
                try
                {
                    return int.Parse(retVal);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public void SetRawPageImgHeight(int infoNumber, int pageNumber, int height)
        {
            WinIni.SetValueOnMemory(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format(KEYNAME_FORMAT_IMGHEIGHT, pageNumber), height.ToString());
        }

        public int GetRawPageRotationAngle(int infoNumber, int pageNumber)
        {
            var retVal = WinIni.GetValue(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format(KEYNAME_FORMAT_ROTATIONANGLE, pageNumber));
            if (!String.IsNullOrEmpty(retVal))
            {
                try
                {
                    return int.Parse(retVal);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public void SetRawPageRotationAngle(int infoNumber, int pageNumber, int rotationAngle)
        {
            WinIni.SetValueOnMemory(String.Format(SEC_FORMAT_RAW, infoNumber), String.Format(KEYNAME_FORMAT_ROTATIONANGLE, pageNumber), rotationAngle.ToString());
        }

        /// <summary>
        /// TotalPageCount lives in the FILES section. Normalize computes its own running total and
        /// does not write it here.
        /// </summary>
        public int GetTotalPageCount()
        {
            var retVal = WinIni.GetValue(SEC_FILES, KEYNAME_TOTALPAGECOUNT);
            if (!String.IsNullOrEmpty(retVal))
            {
                try
                {
                    return int.Parse(retVal);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public void SetTotalPageCount(int pagecount)
        {
            WinIni.SetValueOnMemory(SEC_FILES, KEYNAME_TOTALPAGECOUNT, pagecount.ToString());
        }

        /// <summary>
        /// Reads BookDivideType from the SCAN section. SetBook writes a different key, Book, in the
        /// same section.
        /// </summary>
        public int GetBookDivideType()
        {
            var retVal = WinIni.GetValue(SEC_SCAN, KEYNAME_BOOKDIVIDETYPE);
            if (!String.IsNullOrEmpty(retVal))
            {
                try
                {
                    return int.Parse(retVal);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public void SetBook(int book)
        {
            WinIni.SetValueOnMemory(SEC_SCAN, KEYNAME_BOOK, book.ToString());
        }

        /// <summary>
        /// Returns null and changes nothing when source and target match. Otherwise DeleteRawInfo
        /// resets the target section and deletes its files, then every source key is copied across.
        /// The source section is left in place, and the return value is the folder name of the
        /// target's former raw file.
        /// </summary>
        public string CopyRawInfo(int srccount, int tgtcount)
        {
            if (srccount == tgtcount)
            {
                return null;
            }
            var tgtid = DeleteRawInfo(tgtcount, true);
            var keys = WinIni.GetKeys(String.Format(SEC_FORMAT_RAW, srccount));
            foreach (var key in keys)
            {
                WinIni.SetValueOnMemory(String.Format(SEC_FORMAT_RAW, tgtcount), key, WinIni.GetValue(String.Format(SEC_FORMAT_RAW, srccount), key));
            }
            return tgtid;
        }

        /// <summary>
        /// Adds 1 to the sum of the page counts of all earlier files. For example, file 3 with
        /// File1_PageCount 10 and File2_PageCount 5 starts at page 16. File 1, and any number below
        /// 1, gives 1.
        /// </summary>
        public int GetStartPage(int filenumber)
        {
            if (filenumber == 1)
            {
                return filenumber;
            }

            var retVal = 0;
            for (var index = 1; index < filenumber; index++)
            {
                retVal += GetFilePageCount(index);
            }
            return retVal + 1;
        }

        /// <summary>
        /// The count is read before the Book section is written with a null key and value, here
        /// through SetValue rather than SetValueOnMemory. Each Raw page count is then set to 0, the
        /// value Normalize treats as removable.
        /// </summary>
        public void DeleteAllRawInfos()
        {
            var infocount = GetBookInfoCount();
            if (infocount > 0)
            {
                WinIni.SetValue(SEC_BOOK, null, null);
                for (var infonumber = 1; infonumber <= infocount; infonumber++)
                {
                    SetRawPageCount(infonumber, 0);
                }
                Normalize();
            }
        }

        /// <summary>
        /// Both paths are read before the section is reset, since afterwards there is nothing left
        /// to read. With deleteRawfiles, existing raw and dat files are deleted, then the raw
        /// file's folder. The return value is that folder's name, for example a raw path
        /// D:\scan\a1b2\x.raw returns a1b2. It is null when no raw path is stored.
        /// </summary>
        public string DeleteRawInfo(int infoNumber, bool deleteRawfiles = true)
        {
            var rawfilepath = GetRawFilePath(infoNumber);
            var datfilepath = GetDatFilePath(infoNumber);
            WinIni.SetValueOnMemory(String.Format(SEC_FORMAT_RAW, infoNumber), null, null);
            if (deleteRawfiles)
            {
                if (!String.IsNullOrEmpty(rawfilepath) && IOHelper.ExistFile(rawfilepath))
                {
                    IOHelper.DeleteFile(rawfilepath);
                }
                if (!String.IsNullOrEmpty(datfilepath) && IOHelper.ExistFile(datfilepath))
                {
                    IOHelper.DeleteFile(datfilepath);
                }
                if (!String.IsNullOrEmpty(rawfilepath))
                {
                    IOHelper.DeleteLocalDirectory(Path.GetDirectoryName(rawfilepath));
                }
            }
            if (!String.IsNullOrEmpty(rawfilepath))
            {
                return Path.GetFileName(Path.GetDirectoryName(rawfilepath));
            }
            return null;
        }

        /// <summary>
        /// 指定RAWファイルIDのRAWファイル情報を削除します
        /// </summary>
        public void DeleteRawInfo(string rawid)
        {
            // Matching compares the raw file's folder name case-insensitively. Only the first
            // match is marked, by setting its page count to 0. Normalize runs whether or not a
            // match was found.
            var count = GetBookInfoCount();
            rawid = rawid.ToLower();
            for (var index = 1; index <= count; index++)
            {
                var infoId = Path.GetFileName(Path.GetDirectoryName(GetRawFilePath(index))).ToLower();
                if (infoId == rawid)
                {
                    // 見つかったので抜ける
                    SetRawPageCount(index, 0);
                    break;
                }
            }
            Normalize();
        }

        /// <summary>
        /// Walks Raw sections 1 to InfoCount in order, keeping a running total of pages. A section
        /// with page count 0 is reset without deleting files and is counted in rawdivcount. Every
        /// other section gets page links set from the running total, is trimmed by
        /// NormalizeRawPageInfo, and moves down by rawdivcount slots to close the gaps. InfoCount
        /// is then reduced by the number removed.
        /// </summary>
        public void Normalize()
        {
            var infocount = GetBookInfoCount();
            var rawdivcount = 0;
            var totalpagecount = 0;
            if (infocount > 0)
            {
                for (var infonumber = 1; infonumber <= infocount; infonumber++)
                {
                    // A removed section adds 0 to the total, so link numbers stay continuous
                    // across the gaps.
                    var pagecount = GetRawPageCount(infonumber);
                    totalpagecount += pagecount;
                    if (pagecount == 0)
                    {
                        // Files are kept, since only the INI entries are dropped. rawdivcount is
                        // also how far later sections shift down.
                        DeleteRawInfo(infonumber, false);
                        // 削除する
                        rawdivcount++;
                    }
                    else
                    {
                        if (pagecount == 1)
                        {
                            // For a single page whose page 1 image is empty, all page data is
                            // taken from page 2: link, face type, image path renumbered to suffix
                            // 1, sizes and rotation.
                            if (String.IsNullOrEmpty(GetRawPageImg(infonumber, 1)))
                            {
                                SetPageLinkPage(infonumber, 1, GetPageLinkPage(infonumber, 2));
                                SetPageFaceType(infonumber, 1, GetPageFaceType(infonumber, 2));
                                var newPath = NormalizeIniUtility.ChangeRawPageImgSuffixNumber(GetRawPageImg(infonumber, 2), 1);
                                SetRawPageImg(infonumber, 1, newPath);
                                SetRawDivWidth(infonumber, 1, GetRawDivWidth(infonumber, 2));
                                SetRawPageImgWidth(infonumber, 1, GetRawPageImgWidth(infonumber, 2));
                                SetRawPageImgHeight(infonumber, 1, GetRawPageImgHeight(infonumber, 2));
                                SetRawPageRotationAngle(infonumber, 1, GetRawPageRotationAngle(infonumber, 2));
                            }
                            // Page 2 is dropped whether or not its data moved up. Page 1 then
                            // links to the running total, for example the third page overall gets
                            // link 3.
                            TeldanexSsBookIniFileUtility.DeleteRawPageInfo(this, infonumber, 2);
                            // 2ページ目を削除
                            SetPageLinkPage(infonumber, 1, totalpagecount);
                            // リンクページ情報を更新
                        }
                        else
                        {
                            // With two or more pages, pages 1 and 2 get the last two overall
                            // numbers. For example, a section that brings the total to 5 links
                            // page 1 to 4 and page 2 to 5. Later pages are not relinked here.
                            SetPageLinkPage(infonumber, 1, (totalpagecount - 1));
                            SetPageLinkPage(infonumber, 2, totalpagecount);
                            // リンクページ情報を更新
                        }
                        TeldanexSsBookIniFileUtility.NormalizeRawPageInfo(this, infonumber);
                        // 必要ページ以上にページ情報がある場合はページ削除する
                        if (infonumber != (infonumber - rawdivcount))
                        {
                            // The test above is true exactly when rawdivcount is nonzero. Example
                            // with page counts 2, 0, 1: Raw0002 is removed, Raw0003 is copied into
                            // Raw0002 and then reset, and InfoCount becomes 2. The original slot
                            // is reset with deleteRawfiles false, so the moved copy keeps its
                            // files.
                            CopyRawInfo(infonumber, infonumber - rawdivcount);
                            // rawdivcount分を前にコピー
                            DeleteRawInfo(infonumber, false);
                            // rawdivcount分は後ろは削除
                        }
                    }
                }
                SetBookInfoCount(infocount - rawdivcount);
            }
            else if (infocount == 0)
            {
                // With no Raw sections, the Book key in SCAN is set to 0. A negative InfoCount
                // matches neither branch and changes nothing.
                SetBook(0);
            }
        }

        /// <summary>
        /// The extension is compared after lowercasing, so both scan.PDF and scan.pdf count. A
        /// missing or empty path gives false.
        /// </summary>
        public bool IsPdfSource(int fileNumber)
        {
            var path = GetFilePath(fileNumber);
            if (!String.IsNullOrEmpty(path))
            {
                var ext = Path.GetExtension(path.ToLower());
                if (!String.IsNullOrEmpty(ext) && ext == ".pdf")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hands saving to WinIni.Save, after whatever SetValueOnMemory calls the setters above
        /// have made.
        /// </summary>
        public void Save()
        {
            WinIni.Save();
        }
    }
}
