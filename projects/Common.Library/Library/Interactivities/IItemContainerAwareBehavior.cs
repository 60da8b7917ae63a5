namespace _selmeTro.Common.Library.Interactivities
{
    using System.Windows;

    /// <summary>
    /// アイテムコンテナが作成されたときに、
    /// 通知されるビヘイビアが対象
    /// </summary>
    public interface IItemContainerAwareBehavior
    {
        /// <summary>
        /// コンテナが作成されて時の処理
        /// </summary>
        /// <param name="itemContainer">コンテナの本体</param>
        void OnItemContainerGenerated(FrameworkElement itemContainer);
    }
}
