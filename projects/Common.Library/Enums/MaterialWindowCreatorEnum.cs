/*
 * Tells which creation path opened a material window; CreateByIos is an alias sharing value 1.
 */
namespace Common.Library.Enums
{
    /// <summary>
    /// 資料作成動作判別 作成元+作成先 場合によっては動作が異なるので、これで判断する
    /// </summary>
    public enum MaterialWindowCreatorEnum
    {
        Rk2CommunicationBehavior = 0,
        IosReceiveBehavior = 1,
        CreateByIos = IosReceiveBehavior,
    }
}
