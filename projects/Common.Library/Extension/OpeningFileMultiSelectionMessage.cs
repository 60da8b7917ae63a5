/*
 * A concrete file-selection message that adds a MultiSelect flag, default false, to the title,
 * filter and extension settings of FileMultiSelectionMessage. With MultiSelect left false, the
 * dialog action returns a single path.
 */
using System.Windows;
using Livet.Messaging;
using Microsoft.Win32;

namespace Common.Library.Extension
{
    /// <summary>
    /// 複数ファイル選択ダイアログ表示要求を表すメッセージです。
    /// </summary>
    public class OpeningFileMultiSelectionMessage : FileMultiSelectionMessage
    {
        #region dependencyproperty

        /// <summary>
        /// multiselect
        /// </summary>
        public static readonly DependencyProperty MultiSelectProperty =
            DependencyProperty.Register("MultiSelect", typeof(bool), typeof(OpeningFileMultiSelectionMessage), new UIPropertyMetadata(false));
        #endregion
        #region method constructor
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public OpeningFileMultiSelectionMessage()
            : base()
        {
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="messageKey"></param>
        public OpeningFileMultiSelectionMessage(string messageKey)
            : base(messageKey)
        {
        }

        /// <summary>
        /// 複製を作成します。
        /// </summary>
        /// <returns></returns>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            // Only the key is passed here; Freezable cloning then copies the registered property
            // values onto the new instance, so a clone keeps Title, Filter, AddExtension and
            // MultiSelect.
            return new OpeningFileMultiSelectionMessage(this.MessageKey);
        }

        #endregion

        #region private

        /// <summary>
        /// getter setter マルチセレクトを行うか
        /// </summary>
        public bool MultiSelect
        {
            // Registered as bool with a default of false, so the unboxing cast cannot meet null.
            get { return (bool)GetValue(MultiSelectProperty); }
            set { SetValue(MultiSelectProperty, value); }
        }
        #endregion
    }
}
