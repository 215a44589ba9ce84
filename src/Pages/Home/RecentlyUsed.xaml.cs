/*
 * Builds the recent-projects page from per-project entries in the current user's registry. Each
 * subkey holds a Save path and a Time stamp. Entries whose save file or data folder is missing are
 * skipped, and the rest are shown as tiles, newest first. Each tile is a Frame hosting a
 * RecentlyUsedItem page, filled in once the frame has loaded. The tiles also call
 * NewRecentlyUsedItem to insert a copy next to the original.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using RMLauncher.Dialog;
using RMLauncher.Langs;
using RMLauncher.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static RMLauncher.Tools.ApiHelper;

namespace RMLauncher.Pages.Home
{
    /// <summary>
    /// RecentlyUsed.xaml 的交互逻辑
    /// </summary>
    public partial class RecentlyUsed : Page
    {
        public RecentlyUsed()
        {
            InitializeComponent();
            LoadRegistryInfo();
        }

        private void LoadRegistryInfo()
        {
            List<RecentlyUsedItemInfo> list = new List<RecentlyUsedItemInfo>();

            // A missing key yields null and leaves the page empty.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\UE\RoadMateEditor\RMLauncher"))
            {
                if (key != null)
                {
                    string[] subKeyNames = key.GetSubKeyNames();
                    foreach (var keyName in subKeyNames)
                    {
                        using (RegistryKey subKey = key.OpenSubKey(keyName))
                        {
                            if (subKey != null)
                            {
                                object saveValue = subKey.GetValue("Save");
                                object timeValue = subKey.GetValue("Time");

                                // Subkeys lacking either value are skipped rather than shown with
                                // blanks.
                                if (saveValue != null && timeValue != null)
                                {
                                    string save = saveValue.ToString();

                                    // The project counts only while both its save file and its
                                    // data folder from GetRMDataPath exist.
                                    if (File.Exists(save) && Directory.Exists(GetRMDataPath(save)))
                                    {
                                        list.Add(new RecentlyUsedItemInfo { Key = keyName, Save = save, Time = ToDateTime(timeValue.ToString()) });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Ties on Time are ordered by save path, so equal stamps keep a fixed order.
            list = list.OrderByDescending(item => item.Time).ThenBy(item => item.Save).ToList();

            foreach (var item in list)
            {
                Frame frame = NewRecentlyUsedItem();
                // The Frame loads its page from Source, so the item can only be filled once
                // Content is a RecentlyUsedItem; otherwise the tile stays blank.
                frame.Loaded += (s, e) =>
                {
                    if (s is Frame f)
                    {
                        if (f.Content is RecentlyUsedItem p)
                        {
                            string save = item.Save;
                            string name = Path.GetFileNameWithoutExtension(save);
                            // The preview is expected as preview_.png inside the project's data
                            // folder.
                            string image = Path.Combine(GetRMDataPath(save), "preview_.png");
                            p.SetRecentlyUsedItemInfo(item.Key, save, name, item.Time, image);
                        }
                    }
                };
            }
        }

        /// <summary>
        /// The Time value must match this format exactly; anything else makes ParseExact throw, and
        /// LoadRegistryInfo does not catch it.
        /// </summary>
        private DateTime ToDateTime(string time)
        {
            string format = "yyyy.MM.dd-HH.mm.ss";
            var providerTime = System.Globalization.CultureInfo.InvariantCulture;
            return DateTime.ParseExact(time, format, providerTime);
        }


        ///////////////////////////////////////////

        public Frame NewRecentlyUsedItem(Frame pos = null)
        {
            Frame f = new Frame()
            {
                Source = new Uri("Pages/Home/RecentlyUsedItem.xaml", UriKind.Relative),
                Margin = new Thickness(10, 10, 10, 10),
                Width = 170,
                Height = 135,
                BorderThickness = new Thickness(0)
            };

            if (pos != null)
            {
                // The new tile goes right after pos. If pos is not in the panel, IndexOf gives -1
                // and the tile is inserted first, at index 0.
                int index = PanelItem.Children.IndexOf(pos) + 1;
                PanelItem.Children.Insert(index, f);
            }
            else
            {
                PanelItem.Children.Add(f);
            }

            return f;
        }
    }
}
