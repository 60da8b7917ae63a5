/*
 * A window behavior that ties the application communicator's lifetime to the window. It opens the
 * client once the window has loaded and closes it when the window closes or the behavior is
 * detached, with a flag making sure a close only follows an open.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Interactivity;
using log4net;
using Livet;

namespace Common.Library
{
    /// <summary>
    /// アプリケーションコミュニケーターを起動する
    /// </summary>
    public class StartCommunicationBehavior : Behavior<Window>
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        #region メンバ・プロパティ

        private bool IsLoaded;
        
        #endregion

        /// <summary>
        /// アタッチした時の処理
        /// </summary>
        protected override void OnAttached()
        {
            // Registers the window's dispatcher as Livet's UI dispatcher before the event handlers
            // are wired.
            DispatcherHelper.UIDispatcher = Dispatcher;

            base.OnAttached();

            this.AssociatedObject.Loaded += this.AssociatedObject_Loaded;
            this.AssociatedObject.Closed += this.AssociatedObject_Closed;
        }

        /// <summary>
        /// デタッチした時の処理
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            // IsLoaded guards ClientClose so it runs only after a ClientOpen. Resetting the flag
            // below keeps a second call, first from Closed and later from the framework's detach,
            // from closing twice.
            if (this.IsLoaded)
            {
                // 閉じる
                ApplicationCommunicator.ClientClose();
                logger.Info("appCommunicator 解放");
            }

            this.AssociatedObject.Loaded -= this.AssociatedObject_Loaded;
            this.AssociatedObject.Closed -= this.AssociatedObject_Closed;
            this.IsLoaded = false;
        }

        private void AssociatedObject_Closed(object sender, EventArgs e)
        {
            // Closing the window runs the same cleanup as detaching, without waiting for the
            // framework to detach the behavior.
            this.OnDetaching();
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            this.IsLoaded = true;
            // アプリケーションコミュニケーター開始
            ApplicationCommunicator.ClientOpen();
        }
    }
}
