/*
 * Runs one recent-project tile, which shows the project's name, date and preview and lets the user
 * open, locate, rename, copy or forget it. A project is a save file plus a data folder found
 * through GetRMDataPath, recorded under a registry subkey named by HashMd5 of the file path.
 * SetRecentlyUsedItemInfo fills the fields the menu actions use; until it runs the tile has no
 * file, and a click starts the editor with an empty path. Rename and copy change the files first,
 * then the registry entry, then the tile.
 */
using HandyControl.Tools.Extension;
using Microsoft.Win32;
using Newtonsoft.Json;
using RMLauncher.Dialog;
using RMLauncher.Langs;
using RMLauncher.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static RMLauncher.Tools.ApiHelper;

namespace RMLauncher.Pages.Home
{
    /// <summary>
    /// RecentlyUsedItem.xaml 的交互逻辑
    /// </summary>
    public partial class RecentlyUsedItem : Page
    {
        /// <summary>
        /// Name of this project's registry subkey; after a rename it becomes the hash of the new
        /// file path.
        /// </summary>
        private string RoadMateKey { get; set; }
        private string RoadMateName { get; set; }
        private string RoadMateFile { get; set; }
        /// <summary>
        /// The project's data folder, derived from the save file path and moved or copied together
        /// with it.
        /// </summary>
        private string RoadMateFolder { get; set; }
        /// <summary>
        /// The Time read from the registry, written unchanged into entries made by rename and copy.
        /// </summary>
        private DateTime RoadMateTime { get; set; }

        public RecentlyUsedItem()
        {
            InitializeComponent();
        }

        public void SetRecentlyUsedItemInfo(string key, string path, string name, DateTime time, string image)
        {
            RoadMateKey = key;
            RoadMateName = name;
            RoadMateFile = path;

            RoadMateFolder = GetRMDataPath(path);
            RoadMateTime = time;

            ImagePreview.ToolTip = RoadMateFile;
            TextName.Text = RoadMateName;
            TextTime.Text = time.ToString("yyyy.MM.dd");
            // The menu is made visible only here, once the tile has project data.
            MenuButton.Visibility = Visibility.Visible;

            try
            {
                BitmapImage myBitmapImage = new BitmapImage();
                myBitmapImage.BeginInit();
                // OnLoad reads the whole image at EndInit, so the preview file is not held open
                // when the data folder is later moved or copied.
                myBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                myBitmapImage.UriSource = new Uri(image, UriKind.RelativeOrAbsolute);
                myBitmapImage.EndInit();
                ImagePreview.Source = myBitmapImage;
                ImagePreview.Stretch = Stretch.Uniform;
            }
            catch (Exception e)
            {
                // A missing or unreadable preview hides the image instead of failing the tile.
                ImagePreview.Visibility = Visibility.Hidden;
                LogException(e);
            }
        }

        ///////////////////////////////////////////

        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            StartRoadMate(RoadMateFile);
        }

