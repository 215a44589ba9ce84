/*
 * Runs the user panel. UserLogin copies the signed-in account from DtGlobal into the labels and
 * starts loading the avatar. The user button opens either the login dialog or a logout menu;
 * logout resets the panel, clears the session fields and deletes the saved login registry key. The
 * upgrade button opens the recharge dialog only for a signed-in account with no positive
 * permission level.
 */
using Microsoft.Win32;
using RMLauncher.Tools;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RMLauncher.Pages.User;

public partial class User : Page
{
    public User()
    {
        InitializeComponent();
        // The page serves as its own binding source for the XAML.
        this.DataContext = this;
    }

    public void UserLogin()
    {
        // LoadHeadImage is async void, so the text below is filled before the avatar arrives, and
        // avatar errors never reach this method.
        LoadHeadImage();
        TextName.Text = DtGlobal.Instance.Phone;
        ButtonUserControl.ToolTip = DtGlobal.Instance.Phone;
        Langs.Lang.SetResourceLang(TextPermission, TextBlock.TextProperty, DtGlobal.Instance.GetPermissionName(DtGlobal.Instance.Permissions));
        // Permissions holds a number as text. Any value above zero, such as "1", counts as Pro;
        // empty or non-numeric text leaves the button label unchanged.
        if(int.TryParse(DtGlobal.Instance.Permissions,out int pInt) && pInt>0)
        {
            ButtonUpdate.SetResourceReference(ContentProperty,"Lang.WelcomePro");
        }
    }

    #region 头像/主页/备注-与其他应用的交互
    private void Button_Click_Home(object sender, RoutedEventArgs e)
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.vendor.example") { UseShellExecute = true });
    }

    private void Button_Click_CommentQuestion(object sender, RoutedEventArgs e)
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.vendor.example/contactus/") { UseShellExecute = true });
    }

    private void Button_Click_Bilibili(object sender, RoutedEventArgs e)
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://space.bilibili.com/0000000000/dynamic") { UseShellExecute = true });
    }

    private void Button_Click_Tiktok(object sender, RoutedEventArgs e)
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.douyin.com/user/EXAMPLE_USER_ID") { UseShellExecute = true });
    }

    private void Button_Click_Wechat(object sender, RoutedEventArgs e)
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://mp.weixin.qq.com/s/EXAMPLE_ARTICLE_ID") { UseShellExecute = true });
    }
    #endregion

    #region 登录账户
    private void UserControl_Click(object sender, RoutedEventArgs e)
    {
        // An empty Token means nobody is signed in, so the click opens the login dialog instead of
        // the menu.
        if (string.IsNullOrEmpty(DtGlobal.Instance.Token))
        {
            if(Application.Current.MainWindow is MainWindow window)
            {
                window.ShowLoginDialog();
            }
            return;
        }

        ContextMenu contextMenu = new ContextMenu();
        MenuItem item = new MenuItem
        {
            Header = Langs.Lang.Text("Lang.Logout"),
            Width = 180
        };
        // Logout restores the signed-out labels and the default avatar and empties the DtGlobal
        // session fields.
        item.Click += (s, o) =>
        {
            TextPermission.Text = "";
            ImageHead.Visibility = Visibility.Collapsed;
            GravatarHead.Visibility = Visibility.Visible;
            TextName.SetResourceReference(TextBlock.TextProperty, "Lang.ClickLogin");
            ButtonUserControl.ToolTip = Langs.Lang.TextBlock("Lang.ClickLogin");
            ButtonUpdate.SetResourceReference(ContentProperty, "Lang.UpgradePro");
            DtGlobal.Instance.Token = "";
            DtGlobal.Instance.Phone = "";
            DtGlobal.Instance.Permissions = "";
            DtGlobal.Instance.HeadUrl = "";
            // DeleteSubKey throws when the key is absent, so logging out without a saved login
            // only logs that exception.
            try
            {
                Registry.CurrentUser.DeleteSubKey("SOFTWARE\\UE\\RoadMateEditor\\Login");
            }
            catch(Exception ex)
            {
                ApiHelper.LogException(ex);
            }
        };
        contextMenu.Items.Add(item);
        contextMenu.IsOpen = true;
    }

    //载入图像
    private async void LoadHeadImage()
    {
        // The default avatar stays visible when there is no URL or when the download fails.
        if (!string.IsNullOrEmpty(DtGlobal.Instance.HeadUrl))
        {
            ImageSource? headImage = await LoadImageFromUrlAsync(DtGlobal.Instance.HeadUrl);
            if(headImage!=null)
            {
                GravatarHead.Visibility = Visibility.Collapsed;
                ImageHead.Visibility = Visibility.Visible;
                ImageHead.Source = headImage;
            }
        }
    }

    private async Task<ImageSource?> LoadImageFromUrlAsync(string url)
    {
        // A new HttpClient is made for each call; any download or decode error is logged and the
        // method returns null.
        using (HttpClient httpClient = new HttpClient())
        {
            try
            {
                var bytes = await httpClient.GetByteArrayAsync(url);
                using (MemoryStream memoryStream = new MemoryStream(bytes))
                {
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    // OnLoad reads the whole image during EndInit, which is needed because the
                    // MemoryStream is disposed when its using block ends. Freeze then makes the
                    // bitmap read-only and usable from other threads.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = memoryStream;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();
                    return bitmapImage;
                }
            }
            catch(Exception ex)
            {
                ApiHelper.LogException(ex);
                return null;
            }
        }
    }
    #endregion

    private void Button_Update(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(DtGlobal.Instance.Token))
        {
            if (Application.Current.MainWindow is MainWindow window)
            {
                window.ShowLoginDialog();
            }
            return;
        }    
        // Accounts with a positive permission level already count as Pro, so the button does
        // nothing for them.
        if (int.TryParse(DtGlobal.Instance.Permissions, out int pInt) && pInt > 0)
        {
            return;
        }

        // The recharge dialog is modal and centred on the main window; ShowDialog blocks until the
        // dialog closes.
        Window newWindow = new Dialog.RechargeDialog();
        newWindow.Owner = Application.Current.MainWindow;
        newWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        newWindow.ShowDialog();
    }
}
