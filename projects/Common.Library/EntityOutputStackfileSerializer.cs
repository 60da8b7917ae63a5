/*
 * Writes an XmlOutputStackfileroot object as XML to a file under a base folder given at
 * construction. It reports success as a bool and keeps the last exception message for callers.
 * SyncSerializer serializes the whole object into memory first, so a serialization failure touches
 * no file. When the target already exists, it writes a sibling file, keeps the previous content
 * under an .old extension, and then moves the new file into place.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using Dorbetra.Common.Library.IO;
using Common.Library.Utility;

namespace Common.Library
{
    /// <summary>
    /// 出力束ファイルのシリアライザ
    /// </summary>
    public class EntityOutputStackfileSerializer
    {
        #region Fields

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 対象データファイルのパス(ProgramData以下)
        /// </summary>
        private string programDataPath;

        /// <summary>
        /// エラー情報
        /// </summary>
        private string errorDescription;

        /// <summary>
        /// シリアライザ
        /// </summary>
        private XmlSerializer serializer = new XmlSerializer(typeof(XmlOutputStackfileroot));
 
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EntityOutputStackfileSerializer(string filepath)
        {
            // The trailing backslash lets SyncSerializer build full paths by plain concatenation,
            // so its filepath argument must be relative: "C:\data" plus "stack.xml" gives
            // "C:\data\stack.xml".
            ProgramDataPath = filepath + "\\";
        }

        /// <summary>
        /// エラー情報
        /// </summary>
        public string ErrorDescription
        {
            // Holds the message of the last exception caught in SyncSerializer. A later success
            // does not clear it, so it only means something after a false return.
            get { return this.errorDescription; }
        }

        /// <summary>
        /// programDataへのパス。
        /// 同期側では親のcommon.Utilityで定める。
        /// 非同期側では、初期化処理から設定する事
        /// </summary>
        protected string ProgramDataPath
        {
            get { return this.programDataPath; }
            set { this.programDataPath = value; }
        }   
       
        /// <summary>
        /// 出力束情報ファイルのシリアライズ
        /// </summary>
        /// <returns></returns>
        public bool SyncSerializer(XmlOutputStackfileroot ent,string filepath)
        {
            logger.Debug("シリアライズの実施 [" + filepath + "]");
            FileStream fs = null;
            
            try
            {
                string prefix = this.ProgramDataPath;
                MemoryStream ms = new MemoryStream();

                // The object is fully serialized before any file is opened, so an exception here
                // leaves existing files untouched.
                serializer.Serialize(ms, ent);
                ms.Flush();
                ms.Seek(0, SeekOrigin.Begin);

                // ファイル存在確認
                if (System.IO.File.Exists(prefix + filepath))
                {
                    logger.Debug("シリアライズ 旧ファイルの存在確認 [" + filepath + "]");
                    // ChangeExtension works on the relative name, so "stack.xml" becomes
                    // "stack.new" in the same folder. FileMode.Create below overwrites a leftover
                    // file of that name.
                    string newFile = Path.ChangeExtension(filepath, ".new");
                    fs = IOHelper.OpenFileStream(prefix + newFile
                        , FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);
                    // GetBuffer returns the whole internal array, which can be longer than the
                    // serialized data, so only ms.Length bytes are written.
                    fs.Write(ms.GetBuffer(), 0, (int)ms.Length);
                    fs.Close();
                    fs.Dispose();
                    fs = null;

                    logger.Debug("シリアライズの完了 [" + newFile + "]");

                    // 旧ファイルと新ファイルの入替
                    string fileName = prefix + filepath;
                    string old = Path.ChangeExtension(fileName, ".old");
                    // The order matters: the previous .old file is removed, the current file
                    // becomes .old, and only then does the .new file take the target name, so one
                    // earlier version is kept beside the new one.
                    IOHelper.DeleteFile(old);
                    IOHelper.MoveFile(fileName, old,false);
                    IOHelper.MoveFile(prefix + newFile, fileName,false);
                }
                else
                {
                    // 新規作成
                    fs = IOHelper.OpenFileStream(prefix + filepath
                        , FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);
                    fs.Write(ms.GetBuffer(), 0, (int)ms.Length);
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                    logger.Debug("シリアライズの完了 [" + filepath + "]");
                }
                return true;

            }
            catch (Exception ex)
            {
                // Every exception from serialization, writing or the file swap ends here as a
                // false return with its message stored.
                this.errorDescription = ex.Message;
                logger.Error("シリアライズの失敗 [" + this.errorDescription + "]");
                LogUtility.OutputErrorVerboseLog(logger, ex);

                return false;
            }
            finally
            {
                // fs is still non-null only when an exception was thrown between opening and the
                // explicit close, so the stream is released on that path too.
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
        }
    }
}
