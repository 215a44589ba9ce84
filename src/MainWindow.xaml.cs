/*
 * Acts as the launcher's main window and drives setup after Loaded. Init shows a loading overlay,
 * then runs CheckVersion, which downloads and starts a new installer and exits the process when
 * the launcher version differs. It then loads DtGlobal and tries AutoLogin from saved registry
 * values. A successful login, automatic or through LoginDialog, runs CheckFileDownload, which may
 * show a changelog, checks the editor data and downloads it with progress before
 * FileDownloadFinish restores the buttons. CanOpenExe guards that check against re-entry and,
 * through PropertyChanged, switches the main button label.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using HandyControl.Controls;
using Microsoft.Win32;
using RMLauncher.Controller;
using RMLauncher.Dialog;
using RMLauncher.Langs;
using RMLauncher.Pages.Load;
using RMLauncher.Pages.User;
using RMLauncher.Properties;
using RMLauncher.Tools;
using Application = System.Windows.Application;
using MessageBox = HandyControl.Controls.MessageBox;

namespace RMLauncher;

public partial class MainWindow : HandyControl.Controls.Window, INotifyPropertyChanged
{
    // 是否可以打开 exe 程序
    private bool _canOpenExe = true;

    public MainWindow()
    {
        InitializeComponent();

        // Bindings in the XAML resolve CanOpenExe and ButtonMainName against this window.
        DataContext = this;

        var version = Assembly.GetExecutingAssembly().GetName().Version;
        TextTitle.Text = $"roadmate {version}";

        // Setup waits for Loaded so the loading frame and buttons it touches are in place.
        Loaded += MainWindow_Loaded;
    }

    public bool CanOpenExe
    {
        get => _canOpenExe;
        set
        {
            // Notifies only on a real change, and also raises ButtonMainName because that label is
            // derived from this flag.
            if (_canOpenExe != value)
            {
                _canOpenExe = value;
                OnPropertyChanged(nameof(CanOpenExe));
                OnPropertyChanged(nameof(ButtonMainName));
            }
        }
    }

    /// <summary>
    /// Example: true shows the new-scene text; false, while a check or download runs, shows the
    /// update text.
    /// </summary>
    public string ButtonMainName => CanOpenExe ? Lang.Text("Lang.NewScene") : Lang.Text("Lang.ComputeUpdate");

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void ButtonDownload_Click(object sender, RoutedEventArgs e)
    {
        // Forces the toggle to stay checked, so clicking it during a download does not uncheck it.
        ButtonDownload.IsChecked = true;
    }

    /// <summary>
    ///     窗口加载完成后检查是否需要更新
    /// </summary>
    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        Init();
    }

    private void ListBoxWindows_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Null checks cover selection events that may fire before the frames are assigned; a Tag
        // of "0" shows the home frame, any other Tag the navigation frame.
        if (e.AddedItems.Count > 0)
            if (e.AddedItems[0] is TextBlock textBlock && textBlock.Tag != null)
                if (FrameHome != null && FrameNavigation != null)
                {
                    if (textBlock.Tag.ToString().Equals("0"))
                    {
                        FrameHome.Visibility       = Visibility.Visible;
                        FrameNavigation.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        FrameHome.Visibility       = Visibility.Hidden;
                        FrameNavigation.Visibility = Visibility.Visible;
                    }
                }
    }

    private void Repair_Click(object sender, RoutedEventArgs e)
    {
        // 删除标识文件、重新下载文件
        try
        {
            // A failed delete is ignored so the check below still runs; false skips the changelog.
            File.Delete(Download.GetVersionFile());
        }
        catch
        {
        }

        CheckFileDownload(false);
    }

    private void ToggleChinese_Click(object sender, RoutedEventArgs e)
    {
        Lang.SetLanguage(Languages.Chinese);

        // The label has no setter of its own, so a language switch must raise its change for the
        // binding to re-read Lang.Text.
        OnPropertyChanged(nameof(ButtonMainName));
    }

    private void ToggleEnglish_Click(object sender, RoutedEventArgs e)
    {
        Lang.SetLanguage(Languages.English);

        OnPropertyChanged(nameof(ButtonMainName));
    }

    private void ButtonOpenFile_Click(object sender, RoutedEventArgs e)
    {
        // Without a session token, the login dialog opens instead of the file picker.
        if (string.IsNullOrEmpty(DtGlobal.Instance.Token))
        {
            ShowLoginDialog();
            return;
        }

        var openFileDialog = new OpenFileDialog
        {
            Filter = "RoadMate文件|*.roadmate",
            Title  = Lang.Text("Lang.OpenFile")
        };

        // 显示对话框并检查用户是否选择了文件
        if (openFileDialog.ShowDialog() == true) ApiHelper.StartRoadMate(openFileDialog.FileName);
    }

    private void ButtonOpenNew_Click(object sender, RoutedEventArgs e)
    {
        ApiHelper.StartRoadMate("");
    }

    public void ShowLoginDialog()
    {
        // 显示登录窗体
        var loginWindow = new LoginDialog();
        // Dialog success runs the same handler as automatic login.
        loginWindow.UserLoginSuccessful += Window_UserLoginSuccessful;
        loginWindow.Owner               =  Application.Current.MainWindow;
        loginWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // The saved language setting decides which login view the dialog opens with.
        if (Settings.Default.Language == (int)Languages.English)
            loginWindow.ShowEnglishLogin();
        else
            loginWindow.ShowAccountLogin();
    }

    /// <summary>
    /// Minimizes the window and disables every Control in its logical tree for three seconds.
    /// </summary>
    public void TemporarilyBlocked()
    {
        WindowState = WindowState.Minimized;

        SetControlsEnabled(this, false);

        var timer = new DispatcherTimer();
        timer.Interval =  TimeSpan.FromSeconds(3);
        // The tick runs on the UI thread, and stopping the timer inside it makes it fire once.
        timer.Tick     += (s, e) =>
        {
            SetControlsEnabled(this, true);
            timer.Stop();
        };
        timer.Start();
    }

    /// <summary>
    /// Returns true only when both saved values exist and the server replies with code 0; in that
    /// case the session is stored again and the download check runs.
    /// </summary>
    public async Task<bool> AutoLogin()
    {
        //检查是否之前登录过
        var keyLogin = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\UE\RoadMateEditor\Login");
        if (keyLogin != null)
        {
            var phoneValue = keyLogin.GetValue("phone");
            var tokenValue = keyLogin.GetValue("token");
            if (phoneValue != null && tokenValue != null)
            {
                var phone = phoneValue.ToString();
                var token = tokenValue.ToString();

                var url = "api/dt_editor/login_token/";
                var autoLoginRequest = new AutoLoginRequest
                {
                    phone      = phone,
                    token      = token,
                    encryption = ApiHelper.APIEncrypt(phone, token, "YOUR_API_SECRET")
                };

                var loginResponse = await ApiHelper.PostAsync<AutoLoginRequest, LoginResponse>(url, autoLoginRequest);
                if (loginResponse.code == 0)
                {
                    DtGlobal.Instance.UpdateUserLogin(loginResponse);
                    Window_UserLoginSuccessful(this, EventArgs.Empty);
                    keyLogin.Close();
                    return true;
                }
            }

            keyLogin.Close();
            return false;
        }

        return false;
    }

    private void Window_UserLoginSuccessful(object sender, EventArgs e)
    {
        Growl.Success(Lang.Text("Lang.LoginSuccessful"));

        if (FrameUser.Content is User user) user.UserLogin();

        CheckFileDownload(true);
    }

    /// <summary>
    /// Walks the logical tree recursively; elements that are not Controls are left as they are, but
    /// their children are still visited.
    /// </summary>
    private void SetControlsEnabled(UIElement element, bool isEnabled)
    {
        if (element is Control control) control.IsEnabled = isEnabled;

        foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<UIElement>())
            SetControlsEnabled(child, isEnabled);
    }


    private async Task<bool> CheckVersion()
    {
        var version = Assembly.GetExecutingAssembly().GetName().Version;

        var checkVersionResponse = await ApiHelper.GetAsync<CheckVersionResponse>("api/dt_launcher/setup?t=" + ApiHelper.Timestamp());
        // A missing reply counts as up to date, so a failed check does not block startup.
        if (checkVersionResponse == null) return true;

        if (!checkVersionResponse.version.Equals(version!.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            MessageBox.Warning(Lang.Text("Lang.LauncherSetup"));

            SetupUpdate.Visibility = Visibility.Visible;

            var pathSetup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setup", "RoadMateSetup.exe");

            // Retries every second until a download succeeds; on success the installer is started
            // elevated and Environment.Exit ends the process.
            while (true)
            {
                // Example: 25 MB read of 100 MB gives 25 on the progress bar.
                var result = await ApiHelper.DownloadFileAsync(checkVersionResponse.url, pathSetup, (totalReadBytes, totalByte, bytesSinceLastReport, downloadSpeed) => { SetupUpdateProgress.Value = totalReadBytes * 100 / totalByte; });
                if (result)
                {
                    // 下载完成后，启动安装包并退出程序
                    ApiHelper.AdminStart(pathSetup, "");
                    Environment.Exit(0);
                    return false;
                }

                SetupUpdateProgress.Value = 0;
                await Task.Delay(1000);
            }
        }

        return true;
    }

    /// <summary>
    /// Async void, so the Loaded handler does not wait; a false from CheckVersion returns before
    /// the overlay is closed, while a failed DtGlobal.Init only shows an error and continues to
    /// AutoLogin.
    /// </summary>
    private async void Init()
    {
        Loading.Show(LoadingFrame, Lang.Text("Lang.Initing"));

        if (!await CheckVersion())
        {
            Growl.Error(Lang.Text("Lang.InitException"));
            return;
        }

        if (!await DtGlobal.Instance.Init())
        {
            Growl.Error(Lang.Text("Lang.InitException"));
        }

        await AutoLogin();

        Loading.Close(LoadingFrame);
    }

    private async void CheckFileDownload(bool bShowLog = true)
    {
        if (!CanOpenExe) return;

        // Cleared before the first await, so a repair or second login during the check returns at
        // the guard above.
        CanOpenExe = false;

        //检查是否需要下载或更新文件
        var download = new Download();

        //更新日志
        if (bShowLog)
        {
            var result = await download.IsNeedShowChangelog();
            if (result.isNeedShow)
            {
                //base64 解码
                var html = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(result.html));
                ShowChangelog(html);
            }
        }


        var needUpdate = await download.IsNeedUpdateData();
        if (needUpdate.error)
        {
            // The check is over, so Repair and later checks may run; the binding stays for them.
            CanOpenExe = true;
            ButtonOpenNew.SetCurrentValue(ContentProperty, Lang.Text("Lang.NetworkAnomaly"));
            return;
        }

        if (needUpdate.need)
        {
            ButtonOpenNew.Visibility       = Visibility.Hidden;
            ButtonDownload.Visibility      = Visibility.Visible;
            ButtonDownload.IsChecked       = true;
            ButtonDownload.Progress        = 0; //process确保是百分几的数字
            // Each progress report updates the button and size text; the second callback ends the
            // download through FileDownloadFinish.
            download.DownloadFile((downloadedSize, needDownloadSize, downloadSpeed) =>
                                  {
                                      // Example: 30 MB of 120 MB shows 25 percent; once the count
                                      // passes the expected size, progress holds at 99 and only
                                      // the downloaded size is shown.
                                      if (downloadedSize <= needDownloadSize)
                                      {
                                          ButtonDownload.Progress   = (double) downloadedSize / needDownloadSize * 100;
                                          TextDownloadProgress.Text = $"{ApiHelper.FormatFileSize(downloadedSize)} / {ApiHelper.FormatFileSize(needDownloadSize)}  {ApiHelper.FormatFileSize(downloadSpeed)}/S";
                                      }
                                      else
                                      {
                                          ButtonDownload.Progress   = 99;
                                          TextDownloadProgress.Text = $"{ApiHelper.FormatFileSize(downloadedSize)}  {ApiHelper.FormatFileSize(downloadSpeed)}/S";
                                      }
                                  },
                                  () => { FileDownloadFinish(); }
                                 );
        }
        else
        {
            FileDownloadFinish();
        }
    }

    /// <summary>
    /// Restores the open buttons and sets CanOpenExe again, which switches the label back and
    /// reopens the guard.
    /// </summary>
    private void FileDownloadFinish()
    {
        ButtonDownload.IsChecked = false;
        ButtonDownload.Visibility = Visibility.Hidden;
        ButtonOpenNew.Visibility = Visibility.Visible;
        ButtonOpenFile.Visibility = Visibility.Visible;
        CanOpenExe = true;
    }

    private async void ShowChangelog(string html)
    {
        if (string.IsNullOrEmpty(html)) return;

        // CheckFileDownload does not await this method, so the data check can continue while the
        // modal dialog, marshalled back to the UI thread through Dispatcher.Invoke, is open.
        await Task.Run(() =>
                       {
                           Application.Current.Dispatcher.Invoke(() =>
                                                                 {
                                                                     var changelogDialog = new ChangelogDialog(html);
                                                                     changelogDialog.Owner                   = Application.Current.MainWindow;
                                                                     changelogDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                                                     changelogDialog.ShowDialog();
                                                                 });
                       });
    }
}
