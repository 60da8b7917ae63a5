/*
 * Writes an EntityMaterial object to an XML file under a base directory given at construction, and
 * keeps the previous version of that file. SyncSerializer serializes into memory first, then
 * writes either straight to the target or to a ".new" file that is rotated into place. Failures
 * are not thrown to the caller: the message is stored in ErrorDescription, logged, and false is
 * returned. EntityXMLVersion is a separate serializable holder for a version number, written as
 * element "XmlVersion" under type name "Version".
 */
using System;
using System.IO;
using System.Xml.Serialization;
using log4net;
using Common.Library.Utility;

namespace Common.Library
{
    /// <summary>
    /// XMLファイルのバージョン管理のためのエンティティクラス
    /// </summary>
    [XmlType("Version")]
    public class EntityXMLVersion
    {
        private double xmlVersion;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public EntityXMLVersion()
        {
            
        }
        /// <summary>
        /// XMLファイルのバージョンを取得、設定します。
        /// </summary>
        [XmlElement("XmlVersion")]
        public double XmlVersion
        {
            get { return xmlVersion; }
            set { xmlVersion = value; }
        }
    }

    /// <summary>
    /// 印刷出力物の.XMLへの読み書きを行うためのクラス
    /// </summary>
    public class EntityOutputMaterialSerializer
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One serializer per instance, built for EntityMaterial and reused by every SyncSerializer
        /// call.
        /// </summary>
        XmlSerializer serializer = new XmlSerializer(typeof(EntityMaterial));

        private string programDataPath; //アプリケーション全体で利用するプログラム別データが格納されているサーバパス

        /// <summary>
        /// Holds the message of the most recent failure; a later successful call does not clear it.
        /// </summary>
        private string errorDescription;//エラー内容

        /// <summary>
        /// 印刷出力物の.XMLへの読み書きを行うためのコンストラクタ
        /// </summary>
        /// <param name="filepath">宛先ディレクトリ</param>
        public EntityOutputMaterialSerializer(string filepath)
        {
            // A backslash is appended so that SyncSerializer can join a relative file name
            // directly: "dir" and "a.xml" become "dir\a.xml".
            this.ProgramDataPath = filepath + @"\";
        }

        /// <summary>
        /// エラー内容
        /// </summary>
        public string ErrorDescription
        {
            get
            {
                return this.errorDescription;
            }
        }

        /// <summary>
        /// アプリケーション全体で利用するプログラム別データが格納されているサーバパス
        /// </summary>
        protected string ProgramDataPath
        {
            get
            {
                return programDataPath;
            }
            set
            {
                programDataPath = value;
            }
        }


        /// <summary>
        /// Returns true once the data is written and any rotation is done. Any exception along the
        /// way is caught, logged, kept in ErrorDescription, and turns into false.
        /// </summary>
        public bool SyncSerializer(EntityMaterial ent, string filepath)
        {

            logger.Debug("シリアライズの実施 [" + filepath + "]");

            try
            {
                string path = ProgramDataPath;

                MemoryStream stream = new MemoryStream();
                // Serializing into a MemoryStream first means no file is created or changed if
                // serialization throws.
                serializer.Serialize(stream, ent);

                stream.Flush();
                stream.Seek(0, System.IO.SeekOrigin.Begin);

                //ファイルに出力

                if (System.IO.File.Exists(path + filepath))
                {
                    logger.Debug("シリアライズ 旧ファイルの存在確認 [" + filepath + "]");
                    // When the file exists, the new content goes to a sibling file first. For
                    // "a.xml": "a.new" is written, any "a.old" is deleted, "a.xml" is moved to
                    // "a.old", then "a.new" is moved to "a.xml". The previous version therefore
                    // survives as ".old".
                    string newpath = Path.ChangeExtension(filepath, ".new");

                    FileStream writer = IOHelper.OpenFileStream(path + newpath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);
                    // GetBuffer can be longer than the serialized content, so only stream.Length
                    // bytes are written.
                    writer.Write(stream.GetBuffer(), 0, (int)stream.Length);
                    writer.Close();

                    logger.Debug("シリアライズの完了 [" + newpath + "]");

                    string oldpath = path + filepath;
                    string delpath = Path.ChangeExtension(oldpath, ".old");
                    IOHelper.DeleteFile(delpath);
                    IOHelper.MoveFile(oldpath, delpath, false);
                    IOHelper.MoveFile(path + newpath, oldpath, false);
                }
                else
                {
                    // With no existing file there is nothing to keep, so the XML is written
                    // directly to the target name.
                    FileStream writer = IOHelper.OpenFileStream(path + filepath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);
                    writer.Write(stream.GetBuffer(), 0, (int)stream.Length);
                    writer.Close();
                    logger.Debug("シリアライズの完了 [" + filepath + "]");
                }

                return true;
            }
            catch (Exception ex)
            {
                errorDescription = ex.Message;
                logger.Error("シリアライズの失敗 [" + errorDescription + "]");
                LogUtility.OutputErrorVerboseLog(logger, ex);

                return false;
            }
        }
    }
}
