/*
 * Code-behind for the navigation page; its constructor only loads the content defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RMLauncher.Pages.Navigation
{
    /// <summary>
    /// Navigation.xaml 的交互逻辑
    /// </summary>
    public partial class Navigation : Page
    {
        public Navigation()
        {
            InitializeComponent();
        }
    }
}
