/*
 * Backs the help dialog shown at startup: the user can tick a check box to stop the dialog from
 * appearing again, and closing it writes that choice into the user configuration held in the
 * global variable store before reporting OK through CallBack.
 */
using Common.Library;
using Common.Library.Utility;
using _selmeTro.Common.Wpf.Manager;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using log4net;
using System;
using System.Collections.Generic;

namespace Desktop.ViewModels.Dialog
{
    /// <summary>
    /// 初期表示時HELPダイアログのViewModel
    /// </summary>
    public class InitHelpDialogViewModel : ViewModel
    {
        #region Private変数
        // OKボタンのコマンドフィールド
        private ViewModelCommand closeButtonCommand;
        // 次回以降表示チェックボックスフィールド
        private bool redispCheckBoxProperty;
        #endregion

        #region コマンド用プロパティ

        /// <summary>
        /// 閉じるボタンプロパティ
        /// </summary>
        public ViewModelCommand CloseButtonCommand
        {
            get
            {
                if (closeButtonCommand == null)
                {
                    closeButtonCommand = new ViewModelCommand(CloseButton);
                }
                return closeButtonCommand;
            }
        }
        public bool RedispCheckBoxProperty
        {
            get { return redispCheckBoxProperty; }
            set 
            {
                // Skips the change notification when the value is unchanged.
                if (EqualityComparer<bool>.Default.Equals(redispCheckBoxProperty, value))
                    return;
                redispCheckBoxProperty = value;
                    RaisePropertyChanged("RedispCheckBoxProperty");
            }
        }
        
        // コールバック用パラメータ
        public Action<DialogButtonEnum> CallBack { get; set; }
        #endregion

        public void CloseButton()
        {
            EntityUserConfig entityUserConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CLOOD_USER_CONFIG_ENTITY) as EntityUserConfig;
            
            // Only a ticked box changes the configuration: checked, HelpDesktopDisplay becomes
            // !true, which is false; unchecked, the stored setting is left as it was, so this
            // dialog never switches help back on. Nothing is written when no EntityUserConfig is
            // stored.
            if (null != entityUserConfig && RedispCheckBoxProperty)
            {
                // キャビネット画面起動時・HELP表示設定情報
                entityUserConfig.HelpDesktopDisplay = !RedispCheckBoxProperty;

                GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.PRODUCT_SETTINGS_DATAMODEL);

                // ユーザ設定情報の設定
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CLOOD_USER_CONFIG_ENTITY, entityUserConfig);
            }
            // Called on every close, whether or not the configuration changed; the opener must set
            // CallBack beforehand.
            CallBack(DialogButtonEnum.OK);
        }
    }
}
