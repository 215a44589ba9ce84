/*
 * Code-behind for a tutorial page. Once the page loads, it fetches a list of TutorialItem from the
 * server and binds up to the first three to GridOne, GridTwo and GridThree, making each one
 * visible. Clicking a grid opens the value in its Tag through the shell. The all-tutorials button
 * opens a fixed web page.
 */
using RMLauncher.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RMLauncher.Pages.Navigation
{
    /// <summary>
    /// Each element of the get_tutorial response is deserialized into one of these.
    /// </summary>
    public class TutorialItem
    {
        public string Image { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public partial class Tutorial : Page
    {
        public Tutorial()
        {
            InitializeComponent();
            // Loaded can fire more than once, for example when the page is shown again, and each
            // time the list is fetched again.
            this.Loaded += Tutorial_Loaded;
        }

        private void Tutorial_Loaded(object sender, RoutedEventArgs e)
        {
            GetTutorial();
        }

        private async void GetTutorial()
        {
            // The timestamp gives each request a distinct URL, so an HTTP cache cannot answer it
            // with an earlier response.
            List<TutorialItem>? items = await ApiHelper.GetAsync<List<TutorialItem>>($"api/dt_launcher/get_tutorial?t={ApiHelper.Timestamp()}");
            // A null result leaves all three grids as the XAML sets them.
            if (items == null) return;

            // Items after the third are ignored; with fewer items, the remaining grids stay as
            // they were.
            if (items.Count > 0)
            {
                GridOne.Visibility = Visibility.Visible;
                GridOne.DataContext = items[0];
            }
            if (items.Count > 1)
            {
                GridTwo.Visibility = Visibility.Visible;
                GridTwo.DataContext = items[1];
            }
            if (items.Count > 2)
            {
                GridThree.Visibility = Visibility.Visible;
                GridThree.DataContext = items[2];
            }
        }


        private void AllTutorial_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://space.bilibili.com/0000000000/dynamic") { UseShellExecute = true });
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid g)
            {
                // The grid's Tag is turned into a string and handed to the shell, which opens it
                // in the default handler, such as a browser for a URL.
                Process.Start(new ProcessStartInfo(g.Tag.ToString()) { UseShellExecute = true });
            }
        }
    }
}
