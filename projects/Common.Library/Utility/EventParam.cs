/*
 * Plain field bundles describing an event subscription: a routed event with target, handler and
 * handled flag, or a CLR event named by string.
 */
namespace _selmeTro.Common.Wpf.Utility
{
    using System;
    using System.Windows;

    /// <summary>
    /// RoutedEventテスト用のユーティリティ
    /// </summary>
    internal struct RoutedEventParam
    {
        public UIElement Target;
        public RoutedEvent Type;
        public Delegate Handler;
        /// <summary>
        /// Corresponds to the AddHandler argument that also invokes the handler for events already
        /// marked handled.
        /// </summary>
        public bool HandledEventsToo;
    }

    /// <summary>
    /// 通常イベントのテスト用ユーティリティ
    /// </summary>
    internal struct EventParam
    {
        public Object Target;
        public string Type;
        public Delegate Handler;
    }
}
