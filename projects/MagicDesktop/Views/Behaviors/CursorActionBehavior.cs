/*
 * Swaps the attached window's mouse cursor when the CURSOR_SETTING global value changes, and puts
 * the earlier cursor back when that value is cleared. OnAttached hands this instance and esweep to
 * GlobalVariableManagerAttribute.Construction, and the handler carries the matching key attribute.
 * OnDetaching calls LeaveEventListener on the same esweep.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using log4net;
using System.Reflection;
using Common.Library;

namespace Desktop.Views.Behaviors
{
    /// <summary>
    /// カーソル動作のビヘイビア
    /// </summary>
    public class CursorActionBehavior : Behavior<Window>
    {
        /// <summary>
        /// ロギングユーティリティ
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// イベントの解除とライフサイクルをもたせる。
        /// </summary>
        private EventSweep esweep = new EventSweep();
        /// <summary>
        /// Cursor to restore when the setting arrives without a Cursor; it starts as Arrow, so a
        /// clear before any set gives the arrow cursor.
        /// </summary>
        private Cursor backup = Cursors.Arrow;

        /// <summary>
        /// ビヘイビアのアタッチ
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            GlobalVariableManagerAttribute.Construction(this, esweep);
        }

        /// <summary>
        /// BusyCountdownIndicatorのイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [GlobalVariableManager(GlobalVariableKeyEnum.CURSOR_SETTING)]
        public void BusyCountdownIndicatorHandler(object sender, PropertyChangeEventArgs e)
        {
            logger.Info(this.ToString() + "：GlobalVariableKeyEnum.CURSOR_SETTING受信");
            Window window = this.AssociatedObject;
            if (null != window)
            {
                // Any value that is not a Cursor, null included, takes the restore branch; a
                // Cursor first saves the window's current cursor so it can be put back later.
                Cursor latest = e.Latest as Cursor;
                if (null != latest)
                {
                    this.backup = window.Cursor;
                    window.Cursor = latest;
                }
                else
                {
                    window.Cursor = this.backup;
                }
            }

        }

        /// <summary>
        /// ビヘイビアのデタッチ
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.esweep.LeaveEventListener();
        }
    }
}
