/*
 * Opens and closes dialogs in response to messages a view model raises through Livet. InvokeAction
 * checks the message's runtime type against five dialog message classes and hands it to the
 * matching handler; any other type is ignored. Every handler works on Target, which must be a
 * ChildWindow whose DataContext is the view model type that handler casts to. On WindowState Open
 * a handler copies data from the message into that view model, shows the window and stores the
 * message under WorkingAction in GlobalVariableManager. On Closed it clears WorkingAction and
 * closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using _selmeTro.Common.Wpf.Manager;
using Microsoft.Windows.Controls;
using Common.Library;
using Desktop.ViewModels.Dialog;


namespace Desktop.Views.Dialog
{
    /// <summary>
    /// ダイアログを表示します。
    /// </summary>
    class ChildWindowInteractionMessageAction : Livet.Behaviors.Messaging.InteractionMessageAction<FrameworkElement>
    {
        /// <summary>
        /// ロガー
        /// </summary>
        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ターゲットプロパティ。
        /// </summary>
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(object), typeof(ChildWindowInteractionMessageAction),
            new UIPropertyMetadata(null, OnTargetChanged));

        /// <summary>
        /// Targetプロパティの取得/設定
        /// </summary>
        public object Target
        {
            // Target is the ChildWindow the handlers open and close. If the value is not a
            // ChildWindow, the as-cast in each handler yields null and that handler does nothing.
            get { return GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        /// <summary>
        /// アクションを起こす
        /// </summary>
        /// <param name="message">アクションのメッセージ</param>
        protected override void InvokeAction(Livet.Messaging.InteractionMessage message)
        {

            // 共通ダイアログフォーム 
            var commonMessage = message as Desktop.ViewModels.Dialog.CommonDialogActionMessage;

            // The checks run in a fixed order and each returns after handling, so a message
            // reaches at most one handler. A message whose type derives from an earlier class is
            // taken by that earlier branch.
            if (commonMessage != null)
            {
                this.InvokeAction_CommonDialog(commonMessage);
                return;
            }

            // アプリケーションダイアログ
            var appMessage = message as Desktop.ViewModels.Dialog.ApplicationDialogActionMessage;
            if (appMessage != null)
            {
                this.InvokeAction_ApplicationDialog(appMessage);
                return;
            }

            // ヘルプ初期表示ダイアログ
            var initHelpMessage = message as Desktop.ViewModels.Dialog.InitHelpDialogActionMessage;
            if (initHelpMessage != null)
            {
                this.InvokeAction_InitHelpDialog(initHelpMessage);
                return;
            }

            // 人物登録ダイアログ
            var regPeopleMessage = message as Desktop.ViewModels.Dialog.RegistrationDialogActionMessage;
            if (regPeopleMessage != null)
            {
                this.InvokeAction_RegistrationDialog(regPeopleMessage);
                return;
            }

            // ブック補正確定ダイアログ
            var bookOffsetMessage = message as Desktop.ViewModels.Dialog.BookOffsetDialogActionMessage;
            if (bookOffsetMessage != null)
            {
                this.InvokeAction_BookOffsetDialog(bookOffsetMessage);
                return;
            }
        }

        /// <summary>
        /// ターゲット変更時の処理
        /// </summary>
        /// <param name="sender">イベント発行者</param>
        /// <param name="e">イベント引数</param>
        private static void OnTargetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Common message dialog. The callback, the text and the button layout are copied into
        /// CommonDialogViewModel before Show, so the window displays the current message rather
        /// than the previous one.
        /// </summary>
        private void InvokeAction_CommonDialog(Desktop.ViewModels.Dialog.CommonDialogActionMessage actionMessage)
        {
            // 共通ダイアログフォーム 
            if (actionMessage != null)
            {
                var window = System.Windows.Window.GetWindow(this.AssociatedObject);
                ChildWindow cw = this.Target as ChildWindow;
                if (cw != null)
                {
                    // 子Windowを開く
                    if (actionMessage.WindowState == Microsoft.Windows.Controls.WindowState.Open)
                    {
                        ((CommonDialogViewModel)cw.DataContext).CallBack = actionMessage.CallBack;
                        ((CommonDialogViewModel)cw.DataContext).MessageText = actionMessage.MessageText;
                        ((CommonDialogViewModel)cw.DataContext).ButtonVisibility(actionMessage.ButtonType);
                        cw.WindowStartupLocation = Microsoft.Windows.Controls.WindowStartupLocation.Center;
                        cw.Show();
                        // The message is stored after Show. WorkingAction is one slot shared by
                        // all five dialogs here, so it holds the message of whichever dialog was
                        // opened most recently.
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WorkingAction, actionMessage);
                    }
                    // 子Windowを閉じる
                    else if (actionMessage.WindowState == Microsoft.Windows.Controls.WindowState.Closed)
                    {
                        // WorkingAction is cleared before Close, and the same order holds in every
                        // handler.
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WorkingAction, null);
                        cw.Close();

                    }
                }
            }
        }

        /// <summary>
        /// Application settings dialog. It loads the stored user config and the communication flag
        /// into ApplicationDialogViewModel before showing the window.
        /// </summary>
        private void InvokeAction_ApplicationDialog(Desktop.ViewModels.Dialog.ApplicationDialogActionMessage actionMessage)
        {
            // アプリケーションダイアログ
            if (actionMessage != null)
            {
                var window = System.Windows.Window.GetWindow(this.AssociatedObject);
                ChildWindow cw = this.Target as ChildWindow;
                if (cw != null)
                {
                    // 子Windowを開く
                    if (actionMessage.WindowState == Microsoft.Windows.Controls.WindowState.Open)
                    {
                        cw.WindowStartupLocation = Microsoft.Windows.Controls.WindowStartupLocation.Center;

                        // 現在の背景色を登録する
                        var color = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.UserConfigModel) as EntityUserConfig;
                        var defaultValue = false;
                        var isCommunication = false;
                        // Without a stored EntityUserConfig, SelectColor keeps its current value
                        // and HelpDesktopDisplay counts as false.
                        if (color != null)
                        {
                            ((ApplicationDialogViewModel)cw.DataContext).SelectColor = color.BackGroundColor;
                            defaultValue = color.HelpDesktopDisplay;
                        }
                        // 最終確定ボタン
                        ((ApplicationDialogViewModel)cw.DataContext).IsVisibleFinalizeButton = actionMessage.ExistRawData;
                        // IsCommunication is read only when a value is stored; otherwise it counts
                        // as false. The help checkbox below is checked and disabled only when
                        // communicating with HelpDesktopDisplay true. Every other combination
                        // leaves it unchecked and enabled. For example, not communicating with
                        // HelpDesktopDisplay true still gives unchecked and enabled.
                        if (GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.IsCommunication) != null)
                        {
                            isCommunication = (bool)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.IsCommunication);
                        }
                        // ヘルプ画面表示
                        ((ApplicationDialogViewModel)cw.DataContext).IsHelpShowChecked = isCommunication == true ? defaultValue : false;
                        ((ApplicationDialogViewModel)cw.DataContext).IsHelpShowCheckBoxEnable = isCommunication == false || defaultValue == false;

                        cw.Show();
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WorkingAction, actionMessage);
                    }
                    // 子Windowを閉じる
                    else if (actionMessage.WindowState == Microsoft.Windows.Controls.WindowState.Closed)
                    {
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WorkingAction, null);
                        cw.Close();

                    }
                }
            }
        }

        /// <summary>
        /// Book offset confirmation dialog. Unlike the other handlers, it logs the request and each
        /// stage at debug level.
        /// </summary>
        private void InvokeAction_BookOffsetDialog(Desktop.ViewModels.Dialog.BookOffsetDialogActionMessage actionMessage)
        {
            logger.Debug("InvokeAction_BookOffsetDialog: ブック補正確定画面要求受信(BookOffsetDialogActionMessage)");

            // ブック補正確定ダイアログ
            if (actionMessage != null)
            {
                var window = System.Windows.Window.GetWindow(this.AssociatedObject);
                ChildWindow cw = this.Target as ChildWindow;
                if (cw != null)
                {
                    // 子Windowを開く
                    if (actionMessage.WindowState == Microsoft.Windows.Controls.WindowState.Open)
                    {
                        logger.Debug("InvokeAction_BookOffsetDialog: ブック補正確定画面表示前処理");

                        cw.WindowStartupLocation = Microsoft.Windows.Controls.WindowStartupLocation.Center;

                        ((BookOffsetDialogViewModel)cw.DataContext).BookOffsetDialogList.Clear();
                        // The list was cleared just above, so it ends up with exactly one
                        // BookOffsetListContainerViewModel per entity in this message and nothing
                        // left from an earlier opening. A message with three entities gives three
                        // rows.
                        var bookOffsetActionMessage = actionMessage.EntityList;
                        foreach (var bookOffsetCommunicator in bookOffsetActionMessage)
                        {
                            ((BookOffsetDialogViewModel)cw.DataContext).BookOffsetDialogList.Add(new BookOffsetListContainerViewModel(bookOffsetCommunicator));
                        }

                        // GetBookOffsetResult is posted after the list is filled and before the
                        // window is shown.
                        CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.GetBookOffsetResult);

                        logger.Debug("InvokeAction_BookOffsetDialog: ブック補正確定画面表示");

                        cw.Show();
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WorkingAction, actionMessage);
                    }
                    // 子Windowを閉じる
                    else if (actionMessage.WindowState == Microsoft.Windows.Controls.WindowState.Closed)
                    {
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WorkingAction, null);
                        cw.Close();

                    }
                }
            }
        }

        /// <summary>
        /// Initial help dialog. Only the callback is handed over, and unlike the other handlers no
        /// start location is set before Show.
        /// </summary>
        private void InvokeAction_InitHelpDialog(Desktop.ViewModels.Dialog.InitHelpDialogActionMessage actionMessage)
        {
            // 初期ヘルプ画面
            if (actionMessage != null)
            {
                var window = System.Windows.Window.GetWindow(this.AssociatedObject);
                ChildWindow cw = this.Target as ChildWindow;
                if (cw != null)
                {
                    // 子Windowを開く
                    if (actionMessage.WindowState == Microsoft.Windows.Controls.WindowState.Open)
                    {
                        ((InitHelpDialogViewModel)cw.DataContext).CallBack = actionMessage.CallBack;
                        cw.Show();
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WorkingAction, actionMessage);
                    }
                    // 子Windowを閉じる
                    else if (actionMessage.WindowState == Microsoft.Windows.Controls.WindowState.Closed)
                    {
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WorkingAction, null);
                        cw.Close();

                    }
                }
            }
        }

        /// <summary>
        /// Person registration dialog.
        /// </summary>
        private void InvokeAction_RegistrationDialog(Desktop.ViewModels.Dialog.RegistrationDialogActionMessage actionMessage)
        {
            // 人物登録ダイアログ
            if (actionMessage != null)
            {
                var window = System.Windows.Window.GetWindow(this.AssociatedObject);
                ChildWindow cw = this.Target as ChildWindow;
                // On open the view model receives, in order: the person through IniPeopleData, the
                // panel view model and its PeopleEntityList, SelectIndex as that person's position
                // in the same list, the callback, and a call to InitVerticalOffset. The message's
                // PeoplePanelViewModel has to be set, because its list is read directly.
                if (cw != null)
                {
                    // 子Windowを開く
                    if (actionMessage.WindowState == Microsoft.Windows.Controls.WindowState.Open)
                    {
                        ((RegistrationDialogViewModel)cw.DataContext).IniPeopleData(actionMessage.EntityPeople);
                        ((RegistrationDialogViewModel)cw.DataContext).PeoplePanelViewModel = actionMessage.PeoplePanelViewModel;
                        ((RegistrationDialogViewModel)cw.DataContext).PeopleEntityList = actionMessage.PeoplePanelViewModel.PeopleEntityList;
                        ((RegistrationDialogViewModel)cw.DataContext).SelectIndex = actionMessage.PeoplePanelViewModel.PeopleEntityList.IndexOf(actionMessage.EntityPeople);
                        ((RegistrationDialogViewModel)cw.DataContext).CallBack = actionMessage.CallBack;
                        ((RegistrationDialogViewModel)cw.DataContext).InitVerticalOffset();
                        cw.WindowStartupLocation = Microsoft.Windows.Controls.WindowStartupLocation.Center;
                        cw.Show();
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WorkingAction, actionMessage);
                    }
                    // 子Windowを閉じる
                    else if (actionMessage.WindowState == Microsoft.Windows.Controls.WindowState.Closed)
                    {
                        // On close, People is set to null after WorkingAction is cleared and
                        // before the window closes.
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WorkingAction, null);
                        ((RegistrationDialogViewModel)cw.DataContext).People = null;
                        cw.Close();

                    }
                }
            }
        }
    }
}
