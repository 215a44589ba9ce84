/*
 * Code-behind for a login page that offers email, Google and Microsoft sign-in. The email and
 * register buttons only raise ToggleAccountLogin or ToggleRegister with LoginType.Email, so the
 * host can switch pages. Microsoft sign-in shows a not-yet-open warning. Google sign-in needs the
 * agreement checkbox and shows a loading overlay on LoadingFrame. It then checks that google.com
 * can be reached, runs the browser OAuth flow and reads the profile. Finally it posts the profile
 * to the server and, on code 0, stores the login in DtGlobal and raises LoginSuccessful.
 */
using HandyControl.Controls;
using RMLauncher.Langs;
using RMLauncher.Pages.Load;
using RMLauncher.Tools;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Http;
using Google.Apis.Oauth2.v2;
using Google.Apis.Oauth2.v2.Data;
using Google.Apis.Services;

namespace RMLauncher.Pages.Login
{
    public partial class EnglishLogin : Page
    {
        /// <summary>
        /// These OpenID Connect scopes let the later Userinfo call return the account's id, email,
        /// name and picture.
        /// </summary>
        private static readonly string[] Scopes = { "openid", "profile", "email" };

        public EnglishLogin()
        {
            InitializeComponent();
            this.TextError.Text = "";
        }

        public event EventHandler LoginSuccessful;
        public event EventHandler<LoginType> ToggleRegister;
        public event EventHandler<LoginType> ToggleAccountLogin;

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute makes the link open through the shell in the default browser rather
            // than being started as an executable.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri){ UseShellExecute=true});
            // Marking the event handled stops the hosting frame from also navigating to the link.
            e.Handled = true;
        }

        private void OnToggleRegister_Click(object sender, RoutedEventArgs e)
        {
            ToggleRegister?.Invoke(this, LoginType.Email);
        }

        private void ButtonEmailLogin_Click(object sender, RoutedEventArgs e)
        {
            this.ToggleAccountLogin?.Invoke(this, LoginType.Email);
        }

        private async void ButtonGoogleLogin_Click(object sender, RoutedEventArgs e)
        {
            // Clears the message left by any earlier attempt.
            this.TextError.Text = "";

            // Only an explicit false blocks sign-in; a null (indeterminate) IsChecked does not
            // equal false and passes.
            if (this.CheckBoxDeal.IsChecked == false)
            {
                this.TextError.Text = Lang.Text("Lang.AgreeUserAgreement");
                return;
            }

            Pages.Load.Loading.Show(this.LoadingFrame, Lang.Text("Lang.Logging"));

            // The sign-in stops with a Google-specific message before any browser opens when the
            // probe fails within the 5000 limit. The overlay has to be closed by hand on this
            // early return.
            if (!await ApiHelper.IsReachableAsync("https://www.google.com/", 5000))
            {
                TextError.Text = Lang.Text("Lang.GoogleAccessFailed");
                Pages.Load.Loading.Close(this.LoadingFrame);
                return;
            }

            // Any exception from the OAuth flow, the Userinfo call or the server post ends in the
            // generic authentication-failed message below.
            try
            {
                // 1. 弹出浏览器进行认证
                UserCredential credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    new ClientSecrets
                    {
                        ClientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com",
                        ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET"
                    },
                    Scopes,
                    "user",
                    CancellationToken.None
                );

                // 2. 使用 Google OAuth2 API 获取用户信息
                var oauth2Service = new Oauth2Service(new BaseClientService.Initializer
                {
                    HttpClientInitializer = credential,
                    ApplicationName = "RoadMateLauncher"
                });

                // This request is authorized by the credential's access token and returns the
                // signed-in account's email, id, name and picture URL.
                Userinfo userInfo = await oauth2Service.Userinfo.Get().ExecuteAsync();

                //登录到服务器
                string url = "api/dt_editor/login_google/";
                // The encryption field is an APIEncrypt value over the same four profile fields
                // plus a salt, sent along with them.
                LoginResponse? response = await ApiHelper.PostAsync<GoogleLoginRequest, LoginResponse>(url, new GoogleLoginRequest()
                {
                    email = userInfo.Email,
                    googleId = userInfo.Id,
                    nickname = userInfo.Name,
                    headUrl = userInfo.Picture,
                    encryption = ApiHelper.APIEncrypt(userInfo.Email, userInfo.Id, userInfo.Name, userInfo.Picture, "YOUR_API_SALT")
                });

                // A nonzero code counts as failure; msg is passed through Lang.Text like the other
                // message keys.
                if (response.code != 0)
                    TextError.Text = Lang.Text(response.msg);
                else
                {
                    // The login is stored before LoginSuccessful fires, so handlers already see
                    // the updated user.
                    DtGlobal.Instance.UpdateUserLogin(response);
                    LoginSuccessful?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
                TextError.Text = Lang.Text("Lang.AuthenticationFailed");
            }

            // Reached after both a successful and a caught failed sign-in, so the overlay closes
            // in either case.
            Pages.Load.Loading.Close(this.LoadingFrame);
        }

        private void ButtonMicrosoftLogin_Click(object sender, RoutedEventArgs e)
        {
            Growl.Warning(Lang.Text("Lang.NotYetOpen"));
        }
    }
}
