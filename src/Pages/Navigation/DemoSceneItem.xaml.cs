/*
 * Code-behind for one demo scene entry bound to a DemoSceneItemInfo. A scene is downloaded as a
 * zip into the application's DemoScenes folder and extracted into a folder named by UniqueName. It
 * counts as installed when that folder holds a .roadmate file whose data directory, from
 * ApiHelper.GetRMDataPath, exists. This is checked again on each DataContext change and after each
 * download, to show either the download button or the create button. Creating asks a DemoDialog
 * for a name and folder, copies the .roadmate file and its data directory there, then starts
 * RoadMate with the copy.
 */
using HandyControl.Tools.Extension;
using RMLauncher.Dialog;
using RMLauncher.Langs;
using RMLauncher.Tools;
using RMLauncher.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RMLauncher.Pages.Navigation
{

    public partial class DemoSceneItem : Page
    {
        public DemoSceneItem()
        {
            InitializeComponent();
            this.DataContextChanged += DemoSceneItem_DataContextChanged;
        }

        /// <summary>
        /// Builds a path inside DemoScenes next to the executable; it is used for both the zip
        /// (UniqueName + ".zip") and the extraction folder (UniqueName).
        /// </summary>
        private string GetSavePath(string file)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DemoScenes", file);
        }

        /// <summary>
        /// Returns null when the item lacks a Download or UniqueName, the folder is missing, or no
        /// .roadmate file qualifies. Otherwise it returns the first qualifying file.
        /// </summary>
        private string? GetRoadMateFile()
        {
            if (this.DataContext is not DemoSceneItemInfo info
                || string.IsNullOrEmpty(info.Download)
                || string.IsNullOrEmpty(info.UniqueName))
                return null;

            string dir = GetSavePath(info.UniqueName);
            if (!Directory.Exists(dir))
                return null;

            List<string>? files = ApiHelper.FindFilesWithExtension(dir, ".roadmate");
            if (files == null || files.Count == 0)
                return null;

            foreach (var file in files)
            {
                // A .roadmate file alone does not qualify; its data directory must exist too,
                // since ButtonCloudNew_Click copies both.
                if (Directory.Exists(ApiHelper.GetRMDataPath(file)))
                    return file;
            }

            return null;
        }

        private void DemoSceneItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Items without a Download or UniqueName keep the buttons as the XAML sets them.
            if (this.DataContext is not DemoSceneItemInfo info
                || string.IsNullOrEmpty(info.Download)
                || string.IsNullOrEmpty(info.UniqueName))
                return;


            // Exactly one of the two buttons is left visible, chosen by whether an installed scene
            // is found.
            if (this.GetRoadMateFile() != null)
            {
                ButtonCloudDownload.Visibility = Visibility.Collapsed;
                ButtonCloudNew.Visibility = Visibility.Visible;
            }
            else
            {
                ButtonCloudDownload.Visibility = Visibility.Visible;
                ButtonCloudNew.Visibility = Visibility.Collapsed;
            }
        }

        private async void ButtonCloudDownload_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is not DemoSceneItemInfo info
                || string.IsNullOrEmpty(info.Download)
                || string.IsNullOrEmpty(info.UniqueName))
                return;

            // The progress bar takes the place of the hidden download button while the download
            // runs.
            ButtonCloudDownload.Visibility = Visibility.Collapsed;
            ProgressCloudDownload.Visibility = Visibility.Visible;

            await ApiHelper.DownloadFileAsync(info.Download, GetSavePath(info.UniqueName + ".zip"),
                (totalReadBytes, totalByte, bytesSinceLastReport, downloadSpeed) =>
                {
                    // Multiplying before dividing keeps the percentage from collapsing to zero
                    // with integer values, e.g. 512 of 2048 bytes gives 512*100/2048 = 25.
                    ProgressCloudDownload.Value = totalReadBytes * 100 / totalByte;
                });
            // Extraction runs on a worker thread. Any existing scene folder is deleted first,
            // because ExtractToDirectory throws when a target file already exists.
            await Task.Run(() =>
            {
                try
                {
                    if (Directory.Exists(GetSavePath(info.UniqueName)))
                        Directory.Delete(GetSavePath(info.UniqueName), true);

                    ZipFile.ExtractToDirectory(GetSavePath(info.UniqueName + ".zip"), GetSavePath(info.UniqueName));
                }
                catch (Exception ex)
                {
                    HandyControl.Controls.MessageBox.Error(ex.Message);
                    ApiHelper.LogException(ex);
                }
            });

            // This runs whether or not extraction succeeded. The buttons are then set by checking
            // the folder again, so a failed extraction shows the download button again.
            ProgressCloudDownload.Visibility = Visibility.Collapsed;

            if (this.GetRoadMateFile() != null)
            {
                ButtonCloudDownload.Visibility = Visibility.Collapsed;
                ButtonCloudNew.Visibility = Visibility.Visible;
            }
            else
            {
                ButtonCloudDownload.Visibility = Visibility.Visible;
                ButtonCloudNew.Visibility = Visibility.Collapsed;
            }
        }

        private async void ButtonCloudNew_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is not DemoSceneItemInfo info
                || string.IsNullOrEmpty(info.Download)
                || string.IsNullOrEmpty(info.UniqueName))
                return;

            // The dialog is pre-filled with the scene's UniqueName and a folder of that name under
            // the user's Documents (Personal) folder.
            var dialog = HandyControl.Controls.Dialog.Show<DemoDialog>("")
                .Initialize<DemoDialogViewModel>(vm =>
                {
                    vm.Name = info.UniqueName;
                    vm.Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), info.UniqueName);
                });

            DemoDialogViewModel.ResultInfo? result = await dialog.GetResultAsync<DemoDialogViewModel.ResultInfo>();
            // A null result ends the action without copying anything.
            if (result == null)
                return;

            // The scene is looked up again after the dialog closes, so a folder removed meanwhile
            // just ends the action.
            string? file = this.GetRoadMateFile();
            if(file == null)
                return;


            //创建文件
            string copyFile = Path.Combine(result.Folder, result.Name + ".roadmate");
            try
            {
                if(!Directory.Exists(result.Folder))
                    Directory.CreateDirectory(result.Folder);

                // Overwrite is true, so a .roadmate file of the same name already in the target
                // folder is replaced.
                File.Copy(file, copyFile, true);

                // The data directory goes to the path GetRMDataPath derives from the new file,
                // keeping the same file and folder pairing that GetRoadMateFile requires.
                ApiHelper.CopyDirectory(ApiHelper.GetRMDataPath(file), ApiHelper.GetRMDataPath(copyFile));
            }
            catch(Exception ex)
            {
                HandyControl.Controls.MessageBox.Error(Lang.Text("Lang.Error.CopyFailure") + ": " + ex.Message);
                ApiHelper.LogException(ex);
                // Returning here keeps RoadMate from starting after a failed copy.
                return;
            }

            ApiHelper.StartRoadMate(copyFile);
        }
    }
}
