using System.Windows.Documents;
using _selmeTro.Common.Wpf.Manager;
using System.Windows;

namespace Common.Library
{
    /// <summary>
    /// 素材・見出しのグループドロップ用リクエストデータ
    /// </summary>
    public class GroupDropRequestData
    {
        /// <summary>
        /// ドロップ前素材の格納先レイヤID
        /// </summary>
        public System.Collections.Generic.List<string> GroupIdFrom { get; set; }

        /// <summary>
        /// ドロップ後素材の格納先レイヤID
        /// </summary>
        public string GroupIdTo { get; set; }
    }
}
