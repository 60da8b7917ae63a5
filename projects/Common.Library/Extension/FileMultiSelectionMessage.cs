/*
 * Defines an abstract Livet interaction message that asks the view to show a file dialog and
 * carries the chosen paths back as a List<string> response. Title, Filter and AddExtension are WPF
 * dependency properties, so they can be set or bound in XAML. Title and Filter default to null and
 * AddExtension defaults to true. Because the message is a Freezable, each concrete subclass must
 * supply CreateInstanceCore. OpeningFileMultiSelectionMessage adds MultiSelect, and
 * OpenMultiFileDialogInteractionMessageAction copies these values into an OpenFileDialog.
 */
using System.Collections.Generic;
using Livet.Messaging;
using System.Windows;
using System.Windows.Documents;
using Microsoft.Win32;

namespace Common.Library.Extension
{
    /// <summary>
    /// シンプルな開く/保存ダイアログ表示要求を表すメッセージです。
    /// </summary>
    public abstract class FileMultiSelectionMessage : ResponsiveInteractionMessage<List<string>>
    {
        #region dependencyproperty

        /// <summary>
        /// title
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(FileMultiSelectionMessage), new UIPropertyMetadata(null));

        /// <summary>
        /// filter
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(string), typeof(FileMultiSelectionMessage), new UIPropertyMetadata(null));

        /// <summary>
        /// addextension
        /// </summary>
        public static readonly DependencyProperty AddExtensionProperty =
            DependencyProperty.Register("AddExtension", typeof(bool), typeof(FileMultiSelectionMessage), new UIPropertyMetadata(true));
        #endregion
        #region method

        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected FileMultiSelectionMessage()
            : base()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="messageKey"></param>
        protected FileMultiSelectionMessage(string messageKey)
            : base(messageKey)
        {
        }

        /// <summary>
        /// 複製を作成します。
        /// </summary>
        /// <returns></returns>
        protected abstract override Freezable CreateInstanceCore();
        #endregion
        #region private
        
        /// <summary>
        /// ダイアログウィンドウの表題
        /// </summary>
        public string Title
        {
            // The CLR wrappers only forward to GetValue and SetValue; XAML and bindings go to the
            // dependency property directly, so logic added here would be skipped.
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// ダイアログで使用されるファイルフィルタです。
        /// </summary>
        public string Filter
        {
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        /// <summary>
        /// ファイルにアプリケーション側の独自の拡張子を追加するか否かを取得/設定します。
        /// </summary>
        public bool AddExtension
        {
            // The unboxing cast holds because AddExtensionProperty is registered as bool with a
            // default of true, so GetValue does not return null here.
            get { return (bool)GetValue(AddExtensionProperty); }
            set { SetValue(AddExtensionProperty, value); }
        }
        #endregion

    }
}
