/*
 * Runs the launcher's own request code against an in-process server built by StandIn.Build, one
 * request shape per job: start-up data, the update check, SMS, password, token, WeChat and Google
 * sign-in, the editor download and the home page lists. ServerFixture starts the server once for
 * the class and points Settings.Default.ServerUrl and WXApiUrl at it. The tests then share that
 * server's state, such as issued captchas and tokens, along with the global settings. Parallel
 * runs are turned off for the assembly because those settings are process-wide.
 */
using System.IO.Compression;
using Microsoft.AspNetCore.Builder;
using RMLauncher.Controller;
using RMLauncher.Pages.Home;
using RMLauncher.Pages.Login;
using RMLauncher.Pages.Navigation;
using RMLauncher.Properties;
using RMLauncher.Server;
using RMLauncher.Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RMLauncher.Tests;

/// <summary>
/// The stand-in server in this process on a free port, with the launcher's ServerUrl pointed at it.
/// </summary>
public sealed class ServerFixture : IAsyncLifetime
{
    /// <summary>
    /// Set in InitializeAsync before any test runs, hence the null-forgiving default.
    /// </summary>
    private WebApplication app = null!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the operating system pick a free port, so the real address is known only
        // from app.Urls after StartAsync.
        app = StandIn.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await app.StartAsync();
        // Both settings get the same base, so the WeChat endpoints and the launcher API are served
        // by this one app. The trailing slash lets relative paths such as api/... be appended.
        Settings.Default.ServerUrl = Settings.Default.WXApiUrl = app.Urls.First() + "/";
    }

    public async Task DisposeAsync() => await app.DisposeAsync();
}

/// <summary>
/// Each job's calls as the windows make them, against the stand-in server.
/// </summary>
public class ServerJobTests : IClassFixture<ServerFixture>
{
    private static async Task<string> SendCaptcha(string account, LoginType type = LoginType.Phone)
    {
        var machineId = ComputerInfo.GetMachineId();
        // The signature covers the account and then the machine id, followed by the salt.
        var response = await ApiHelper.PostAsync<CaptchaRequest, Response>("api/dt_editor/send_captcha/", new CaptchaRequest
        {
            phone = account, type = type, machineId = machineId,
            encryption = ApiHelper.APIEncrypt(account, machineId, "YOUR_CAPTCHA_SALT")
        });
        Assert.Equal(0, response.code);
        // The code that was sent is read straight from the server's Captchas table, keyed by
        // account.
        return StandIn.Captchas[account];
    }

    private static Task<LoginResponse> SmsLogin(string phone, string captcha, string? wxId = null)
    {
        var machineId = ComputerInfo.GetMachineId();
        // The signature covers phone, machine id and captcha in that order and leaves wxId out.
        return ApiHelper.PostAsync<SMSLoginRequest, LoginResponse>("api/dt_editor/login_sms/", new SMSLoginRequest
        {
            phone = phone, machineId = machineId, captcha = captcha, wxId = wxId,
            encryption = ApiHelper.APIEncrypt(phone, machineId, captcha, "YOUR_SMS_LOGIN_SALT")
        });
    }

    private static Task<LoginResponse> AccountLogin(string account, string password) =>
        ApiHelper.PostAsync<AccountLoginRequest, LoginResponse>("api/dt_editor/login/", new AccountLoginRequest
        {
            phone = account, password = password,
            encryption = ApiHelper.APIEncrypt(account, password, "YOUR_ACCOUNT_LOGIN_SALT")
        });

    [Fact]
    public async Task Start_up_loads_permission_names_and_the_editor_name()
    {
        // Init must report success before the permission name and editor executable are read from
        // DtGlobal.
        Assert.True(await DtGlobal.Instance.Init());
        Assert.Equal("Pro", DtGlobal.Instance.GetPermissionName("1"));
        Assert.Equal("RoadMateEditor.exe", DtGlobal.Instance.Exe);
    }

    [Fact]
    public async Task Launcher_update_check_answers_this_launcher_version()
    {
        var answer = await ApiHelper.GetAsync<CheckVersionResponse>("api/dt_launcher/setup?t=" + ApiHelper.Timestamp());
        // The answered version must equal the launcher assembly's own version.
        Assert.Equal(typeof(DtGlobal).Assembly.GetName().Version!.ToString(), answer!.version);
        Assert.False(string.IsNullOrEmpty(answer.url));
    }

