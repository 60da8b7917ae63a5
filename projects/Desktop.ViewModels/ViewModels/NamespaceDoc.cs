namespace Desktop.ViewModels
{
    /// <summary>
    /// 名前空間定義用のダミークラスです。
    /// </summary>
    public class NamespaceDoc
    {
    }
}
