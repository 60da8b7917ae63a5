/*
 * List box for file items that sets up its event bookkeeping in the constructor. It passes itself
 * and a new EventSweep to CommunicationProxyAttribute.Construction and registers its Loaded and
 * Unloaded handlers through the same sweep, and the Unloaded handler then calls LeaveEventListener
 * on it.
 */
using System.Windows;
using System.Windows.Controls;
using Common.Library.Controls;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Desktop.ViewModels.Windows;

namespace Desktop.Views.File
{
    /// <summary>
    /// ファイルファイルパネルクラス
    /// </summary>
    public class FilePanel : MDListBox<FileContainer>
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FilePanel()
        {
            this.esweep = new EventSweep();
            CommunicationProxyAttribute.Construction(this, this.esweep);
            this.esweep.EntryEventListener(this, "Unloaded", new RoutedEventHandler(this.FilePanel_Unloaded));
            this.esweep.EntryEventListener(this, "Loaded", new RoutedEventHandler(this.FilePanel_Loaded));
        }

        /// <summary>
        /// ロードイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">ルーテッドイベント引数</param>
        private void FilePanel_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// アンロードイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">ルーテッドイベント引数</param>
        private void FilePanel_Unloaded(object sender, RoutedEventArgs e)
        {
            // Ends the listeners registered through esweep when the panel leaves the tree.
            this.esweep.LeaveEventListener();
        }

        /// <summary>
        /// オブジェクトかどうか
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // FileContainer items serve as their own containers; any other item gets a container
            // generated by the base list box.
            return item is FileContainer;
        }

        /// <summary>
        /// イベントの解除とライフサイクルをもたせる
        /// </summary>
        private EventSweep esweep;
    }
}