    [Fact]
    public async Task Sms_sign_in_takes_only_the_code_sent()
    {
        var code = await SendCaptcha("13800000001");
        // This picks a wrong code that can never equal the one sent: 0000, or 1111 if 0000 was the
        // one sent.
        Assert.Equal("Lang.VerificationCodeError", (await SmsLogin("13800000001", code == "0000" ? "1111" : "0000")).msg);

        // The same phone then signs in with the real code and gets back its phone and a token.
        var response = await SmsLogin("13800000001", code);
        Assert.Equal(0, response.code);
        Assert.Equal("13800000001", response.phone);
        Assert.NotEmpty(response.token);
    }

    [Fact]
    public async Task A_registered_account_signs_in_with_its_password()
    {
        const string account = "user@example.com";
        var machineId = ComputerInfo.GetMachineId();
        var password  = ApiHelper.HashMd5("secret1");
        var captcha   = await SendCaptcha(account, LoginType.Email);
        var registered = await ApiHelper.PostAsync<RegisterAccountRequest, LoginResponse>("api/dt_editor/register/", new RegisterAccountRequest
        {
            phone = account, password = password, machineId = machineId, captcha = captcha,
            encryption = ApiHelper.APIEncrypt(account, password, "YOUR_REGISTER_SALT")
        });
        Assert.Equal(0, registered.code);

        Assert.Equal(account, (await AccountLogin(account, password)).phone);
        Assert.Equal("Lang.AccountOrPasswordError", (await AccountLogin(account, ApiHelper.HashMd5("secret2"))).msg);
    }

    [Fact]
    public async Task Saved_phone_and_token_sign_in_again_until_replaced()
    {
        // The first SMS sign-in issues the token that the auto sign-in below reuses.
        var first = await SmsLogin("13800000002", await SendCaptcha("13800000002"));

        // As MainWindow.AutoLogin builds it from the saved phone and token.
        Task<LoginResponse> AutoLogin(string token) => ApiHelper.PostAsync<AutoLoginRequest, LoginResponse>("api/dt_editor/login_token/", new AutoLoginRequest
        {
            phone = first.phone, token = token, encryption = ApiHelper.APIEncrypt(first.phone, token, "YOUR_API_SECRET")
        });

        Assert.Equal(0, (await AutoLogin(first.token)).code);
        // A second SMS sign-in for the same phone issues a new token, after which the first token
        // is answered with Lang.LoginExpired.
        await SmsLogin("13800000002", await SendCaptcha("13800000002"));
        Assert.Equal("Lang.LoginExpired", (await AutoLogin(first.token)).msg);
    }

    [Fact]
    public async Task WeChat_signs_in_once_bound_to_a_phone_and_Google_signs_in_by_email()
    {
        // The code that the QR page's button hands to wx.html, which passes it to the host object.
        using var page = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        // Redirects are not followed, so the Location header of connect/confirm can be read. For
        // the name Road, the code is its UTF-8 bytes in hex, 526F6164.
        var redirect = await page.GetAsync(Settings.Default.ServerUrl + "connect/confirm?state=s&name=Road&redirect_uri=" + Settings.Default.ServerUrl + "wx.html");
        var code = System.Web.HttpUtility.ParseQueryString(redirect.Headers.Location!.Query)["code"];

        var helper = new ScriptingHelper();
        WXResultUserInfo? user = null;
        helper.WXSuccessful += (sender, _) => user = sender as WXResultUserInfo;
        // The assertion shows SetCodeAndState ends by raising WXSuccessful with a WXResultUserInfo
        // sender whose nickname is the typed name. Its unionid is u plus 28 hex digits of the
        // code's SHA-256, so the same name always gives the same user.
        await helper.SetCodeAndState(code!, "s");
        Assert.Equal("Road", user!.nickname);

        // As JSHelper_WXSuccessful builds it.
        Task<LoginResponse> WXLogin() => ApiHelper.PostAsync<WXLoginRequest, LoginResponse>("api/dt_editor/login_wx/", new WXLoginRequest
        {
            wxId = user.unionid, nickname = user.nickname, headUrl = user.headimgurl,
            encryption = ApiHelper.APIEncrypt(user.unionid, user.nickname, user.headimgurl, "YOUR_WX_LOGIN_SALT")
        });

        // Signing in by WeChat alone succeeds but returns an empty phone while the unionid is tied
        // to no phone.
        var unbound = await WXLogin();
        Assert.Equal(0, unbound.code);
        Assert.Empty(unbound.phone);
        // Passing the unionid as wxId in an SMS sign-in ties it to that phone, so the next WeChat
        // sign-in returns 13800000003.
        Assert.Equal(0, (await SmsLogin("13800000003", await SendCaptcha("13800000003"), user.unionid)).code);
        Assert.Equal("13800000003", (await WXLogin()).phone);

        // Google sign-in needs no earlier binding here; the signature covers email, id, nickname
        // and the empty head URL, in that order.
        var google = await ApiHelper.PostAsync<GoogleLoginRequest, LoginResponse>("api/dt_editor/login_google/", new GoogleLoginRequest
        {
            email = "road@example.com", googleId = "g-1", nickname = "Road", headUrl = "",
            encryption = ApiHelper.APIEncrypt("road@example.com", "g-1", "Road", "", "YOUR_API_SALT")
        });
        Assert.NotEmpty(google.token);
    }

