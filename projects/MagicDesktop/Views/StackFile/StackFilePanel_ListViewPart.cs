/*
 * List box that hosts StackFileContainer items and suppresses touch boundary feedback from its
 * scroll viewer. The constructor creates an EventSweep, passes it with this control to
 * CommunicationProxyAttribute.Construction, and registers the Loaded and Unloaded handlers through
 * it. Loaded finds the template's scroll viewer and registers a handler that marks
 * ManipulationBoundaryFeedback as handled. Unloaded calls LeaveEventListener and drops the scroll
 * viewer reference.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Interactivity;
using System.Windows.Controls;
using _selmeTro.Common.Wpf.Utility;
using _selmeTro.Common.Wpf.Manager;
using Common.Library;
using Common.Library.Controls;

namespace Desktop.Views.StackFile
{
    /// <summary>
    /// ListViewPart
    /// </summary>
    class StackFilePanel_ListViewPart : MDListBox<StackFileContainer>
    {
        /// <summary>
        /// MSウイルスチェック、真ん中ボタンコンテキストメニュー対応で追加したメンバ。
        /// </summary>
        private EventSweep esweep;

        /// <summary>
        /// スクロールビューア
        /// </summary>
        private ScrollViewer scrollViewer;

        /// <summary>
        /// コンストラクタ拡張。
        /// </summary>
        public StackFilePanel_ListViewPart()
        {
            esweep = new EventSweep();
            CommunicationProxyAttribute.Construction(this, esweep);
            this.esweep.EntryEventListener(this, "Unloaded", new RoutedEventHandler(StackFilePanel_Unloaded));

            this.esweep.EntryEventListener(this, "Loaded", new RoutedEventHandler(StackFilePanel_Loaded));
        }


        private void StackFilePanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The scroll viewer is looked up again even though OnApplyTemplate already sets the
            // field. If the template has no part with this name, the field stays null and no
            // feedback handler is registered.
            this.scrollViewer = this.GetTemplateChild("StackFileScrollViewer_ListViewPart") as ScrollViewer;

            if (this.scrollViewer != null)
            {
                this.esweep.EntryEventListener(
                    this.scrollViewer, "ManipulationBoundaryFeedback",
                    new EventHandler<ManipulationBoundaryFeedbackEventArgs>(ScrollViewer_ManipulationBoundaryFeedback));
            }
        }

        /// <summary>
        /// アンロード時にイベントを解除する。
        /// </summary>
        /// <param name="sender">イベント発行者</param>
        /// <param name="e">イベント引数</param>
        private void StackFilePanel_Unloaded(object sender, RoutedEventArgs e)
        {
            this.esweep.LeaveEventListener();
            this.scrollViewer = null;
        }

        /// <summary>
        /// ドラッグした時にスクロールイベントが発生するようなので無効化。
        /// </summary>
        /// <param name="sender">イベント発行者</param>
        /// <param name="e">イベント引数</param>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops WPF's default boundary feedback, which otherwise
            // moves the window when a touch drag reaches the scroll limit.
            e.Handled = true;
        }

        /// <summary>
        /// クリエイト時。
        /// </summary>
        /// <param name="item">インスタンス</param>
        /// <returns>判定結果</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already StackFileContainer instances are used as their own
            // containers; for any other item the base class generates one.
            return item is StackFileContainer;
        }

        /// <summary>
        /// テンプレートを適用する。
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // This sets the field as soon as the template is applied, independently of the Loaded
            // handler.
            this.scrollViewer = this.GetTemplateChild("StackFileScrollViewer_ListViewPart") as ScrollViewer;
        }
    }
}
