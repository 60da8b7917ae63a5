/*
 * Pairs a WPF SortDescription with a string re-sort condition as a plain data holder; both
 * properties pass straight through to their fields with no checks.
 */
using System.ComponentModel;

namespace Common.Library.AutoResort
{
    /// <summary>
    /// ソートディスクリプションデータクラス
    /// </summary>
    public class SortDescriptionEntity
    {
        /// <summary>
        /// Until set, the sort description is a default struct value and the condition string is
        /// null.
        /// </summary>
        private SortDescription srotdescription;
        private string resortCondition;

        /// <summary>
        /// ソートディスクリプションプロパティ
        /// </summary>
        public SortDescription Sortdescription
        {
            get { return this.srotdescription; }
            set { this.srotdescription = value; }
        }

        /// <summary>
        /// ソート再実行条件プロパティ
        /// </summary>
        public string ResortCondition
        {
            get { return this.resortCondition; }
            set { this.resortCondition = value; }
        }
    }
}
