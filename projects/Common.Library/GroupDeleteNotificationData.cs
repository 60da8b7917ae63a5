namespace Common.Library
{
    /// <summary>
    /// グループ削除の通知情報
    /// </summary>
    public class GroupDeleteNotificationData
    {
        /// <summary>
        /// 削除したグループのグループID
        /// </summary>
        public string GroupId { get; set; }
    }
}
