namespace Common.Library
{
    /// <summary>
    /// グループ編集申請リクエストログのデータクラス
    /// </summary>
    public class DashboardReleaseGroupRequestData
    {
        /// <summary>
        /// SNSグループID
        /// </summary>
        public string SNSGroupId
        {
            // No validation is done, so either ID may be null or empty; consumers must check
            // before use.
            get;
            set;
        }

        /// <summary>
        /// グループID
        /// </summary>
        public string GroupId
        {
            get;
            set;
        }
    }
}
