/*
 * Holds plugin instances supplied by MEF: composition fills Addins with the exported
 * IDashboardSNSPlugin parts and may refill it on recomposition.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Common.Library
{
    /// <summary>
    /// SNS用プラグインの格納クラスです。
    /// プラグインクラスのインスタンスを保管します。
    /// </summary>
    public class DashboardSNSPluginFactory
    {
        [ImportMany(AllowRecomposition = true)]
        public IEnumerable<IDashboardSNSPlugin> Addins { get; set; }
    }
}
