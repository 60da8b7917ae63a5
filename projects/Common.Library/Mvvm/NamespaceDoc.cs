namespace Common.Library.Mvvm
{
    /// <summary>
    /// Mvvm 名前空間のドキュメント用クラス
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
