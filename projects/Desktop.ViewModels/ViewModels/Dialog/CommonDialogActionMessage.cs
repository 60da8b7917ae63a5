/*
 * An InteractionMessage that carries a common dialog's settings: default button, window state,
 * message text, button type, and a callback that receives the pressed DialogButtonEnum. Each value
 * is stored in a dependency property registered on this type, so it can be set through bindings on
 * the message. CreateInstanceCore, which Freezable requires, returns a new instance built only
 * from MessageKey.
 */
using System;
using Livet.Messaging;
using Livet;
using System.Windows;
using Common.Library;
using Microsoft.Windows.Controls;
using static Common.Library.MDCommonDialog;

namespace Desktop.ViewModels.Dialog
{
	/// <summary>
	/// ダイアログViewModel用InteractionMessage
	/// </summary>
	public class CommonDialogActionMessage : InteractionMessage
	{
		#region ダイアログ専用プロパティ

		/// <summary>
		/// ダイアログのデフォルトフォーカス解除
		/// </summary>
		public static readonly DependencyProperty DefaultButtonProperty =
			DependencyProperty.Register("DefaultButton",
			typeof(DialogButtonEnum),
			typeof(CommonDialogActionMessage),
			new UIPropertyMetadata());

		/// <summary>
		/// ダイアログのデフォルトフォーカス解除
		/// </summary>
		public DialogButtonEnum DefaultButton
		{
			// The metadata gives no default, so an unset value reads back as the enum's zero
			// value.
			get { return (DialogButtonEnum)this.GetValue(DefaultButtonProperty); }
			set { SetValue(DefaultButtonProperty, value); }
		}

		/// <summary>
		/// 指定したウインドウの状態設定
		/// </summary>
		public static readonly DependencyProperty WindowStateProperty =
			DependencyProperty.Register("WindowState",
			typeof(Microsoft.Windows.Controls.WindowState),
			typeof(CommonDialogActionMessage),
			new UIPropertyMetadata());

		/// <summary>
		/// 指定したウインドウの状態設定
		/// </summary>
		public Microsoft.Windows.Controls.WindowState WindowState
		{
			// With no default in the metadata, an unset state reads back as the enum's zero value.
			get { return (Microsoft.Windows.Controls.WindowState)this.GetValue(WindowStateProperty); }
			set { SetValue(WindowStateProperty, value); }
		}

		/// <summary>
		/// コールバック関数
		/// </summary>
		public static readonly DependencyProperty CallBackProperty =
			DependencyProperty.Register("CallBack",
			typeof(Action<DialogButtonEnum>),
			typeof(CommonDialogActionMessage),
			new UIPropertyMetadata(null));

		/// <summary>
		/// コールバック関数
		/// </summary>
		public Action<DialogButtonEnum> CallBack
		{
			// Defaults to null, so a message that never had a callback set returns null here.
			get { return (Action<DialogButtonEnum>)this.GetValue(CallBackProperty); }
			set { SetValue(CallBackProperty, value); }
		}

		/// <summary>
		/// メッセージテキスト
		/// </summary>
		public static readonly DependencyProperty MessageTextProperty =
			DependencyProperty.Register("MessageText",
			typeof(string),
			typeof(CommonDialogActionMessage),
			new UIPropertyMetadata(null));

		/// <summary>
		/// メッセージテキスト
		/// </summary>
		public string MessageText
		{
			// Defaults to null until set.
			get { return (string)this.GetValue(MessageTextProperty); }
			set { SetValue(MessageTextProperty, value); }
		}

		/// <summary>
		/// ダイアログ面のボタンの種類
		/// </summary>
		public static readonly DependencyProperty ButtonTypetProperty =
			DependencyProperty.Register("ButtonType",
			typeof(DialogButtonType),
			typeof(CommonDialogActionMessage),
			new UIPropertyMetadata());

		/// <summary>
		/// ボタンの種類
		/// </summary>
		public DialogButtonType ButtonType
		{
			// The field is named ButtonTypetProperty, but it is registered as "ButtonType", and
			// the registered name is the one bindings use.
			get { return (DialogButtonType)this.GetValue(ButtonTypetProperty); }
			set { SetValue(ButtonTypetProperty, value); }
		}

		#endregion

		#region CommonDialogActionMessageメソッド

		/// <summary>
		/// コンストラクター
		/// </summary>
		public CommonDialogActionMessage() : base() { }

		/// <summary>
		/// コンストラクター
		/// </summary>
		/// <param name="messageKey"></param>
		public CommonDialogActionMessage(string messageKey) : base(messageKey) { }

		/// <summary>
		/// インスタンス作成
		/// </summary>
		/// <returns></returns>
		protected override Freezable CreateInstanceCore()
		{
			// Only MessageKey is passed on; this method itself sets none of the dialog property
			// values on the new instance.
			return new CommonDialogActionMessage(this.MessageKey);
		}
		#endregion
	}
}
