/*
 * Backs a menu panel with Livet commands that the view binds to, each created on first read and
 * cached in its backing field. Every handler logs the operation, then writes flags into the shared
 * GlobalVariableManager store, posts a message through CommunicationProxy for another part of the
 * application to act on, or launches the cabinet application. The memo, image and stack-file
 * commands can run only while CommandEnableConditions.IsDisplayUpdating returns false. Image
 * import asks the view through Messenger for a file selection, prepares the shared countdown
 * indicator, and posts the sorted paths together with titles taken from the file names.
 */
using Livet.Commands;
using System;
using System.Collections.Generic;
using Common.Library;
using Common.Library.Extension;
using Common.Library.External;
using Common.Library.Mvvm;
using System.IO;
using _selmeTro.Common.Wpf.Manager;
using _Application.Resource.Properties;

namespace Menu.ViewModels
{
    public class MenuPanelViewModel : ViewModelBase
    {
        #region 宣言部
        /// <summary>
        /// The logger is keyed to the declaring type, found by reflection, so log entries name this
        /// view model.
        /// </summary>
        private static readonly log4net.ILog logger =
                       log4net.LogManager.GetLogger(
                       System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region コマンド

        /// <summary>
        /// メニューパネルを閉じるボタンに割り当てるコマンド
        /// </summary>
        private ViewModelCommand menuPanelCloseCommand;
        /// <summary>
        /// The command is built on first read and then reused, so every binding that reads the
        /// property gets the same instance.
        /// </summary>
        public ViewModelCommand MenuPanelCloseCommand
        {
            get
            {
                if (menuPanelCloseCommand == null)
                {
                    menuPanelCloseCommand = new ViewModelCommand(MenuPanelClose);
                }
                return menuPanelCloseCommand;
            }
        }

        /// <summary>
        /// ダッシュボードメニューボタンに割り当てるコマンド
        /// </summary>
        private ViewModelCommand menuDashboardCommand;
        public ViewModelCommand MenuDashboardCommand
        {
            get 
            {
                if (menuDashboardCommand == null)
                {
                    menuDashboardCommand = new ViewModelCommand(OnExecuteMenuDashboard);
                }

                return menuDashboardCommand;
            }
        }

        /// <summary>
        /// ピープルメニューボタンに割り当てるコマンド
        /// </summary>
        private ViewModelCommand menuPeopleCommand;
        public ViewModelCommand MenuPeopleCommand
        {
            get 
            {
                if (menuPeopleCommand == null)
                {
                    menuPeopleCommand = new ViewModelCommand(PeoplePanelOpen);
                }

                return menuPeopleCommand;
            }
        }

        /// <summary>
        /// メモ作成メニューボタンに割り当てるコマンド
        /// </summary>
        private ViewModelCommand menuMemoCommand;
        public ViewModelCommand MenuMemoCommand
        {
            get
            {
                if (menuMemoCommand == null)
                {
                    // The second delegate is the CanExecute check, so the memo button is disabled
                    // while the display is updating.
                    menuMemoCommand = new ViewModelCommand(OnExecuteMenuMemo, () => { return !CommandEnableConditions.IsDisplayUpdating(); });
                }

                return menuMemoCommand;
            }
        }

        /// <summary>
        /// 画像取込みメニューボタンに割り当てるコマンド(クイック取込）
        /// </summary>
        private ViewModelCommand menuImageCommand;
        public ViewModelCommand MenuImageCommand
        {
            get
            {
                if (menuImageCommand == null)
                {
                    menuImageCommand = new ViewModelCommand(OnExecuteMenuImage, () => { return !CommandEnableConditions.IsDisplayUpdating(); });
                }

                return menuImageCommand;
            }
        }

        /// <summary>
        /// ファイル取込みメニューボタンに割り当てるコマンド
        /// </summary>
        private ViewModelCommand menuStackfileCommand;
        public ViewModelCommand MenuStackfileCommand
        {
            get
            {
                if (menuStackfileCommand == null)
                {
                    menuStackfileCommand = new ViewModelCommand(OnExecuteMenuStackfile, () => { return !CommandEnableConditions.IsDisplayUpdating(); });
                }

                return menuStackfileCommand;
            }
        }

        /// <summary>
        /// キャビネットメニューボタンに割り当てるコマンド
        /// </summary>
        private ViewModelCommand menuCabinetCommand;
        public ViewModelCommand MenuCabinetCommand
        {
            get
            {
                if (menuCabinetCommand == null)
                {
                    menuCabinetCommand = new ViewModelCommand(OnExecuteMenuCabinet);
                }

                return menuCabinetCommand;
            }
        }

        /// <summary>
        /// 設定メニューボタンに割り当てるコマンド
        /// </summary>
        private ViewModelCommand menuSettingCommand;
        public ViewModelCommand MenuSettingCommand
        {
            get
            {
                if (menuSettingCommand == null)
                {
                    menuSettingCommand = new ViewModelCommand(OnExecuteMenuSetting);
                }

                return menuSettingCommand;
            }
        }

        #endregion


        /// <summary>
        /// メニューパネルを閉じる処理
        /// </summary>
        public void MenuPanelClose()
        {
            // User operations in this class are logged at Info level with the OP: prefix, and
            // failures are logged at Error level without it.
            logger.Info("OP:メニューパネルクローズボタン押下");

            // メニューパネル非表示
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.MenuPanelIsOpen, true);
        }
        /// <summary>
        /// ピープルパネルエリアを表示する処理
        /// </summary>
        public void PeoplePanelOpen()
        {
            logger.Info("OP:ピープルパネル表示ボタン押下");

            // 機能切替パネルを非表示
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.StartFunctionSelectPeoplePanel, false);
            // These values live in the process-wide GlobalVariableManager singleton rather than in
            // this class, so their effect depends on what reads these keys.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.StartFunctionSelectDashboard, false);
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.MenuPanelIsOpen, true);
        }

        /// <summary>
        /// ダッシュボードパネルと機能切替パネルを表示する処理
        /// </summary>
        private void OnExecuteMenuDashboard()
        {
            // This handler sets both StartFunctionSelect flags to true, and PeoplePanelOpen sets
            // both to false; both end by setting MenuPanelIsOpen to true.
            logger.Info("OP:ダッシュボードパネル表示ボタン押下");

            // ダッシュボードパネルを表示
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.StartFunctionSelectDashboard, true);
            // 機能切替パネルを非表示
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.StartFunctionSelectPeoplePanel, true);
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.MenuPanelIsOpen, true);
        }

        /// <summary>
        /// メモ作成メニューボタンを押したときに実行される処理
        /// </summary>
        private void OnExecuteMenuMemo()
        {
            logger.Info("OP:メモPAD作成ボタン押下");

            // Only a request to open a memo material window is posted here, and the request to
            // close the operate menu panel is posted after it.
            CommunicationProxy.Instance.PostMessage(Common.Library.CommunicationKeyEnum.OpenMaterialWindow, new Common.Library.MaterialWindowCreateData()
            {
                Type = Common.Library.EntityMaterial.MaterialTypes.Memo,
            });

            // ファイル追加メニューを閉じる
            CommunicationProxy.Instance.PostMessage(Common.Library.CommunicationKeyEnum.CloseOperateMenuPanel);
        }

        /// <summary>
        /// 画像取込みメニューを押したときに実行される処理
        /// </summary>
        private void OnExecuteMenuImage()
        {
            logger.Info("OP:ファイル取込みボタン押下");

            // GetResponse sends a message with the key OpenPictureDialog to the view and returns
            // it with Response filled in, and a null Response means the dialog was cancelled.
            var response = Messenger.GetResponse(new Common.Library.Extension.OpeningFileMultiSelectionMessage("OpenPictureDialog")
            {
                MultiSelect = true,
                Filter = _Application.Resource.Properties.Resource.file_filter,
            });

            if (response.Response != null)
            {
                // The indicator is a shared object from the store, so the values set here change
                // that same instance, which the import message then carries. For 3 selected files
                // the countdown starts at 1 with a maximum of 3.
                var indicator = (BusyCountdownIndicatorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.ImportWakuImgIndicator);
                indicator.CountdownIndicatorMessage = Resource.P00001;
                indicator.CountdownIndicatorValue = 1;
                indicator.CountdownIndicatorMaximum = response.Response.Count;
                indicator.IsBusyCountdownIndicator = true;

                // ファイル名でソートしておく
                response.Response.Sort();

                // The paths were sorted in place first, so titles[i] belongs to FilePaths[i]. For
                // example, selecting b.png and a.jpg from one folder gives the paths in the order
                // a.jpg, b.png and the titles "a", "b". The full paths are compared, so files from
                // different folders are ordered by folder first.
                var titles = new List<string>();
                foreach (var path in response.Response)
                {
                    // Only the last extension is removed, so "scan.2.png" becomes the title
                    // "scan.2".
                    titles.Add(Path.GetFileNameWithoutExtension(path));
                }

                // FilePaths is the same list that the dialog returned, in its sorted order.
                CommunicationProxy.Instance.PostMessage(Common.Library.CommunicationKeyEnum.FilesImport, new Common.Library.FilesImportData()
                {
                    FilePaths = response.Response,
                    Indicator = indicator,
                    ImportSourceType = Common.Library.ImportSourceTypeEnum.PictureFile,
                    Titles = titles,
                });
            }
            else
            {
                logger.Info("OP:画像選択ダイアログキャンセル");
            }
        }

        /// <summary>
        /// ファイル取込みメニューを押したときに実行される処理
        /// </summary>
        private void OnExecuteMenuStackfile()
        {
            // This handler follows the memo handler, except that it requests a StackFile material
            // window.
            logger.Info("OP:スタックファイル作成ボタン押下");

            CommunicationProxy.Instance.PostMessage(Common.Library.CommunicationKeyEnum.OpenMaterialWindow, new Common.Library.MaterialWindowCreateData()
            {
                Type = Common.Library.EntityMaterial.MaterialTypes.StackFile,
            });

            // ファイル追加メニューを閉じる
            CommunicationProxy.Instance.PostMessage(Common.Library.CommunicationKeyEnum.CloseOperateMenuPanel);
        }

        /// <summary>
        /// キャビネット起動メニューボタンを押したときに実行される処理
        /// </summary>
        private void OnExecuteMenuCabinet()
        {
            logger.Info("OP:キャビネット起動ボタン押下");

            // キャビネットアプリがインストールされているか調べる
            if (ExternalAppHelper.CanSendToSmart() == false)
            {
                logger.Error("キャビネットがインストールされていません。");
                // The registry entry is read only on this path, to choose the dialog buttons:
                // HideAllButton when the ProductType is IB, and OKOnly otherwise.
                var registry = (RegistryEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Registry);
                MDCommonDialog.DialogButtonType buttonType = registry.MagicDestkop.ProductType == ProductType.IB
                    ? MDCommonDialog.DialogButtonType.HideAllButton
                    : MDCommonDialog.DialogButtonType.OKOnly;

                // The dialog callback only logs that OK was pressed, and nothing else follows the
                // dialog.
                MDCommonDialog.ShowDialog("M00001", buttonType, (result) =>
                {
                    logger.Info("OP:OKボタン押下 [M00001]");
                });
                return;
            }

            // The WithoutCheck start is used because the check has already passed above, and a
            // false result leads to the E00018 dialog.
            if (ExternalAppHelper.StartCabnetAppWithoutCheck() == false)
            {
                logger.Error("キャビネットアプリケーションの起動に失敗しました。");

                // As with M00001, the dialog's callback does no more than log the button press.
                MDCommonDialog.ShowDialog("E00018", MDCommonDialog.DialogButtonType.OKOnly, (result) =>
                {
                    logger.Info("OP:OKボタン押下 [E00018]");
                });
            }
        }

        /// <summary>
        /// 設定メニューボタンを押したときに実行される処理
        /// </summary>
        private void OnExecuteMenuSetting()
        {
            // Opening the settings dialog is left to whatever handles the OpenSettingDialog
            // message, which is posted with the string "open" as its payload.
            logger.Info("OP:アプリケーション設定ダイアログ表示ボタン押下");

            // アプリケーション設定ダイアログを開く
            CommunicationProxy.Instance.PostMessage(Common.Library.CommunicationKeyEnum.OpenSettingDialog, "open");
            return;
        }
    }
}
