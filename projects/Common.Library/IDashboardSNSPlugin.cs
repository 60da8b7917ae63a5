namespace Common.Library
{
    /// <summary>
    /// ダッシュボードのSNSプラグインの契約です。
    /// プラグインは [Export(typeof(IDashboardSNSPlugin))] で公開され、DashboardSNSPluginFactory に読み込まれます。
    /// </summary>
    public interface IDashboardSNSPlugin
    {
    }
}
