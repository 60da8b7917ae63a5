/*
 * Maps a file kind to a new export item of the matching subclass and attaches the given material
 * to it. Callers must still call Initialize on the returned item before its Export.
 */
namespace Dorbetra.Common.Library.Export
{
    /// <summary>
    /// 格納ファイル生成
    /// 
    /// 種別から格納ファイルを生成
    /// </summary>
    public class ContainerItemFactory
    {
        /// <summary>
        /// 出力ファイル一覧リストの要素のタイプ
        /// </summary>
        public enum FileType
        {
            Jpg = 0,        //=> イメージ画像
            Rtf = 1,        //=> 付箋
        }

        /// <summary>
        /// 格納オブジェクトを生成する
        /// </summary>
        /// <param name="type">格納ファイルの種別</param>
        /// <param name="material">エクスポート素材</param>
        /// <returns>生成した格納オブジェクト 未知の種別では null</returns>
        public ContainerItem Create(FileType type, object material)
        {
            ContainerItem result = null;
            switch (type)
            {
                case FileType.Jpg:
                    result = new ImageContainerItem();
                    break;
                case FileType.Rtf:
                    result = new MemopadContainerItem();
                    break;
                // Any other value, such as an integer 2 cast to FileType, returns null before any
                // material is assigned.
                default :
                    return null;
            }
            result.Material = material;
            return result;
        }
    }
}
