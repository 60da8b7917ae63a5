/*
 * Carries the data for a book-offset dialog inside a Livet interaction message: a default button,
 * a window state, a list of BookOffsetCommunicator entries and a callback that takes the pressed
 * DialogButtonEnum. Each value lives in a WPF dependency property registered on this type, and the
 * CLR properties only wrap GetValue and SetValue. CreateInstanceCore lets Freezable cloning build
 * a new message that keeps the same key.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using Livet.Messaging;
using Common.Library;

namespace Desktop.ViewModels.Dialog
{
    /// <summary>
    /// ブックオフセットビューに投げるInteractionMessageクラス
    /// </summary>
    public class BookOffsetDialogActionMessage : InteractionMessage
    {
        /// <summary>
        /// ブックオフセットビューに投げるコンストラクタ
        /// </summary>
        public BookOffsetDialogActionMessage()
            : base()
        {
        }

        /// <summary>
        /// ブックオフセットビューに投げるコンストラクタ
        /// </summary>
        /// <param name="messageKey">メッセージキー</param>
        public BookOffsetDialogActionMessage(string messageKey)
            : base(messageKey)
        {
        }

        /// <summary>
        /// DefaultButton
        /// </summary>
        public DialogButtonEnum DefaultButton
        {
            // The metadata gives no default, so an unset DefaultButton reads back as the enum's
            // zero value.
            get { return (DialogButtonEnum)GetValue(DefaultButtonProperty); }
            set { SetValue(DefaultButtonProperty, value); }
        }

        /// <summary>
        /// WindowState
        /// </summary>
        public Microsoft.Windows.Controls.WindowState WindowState
        {
            // The type is the WindowState from Microsoft.Windows.Controls, not
            // System.Windows.WindowState. An unset value reads back as that enum's zero value.
            get { return (Microsoft.Windows.Controls.WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }

        /// <summary>
        /// CallBack
        /// </summary>
        public Action<DialogButtonEnum> CallBack
        {
            // If nothing was set, this returns null, and invoking the result then throws
            // NullReferenceException.
            get { return (Action<DialogButtonEnum>)GetValue(CallBackProperty); }
            set { SetValue(CallBackProperty, value); }
        }

        /// <summary>
        /// ブックオフセットのリスト
        /// </summary>
        public ObservableCollection<BookOffsetCommunicator> EntityList
        {
            // If nothing was set, this returns null rather than an empty collection. When a
            // collection was set, the getter returns that same collection object.
            get { return (ObservableCollection<BookOffsetCommunicator>)GetValue(EntityListProperty); }
            set { SetValue(EntityListProperty, value); }
        }

        /// <summary>
        /// DefaultButtonの依存性プロパティの登録
        /// </summary>
        public static readonly DependencyProperty DefaultButtonProperty =
            DependencyProperty.Register(
                "DefaultButton",
                typeof(DialogButtonEnum),
                typeof(BookOffsetDialogActionMessage),
                new UIPropertyMetadata());

        /// <summary>
        /// WindowStateの依存性プロパティの登録
        /// </summary>
        public static readonly DependencyProperty WindowStateProperty =
            DependencyProperty.Register(
                "WindowState",
                typeof(Microsoft.Windows.Controls.WindowState),
                typeof(BookOffsetDialogActionMessage),
                new UIPropertyMetadata());

        /// <summary>
        /// CallBackの依存性プロパティの登録
        /// </summary>
        public static readonly DependencyProperty CallBackProperty =
            DependencyProperty.Register(
                "CallBack",
                typeof(Action<DialogButtonEnum>),
                typeof(BookOffsetDialogActionMessage),
                new UIPropertyMetadata());

        /// <summary>
        /// EntityListの依存性プロパティの登録
        /// </summary>
        public static readonly DependencyProperty EntityListProperty =
            DependencyProperty.Register(
                "EntityList",
                typeof(ObservableCollection<BookOffsetCommunicator>),
                typeof(BookOffsetDialogActionMessage),
                new UIPropertyMetadata());

        /// <summary>
        /// メッセージ作成
        /// </summary>
        /// <returns>メッセージ</returns>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            // Freezable cloning calls this to get a blank instance and then copies the property
            // values onto it. Passing MessageKey gives the copy the same key.
            return new BookOffsetDialogActionMessage(this.MessageKey);
        }
    }
}
