namespace Common.Library
{
    /// <summary>
    /// 統合型グループ更新通知データ
    /// </summary>
    public class GroupUpdateNotificationData
    {
        /// <summary>
        /// グループID
        /// </summary>
        public string GroupId { get; set; }
    }
}
