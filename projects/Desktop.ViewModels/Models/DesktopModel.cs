/*
 * Manages a desktop's collection of image and PDF materials, saving and loading it as XML and
 * turning files or scanner results into new materials. Both import paths read the shared
 * configuration from GlobalVariableManager and share the materialcount field. Load, save and
 * CreateMaterials keep that count current, and ImportFile uses it to work out how much room is
 * left. ImportFile hands each file to a LoopExecutor one at a time and posts a message per file
 * through CommunicationProxy. A completion handler then removes the task from the shared cancel
 * list, deletes temporary folders and shows warnings for any shrunk images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Library;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;

namespace Desktop.Models
{
    public class DesktopModel : Livet.NotificationObject
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// シリアライザー
        /// </summary>
        private EntityMaterialSerializer serializer;
        /// <summary>
        /// Serializer for the user configuration; it writes to userfile.
        /// </summary>
        private EntityUserConfigSerializer userseri;
        /// <summary>
        /// XML file path for the material list, taken from the configuration in the constructor; it
        /// stays null if no configuration was registered.
        /// </summary>
        private string file;
        private string userfile;
        /// <summary>
        /// Kept equal to the list size after each load or save, and raised by CreateMaterials;
        /// import capacity is computed as the configured maximum minus this value.
        /// </summary>
        private int materialcount; //素材枚数
        /// <summary>
        /// Upper limit used by CreateMaterials; it is 0 when no configuration exists.
        /// </summary>
        private int maxmaterial;
        /// <summary>
        /// Cleared at the start of ImportFile; if it has entries when the import completes, one
        /// detail line per entry is shown in a warning dialog.
        /// </summary>
        public List<string> ScaleDownImageList { get; set; }
        /// <summary>
        /// Reset to false by ImportFile and read when a scanner import completes, to choose which
        /// warning dialog to show.
        /// </summary>
        public bool IsThereRawData { get; set; }
        private bool isImageViewer;
        private bool isOverheadScanner;
        /// <summary>
        /// Ends with a separator, so CreateMaterial can append a GUID and an extension to it
        /// directly.
        /// </summary>
        private string imagepath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\TELDANEX\\MagicDesktop\\image\\";

        /// <summary>
        /// Reads the file names and the material limit from the AppConfig global; with no config,
        /// the paths stay null and maxmaterial is 0, but both serializers are still created.
        /// </summary>
        public DesktopModel()
        {
            //EntityConfigを取得して設定ファイル名称を取得
            EntityConfig ent = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.AppConfig);
            if (ent != null)
            {
                file = ent.MaterialXmlFilename;
                userfile = ent.UserConfigXMLFilename;
                this.maxmaterial = ent.MaterialMax;
            }

            serializer = new EntityMaterialSerializer();
            userseri = new EntityUserConfigSerializer();

            // Each serializer gets its own resource key, so a failure shows a message specific to
            // materials or to user settings.
            serializer.ErrorMessageKey = "E00008";
            userseri.ErrorMessageKey = "E00034";

            ScaleDownImageList = new List<string>();
        }

        /// <summary>
        /// 指定の素材情報をシリアライズして保存する
        /// </summary>
        public void Serializer(List<EntityMaterial> ent)
        {
            // Wraps the list in a root object so the serializer writes the whole collection as one
            // XML document.
            XmlMaterialroot root = new XmlMaterialroot();
            root.List = ent;

            // Updates the count before writing, so capacity checks that follow reflect the list
            // that was just saved.
            this.materialcount = ent.Count;

            serializer.Serialize(root, file);
        }

        /// <summary>
        /// シリアライズエラー発生済みか否か
        /// </summary>
        /// <returns></returns>
        public bool IsSerializeError()
        {
            return this.serializer.IsSerializeError();
        }

        /// <summary>
        /// 指定のxmlファイルを読んで素材情報にして返す
        /// </summary>
        /// <param name="ent"></param>
        /// <returns></returns>
        public bool Deserialize(out List<EntityMaterial> ent, out Raws raws)
        {
            ent = null;
            raws = null;

            XmlMaterialroot root = new XmlMaterialroot();
            // On failure ent stays null and materialcount is unchanged; only a successful read
            // replaces the count.
            bool ret = serializer.Deserialize(out root, file);
            if (ret)
            {
                var entlist = root.List;
                // Materials loaded in the older layout get their ZIndex values renumbered before
                // the list is returned.
                MigrateMaterial(ref entlist);

                ent = entlist;
                this.materialcount = ent.Count;
            }

            return ret;
        }

        #region ユーザー設定順
        /// <summary>
        /// ユーザー設定を保存
        /// </summary>
        public void UserSerializer(EntityUserConfig uc)
        {
            // Writes the settings to the configured user settings path; IsUserConfigSerializeError
            // reports whether a failure occurred.
            userseri.Serialize(uc, userfile);
        }

        /// <summary>
        /// シリアライズエラー発生済みか否か
        /// </summary>
        /// <returns></returns>
        public bool IsUserConfigSerializeError()
        {
            return this.userseri.IsSerializeError();
        }
#endregion


        /// <summary>
        /// 指定のフォルダ配下から素材を作る
        /// </summary>
        public List<EntityMaterial> CreateMaterials(string workpath)
        {
            // Returns an empty list when the folder is missing, so callers never get null.
            var ret = new List<EntityMaterial>();

            if (IOHelper.ExistDirectory(workpath) == false)
            {
                logger.Error("指定のフォルダは存在しませんでした。");
                return ret;
            }

            // Collects files from subfolders as well, so one call can walk a whole directory tree.
            List<string> filepaths = IOHelper.GetSubFiles(workpath, true);
            foreach (string filepath in filepaths)
            {
                // Stops as soon as materialcount reaches maxmaterial - 1; for example, with
                // maxmaterial 10 and 7 existing materials, two more files are added and the loop
                // then logs a warning and returns.
                if (materialcount < (maxmaterial - 1))
                {
                    var ent = CreateMaterial(filepath);
                    if (ent != null)
                    {
                        ret.Add(ent);
                        // Files rejected by CreateMaterial do not use up a slot, because the count
                        // rises only when an entity comes back.
                        materialcount++;
                    }
                }
                else
                {
                    logger.Warn("処理できる素材最大数を超えました。処理を中断します。");
                    return ret;
                }
            }

            return ret;
        }

        /// <summary>
        /// ファイルパスから素材情報を作る
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public EntityMaterial CreateMaterial(string filepath)
        {
            // The method returns null for a missing file, a missing or unsupported extension, or
            // an empty file; each case is logged first.
            EntityMaterial ent = null;

            try
            {
                //存在チェック
                if (IOHelper.ExistFile(filepath) == false)
                {
                    string message = "指定のファイルは存在しませんでした。[" + filepath + "]";
                    logger.Warn(message);

                    return ent;
                }

                //拡張子チェック
                string extnsion = IOHelper.GetExtensionString(filepath);
                if (extnsion == string.Empty)
                {
                    string message = "拡張子が取得できません。[" + filepath + "]";
                    logger.Warn(message);
                    return ent;
                }

                // Lowercasing first means ".JPG" or ".Png" pass the whitelist and the copied file
                // gets the lowercase extension.
                extnsion = extnsion.ToLower();
                if (extnsion != ".bmp" && extnsion != ".png" && extnsion != ".jpg" && extnsion != ".jpeg")
                {
                    string message = "拡張子がbmp,png,jpg,jpeg以外です。[" + extnsion + "]";
                    logger.Warn(message);
                    return ent;
                }


                //ファイルサイズ取得
                long length = IOHelper.FileLength(filepath);
                // A zero-byte file is rejected before any entity is created or any file is copied.
                if (length == 0)
                {
                    string message = "ファイルサイズが0バイトです。処理を中止します。[" + filepath + "]";
                    logger.Error(message);
                    return ent;
                }



                ent = new EntityMaterial();

                // The copy is named after the new entity's GUID, for example imagepath +
                // "<guid>.png", so different sources never share a target name.
                string newfilepath = imagepath + ent.GUID + extnsion;
                // File.Copy without overwrite throws if the target already exists; the catch below
                // handles that like any other error.
                System.IO.File.Copy(filepath, newfilepath); //イメージファイルの複製
                ent.ImageFilename = newfilepath;

            }
            catch (Exception e)
            {
                // Only the exception message is logged, and the method falls through to return
                // ent.
                string message = e.Message;
                logger.Error(message);
            }


            return ent;
        }


        #region ファイルインポート 重要機能
        /// <summary>
        /// Renumbers ZIndex to match list order (0, 1, 2, ...) when the data needs it; empty or
        /// null lists are left alone.
        /// </summary>
        private void MigrateMaterial(ref List<EntityMaterial> materialList)
        {
            if (materialList == null || materialList.Count == 0)
            {
                return;
            }

            if (IsNeedMigration(materialList) == false)
            {
                return;
            }

            for (var i = 0; i < materialList.Count; i++)
            {
                materialList[i].ZIndex = i;
            }
        }

        /// <summary>
        /// Checks only the first element: a ZIndex of -1 there marks the whole list for
        /// renumbering, and the other elements are not examined.
        /// </summary>
        private bool IsNeedMigration(List<EntityMaterial> materialList)
        {
            if (materialList[0].ZIndex == -1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ファイルインポート
        /// </summary>
        /// <param name="data"></param>
        public void ImportFile(FilesImportData data)
        {
            // Per-import state is reset so warnings from an earlier import do not carry over.
            ScaleDownImageList.Clear();
            IsThereRawData = false;

            EntityConfig entityConfig =
                (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.AppConfig);

            // Runs one action per item, in sequence; each action must call host.DoComplete so the
            // executor moves on, and Complete fires after the last item.
            LoopExecutor le = new LoopExecutor();

            // Advances only when a supported file is posted, and selects the next entry in
            // data.Titles.
            int filepathsIndexNormal = 0;

            bool existsNotSupportFile = false;
            // Counts posted materials, and is used to mark the first ones as unshown.
            int createdCount = 0;

            // Non-scanner import: posts each file path directly, without a temporary folder or a
            // scan result file.
            if (!data.IsInputFromScanSnap)
            {
                // Registers this task in the shared cancel list while the import runs; the
                // completion handler removes it again.
                List<string> importCancelList = (List<string>)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CancelList);
                string importCancelTask = "[DesktopModel]ImportFile";
                importCancelList.Add(importCancelTask);
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CancelList, importCancelList);

                // Remaining capacity. For example, with MaterialMax 100, 90 existing materials, 15
                // files and DisplayMaterialMax 4, capacity is 10, real is 10 and unshown is 6.
                int importCreateableMaterialCount = (entityConfig.MaterialMax - materialcount);
                int importRealCreatableMaterials = ((data.FilePaths.Count > importCreateableMaterialCount) ? importCreateableMaterialCount : data.FilePaths.Count);
                // With those numbers, the first 6 posted materials are flagged IsUnshown
                // (createdCount 0 through 5) and the last 4 stay visible; a zero or negative
                // result flags none.
                int importUnShownNum = (importRealCreatableMaterials - entityConfig.DisplayMaterialMax);

                le.EntryAction(data.FilePaths, (host) =>
                {
                    // Each file is handled after a 10 ms delay and reports completion from inside
                    // the delayed action, so the executor waits for it.
                    TimerUtility.DelayAction(10, () =>
                    {
                        string file = (string)host.GetData();
                        logger.InfoFormat("OP:取り込みファイル={0}", file);

                        // Progress advances for every file, supported or not.
                        data.Indicator.CountdownIndicatorValue += 1;

                        //ファイルタイプでデータを作成する
                        string ext = IOHelper.GetExtensionString(file);
                        EntityMaterial.MaterialTypes type = EntityMaterial.MaterialTypes.ClassicPDF;
                        // The type is decided by the extension together with the import source;
                        // the ClassicPDF default is replaced through the ref argument when the
                        // file is supported.
                        if (EntityMaterial.CheckSupportFile(ext, data.ImportSourceType, ref type))
                        {
                            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.FileCreate, new MaterialWindowCreateData()
                            {
                                Type = type,
                                FilePath = file,
                                ImportSourceType = data.ImportSourceType,
                                ImportPageNumber = data.ImportPageNumber,
                                Title = data.Titles[filepathsIndexNormal++],
                                IsUnshown = importUnShownNum > createdCount,
                            });
                            createdCount++;
                        }
                        else
                        {
                            // Unsupported files are skipped and only noted, so a single toast can
                            // be shown at the end.
                            existsNotSupportFile = true;
                        }

                        // Called on both branches; leaving it out would stop the executor at this
                        // file.
                        host.DoComplete();
                    });
                });

                CompleteEventHandler importCompleteEventhandler = null;
                // Declared first as null so the lambda can refer to itself and unsubscribe.
                importCompleteEventhandler = (seSender, seEventArgs) =>
                {
                    //メッセージ送信
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.visibleConfirmScanMaterials);

                    //資源解放
                    importCancelList.Remove(importCancelTask);
                    GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CancelList, importCancelList);

                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.UndefinedConfirmScanDialog);

                    // Detaches the handler after it has run once.
                    le.Complete -= importCompleteEventhandler;
                    data.Indicator.IsBusyCountdownIndicator = false;

                    //対象拡張子以外があったらエラーメッセージ表示
                    if (existsNotSupportFile)
                    {
                        // A single auto-closing toast for the whole import, however many files
                        // were unsupported.
                        ToastPopupEntity ent = new ToastPopupEntity()
                        {
                            ResourceKey = "W00029",
                            IsAutoRemove = true,
                            IsCloseButton = false
                        };

                        CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.showToast, ent);
                    }

                    //縮小ファイルがあったらエラーメッセージ表示
                    if (this.ScaleDownImageList.Count > 0)
                    {
                        // Each entry is formatted into one detail line, and all lines are joined
                        // with newlines into a single dialog argument.
                        List<string> buf = new List<string>();
                        foreach (string item in this.ScaleDownImageList)
                        {
                            buf.Add(string.Format(_Application.Resource.Properties.Resource.W00038_Detail, item));
                        }

                        Common.Library.MDCommonDialog.ShowDialog(
                            "W00038",
                            MDCommonDialog.DialogButtonType.OK,
                            new Action<Common.Library.DialogButtonEnum>((result) => { logger.Info("OP:OKボタン押下 [W00038]"); }),
                            new[] { string.Join(Environment.NewLine, buf.ToArray()) });
                    }
                };

                le.Complete += importCompleteEventhandler;
                le.Execution();
                // Returning here keeps the scanner-specific steps below from running for file
                // imports.
                return;
            }

            // Scanner import: a temporary folder receives one copy of the result file per scanned
            // file, and it is deleted on completion.
            System.IO.DirectoryInfo tempDir = IOHelper.CreateTempFolderMDScanToDesktop();

            List<string> cancelList = (List<string>)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CancelList);
            string cancelTask = "[DesktopModel]ImportFile";
            cancelList.Add(cancelTask);
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CancelList, cancelList);

            List<string> importFiles = new List<string>();

            // Reads the scanner result file, fills importFiles with the scanned paths and returns
            // one create request per file.
            List<MaterialWindowCreateData> materialDados = GenerateResultFiles(data.ResultFilePath, tempDir, ref importFiles);
            // True when at least one result is not a PDF; used later to choose the warning dialog.
            isImageViewer = (from o in materialDados where o.Type == EntityMaterial.MaterialTypes.Image select o).Any();

            // Sends the list of scanned files to the receiver of InsertFileList before any
            // materials are posted.
            SetRk2CommunicationBehaviorDictionary(importFiles);

            // Uses the dialog's shared indicator rather than the one in data; it starts at 1 and
            // has one step per material.
            var indicator = (BusyCountdownIndicatorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.ConfirmScanDialogIndicator);
            indicator.CountdownIndicatorMessage = _Application.Resource.Properties.Resource.P00001;
            indicator.CountdownIndicatorValue = 1;
            indicator.CountdownIndicatorMaximum = materialDados.Count;
            indicator.IsBusyCountdownIndicator = true;
            isOverheadScanner = IsOverheadScanner(data.ResultFilePath);

            // Same capacity and unshown rule as the file import branch, here based on the number
            // of scanned files.
            int createableMaterialCount = (entityConfig.MaterialMax - materialcount);
            int realCreatableMaterials = ((importFiles.Count > createableMaterialCount) ? createableMaterialCount : importFiles.Count);
            int unShownNum = (realCreatableMaterials - entityConfig.DisplayMaterialMax);

            le.EntryAction(materialDados, (host) =>
            {
                TimerUtility.DelayAction(10, () =>
                {

                    MaterialWindowCreateData materilaData = (MaterialWindowCreateData)host.GetData();
                    // The flag is set just before posting, so it reflects how many materials were
                    // already created at that point.
                    materilaData.IsUnshown = unShownNum > createdCount;

                    //メッセージをポスト
                    CommunicationProxy.Instance.PostMessage(
                        CommunicationKeyEnum.FileCreate,
                        "FileDeleteAfter",
                        materilaData);

                    indicator.CountdownIndicatorValue += 1;

                    createdCount++;
                    host.DoComplete();
                });
            });

            // Declared first as null so the handler can unsubscribe itself.
            CompleteEventHandler completeEventhandler = null;
            completeEventhandler = (seSender, seEventArgs) =>
            {
                //メッセージ送信
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.visibleConfirmScanMaterials);

                //資源解放
                cancelList.Remove(cancelTask);
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CancelList, cancelList);

                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.UndefinedConfirmScanDialog);

                le.Complete -= completeEventhandler;

                // Deletes the temporary folder holding the per-file copies of the result file.
                if (tempDir != null)
                {
                    IOHelper.DeleteLocalDirectory(tempDir.FullName);
                }

                // The caller's temporary folder is deleted after a one-second delay, and a garbage
                // collection is run just before the delete.
                if (data.TempDirPath != null)
                {
                    double ms = 1000;

                    System.Action action = () =>
                    {
                        GC.Collect();
                        IOHelper.DeleteLocalDirectory(data.TempDirPath);
                    };

                    TimerUtility.DelayAction(ms, action);
                }

                indicator.IsBusyCountdownIndicator = false;

                //縮小ファイルがあったらエラーメッセージ表示
                if (this.ScaleDownImageList.Count > 0)
                {
                    List<string> buf = new List<string>();
                    foreach (string item in this.ScaleDownImageList)
                    {
                        buf.Add(string.Format(_Application.Resource.Properties.Resource.W00038_Detail, item));
                    }
                    // W00043 is chosen only when the scanner type check matched, at least one
                    // image was imported and no raw data was flagged; every other case gets
                    // W00038.
                    if (this.isOverheadScanner && this.isImageViewer && (!this.IsThereRawData))
                    {
                        Common.Library.MDCommonDialog.ShowDialog(
                            "W00043",
                            MDCommonDialog.DialogButtonType.OK,
                            new Action<DialogButtonEnum>((result) => { logger.Info("OP:OKボタン押下 [W00043]"); }),
                            new[] { string.Join(Environment.NewLine, buf.ToArray()) });
                    }
                    else
                    {
                        Common.Library.MDCommonDialog.ShowDialog(
                            "W00038",
                            MDCommonDialog.DialogButtonType.OK,
                            new Action<DialogButtonEnum>((result) => { logger.Info("OP:OKボタン押下 [W00038]"); }),
                            new[] { string.Join(Environment.NewLine, buf.ToArray()) });
                    }
                }
            };

            le.Complete += completeEventhandler;
            le.Execution();

        }

        /// <summary>
        /// RAW取得のために、RKコミュニケーションクラスDictionaryにデータを登録する
        /// </summary>
        /// <param name="fileList"></param>
        private void SetRk2CommunicationBehaviorDictionary(List<string> fileList)
        {
            // Posts the file list as an InsertFileList message instead of calling the receiver
            // directly.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.InsertFileList, fileList);
        }

        /// <summary>
        /// 本体で利用するファイルを用意(ファイルをテンポラリフォルダにコピー)&インポート対象ファイルのリストを取得
        /// </summary>
        /// <param name="inifilepath"></param>
        /// <param name="tempDir"></param>
        /// <param name="importFiles"></param>
        private List<MaterialWindowCreateData> GenerateResultFiles(string inifilepath, System.IO.DirectoryInfo tempDir, ref List<string> importFiles)
        {
            // For each numbered entry in the result file, the file is copied into tempDir and a
            // create request is built with its path, number and title.
            List<MaterialWindowCreateData> Result = new List<MaterialWindowCreateData>();

            Common.Library.Utility.ScannerFileUtility sfu = new Common.Library.Utility.ScannerFileUtility(inifilepath);

            // Entries are numbered from 1 to count, so the loop runs inclusive of count.
            int count = sfu.GetFileCount();
            for (int i = 1; i <= count; i += 1)
            {
                // For example, "scan.ini" with three entries gives scan_1.ini, scan_2.ini and
                // scan_3.ini in tempDir; each material gets its own copy.
                string paramFilePath = System.IO.Path.Combine(tempDir.FullName, System.IO.Path.GetFileNameWithoutExtension(inifilepath) + '_' + i + System.IO.Path.GetExtension(inifilepath));
                // The last argument is false, so the copy is not set to overwrite.
                IOHelper.CopyFile(inifilepath, paramFilePath, false);

                string filePath = sfu.GetFilePath(i);
                importFiles.Add(filePath);

                Result.Add(new MaterialWindowCreateData()
                {
                    Type = GetMaterialType(filePath),
                    FilePath = filePath,
                    FileNumber = i,
                    ScanResultFilePath = paramFilePath,
                    Title = System.IO.Path.GetFileNameWithoutExtension(filePath)
                });
            }

            return Result;
        }

        /// <summary>
        /// 与えられたパスからマテリアルタイプを取得する
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private EntityMaterial.MaterialTypes GetMaterialType(string filepath)
        {
            // Lowercased, so ".PDF" and ".pdf" are treated the same.
            string upFile = filepath.ToLower();

            if (upFile.EndsWith(".pdf"))
            {
                return EntityMaterial.MaterialTypes.ClassicPDF;
            }

            // Any other extension, or none at all, is treated as an image.
            return EntityMaterial.MaterialTypes.Image;
        }

        /// <summary>
        /// オーバーヘッド機種か？
        /// </summary>
        /// <param name="iniFile">iniファイルパス</param>
        /// <returns>オーバーヘッド機種ならtrue、そうでなければfalse</returns>
        private bool IsOverheadScanner(string iniFile)
        {
            var scannerUtility = new Common.Library.Utility.ScannerFileUtility(iniFile);
            // True only when the result file reports this one scanner type.
            return (Common.Library.Utility.ScannerFileUtility.ScannerTypes.SV600 == scannerUtility.GetScannerType());
        }
        #endregion
    }
}
