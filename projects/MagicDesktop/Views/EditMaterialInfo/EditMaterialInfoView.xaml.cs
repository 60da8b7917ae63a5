/*
 * Code-behind for a user control that only loads its XAML-defined content and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using log4net;

namespace Desktop.Views.EditMaterialInfo
{
    /// <summary>
    /// EditMaterialInfoView.xaml の相互作用ロジック
    /// </summary>
    public partial class EditMaterialInfoView : UserControl
    {
        public EditMaterialInfoView()
        {
            InitializeComponent();
        }
    }
}
