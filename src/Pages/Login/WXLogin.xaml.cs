/*
 * Runs WX QR-code login inside a WebView2 control. The page loads the QR connect URL, which
 * redirects to the server's wx.html, and exposes a ScriptingHelper to page script as "JSHelper".
 * SetCodeAndState turns a code into a token and then into user info, and raises WXSuccessful with
 * that info as the sender. The page posts the unionid, nickname and avatar to the WX login
 * endpoint. If the server already has a phone for the account, login finishes; otherwise the web
 * view is swapped for a bind form, whose ButtonBind_Click sends an SMS login carrying the stored
 * WX identity. Failures show an error box and load a fresh QR page.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using RMLauncher.Langs;
using RMLauncher.Models;
using RMLauncher.Pages.Load;
using RMLauncher.Tools;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace RMLauncher.Pages.Login
{
    /// <summary>
    /// Of these fields, SetCodeAndState reads only access_token and openid.
    /// </summary>
    public class WXResultToken
    {
        // access_token expires_in refresh_token openid scope unionid

        public string access_token { get; set; }
        public string expires_in { get; set; }
        public string refresh_token { get; set; }
        public string openid { get; set; }
        public string scope { get; set; }
        public string unionid { get; set; }

    }

    /// <summary>
    /// JSHelper_WXSuccessful requires a non-empty unionid and uses it as the account id. It
    /// forwards nickname and headimgurl to the server.
    /// </summary>
    public class WXResultUserInfo
    {
        // nickname sex province city country headimgurl unionid

        public string nickname { get; set; }
        public string sex { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string headimgurl { get; set; }
        public string unionid { get; set; }
    }

    public class WXLoginRequest
    {
        // JSON

        public string machineId { get; set; } = ComputerInfo.GetMachineId();
        public string wxId { get; set; }
        public string nickname { get; set; }
        public string headUrl { get; set; }
        public string os { get; set; } = ComputerInfo.GetOperatingSystem();
        public string cpu { get; set; } = ComputerInfo.GetCpuModel();
        public string gpu { get; set; } = ComputerInfo.GetGpuModel();
        public string version { get; set; } = DtGlobal.Instance.Version;
        public string encryption { get; set; }
    }


    /// <summary>
    /// AddHostObjectToScript needs a COM-visible class. The auto-dual class interface lets page
    /// script call the public methods of this object.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class ScriptingHelper
    {
        public event EventHandler WXSuccessful;

        /// <summary>
        /// Makes two GETs in sequence: the code is exchanged for a token, then its access_token and
        /// openid fetch the user info. WXSuccessful is raised with that user info as the sender
        /// instead of this helper, and that is how the page receives it.
        /// </summary>
        public async Task SetCodeAndState(string code, string state)
        {
            var wxResultToken = await ApiHelper.GetAsync<WXResultToken>(Properties.Settings.Default.WXApiUrl + "sns/oauth2/access_token?appid=YOUR_WECHAT_APP_ID&secret=YOUR_WECHAT_APP_SECRET&code=" + code + "&grant_type=authorization_code");
            var wxResultUserInfo = await ApiHelper.GetAsync<WXResultUserInfo>(Properties.Settings.Default.WXApiUrl + "sns/userinfo?access_token=" + wxResultToken.access_token + "&openid=" + wxResultToken.openid);

            WXSuccessful?.Invoke(wxResultUserInfo, EventArgs.Empty);
        }
    }

    public partial class WXLogin : Page
    {
        public event EventHandler LoginSuccessful;

        private BindPhoneNumber BindPhoneNumber = new BindPhoneNumber();
        /// <summary>
        /// There is one helper per page. Its WXSuccessful event is subscribed once, in
        /// InitializeWebView.
        /// </summary>
        private ScriptingHelper JSHelper = new ScriptingHelper();
        /// <summary>
        /// Keeps the WX identity from the login response until ButtonBind_Click. It is set only
        /// when the server returned no phone.
        /// </summary>
        private WXResultUserInfo WXUserInfo;

        public WXLogin()
        {
            InitializeComponent();
            // InitializeWebView is async void and is not awaited, so the constructor returns
            // before the web view is ready.
            InitializeWebView();
            DataContext = BindPhoneNumber;

            TextError.Text = "";
        }

        private async void InitializeWebView()
        {
            // The handler is subscribed before the object is exposed to script, so no callback can
            // arrive without a handler.
            JSHelper.WXSuccessful += JSHelper_WXSuccessful;

            // The web view must finish initializing with the environment from ApiHelper.InitWebEnv
            // before CoreWebView2 can be used on the next line.
            await WXWeb.EnsureCoreWebView2Async(await ApiHelper.InitWebEnv());
            WXWeb.CoreWebView2.AddHostObjectToScript("JSHelper", JSHelper);

            OpenWXLogin();
        }

        private void OpenWXLogin()
        {
            // Each QR load gets a new random state, written as 32 hex digits without dashes ("N"
            // format).
            var state = Guid.NewGuid().ToString("N");
            // The redirect target is the server's wx.html, URL-encoded so that it fits as a single
            // query value.
            WXWeb.Source = new Uri(Properties.Settings.Default.WXOpenUrl + "connect/qrconnect?appid=YOUR_WECHAT_APP_ID&redirect_uri=" + HttpUtility.UrlEncode(Properties.Settings.Default.ServerUrl + "wx.html") + "&response_type=code&scope=snsapi_login&state=" + state + "#wechat_redirect");
        }

        /// <summary>
        /// Shows the error first, then loads a fresh QR page with a new state.
        /// </summary>
        private void ReOpenWXLogin(string message)
        {
            HandyControl.Controls.MessageBox.Error(message);
            OpenWXLogin();
        }

        private async void JSHelper_WXSuccessful(object sender, EventArgs e)
        {
            // The user info arrives as the sender. A missing object or an empty unionid takes the
            // failure branch and reloads the QR page.
            var userInfo = sender as WXResultUserInfo;
            if (userInfo != null && !string.IsNullOrEmpty(userInfo.unionid))
            {
                var response = await ApiHelper.PostAsync<WXLoginRequest, LoginResponse>("api/dt_editor/login_wx/", new WXLoginRequest()
                {
                    wxId = userInfo.unionid,
                    nickname = userInfo.nickname,
                    headUrl = userInfo.headimgurl,
                    encryption = ApiHelper.APIEncrypt(userInfo.unionid, userInfo.nickname, userInfo.headimgurl, "YOUR_WX_LOGIN_SALT")
                });

                if (response.code != 0)
                {
                    ReOpenWXLogin(Lang.Text(response.msg));
                    return;
                }

                // A successful response without a phone means the WX account is not bound yet. The
                // user info is kept, and the bind form replaces the web view.
                if (String.IsNullOrEmpty(response.phone))
                {
                    WXUserInfo = userInfo;

                    GridWxWeb.Visibility = Visibility.Collapsed;
                    GridBind.Visibility = Visibility.Visible;
                }
                else
                {
                    // When a phone is present, login completes right away.
                    DtGlobal.Instance.UpdateUserLogin(response);
                    LoginSuccessful?.Invoke(this, EventArgs.Empty);
                }
            }
            else
            {
                ReOpenWXLogin(Lang.Text("Lang.WeChatFail"));
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private async void ButtonBind_Click(object sender, RoutedEventArgs e)
        {
            TextError.Text = "";

            if (LoginType.Phone.CheckAccount(TextBoxAccount.Text) != null)
            {
                TextError.Text = Lang.Text("Lang.PleaseEnterValidPhoneNumber");
                return;
            }

            // Uses the same checks as SMSLogin: a valid phone, exactly four code characters, and
            // an agreement box that is not explicitly unchecked.
            if (CaptchaControl.Captcha.Length != 4)
            {
                TextError.Text = Lang.Text("Lang.VerificationCodeError");
                return;
            }


            if (CheckBoxDeal.IsChecked == false)
            {
                TextError.Text = Lang.Text("Lang.AgreeUserAgreement");
                return;
            }

            Loading.Show(LoadingFrame, Lang.Text("Lang.Logging"));

            var phone = TextBoxAccount.Text;
            var machineId = ComputerInfo.GetMachineId();
            var captcha = CaptchaControl.Captcha;

            // The SMS login request also acts as the bind call by adding wxId, nickname and
            // headUrl from WXUserInfo, which JSHelper_WXSuccessful set before showing this form.
            // The encryption still covers only the phone, machine id and code.
            var response = await ApiHelper.PostAsync<SMSLoginRequest, LoginResponse>("api/dt_editor/login_sms/", new SMSLoginRequest()
            {
                phone = phone,
                machineId = machineId,
                captcha = captcha,
                wxId = WXUserInfo.unionid,
                nickname = WXUserInfo.nickname,
                headUrl = WXUserInfo.headimgurl,
                encryption = ApiHelper.APIEncrypt(phone, machineId, captcha, "YOUR_SMS_LOGIN_SALT")
            });

            Loading.Close(LoadingFrame);

            // On failure the bind form stays visible, so the user can correct the input and retry.
            if (response.code != 0)
            {
                TextError.Text = Lang.Text(response.msg);

                return;
            }

            DtGlobal.Instance.UpdateUserLogin(response);
            LoginSuccessful?.Invoke(this, EventArgs.Empty);
        }
    }
}