        private void OpenProjectLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The /select switch opens Explorer with the save file highlighted; the path is
                // quoted so that spaces survive.
                Process.Start("explorer.exe", $"/select,\"{RoadMateFile}\"");
            }
            catch (Exception ex)
            {
                HandyControl.Controls.MessageBox.Error($"{Lang.Text("Lang.UnableToOpenProjectLocation")}: {ex.Message}");
                LogException(ex);
            }
        }

        private async void Rename_Click(object sender, RoutedEventArgs e)
        {
            string rename = await HandyControl.Controls.Dialog.Show<EditDialog>("")
                .Initialize<EditDialogViewModel>(vm => vm.Message = RoadMateName)
                .GetResultAsync<string>();
            // A cancelled dialog, or a name that differs only in letter case, does nothing.
            if (string.IsNullOrEmpty(rename) || RoadMateName.Equals(rename, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (!Directory.Exists(RoadMateFolder) || !File.Exists(RoadMateFile))
            {
                HandyControl.Controls.MessageBox.Error(Lang.Text("Lang.Error.SaveDataDoesNotExist"));
                return;
            }

            var parent = Path.GetDirectoryName(RoadMateFile);
            var ext = Path.GetExtension(RoadMateFile);
            // For example, D:\Work\Road.sav renamed to Main becomes D:\Work\Main.sav, with its
            // data folder from GetRMDataPath(D:\Work, Main).
            var newFile = Path.Combine(parent, rename + ext);

            // Both targets are checked before anything moves, so a clash is reported without
            // touching either existing project.
            if (File.Exists(newFile))
            {
                HandyControl.Controls.MessageBox.Error(Lang.Text("Lang.Error.SameFile"));
                return;
            }

            var newDir = GetRMDataPath(parent, rename);
            if (Directory.Exists(newDir))
            {
                HandyControl.Controls.MessageBox.Error(Lang.Text("Lang.Error.SameFolder"));
                return;
            }

            try
            {
                // The folder moves before the file. Any exception is shown, and the fields stay on
                // the old project.
                Directory.Move(RoadMateFolder, newDir);
                File.Move(RoadMateFile, newFile);
            }
            catch (Exception ex)
            {
                HandyControl.Controls.MessageBox.Error($"{Lang.Text("Lang.Error.RenameFailed")}: {ex.Message}");
                LogException(ex);
                return;
            }

            // The registry key is derived from the file path, so a renamed file needs a new key
            // and the old one is deleted.
            var newKey = HashMd5(newFile);

            try
            {
                using (var k = Registry.CurrentUser.CreateSubKey($@"SOFTWARE\UE\RoadMateEditor\RMLauncher\{newKey}"))
                {
                    k.SetValue("Save", newFile);
                    // Same format that RecentlyUsed.ToDateTime parses.
                    k.SetValue("Time", RoadMateTime.ToString("yyyy.MM.dd-HH.mm.ss"));
                }
                Registry.CurrentUser.DeleteSubKey($@"SOFTWARE\UE\RoadMateEditor\RMLauncher\{RoadMateKey}");
            }
            catch (Exception ex)
            {
                // Registry failures are only logged; the tile still switches to the renamed files.
                LogException(ex);
            }

            RoadMateKey = newKey;
            RoadMateName = rename;
            RoadMateFile = newFile;
            RoadMateFolder = newDir;

            TextName.Text = RoadMateName;
            ImagePreview.ToolTip = RoadMateFile;
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // For example, with Lang.Copy as Copy, Road becomes Road_Copy, then Road_Copy_Copy if
            // that file or its data folder already exists, and so on.
            string newFileName = RoadMateName + "_" + Lang.Text("Lang.Copy");

            var parent = Path.GetDirectoryName(RoadMateFile);
            var ext = Path.GetExtension(RoadMateFile);

            while (File.Exists(Path.Combine(parent, newFileName + ext)) || Directory.Exists(GetRMDataPath(parent, newFileName)))
            {
                newFileName += "_" + Lang.Text("Lang.Copy");
            }

            string copyFilePath = Path.Combine(parent, newFileName + ext);
            string newDir = GetRMDataPath(parent, newFileName);

            try
            {
                // The data folder is copied before the save file; a failure in either is shown,
                // and no registry entry or tile is made.
                CopyDirectory(RoadMateFolder, newDir);
                File.Copy(RoadMateFile, copyFilePath);
            }
            catch (Exception ex)
            {
                HandyControl.Controls.MessageBox.Error($"{Lang.Text("Lang.Error.CopyFailure")}: {ex.Message}");
                LogException(ex);
                return;
            }

            var newKey = HashMd5(copyFilePath);

            try
            {
                using (var k = Registry.CurrentUser.CreateSubKey($@"SOFTWARE\UE\RoadMateEditor\RMLauncher\{newKey}"))
                {
                    k.SetValue("Save", copyFilePath);
                    // The copy keeps the original's Time, so it sorts next to the original on the
                    // next load.
                    k.SetValue("Time", RoadMateTime.ToString("yyyy.MM.dd-HH.mm.ss"));
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            // The copy's tile is inserted right after this tile's Frame. If no RecentlyUsed page
            // is found above this one, the files and registry entry are made but no tile appears.
            var recentlyUsed = GetParent<RecentlyUsed>(this);
            if (recentlyUsed != null)
            {
                var newFrame = recentlyUsed.NewRecentlyUsedItem(GetParent<Frame>(this));
                newFrame.Loaded += (s, args) =>
                {
                    if (s is Frame f)
                    {
                        if (f.Content is RecentlyUsedItem p)
                        {
                            string save = copyFilePath;
                            string name = Path.GetFileNameWithoutExtension(save);
                            string image = Path.Combine(GetRMDataPath(save), "preview_.png");
                            p.SetRecentlyUsedItemInfo(newKey, save, name, RoadMateTime, image);
                        }
                    }
                };
            }
        }

        private void RemoveFromRecent_Click(object sender, RoutedEventArgs e)
        {
            // A key that is already gone is no error. The files on disk are left untouched.
            Registry.CurrentUser.DeleteSubKey(@"SOFTWARE\UE\RoadMateEditor\RMLauncher\" + RoadMateKey, false);
            // The panel holds Frames, so the hosting Frame, not this page, is removed.
            WrapPanel p = GetParent<WrapPanel>(this);
            if (p != null)
            {
                p.Children.Remove(GetParent<Frame>(this));
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A single click on an unfilled tile starts the editor with no file.
            if (e.ClickCount == 1 && string.IsNullOrEmpty(RoadMateFile))
            {
                StartRoadMate("");

                return;
            }

            // A filled tile opens its project only on a double click; single clicks on it do
            // nothing here.
            if (e.ClickCount == 2 && !string.IsNullOrEmpty(RoadMateFile))
            {
                StartRoadMate(RoadMateFile);
            }
        }
    }
}
