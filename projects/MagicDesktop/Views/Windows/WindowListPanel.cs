/*
 * A list derived from MDListBox<WindowContainer> whose constructor keeps the list itself out of
 * keyboard focus.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Windows.Controls;

using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

using Desktop.ViewModels;
using Desktop.ViewModels.Windows;
using _selmeTro.Common.Wpf.DragAndDrop;
using Common.Library.Controls;
using _selmeTro.Common.Wpf.Manager;
using selmeTro.Common.Library.Utility;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;

namespace Desktop.Views.Windows
{
	internal class WindowListPanel : MDListBox<WindowContainer>
	{
		private List<UIElement> contentList = new List<UIElement>();

        private _selmeTro.Common.Wpf.Utility.EventSweep esweep = new _selmeTro.Common.Wpf.Utility.EventSweep();

		/// <summary>
		/// log4net logger
		/// </summary>
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

        public WindowListPanel()
        {
			// These settings stop the panel from drawing a focus rectangle, taking keyboard focus
			// or being reached by Tab.
			this.FocusVisualStyle = null;
			this.Focusable = false;
			this.IsTabStop = false;
        }
	}
}
