/*
 * Code-behind for a ChildWindow dialog whose content is defined in its XAML; the constructor only
 * loads that markup through InitializeComponent.
 */
namespace Desktop.Views.Dialog
{
  using Microsoft.Windows.Controls;
  using Common.Library.Resize;
  using Common.Library;
  using System.Windows.Controls;
  using log4net;
  using System.Windows.Interactivity;
  using System.Windows;
  using System.Windows.Controls.Primitives;
  using _selmeTro.Common.Wpf.Manager;
  using _selmeTro.Common.Wpf.Utility;
  public partial class BookOffsetDialogView : ChildWindow
  {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public BookOffsetDialogView()
    {
      this.InitializeComponent();
    }
  }
}
