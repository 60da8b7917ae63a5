/*
 * An ObservableCollection that calls Initialize on each inserted item that implements ICleanup and
 * Uninitialize on each removed one. Items that do not implement ICleanup are stored and removed
 * unchanged.
 */
namespace _selmeTro.Common.Wpf.Collections
{
    using System.Collections.ObjectModel;
    using _pelreFen.Common.Library.Mvvm;

    /// <summary>
    /// 追加した要素の ICleanup.Initialize()、削除した要素の ICleanup.Uninitialize() を呼ぶコレクション
    /// </summary>
    public class CleanupObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>要素の挿入</summary>
        protected override void InsertItem(int index, T item)
        {
            // Initialize runs after base.InsertItem has already raised CollectionChanged, so
            // collection listeners see the item before it is initialized.
            base.InsertItem(index, item);
            var cleanup = item as ICleanup;
            if (cleanup != null)
            {
                cleanup.Initialize();
            }
        }

        /// <summary>要素の削除</summary>
        protected override void RemoveItem(int index)
        {
            // The item is read before base.RemoveItem, because after the removal this index no
            // longer refers to it.
            var cleanup = this[index] as ICleanup;
            base.RemoveItem(index);
            if (cleanup != null)
            {
                cleanup.Uninitialize();
            }
        }
    }
}
