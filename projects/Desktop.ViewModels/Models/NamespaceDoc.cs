using Common.Library;

namespace Desktop.Models
{
    /// <summary>
    /// アセンブリ用ネームスペース
    /// </summary>
    public class NamespaceDoc
    {
    }
}
