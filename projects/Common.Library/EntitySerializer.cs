/*
 * Saves an entity of type T as XML in a per-user application-data folder and reads it back,
 * keeping .xml, .new and .old copies so a read can still succeed after an interrupted write.
 * Serialize arms a one-shot Timer whose CallBack writes after DelayWriteTime milliseconds;
 * entities that arrive while CallBack is writing wait in serialTargetBuffer, and the same timer is
 * re-armed for them. SerializeWithoutDelay writes at once on the caller's thread. Both write paths
 * serialize into a MemoryStream, write to a .new file when the target already exists, and then
 * call RotateXML, which swaps .xml to .old and .new to .xml and records failures by this
 * instance's GUID in a shared SerializeErrorEntity. Deserialize reads the .xml (or an orphaned
 * .new), retries on IOException, and after a dialog may fall back to the .old copy. The SerialReq
 * setter keeps a process-wide count of pending writes in GlobalVariableManager.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using _selmeTro.Common.Wpf.Manager;
using System.Windows;
using _selmeTro.Common.Wpf.Utility;
using log4net;
using System.Threading;
using System.Runtime.InteropServices;
using Common.Library.Utility;
using Common.Library.Setting;
using System.Xml;


namespace Common.Library
{
    /// <summary>
    /// エンティティのシリアライザクラス
    /// </summary>
    /// <typeparam name="T">エンティティクラス</typeparam>
    public class EntitySerializer<T> where T : class
    {
        /// <summary>ロガー</summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        //同期制御用オブジェクト
        private static object syncobject = new object();

        /// <summary>XMLシリアライザ</summary>
        private XmlSerializer serializer = new XmlSerializer(typeof(T));
        /// <summary>
        /// Entity that the next write serializes; set by Serialize and SerializeWithoutDelay, and
        /// replaced by serialTargetBuffer when CallBack re-arms the timer.
        /// </summary>
        private T serialTarget = null;
        /// <summary>
        /// Latest entity received while a delayed write was running. Null means nothing is waiting.
        /// Only the most recent entity is kept, and CallBack's finally block moves it into
        /// serialTarget.
        /// </summary>
        private T serialTargetBuffer = null;
        /// <summary>
        /// Delay in milliseconds, passed as the Timer due time. It starts at 300, and the
        /// constructor replaces it from the application config for every T except EntityConfig.
        /// </summary>
        private long delaywritetime = 300L;
        private string programDataPath;
        /// <summary>
        /// Message of the last caught exception. Each read or write resets it to empty at the
        /// start, so it describes only the latest operation.
        /// </summary>
        private string errorDescription;
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no hyphens). It is unique per instance and is the
        /// key under which RotateXML enters and restores this serializer in SerializeErrorEntity.
        /// </summary>
        private string serializerUniqKey;
        private string errorMessageKey = String.Empty;
        /// <summary>
        /// Backing field for SerialReq. Writes go through the property so that the global wait
        /// counter moves only on a true/false transition.
        /// </summary>
        private volatile bool serialReq = false;
        /// <summary>
        /// True while CallBack or SerializeWithoutDelay is writing. Serialize checks it, under the
        /// lock, to decide between re-arming the timer and buffering the entity.
        /// </summary>
        private volatile bool runserial = false;
        /// <summary>
        /// One-shot timer, created with period Timeout.Infinite so each creation or Change fires
        /// CallBack once. Serialize replaces it, CallBack disposes or re-arms it, and the finalizer
        /// disposes it.
        /// </summary>
        private Timer reqTimer = null;
        /// <summary>
        /// Relative path of the last requested write, shared by Serialize, CallBack and the
        /// finalizer. When Serialize buffers, its filepath argument is only logged, so the buffered
        /// entity goes to the path already stored here.
        /// </summary>
        private String filepathparam;
        /// <summary>
        /// Backing field for IsWithoutDelay. RotateXML reads it to decide between showing a dialog
        /// and recording a SerializeErrorEntity entry.
        /// </summary>
        private bool isWithoutDelay;

        /// <summary>
        /// デシリアライズ時のエラー状態
        /// </summary>
        private enum DeserializeFileOpenError : int
        {
            NoError = 0,
            /// <summary>
            /// Set only when neither the .xml file nor a .new/.old pair exists. In that case
            /// Deserialize returns false with no dialog if no .old file exists either.
            /// </summary>
            ErrorFileNotFound = 1,
            /// <summary>
            /// Initial state of each read attempt. It stays on every failure path other than
            /// file-not-found.
            /// </summary>
            ErrorException = 2,
        }

        /// <summary>
        /// デシリアライズの試行状況
        /// </summary>
        private struct DeserializeFileReadState
        {
            internal DeserializeFileOpenError ErrorStatus;
            /// <summary>
            /// True when Deserialize should consider the .old file: the file was not found, IO
            /// retries ran out, access was denied, or the XML could not be parsed.
            /// </summary>
            internal bool IsTryOldXmlFile;
        }

        /// <summary>
        /// シリアライズが要求されているかどうか（同期制御付きプロパティ）
        /// </summary>
        private bool SerialReq
        {
            get
            {
                return this.serialReq;
            }
            set
            {
                // Monitor.Enter with a ref bool lets the finally block release the lock only if it
                // was actually taken. Monitor is re-entrant, so this setter also works when called
                // from inside lock(syncobject) in Serialize and CallBack.
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(syncobject, ref lockTaken);

                    // The counter changes only on a transition. For example, with the counter at
                    // 2, setting true on an idle instance makes it 3, setting true again leaves it
                    // at 3, and setting false brings it back to 2. syncobject is static in a
                    // generic class, so there is one lock per closed type T.
                    if (!(this.serialReq) && value != false)
                    {
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.SERIALIZE_WAIT_COUNTER, GetSerializeCounter() + 1);
                        logger.Debug("カウント１プラス：" + GetSerializeCounter());
                    }
                    else if (this.serialReq && !value)
                    {
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.SERIALIZE_WAIT_COUNTER, GetSerializeCounter() - 1);
                        logger.Debug("カウント１マイナス：" + GetSerializeCounter());
                    }

                    this.serialReq = value;
                }
                finally
                {
                    if (lockTaken)
                    {
                        // ロックの解除
                        Monitor.Exit(syncobject);
                    }
                }
            }
        }

        /// <summary>
        /// シリアルカウント取得
        /// </summary>
        /// <returns></returns>
        private int GetSerializeCounter()
        {
            // Creates the counter with value 0 the first time it is read. The cast requires the
            // stored value to be a boxed int, which both setter branches store.
            if (GlobalVariableManager.Instance.ContainsKey(GlobalVariableKeyEnum.SERIALIZE_WAIT_COUNTER))
            {
                return (int)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.SERIALIZE_WAIT_COUNTER);
            }
            else
            {
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.SERIALIZE_WAIT_COUNTER, 0);
                return 0;
            }
        }

        public EntitySerializer()
        {
            // Gives each instance its own key, so several serializers can share one
            // SerializeErrorEntity without mixing up their error entries.
            this.serializerUniqKey = Guid.NewGuid().ToString("N");

            this.IsEmbededResource = false;
            try
            {
                //起動時のmaindb、masterdb、configdbの更新以外はアプリケーション設定からデータ更新時間を取得する
                if (!typeof(T).Equals(typeof(EntityConfig)))
                {
                    EntityConfig config = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPLICATION_CONFIG);
                    if (config != null)
                    {
                        this.DelayWriteTime = config.DelayWriteTime;
                    }
                }
                else
                {
                    //上記以外はデフォルト設定を使用する
                    this.DelayWriteTime = 300L;
                }
            }
            catch (Exception ex)
            {
                string logmessage = ex.Message;
                LogUtility.OutputErrorVerboseLog(logger, ex);
            }

            // Ends with a backslash because every file path is built by plain concatenation
            // (ProgramDataPath + filepath).
            programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TELDANEX\\MagicDesktop\\";
        }

        /// <summary>
        /// Runs on the finalizer thread. If a delayed write is still pending and not yet started,
        /// it disposes the timer and performs the write inline, preferring the buffered entity. If
        /// a write is running, it waits for it instead.
        /// </summary>
        ~EntitySerializer()
        {

            //シリアライズが未実施の場合、その場で書く
            if (this.SerialReq && !this.runserial)
            {
                this.reqTimer.Dispose();
                logger.Info("シリアライズの実施 [" + this.filepathparam + "]");
                try
                {

                    string apppath = this.ProgramDataPath; //アプリケーションのパス
                    // 一時ファイルに書き込み
                    MemoryStream memstrm = new MemoryStream();

                    // A buffered entity is newer than serialTarget, so it is the one that gets
                    // written.
                    if (this.serialTargetBuffer != null)
                    {
                        this.serialTarget = this.serialTargetBuffer;
                        this.serialTargetBuffer = null;
                    }

                    this.serializer.Serialize(memstrm, this.serialTarget);

                    memstrm.Flush();
                    memstrm.Seek(0, System.IO.SeekOrigin.Begin);

                    // When the file exists, the new data goes to a .new file first. Then the old
                    // .old is deleted, .xml is moved to .old, and .new is moved to .xml. This is
                    // the same rotation RotateXML performs, but without the content comparison or
                    // the error-entry bookkeeping.
                    if (System.IO.File.Exists(apppath + this.filepathparam))
                    {
                        logger.Info("シリアライズ 旧ファイルの存在確認 [" + this.filepathparam + "]");

                        string newfilepath = Path.ChangeExtension(this.filepathparam, ".new");

                        using (FileStream newfilestrm = IOHelper.OpenFileStream(apppath + newfilepath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                        {
                            // GetBuffer returns the whole internal array, which can be longer than
                            // the data written, so only Length bytes are copied.
                            newfilestrm.Write(memstrm.GetBuffer(), 0, (int)memstrm.Length);
                            newfilestrm.Close();
                        }
                        logger.Info("シリアライズの開始 [" + newfilepath + "]");

                        string orgfilepath = apppath + this.filepathparam;
                        string oldfilepath = Path.ChangeExtension(orgfilepath, ".old");

                        IOHelper.DeleteFile(oldfilepath);
                        IOHelper.MoveFile(orgfilepath, oldfilepath, false);
                        IOHelper.MoveFile(apppath + newfilepath, orgfilepath, false);
                    }
                    else
                    {
                        using (FileStream filestrm = IOHelper.OpenFileStream(apppath + this.filepathparam, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                        {
                            filestrm.Write(memstrm.GetBuffer(), 0, (int)memstrm.Length);
                            filestrm.Close();
                        }
                        logger.Info("シリアライズの開始 [" + this.filepathparam + "]");
                    }
                }
                catch (Exception ex)
                {
                    this.errorDescription = ex.Message;
                    logger.Error("シリアライズの失敗 [" + this.errorDescription + "]", ex);
                    LogUtility.OutputErrorVerboseLog(logger, ex);
                }
            }
            else if (this.SerialReq && this.runserial)
            {
                // Polls runserial once per second and breaks after the sixth sleep. Since count
                // runs 1..6 before count > 5 holds, the wait is at most about six seconds.
                int count = 0;
                while (this.runserial)
                {
                    count++;
                    Thread.Sleep(1000);
                    if (count > 5)
                    {
                        break;
                    }
                }
            }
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
        /// エラー発生時のメッセージキー
        /// </summary>
        public string ErrorMessageKey
        {
            // Message key for the error dialogs. The catch paths in SerializeWithoutDelay,
            // CallBack and RotateXML show a dialog only when this is not an empty string.
            get
            {
                return this.errorMessageKey;
            }
            set
            {
                this.errorMessageKey = value;
            }
        }

        /// <summary>
        /// Base folder for all relative paths. It is protected so a derived class can point reads
        /// and writes elsewhere; the value is read at the start of each operation.
        /// </summary>
        protected string ProgramDataPath
        {
            get
            {
                return this.programDataPath;
            }
            set
            {
                this.programDataPath = value;
            }
        }

        /// <summary>
        /// Milliseconds before a delayed write. It is read when the timer is armed or re-armed, so
        /// a change applies from the next Serialize call or the next re-arm.
        /// </summary>
        protected long DelayWriteTime
        {
            get
            {
                return this.delaywritetime;
            }
            set
            {
                this.delaywritetime = value;
            }
        }

        /// <summary>
        /// When true, DeserializeByNormalXmlFile reads through FileUtility.OpenResourceFile instead
        /// of the file system and never looks for .new or .old files.
        /// </summary>
        protected bool IsEmbededResource { get; set; }

        /// <summary>
        /// 遅延なしフラグ
        /// </summary>
        public bool IsWithoutDelay
        {
            // SerializeWithoutDelay does not set this flag; callers set it. RotateXML uses it to
            // choose between showing a dialog and recording an error entry for IsSerializeError.
            get
            {
                return isWithoutDelay;
            }
            set
            {
                isWithoutDelay = value;
            }
        }

        /// <summary>
        /// シリアライズ処理
        /// </summary>
        /// <param name="ent"></param>
        /// <param name="filepath"></param>
        public void Serialize(T ent, String filepath)
        {
            // The lock makes the runserial check and the buffer assignment atomic with respect to
            // CallBack's finally block, which takes the same lock before deciding whether to
            // re-arm.
            lock (syncobject)
            {
            // While no write is running, each call disposes the previous timer and starts a new
            // delay, so calls made within the delay collapse into one write of the latest entity.
            // For example, with a 300 ms delay, calls at 0 ms and 200 ms give one write at about
            // 500 ms containing the second entity.
            if (!this.runserial)
            {
                //シリアライズが未実施の場合
                if (reqTimer != null)
                {
                    reqTimer.Dispose();
                }
                logger.Debug("シリアライズを予約します。 [" + filepath + "]");

                this.filepathparam = filepath;
                this.serialTarget = ent;
                this.serialTargetBuffer = null;
                this.SerialReq = true;
                TimerCallback callBack = new TimerCallback(this.CallBack);

                // Due time is delaywritetime and the period is Infinite, so CallBack runs once on
                // a thread-pool thread.
                reqTimer = new Timer(callBack, null, this.delaywritetime, Timeout.Infinite);
            }
            else
            {
                //シリアライズ中の場合
                logger.Debug("データをバッファに退避します。 [" + filepath + "]");
                // A write is in progress, so the entity is parked. A later call during the same
                // write overwrites it, and only the last one is written when CallBack re-arms.
                this.serialTargetBuffer = ent;
            }
            }
        }

        /// <summary>
        /// 遅延なしでシリアライズ
        /// </summary>
        /// <param name="ent"></param>
        /// <param name="filepath"></param>
        public bool SerializeWithoutDelay(T ent, String filepath)
        {
            // Returns false only when a write is already running. Otherwise it returns true even
            // if the write failed; failures are reported through ErrorDescription and the error
            // dialog.
            if (this.runserial)
            {
                logger.Warn("シリアライズの実施中のためスキップされます。 [" + filepath + "]");
                return false;
            }

            logger.Info("遅延なしでシリアライズをします。 [" + filepath + "]");
            this.filepathparam = filepath;
            this.serialTarget = ent;
            // Setting both flags makes a concurrent Serialize call buffer its entity instead of
            // arming the timer. The finally block clears both flags, which also decrements the
            // global counter.
            this.SerialReq = true;
            this.runserial = true;
            this.errorDescription = String.Empty;

            try
            {
                logger.Info("シリアライズの実施 [" + this.filepathparam + "]");

                string apppath = this.ProgramDataPath; //アプリケーションのパス
                // 一時ファイルに書き込み
                MemoryStream memstrm = new MemoryStream();

                this.serializer.Serialize(memstrm, this.serialTarget);
                memstrm.Flush();
                memstrm.Seek(0, System.IO.SeekOrigin.Begin);

                string filename = this.filepathparam;

                // When the target exists, the data is written to a .new file and RotateXML swaps
                // it in. Otherwise filename keeps the original extension, and RotateXML only
                // clears the error entry.
                if (System.IO.File.Exists(apppath + filename))
                {
                    logger.Info("シリアライズ 旧ファイルの存在確認 [" + this.filepathparam + "]");
                    FileInfo oldfile = new FileInfo(apppath + filename);
                    // Requires free space of twice the existing file's length on the drive of the
                    // system directory; for example, a 10 KB file needs 20 KB free. A status of -1
                    // shows the dialog, whose callback only logs, and then the write continues.
                    long requiredSize = oldfile.Length * 2;
                    int status = IOHelper.CheckDiskFreeSpace(requiredSize, Environment.SystemDirectory);
                    string[] param = new string[] { apppath + filename };
                    if (status == -1)
                    {
                        /* ディスク不足時のメッセージ表示 */
                        MDCommonDialog.ShowDialog(ErrorMessageKey, MDCommonDialog.DialogButtonType.OK,
                            (DialogButtonEnum result) =>
                            {
                                logger.Info("OP:OKボタン押下 [" + this.errorMessageKey + "]");
                                return;
                            }, param);

                    }
                    filename = Path.ChangeExtension(this.filepathparam, ".new");
                }

                FileStream filestrm = null;
                try
                {
                    logger.Info("シリアライズの開始 [" + filename + "]");

                    // FileMode.Create truncates any .new file left over from an earlier run before
                    // the fresh bytes are written.
                    filestrm = IOHelper.OpenFileStream(apppath + filename, FileMode.Create, FileAccess.Write, FileShare.None, 8192, false);
                    filestrm.Write(memstrm.GetBuffer(), 0, (int)memstrm.Length);
                    filestrm.Close();

                    RotateXML(apppath + filename);
                }
                finally
                {
                    // Runs again after the explicit Close in the try block. Closing a FileStream
                    // that is already closed has no effect, so this only matters when Write threw.
                    if (filestrm != null)
                    {
                        filestrm.Close();
                        filestrm = null;
                    }
                }
            }
            catch (Exception ex)
            {
                this.errorDescription = ex.Message;
                logger.Error("シリアライズの失敗 [" + this.errorDescription + "]");
                LogUtility.OutputErrorVerboseLog(logger, ex);
                // The dialog receives the full target path as its replacement parameter, even when
                // the failure happened on the .new file.
                string[] param = new string[] { ProgramDataPath + this.filepathparam };

                if (this.ErrorMessageKey != string.Empty)
                {
                    MDCommonDialog.ShowDialog(this.ErrorMessageKey, MDCommonDialog.DialogButtonType.OK,
                        (DialogButtonEnum result) =>
                        {
                            logger.Info("OP:OKボタン押下 [" + this.errorMessageKey + "]");
                            return;
                        }, param);
                }
            }
            finally
            {
                this.runserial = false;
                this.SerialReq = false;
            }

            return true;
        }

        /// <summary>
        /// デシリアライズ処理
        /// </summary>
        /// <param name="ent"></param>
        /// <param name="filepath"></param>
        public bool Deserialize(out T ent, String filepath)
        {
            // Tries in order: the .xml file, or an orphaned .new file next to a .old file; then,
            // after asking the user, the .old file; and finally a dialog that shuts the
            // application down if the .old read also fails.
            ent = null;

            this.errorDescription = string.Empty;

            String apppath = this.ProgramDataPath; //アプリケーションのパス

            //デシリアライズの試行状況
            DeserializeFileReadState newXmlFileReadState = new DeserializeFileReadState();
            DeserializeFileReadState oldXmlFileReadState = new DeserializeFileReadState();

            //.xmlファイルの読み込み試行
            try
            {
                // Returns true as soon as the normal read succeeds. Exceptions other than those
                // DeserializeByNormalXmlFile handles itself reach the caller.
                this.DeserializeByNormalXmlFile(out ent, apppath, filepath, out newXmlFileReadState);
                if (DeserializeFileOpenError.NoError.Equals(newXmlFileReadState.ErrorStatus))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                throw;
            }

            //.xmlファイルが読み込めない場合、.oldファイルの読み込み試行
            if (newXmlFileReadState.IsTryOldXmlFile)
            {

                //old拡張のファイルパスを取得
                string oldFilePath;

                oldFilePath = FileUtility.SearchAnotherExtensionFile(apppath + filepath, new string[] { "old" });

                //.oldファイルが存在せず且つ、ファイルが見つからない場合はFalse返却
                if (null == oldFilePath && DeserializeFileOpenError.ErrorFileNotFound.Equals(newXmlFileReadState.ErrorStatus))
                {
                    return false;
                }

                //xmlファイルが見つからない場合でoldファイルを開くか確認
                if (this.IsOpenOldFile(apppath, filepath))
                {
                    if (oldFilePath == null)
                    {
                        return false;
                    }

                    //oldファイルの読み込み
                    try
                    {
                        ent = null;
                        this.DeserializeByOldXmlFile(out ent, oldFilePath, out oldXmlFileReadState);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    if (DeserializeFileOpenError.NoError.Equals(oldXmlFileReadState.ErrorStatus))
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }

                //oldファイルの読み込みに失敗した場合、アプリケーションを終了
                this.AppShutdownByOldFileFailed(oldFilePath);
            }

            return false;
        }

        /// <summary>
        /// .xmlファイルからデシリアライズ
        /// </summary>
        /// <param name="ent">エンティティ</param>
        /// <param name="apppath">アプリケーションパス</param>
        /// <param name="filepath">読込ファイルパス</param>
        /// <returns>成功：true,失敗:false</returns>
        private bool DeserializeByNormalXmlFile(out T ent, String apppath, String filepath, out DeserializeFileReadState fileReadState)
        {
            ent = null;
            this.errorDescription = String.Empty;

            // Starts as "xml" and switches to "new" when an orphaned .new file is chosen; the
            // IOException retry loop reuses whichever value was set.
            string[] checkXmlExt = { "xml" };
            // Pessimistic defaults. Only a successful Deserialize sets NoError, and only the
            // not-found and recoverable catch paths set IsTryOldXmlFile.
            fileReadState.ErrorStatus = DeserializeFileOpenError.ErrorException;
            fileReadState.IsTryOldXmlFile = false;

            // ProgramDataからデータを読み出し
            try
            {
                logger.Debug("デシリアライズの実施 [" + filepath + "]");

                if (IsEmbededResource)
                {
                    using (Stream resstrm = FileUtility.OpenResourceFile(apppath + filepath))
                    {
                        if (resstrm == null)
                        {
                            logger.Fatal("埋め込みリソースのオープン失敗 [" + apppath + filepath + "]");
                            return false;
                        }

                        logger.Debug("デシリアライズの完了 [" + apppath + filepath + "]");
                        ent = (T)this.serializer.Deserialize(resstrm);

                        fileReadState.ErrorStatus = DeserializeFileOpenError.NoError;
                        return true;
                    }
                }

                // Ensures the folder exists before the extension search; nothing is written here.
                FileUtility.CreateDirectory(apppath);

                String checkFilefullpath = FileUtility.SearchAnotherExtensionFile(apppath + filepath, checkXmlExt);

                // With no .xml file but both .new and .old present, rotation stopped after .xml
                // moved to .old and before .new became .xml. In that case the .new file holds the
                // latest data and is read instead. For example, data.new plus data.old with no
                // data.xml reads data.new.
                if (checkFilefullpath == null)
                {
                    string newxmlfilepath = FileUtility.SearchAnotherExtensionFile(apppath + filepath, new string[] { "new" });
                    string oldxmlfilepath = FileUtility.SearchAnotherExtensionFile(apppath + filepath, new string[] { "old" });
                    if (newxmlfilepath != null && oldxmlfilepath != null)
                    {
                        checkFilefullpath = newxmlfilepath;
                        checkXmlExt = new string[] { "new" };
                    }
                }

                if (checkFilefullpath != null)
                {
                    using (Stream streamfile = IOHelper.OpenFileStream(checkFilefullpath, FileMode.Open, FileAccess.Read, FileShare.Read, 8192, true))
                    {

                        logger.Debug("デシリアライズの完了 [" + checkFilefullpath + "]");
                        ent = (T)this.serializer.Deserialize(streamfile);
                        fileReadState.ErrorStatus = DeserializeFileOpenError.NoError;
                        return true;
                    }
                }

                // Nothing readable was found, so Deserialize is told to look for a .old file.
                fileReadState.ErrorStatus = DeserializeFileOpenError.ErrorFileNotFound;
                fileReadState.IsTryOldXmlFile = true;

                return false;
            }
            catch (IOException)
            {
                bool isloop = true;
                int retry = 2;

                do
                {
                    try
                    {
                        // リトライ回数が超えている場合は、終了
                        if (retry > 0)
                        {
                            logger.Debug("デシリアライズをリトライ:" + (2 - retry + 1).ToString() + "回目");

                            retry--;

                            if (IsEmbededResource)
                            {
                                using (Stream resstrm = FileUtility.OpenResourceFile(apppath + filepath))
                                {
                                    if (resstrm == null)
                                    {
                                        logger.Fatal("埋め込みリソースのオープン失敗 [" + apppath + filepath + "]");
                                        return false;
                                    }

                                    logger.Debug("デシリアライズの完了 [" + apppath + filepath + "]");
                                    ent = (T)this.serializer.Deserialize(resstrm);
                                    fileReadState.ErrorStatus = DeserializeFileOpenError.NoError;
                                    return true;
                                }
                            }

                            FileUtility.CreateDirectory(apppath);

                            // This search uses checkXmlExt but does not repeat the .new/.old pair
                            // check, so a missing file here goes straight to the .old fallback.
                            String checkFilefullpath = FileUtility.SearchAnotherExtensionFile(apppath + filepath, checkXmlExt);

                            if (checkFilefullpath != null)
                            {

                                using (Stream streamfile = IOHelper.OpenFileStream(checkFilefullpath, FileMode.Open, FileAccess.Read, FileShare.Read, 8192, true))
                                {
                                    logger.Debug("デシリアライズの完了 [" + checkFilefullpath + "]");
                                    ent = (T)this.serializer.Deserialize(streamfile);
                                    fileReadState.ErrorStatus = DeserializeFileOpenError.NoError;
                                    return true;
                                }
                            }
                            else
                            {
                                logger.Warn("xmlファイルが存在しないため、oldファイルを開きます。");
                                fileReadState.IsTryOldXmlFile = true;
                                return false;
                            }
                        }
                        else
                        {
                            isloop = false;
                        }
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(100);
                    }
                }
                while (isloop);

                logger.Warn("リトライに失敗したためoldファイルを開きます。");
                fileReadState.IsTryOldXmlFile = true;
                return false;

            }
            catch (UnauthorizedAccessException)
            {
                logger.Warn("アクセス権がないためoldファイルを開きます。");
                fileReadState.IsTryOldXmlFile = true;
                return false;
            }
            catch (InvalidOperationException)
            {
                logger.Warn("XMLファイルが壊れているためoldファイルを開きます。");
                fileReadState.IsTryOldXmlFile = true;
                return false;
            }
            catch (OutOfMemoryException oom)
            {
                // Out-of-memory and all other unexpected exceptions are rethrown to Deserialize
                // with ErrorStatus still ErrorException.
                throw oom;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// .oldファイルからデシリアライズ
        /// </summary>
        /// <param name="ent">エンティティ</param>
        /// <param name="filefullpath">読込ファルのフルパス</param>
        /// <returns>成功：true,失敗:false</returns>
        private bool DeserializeByOldXmlFile(out T ent, String filefullpath, out DeserializeFileReadState fileReadState)
        {
            // Used only for the .old fallback. Any exception is logged at debug level, false is
            // returned, and ErrorStatus stays ErrorException, which makes Deserialize call
            // AppShutdownByOldFileFailed.
            ent = null;
            this.errorDescription = String.Empty;
            fileReadState.ErrorStatus = DeserializeFileOpenError.ErrorException;
            fileReadState.IsTryOldXmlFile = false;

            try
            {
                using (Stream streamfile = IOHelper.OpenFileStream(filefullpath, FileMode.Open, FileAccess.Read, FileShare.Read, 8192, true))
                {
                    ent = (T)this.serializer.Deserialize(streamfile);
                    fileReadState.ErrorStatus = DeserializeFileOpenError.NoError;
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Debug("oldファイルのオープンに失敗しました。" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// oldファイルを開くか確認を行う
        /// </summary>
        /// <param name="apppath"></param>
        /// <param name="filepath"></param>
        /// <returns>bool：成功：true,失敗:false</returns>
        private bool IsOpenOldFile(String apppath, String filepath)
        {
            // isContinue stays false unless the dialog callback runs with a non-YES answer. A YES
            // answer sets the shutdown flag, calls Application.Current.Shutdown and also leaves
            // the result false.
            DialogButtonEnum rep;
            bool isContinue = false;
            String[] replacePart = { apppath + filepath };

            MDCommonDialog.ShowWindowsDialog("E00030", MDCommonDialog.DialogButtonType.YesNo,
                (DialogButtonEnum result) =>
                {
                    rep = result;
                    if (rep == DialogButtonEnum.YES)
                    {
                        logger.Info("アプリケーションを終了します。");
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IS_APPICATION_SHUTDOWNING, true);
                        Application.Current.Shutdown();
                        isContinue = false;
                    }
                    else
                    {
                        isContinue = true;
                    }
                }, replacePart);

            return isContinue;
        }

        /// <summary>
        /// oldファイルの読込失敗時にアプリケーションを終了
        /// </summary>
        /// <param name="oldfilepath">oldファイルパス</param>
        private bool AppShutdownByOldFileFailed(string oldfilepath)
        {
            // The return value is always false, and Deserialize ignores it; the shutdown happens
            // inside the dialog callback.
            String[] replacePart = { oldfilepath };
            MDCommonDialog.ShowWindowsDialog("E00038", MDCommonDialog.DialogButtonType.OK,
                (DialogButtonEnum result) =>
                {
                    logger.Info("アプリケーションを終了します。(oldファイルオープン失敗)");
                    GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IS_APPICATION_SHUTDOWNING, true);
                    Application.Current.Shutdown();
                }, replacePart);

            return false;
        }

        /// <summary>
        /// ストリームからデシリアライズ処理
        /// </summary>
        /// <param name="ent">エンティティ</param>
        /// <param name="apppath">読込ファイルパス</param>
        /// <returns>成功：true,失敗:false</returns>
        public bool Deserialize(out T ent, XmlReader xmlReader)
        {
            // Reads from a reader the caller supplies, with no file fallback, retry or dialog. The
            // reader is not disposed here, so the caller still owns it. Any exception becomes
            // false, with its message in ErrorDescription.
            ent = null;
            this.errorDescription = string.Empty;

            // ProgramDataからデータを読み出し
            try
            {
                logger.Debug("デシリアライズの実施 [Update情報]");
                ent = (T)this.serializer.Deserialize(xmlReader);
                logger.Debug("デシリアライズの完了 [Update情報]");
                return true;
            }
            catch (Exception ex)
            {
                this.errorDescription = ex.Message;
                logger.Warn("デシリアライズの失敗 [" + this.errorDescription + "]");
                LogUtility.OutputErrorVerboseLog(logger, ex);
                return false;
            }
        }

        /// <summary>
        /// コールバック時処理（タイマースレッド内で実行されます）
        /// </summary>
        /// <param name="o"></param>
        private void CallBack(object o)
        {
            // Runs on a thread-pool thread when the timer fires. runserial makes a concurrent
            // Serialize buffer its entity instead of replacing the timer. The write steps match
            // those in SerializeWithoutDelay.
            this.runserial = true;
            this.errorDescription = string.Empty;

            try
            {
                logger.Debug("シリアライズの実施 [" + this.filepathparam + "]");

                string apppath = this.ProgramDataPath; //アプリケーションのパス
                // 一時ファイルに書き込み
                MemoryStream memstrm = new MemoryStream();
                this.serializer.Serialize(memstrm, this.serialTarget);
                memstrm.Flush();
                memstrm.Seek(0, System.IO.SeekOrigin.Begin);

                string filename = this.filepathparam;

                if (System.IO.File.Exists(apppath + filename))
                {
                    logger.Debug("シリアライズ 旧ファイルの存在確認 [" + this.filepathparam + "]");
                    FileInfo oldfile = new FileInfo(apppath + filename);
                    // Same check as in SerializeWithoutDelay: twice the existing file's length
                    // must be free. The low-space dialog only logs in its callback, and the write
                    // still goes ahead to the .new file.
                    long requiredSize = oldfile.Length * 2;
                    int status = IOHelper.CheckDiskFreeSpace(requiredSize, Environment.SystemDirectory);
                    string[] param = new string[] { apppath + filename };
                    if (status == -1)
                    {
                        /* ディスク不足時のメッセージ表示 */
                        MDCommonDialog.ShowDialog(ErrorMessageKey, MDCommonDialog.DialogButtonType.OK,
                            (DialogButtonEnum result) =>
                            {
                                logger.Info("OP:OKボタン押下 [" + this.errorMessageKey + "]");
                                return;
                            }, param);

                    }
                    filename = Path.ChangeExtension(this.filepathparam, ".new");
                }

                FileStream filestrm = null;
                try
                {
                    logger.Info("シリアライズの開始 [" + filename + "]");

                    filestrm = IOHelper.OpenFileStream(apppath + filename, FileMode.Create, FileAccess.Write, FileShare.None, 8192, false);
                    filestrm.Write(memstrm.GetBuffer(), 0, (int)memstrm.Length);
                    filestrm.Close();

                    RotateXML(apppath + filename);
                }
                finally
                {
                    if (filestrm != null)
                    {
                        filestrm.Close();
                        filestrm = null;
                    }
                }
            }
            catch (Exception ex)
            {
                this.errorDescription = ex.Message;
                logger.Error("シリアライズの失敗 [" + this.errorDescription + "]");
                LogUtility.OutputErrorVerboseLog(logger, ex);
                string[] param = new string[] { ProgramDataPath + this.filepathparam };

                if (this.ErrorMessageKey != string.Empty)
                {
                    MDCommonDialog.ShowDialog(this.ErrorMessageKey, MDCommonDialog.DialogButtonType.OK,
                        (DialogButtonEnum result) =>
                        {
                            logger.Info("OP:OKボタン押下 [" + this.errorMessageKey + "]");
                            return;
                        }, param);
                }
            }
            finally
            {
                // Under the lock, so no Serialize call can slip in between the buffer check and
                // the flag update.
                lock (syncobject)
                {
                // Nothing is buffered, so the timer is disposed and both flags are cleared.
                // Clearing SerialReq decrements the global wait counter.
                if (this.serialTargetBuffer == null)
                {
                    reqTimer.Dispose();
                    this.runserial = false;
                    this.SerialReq = false;
                }
                else
                {
                    // A newer entity arrived during the write, so it becomes serialTarget and the
                    // same timer is re-armed for another delay. SerialReq stays true, so the
                    // counter does not change.
                    this.serialTarget = this.serialTargetBuffer;
                    this.serialTargetBuffer = null;

                    try
                    {
                        this.runserial = false;
                        // If the timer has already been disposed, Change throws
                        // ObjectDisposedException, which is swallowed here.
                        reqTimer.Change(this.delaywritetime, Timeout.Infinite);
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                }
            }
        }

        /// <summary>
        /// ファイルのローテーションを行う
        /// </summary>
        /// <param name="filePath">xmlファイルパス</param>
        private void RotateXML(string filePath)
        {
            // All three paths come from the given path by changing the extension; Windows file
            // names are case-insensitive, so ".XML" also matches a ".xml" file. For example,
            // ...\data.new gives data.XML, data.old and data.new in the same folder.
            string xmlFilePath = Path.ChangeExtension(filePath, ".XML");
            string oldFilePath = Path.ChangeExtension(filePath, ".old");
            string newFilePath = Path.ChangeExtension(filePath, ".new");

			// 一つ目のエラーハンドリングで制御できなかった回数をカウントする変数
			var serializeErrorEntity = GetSerializeErrorEntity();
            
            try
            {
                // If the new content equals the current .xml apart from the UpdateDate elements,
                // the .new file is deleted and .xml and .old are left as they are, so the previous
                // generation in .old is kept.
                if (System.IO.File.Exists(newFilePath) && System.IO.File.Exists(xmlFilePath))
                {
                    try
                    {
                        //.newと.xmlが同一であれば終了
                        if (this.CompareXmlAndNew(xmlFilePath, newFilePath))
                        {
                            logger.Info("xmlとnewが同一内容のためリネームを中止します。");
                            IOHelper.DeleteFile(newFilePath);

							// 正常にファイルの処理完了をしたときに、エラーカウントが残っている場合は削除
							serializeErrorEntity.Restore(serializerUniqKey);
                            return;
                        }
                    }
                    catch
                    {
                        // A failed comparison is only logged, and the code falls through to the
                        // normal rename.
                        logger.Error("xmlとnewの内容比較に失敗しました。");
                    }
                }

                // Only a path ending in .new is renamed. A first write straight to the target file
                // skips to the Restore call below.
                if (System.IO.Path.GetExtension(filePath).ToLower() == ".new")
                {
                    // 旧xmlファイルをoldファイルにリネームする
                    try
                    {
                        // Deletes the old .old file, waits until it is gone, moves .xml to .old,
                        // and waits until .xml is gone. An IOException here is logged, and the
                        // .new-to-.xml move is still attempted.
                        IOHelper.DeleteFile(oldFilePath);
                        this.DeleteCheck(oldFilePath);
                        IOHelper.MoveFile(xmlFilePath, oldFilePath, false);
                        this.DeleteCheck(xmlFilePath);
                    }
                    catch (IOException ex)
                    {
                        logger.Warn("ファイル名の変更に失敗(.xml -> .old)。");
                        logger.Debug(ex.Message + "\n" + ex.StackTrace);
                    }

                    // .newファイルを.xmlにリネーム
                    try
                    {
                        if (System.IO.File.Exists(xmlFilePath))
                        {
                            IOHelper.DeleteFile(xmlFilePath);
                        }
                        IOHelper.MoveFile(filePath, xmlFilePath, false);
                    }
                    catch (IOException ex)
                    {
                        logger.Warn("ファイル名の変更に失敗(.new -> .xml)");
                        logger.Debug(ex.Message + "\n" + ex.StackTrace);
                        bool isloop = true;
                        // Retries the move up to FA_RETRY_COUNT times, sleeping FA_RETRY_INTERVAL
                        // after each failed attempt. For example, with a count of 3 the attempts
                        // are logged as 1, 2 and 3, and then the loop stops.
                        int retry = ApplicationConfig.FA_RETRY_COUNT;

                        do
                        {
                            try
                            {
                                // リトライ回数が超えている場合は、終了
                                if (retry > 0)
                                {
                                    logger.Warn("リトライ：" + (ApplicationConfig.FA_RETRY_COUNT - retry + 1).ToString() + "回目");

                                    retry--;

                                    if (System.IO.File.Exists(xmlFilePath))
                                    {
                                        IOHelper.DeleteFile(xmlFilePath);
                                    }
                                    IOHelper.MoveFile(filePath, xmlFilePath, false);

									// リトライにより正常にリネーム完了時にエラーカウントが残っている場合は削除
									serializeErrorEntity.Restore(serializerUniqKey);
									logger.Info("シリアライズの完了 [" + filePath + "]");

                                    return;
                                }
                                else
                                {
                                    isloop = false;
                                }
                            }
                            catch (Exception)
                            {
                                Thread.Sleep(ApplicationConfig.FA_RETRY_INTERVAL);
                            }
                        }
                        while (isloop);

                        // All retries failed. In no-delay mode the error dialog is shown. In
                        // delayed mode the error is recorded under this instance's key together
                        // with the .xml path, and IsSerializeError then returns true.
                        if (IsWithoutDelay)
                        {
                            // 遅延なしの場合メッセージ処理を実施
                            string[] param = new String[] { xmlFilePath };

                            if (this.ErrorMessageKey != string.Empty)
                            {
                                MDCommonDialog.ShowDialog(this.errorMessageKey, MDCommonDialog.DialogButtonType.OK,
                                    (DialogButtonEnum result) =>
                                    {
                                        logger.Info("OP:OKボタン押下 [" + this.errorMessageKey + "]");
                                        return;
                                    }, param);
                            }
                        }
                        else
                        {
                            // ここでのエラーの場合 WithoutDelay だったら SerializeError に入れない
                            serializeErrorEntity.Entry(serializerUniqKey);
                            serializeErrorEntity.SetPath(xmlFilePath);
                        }
                        return;
                    }
                }

                // Success clears any earlier error entry for this instance, whether or not a
                // rename took place.
                serializeErrorEntity.Restore(serializerUniqKey);
                logger.Info("シリアライズの完了 [" + filePath + "]");
            }
            catch (UnauthorizedAccessException ex)
            {
                logger.Error("ファイルへのアクセス権がありません。 [" + this.errorDescription + "]");
                this.errorDescription = ex.Message;
                LogUtility.OutputErrorVerboseLog(logger, ex);
                string[] param = new String[] { xmlFilePath };

                if (this.ErrorMessageKey != string.Empty)
                {
                    MDCommonDialog.ShowDialog(this.errorMessageKey, MDCommonDialog.DialogButtonType.OK,
                        (DialogButtonEnum result) =>
                        {
                            logger.Info("OP:OKボタン押下 [" + this.errorMessageKey + "]");
                            return;
                        }, param);
                }

                if (IsWithoutDelay)
                {
                    return;
                }

                // ここでのエラーの場合 WithoutDelay だったら SerializeError に入れない
                serializeErrorEntity.Entry(serializerUniqKey);
                serializeErrorEntity.SetPath(xmlFilePath);
            }
            catch (Exception ex)
            {
                this.errorDescription = ex.Message;
                logger.Error("シリアライズの失敗 [" + this.errorDescription + "]");
                LogUtility.OutputErrorVerboseLog(logger, ex);
                string[] param = new String[] { xmlFilePath };

                if (this.ErrorMessageKey != string.Empty)
                {
                    MDCommonDialog.ShowDialog(this.errorMessageKey, MDCommonDialog.DialogButtonType.OK,
                        (DialogButtonEnum result) =>
                        {
                            logger.Info("OP:OKボタン押下 [" + this.errorMessageKey + "]");
                            return;
                        }, param);
                }

                if (IsWithoutDelay)
                {
                    return;
                }

                // ここでのエラーの場合 WithoutDelay だったら SerializeError に入れない
                serializeErrorEntity.Entry(serializerUniqKey);
                serializeErrorEntity.SetPath(xmlFilePath);
            }
        }

        /// <summary>
        /// .xmlと.newファイルの比較を行う
        /// </summary>
        /// <param name="xmlPath">.xmlファイルのフルパス</param>
        /// <param name="newPath">.newファイルのフルパス</param>
        /// <returns>true：同一、false：違う</returns>
        private bool CompareXmlAndNew(String xmlPath, String newPath)
        {
            StreamReader xmlSread = null, newSread = null;

            try
            {
                // Reads both files completely as UTF-8 and compares them as strings after removing
                // the UpdateDate elements, so a change only to the update time does not count as a
                // change.
                xmlSread = IOHelper.OpenStreamReader(xmlPath, Encoding.GetEncoding("UTF-8"));
                newSread = IOHelper.OpenStreamReader(newPath, Encoding.GetEncoding("UTF-8"));

                string strXml = xmlSread.ReadToEnd();
                string strNew = newSread.ReadToEnd();

                // Matches from an optional '<' and "UpdateDate" up to the nearest following
                // "UpdateDate>", case-insensitively. Singleline lets '.' span line breaks. For
                // example, "<UpdateDate>X</UpdateDate>" is removed as a whole.
                System.Text.RegularExpressions.Regex tagReg = new System.Text.RegularExpressions.Regex("<?UpdateDate.*?UpdateDate>",
                                                                        System.Text.RegularExpressions.RegexOptions.IgnoreCase
                                                                        | System.Text.RegularExpressions.RegexOptions.Singleline);

                strXml = tagReg.Replace(strXml, "");
                strNew = tagReg.Replace(strNew, "");

                // 日時以外のデータが一致しているか
                if (strXml.Equals(strNew))
                {
                    // 正常
                    return true;
                }

                // 一致しないとき
                return false;
            }
            catch (Exception e)
            {
                // The exception goes back to RotateXML, which logs it and goes on with the rename.
                throw e;
            }
            finally
            {
                xmlSread.Close();
                newSread.Close();
            }
        }

        /// <summary>
        /// シリアライズエラー エンティティ取得
        /// </summary>
        /// <returns></returns>
        private SerializeErrorEntity GetSerializeErrorEntity()
        {
            // There is one SerializeErrorEntity for the whole process, created on first use and
            // kept in GlobalVariableManager. Each serializer uses it through its own GUID key.
            SerializeErrorEntity serializeErrorEntity = null;
            if (!GlobalVariableManager.Instance.ContainsKey(GlobalVariableKeyEnum.SERIALIZE_ERROR_STATUS))
            {
                serializeErrorEntity = new SerializeErrorEntity();
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.SERIALIZE_ERROR_STATUS, serializeErrorEntity);
            }
            else
            {
                serializeErrorEntity = (SerializeErrorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.SERIALIZE_ERROR_STATUS);
            }
            return serializeErrorEntity;
        }

        /// <summary>
        /// シリアライズエラー判定
        /// </summary>
        /// <returns></returns>
        public bool IsSerializeError()
        {
            // True while this instance's key is entered, that is, after a delayed rotation failed
            // and before a later rotation by this instance succeeds.
            SerializeErrorEntity serializeErrorEntity = GetSerializeErrorEntity();
            return serializeErrorEntity.ContainsKey(serializerUniqKey);
        }

        /// <summary>
        /// Returns only once the file no longer exists, polling File.Exists in a tight loop.
        /// RotateXML calls it between steps so a move does not run into a file whose deletion is
        /// still pending.
        /// </summary>
        private void DeleteCheck(string filepath)
        {
            do
            {
                //ファイル削除を確認（遅延削除対応のため）
            } while (System.IO.File.Exists(filepath));
        }
    }
}
