using System.Windows.Controls;

namespace Desktop.Views.File
{
    /// <summary>
    /// ファイルパネル（FilePanel）に表示するアイテムのコンテナ
    /// </summary>
    public class FileContainer : ListBoxItem
    {
    }
}
