/*
 * Code-behind for a Border-based dialog whose content comes entirely from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RMLauncher.Dialog
{
    /// <summary>
    /// DemoDialog.xaml 的交互逻辑
    /// </summary>
    public partial class DemoDialog : Border
    {
        public DemoDialog()
        {
            InitializeComponent();
        }
    }
}
