/*
 * Code-behind for the home page; everything it shows is declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RMLauncher.Pages.Home
{
    /// <summary>
    /// Home.xaml 的交互逻辑
    /// </summary>
    public partial class Home : Page
    {
        public Home()
        {
            InitializeComponent();
        }
    }
}
