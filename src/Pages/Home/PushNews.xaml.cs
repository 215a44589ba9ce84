/*
 * Fetches a list of news entries from the launcher API and shows them in a carousel. Clicking an
 * entry's image opens its link. The fetch starts each time the page raises Loaded, and a non-null
 * result replaces the carousel's items.
 */
using Newtonsoft.Json;
using RMLauncher.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static RMLauncher.Tools.ApiHelper;

namespace RMLauncher.Pages.Home
{
    /// <summary>
    /// Deserialized from the API response; Url is the only member this code reads.
    /// </summary>
    public class PushNewsItem
    {
        public string CreateBy { get; set; }
        public DateTime? CreateTime { get; set; }
        public string UpdateBy { get; set; }
        public DateTime? UpdateTime { get; set; }
        public string Remark { get; set; }
        public int Id { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// PushNews.xaml 的交互逻辑
    /// </summary>
    public partial class PushNews : Page
    {
        public PushNews()
        {
            InitializeComponent();
            Loaded += PushNews_Loaded;
        }

        private void PushNews_Loaded(object sender, RoutedEventArgs e)
        {
            GetPushNews();
        }

        private async void GetPushNews()
        {
            var getPushNews = await GetAsync<List<PushNewsItem>>($"api/dt_launcher/get_push_news?t={Timestamp()}");
            // A null result leaves whatever the carousel already shows.
            if (getPushNews == null)
            {
                return;
            }
            CarouselNews.ItemsSource = getPushNews;
        }

        private void Image_Click(object sender, RoutedEventArgs e)
        {
            // Each carousel image's DataContext is its PushNewsItem; a click on an entry with an
            // empty Url does nothing.
            if (sender is Image image)
            {
                if (image.DataContext is PushNewsItem item)
                {
                    if (!string.IsNullOrEmpty(item.Url))
                    {
                        // UseShellExecute hands the URL to the shell so it opens in the default
                        // handler, such as the browser.
                        Process.Start(new ProcessStartInfo(item.Url) { UseShellExecute = true });
                    }
                }
            }
        }
    }
}
