namespace Desktop.ViewModels.Dialog
{
    /// <summary>
    /// ネームスペースのための空クラス
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