    [Fact]
    public async Task Editor_download_installs_the_package_and_repair_asks_for_it_again()
    {
        // Removing the version file first makes the test start from no installed package even if
        // an earlier run left one.
        if (File.Exists(Download.GetVersionFile())) File.Delete(Download.GetVersionFile());
        var download = new Download();
        Assert.True((await download.IsNeedShowChangelog()).isNeedShow);
        // Before the download an update is needed, and the second flag is false.
        Assert.Equal((true, false), await download.IsNeedUpdateData());

        var finished = false;
        // The progress callback asserts that each report has a positive total size; the second
        // callback records completion.
        await download.DownloadFile((downloaded, size, bytesPerSecond) => Assert.True(size > 0), () => finished = true);

        Assert.True(finished);
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(Download.GetVersionFile())!, "RoadMateEditor.exe")));
        // With the package installed and the version file present, no update is needed and the
        // changelog is no longer due.
        Assert.Equal((false, false), await download.IsNeedUpdateData());
        Assert.False((await download.IsNeedShowChangelog()).isNeedShow);

        // Without the version file, the check again reports that the package is needed.
        File.Delete(Download.GetVersionFile());
        Assert.True((await download.IsNeedUpdateData()).need);
    }

    [Fact]
    public async Task A_downloaded_demo_scene_is_found_with_its_data_folder()
    {
        // The first listed demo scene is downloaded into a fresh temp folder named after its
        // UniqueName.
        var item = (await ApiHelper.GetAsync<List<DemoSceneItemInfo>>("api/dt_launcher/get_demo_scenes?t=" + ApiHelper.Timestamp()))![0];
        var dir  = Path.Combine(Directory.CreateTempSubdirectory().FullName, item.UniqueName!);

        long percent = 0;
        // The division is on long integers, so read*100/total reaches 100 only when the last
        // report has read equal to total; for example, 512 of 1024 gives 50.
        Assert.True(await ApiHelper.DownloadFileAsync(item.Download!, dir + ".zip", (read, total, _, _) => percent = read * 100 / total));
        Assert.Equal(100, percent);
        ZipFile.ExtractToDirectory(dir + ".zip", dir);

        // The archive must hold exactly one scene file, and its data folder, named as the scene
        // without its extension, must come in the same zip.
        var scene = Assert.Single(ApiHelper.FindFilesWithExtension(dir, ".roadmate"));
        Assert.True(Directory.Exists(ApiHelper.GetRMDataPath(scene)));
    }

    [Fact]
    public async Task News_and_tutorials_parse_into_their_items()
    {
        var news = await ApiHelper.GetAsync<List<PushNewsItem>>("api/dt_launcher/get_push_news?t=" + ApiHelper.Timestamp());
        Assert.All(news!, item => Assert.False(string.IsNullOrEmpty(item.Image)));

        var tutorials = await ApiHelper.GetAsync<List<TutorialItem>>("api/dt_launcher/get_tutorial?t=" + ApiHelper.Timestamp());
        // The server's tutorial list has three entries, each with a URL.
        Assert.Equal(3, tutorials!.Count);
        Assert.All(tutorials, item => Assert.False(string.IsNullOrEmpty(item.Url)));
    }
}
