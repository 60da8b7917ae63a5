/*
 * A combo-box item for sorting the material list that pairs the displayed Text with a SortType
 * string. Both setters raise PropertyChanged only when the value actually changes.
 */
using Common.Library.Mvvm;

namespace Desktop.ViewModels.WindowsListSort
{
    /// <summary>
    /// 教材一覧ソートコンボボックスアイテムView
    /// </summary>
    public class WindowsListComboBoxItem : ViewModelBase
    {
        #region フィールド群
        /// <summary>
        /// テキスト
        /// </summary>
        private string text;

        /// <summary>
        /// ソート種別
        /// </summary>
        private string sortType;
        #endregion

        /// <summary>
        /// テキスト
        /// </summary>
        public string Text
        {
            get { return this.text; }

            set
            {
                // String != compares by value, so setting equal text raises no notification.
                if (this.text != value)
                {
                    this.text = value;
                    this.RaisePropertyChanged(() => this.Text);
                }
            }
        }

        /// <summary>
        /// ソート種別
        /// </summary>
        public string SortType
        {
            get { return this.sortType; }

            set
            {
                // Uses the same change check as Text, so re-assigning an equal sort type is
                // silent.
                if (this.sortType != value)
                {
                    this.sortType = value;
                    this.RaisePropertyChanged(() => this.SortType);
                }
            }
        }
    }
}
