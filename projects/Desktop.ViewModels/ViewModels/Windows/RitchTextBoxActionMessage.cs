/*
 * Livet interaction message carrying an EditType that limits how a memo's rich text box is edited.
 * EditType is backed by a dependency property, so it can be set through binding, and
 * CreateInstanceCore keeps the message key when the Freezable is cloned.
 */
using System.Windows;
using Livet.Messaging;

namespace Desktop.ViewModels.Windows
{
    /// <summary>
    /// B2D:メモパッドのリッチテキストボックスに文字列を追加・入力を行う
    /// </summary>
    public class RitchTextBoxActionMessage : InteractionMessage
    {
        /// <summary>
        /// 内容をセットする依存関係オブジェクト
        /// </summary>
        public static readonly DependencyProperty EditTypeProperty =
            DependencyProperty.Register(
            "EditType",
            typeof(RitchTextBoxEditTypeEnum),
            typeof(RitchTextBoxActionMessage),
            new UIPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>InteractionMessageクラスの新インスタンスを
        /// 初期化します。</summary>
        public RitchTextBoxActionMessage()
            : base()
        {
        }

        /// <summary>イベントを送信する際に使用する Windowのキー文字列を指定して、
        /// InteractionMessageクラスの新インスタンスを
        /// 初期化します。</summary>
        /// <param name="messageKey">Windowのキー。</param>
        public RitchTextBoxActionMessage(string messageKey)
            : base(messageKey)
        {
        }

        /// <summary>
        /// NotificationMessageオブジェクトの内部からC#のインスタンスを生成する
        /// </summary>
        /// <returns>生成したオブジェクト。</returns>
        protected override Freezable CreateInstanceCore()
        {
            // WPF calls this when cloning the Freezable; the new instance is created with the same
            // MessageKey.
            return new RitchTextBoxActionMessage(MessageKey);
        }

        /// <summary>
        /// リッチテキストボックスへの編集方法を限定する種別
        /// </summary>
        public RitchTextBoxEditTypeEnum EditType
        {
            // The metadata gives no default value, so an unset EditType reads as the enum's zero
            // value.
            get { return (RitchTextBoxEditTypeEnum)GetValue(EditTypeProperty); }
            set { SetValue(EditTypeProperty, value); }
        }
    }
}
