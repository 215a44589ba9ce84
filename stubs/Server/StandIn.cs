// Stand-in for the launcher's API server.
// It stands for the vendor's API server (accounts, sign-in, news, demo scenes, tutorials, the editor
// package and the launcher's setup), which can't be had. The console stands for the SMS and e-mail
// gateway: a verification code is "delivered" by writing it to the console (and kept in Captchas).
// Accounts and tokens live in memory; everything else comes from the data folder next to the program.
// Payment.cs and WeChat.cs stand in for the payment server and WeChat sign-in on the same server.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;

namespace RMLauncher.Server;

public static class StandIn
{
    /// <summary>Account (phone number or e-mail) → the last verification code sent to it.</summary>
    public static ConcurrentDictionary<string, string> Captchas { get; } = new();

    private static readonly JsonDocumentOptions JsonRead = new() { CommentHandling = JsonCommentHandling.Skip };

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // Member names are written exactly as declared (lower-case for the API answers, PascalCase where the launcher uses it).
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();

        var data = Path.Combine(AppContext.BaseDirectory, "data");
        var settings = ReadJson(Path.Combine(data, "settings.json"))!;
        string launcherVersion = (string)settings["launcherVersion"]!;
        string editorVersion = (string)settings["editorVersion"]!;
        string exe = (string)settings["exe"]!;
        string setupFile = (string)settings["setupFile"]!;

        // The editor package and the demo scenes are zipped once, into a temp folder of this instance.
        var packages = Path.Combine(Path.GetTempPath(), "rmlauncher-standin-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(packages);
        app.Lifetime.ApplicationStopped.Register(() => { try { Directory.Delete(packages, true); } catch (IOException) { } });
        string editorZip = $"RoadMateEditor-{editorVersion}.zip";
        ZipFile.CreateFromDirectory(Path.Combine(data, "editor"), Path.Combine(packages, editorZip));
        foreach (var dir in Directory.GetDirectories(Path.Combine(data, "demos")))
            ZipFile.CreateFromDirectory(dir, Path.Combine(packages, Path.GetFileName(dir) + ".zip"));

        var accounts = new ConcurrentDictionary<string, Account>();

        // --- Start-up data ---------------------------------------------------------------------

        app.MapPost("api/dt_editor/permissions", () => Results.Json(ReadJson(Path.Combine(data, "permissions.json"))));

        app.MapGet("api/dt_launcher/exe", () => Results.Text(exe));

        app.MapGet("api/dt_launcher/setup", (HttpRequest req) =>
            Results.Json(new { code = 0, msg = "", version = launcherVersion, url = Base(req) + "files/" + setupFile }));

        // --- Accounts --------------------------------------------------------------------------

        app.MapPost("api/dt_editor/send_captcha", (Body? b) =>
        {
            b ??= new Body();
            if (!Signed(b.encryption, b.phone, b.machineId, "YOUR_CAPTCHA_SALT")) return Refuse("Lang.SignatureError");
            if (string.IsNullOrEmpty(b.phone)) return Refuse("Lang.AccountOrPasswordError");
            var code = RandomNumberGenerator.GetInt32(0, 10000).ToString("D4");
            Captchas[b.phone] = code;
            Console.WriteLine($"Code for {b.phone}: {code}");
            return Results.Json(new { code = 0, msg = "" });
        });

        app.MapPost("api/dt_editor/register", (Body? b) =>
        {
            b ??= new Body();
            if (!Signed(b.encryption, b.phone, b.password, "YOUR_REGISTER_SALT")) return Refuse("Lang.SignatureError");
            if (string.IsNullOrEmpty(b.phone) || string.IsNullOrEmpty(b.password)) return Refuse("Lang.AccountOrPasswordError");
            if (!UseCaptcha(b.phone, b.captcha)) return Refuse("Lang.VerificationCodeError");
            var account = new Account { Password = b.password };
            if (!accounts.TryAdd(b.phone, account)) return Refuse("Lang.AccountAlreadyExists");
            return SignIn(b.phone, account);
        });

        app.MapPost("api/dt_editor/login", (Body? b) =>
        {
            b ??= new Body();
            if (!Signed(b.encryption, b.phone, b.password, "YOUR_ACCOUNT_LOGIN_SALT")) return Refuse("Lang.SignatureError");
            if (string.IsNullOrEmpty(b.phone) || !accounts.TryGetValue(b.phone, out var account)
                || account.Password is null || !string.Equals(account.Password, b.password, StringComparison.OrdinalIgnoreCase))
                return Refuse("Lang.AccountOrPasswordError");
            return SignIn(b.phone, account);
        });

        app.MapPost("api/dt_editor/login_sms", (Body? b) =>
        {
            b ??= new Body();
            if (!Signed(b.encryption, b.phone, b.machineId, b.captcha, "YOUR_SMS_LOGIN_SALT")) return Refuse("Lang.SignatureError");
            if (string.IsNullOrEmpty(b.phone) || !UseCaptcha(b.phone, b.captcha)) return Refuse("Lang.VerificationCodeError");
            var account = accounts.GetOrAdd(b.phone, _ => new Account());
            if (!string.IsNullOrEmpty(b.wxId))
            {
                account.WxId = b.wxId;
                if (!string.IsNullOrEmpty(b.headUrl)) account.HeadUrl = b.headUrl;
            }
            return SignIn(b.phone, account);
        });

        app.MapPost("api/dt_editor/login_token", (Body? b) =>
        {
            b ??= new Body();
            if (!Signed(b.encryption, b.phone, b.token, "YOUR_API_SECRET")) return Refuse("Lang.SignatureError");
            if (string.IsNullOrEmpty(b.phone) || string.IsNullOrEmpty(b.token)
                || !accounts.TryGetValue(b.phone, out var account) || account.Token != b.token)
                return Refuse("Lang.LoginExpired");
            return Answer(b.phone, account); // the token stays the same
        });

        app.MapPost("api/dt_editor/login_wx", (Body? b) =>
        {
            b ??= new Body();
            if (!Signed(b.encryption, b.wxId, b.nickname, b.headUrl, "YOUR_WX_LOGIN_SALT")) return Refuse("Lang.SignatureError");
            var bound = string.IsNullOrEmpty(b.wxId) ? null : accounts.FirstOrDefault(a => a.Value.WxId == b.wxId).Key;
            if (bound is null) return Results.Json(new { code = 0, msg = "", phone = "", token = "" }); // the launcher asks for a phone to bind
            return SignIn(bound, accounts[bound]);
        });

        app.MapPost("api/dt_editor/login_google", (Body? b) =>
        {
            b ??= new Body();
            if (!Signed(b.encryption, b.email, b.googleId, b.nickname, b.headUrl, "YOUR_API_SALT")) return Refuse("Lang.SignatureError");
            if (string.IsNullOrEmpty(b.email)) return Refuse("Lang.AccountOrPasswordError");
            var account = accounts.GetOrAdd(b.email, _ => new Account { HeadUrl = b.headUrl ?? "" });
            return SignIn(b.email, account);
        });

        // --- Pages of the launcher -------------------------------------------------------------

        app.MapGet("api/dt_launcher/get_push_news", (HttpRequest req) =>
            Results.Json(Absolute(ReadJson(Path.Combine(data, "news.json")), Base(req))));

        app.MapGet("api/dt_launcher/get_demo_scenes", (HttpRequest req) =>
            Results.Json(Absolute(ReadJson(Path.Combine(data, "demos.json")), Base(req))));

        app.MapGet("api/dt_launcher/get_tutorial", (HttpRequest req) =>
            Results.Json(Absolute(ReadJson(Path.Combine(data, "tutorial.json")), Base(req))));

        app.MapGet("api/dt_launcher/changelog", () => Results.Json(new
        {
            version = editorVersion,
            html = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(data, "changelog.html"))),
        }));

        app.MapGet("api/dt_launcher/data", (HttpRequest req) => Results.Json(new
        {
            version = editorVersion,
            url = Base(req) + "packages/" + editorZip,
            size = new FileInfo(Path.Combine(packages, editorZip)).Length,
        }));

        // --- Files: pictures and the setup from data/files/, zips from the temp folder ----------

        var types = new FileExtensionContentTypeProvider();
        IResult Serve(string folder, string name)
        {
            var path = Path.Combine(folder, Path.GetFileName(name));
            if (!File.Exists(path)) return Results.NotFound();
            if (!types.TryGetContentType(path, out var type)) type = "application/octet-stream";
            return Results.File(path, type, enableRangeProcessing: true);
        }
        app.MapGet("files/{name}", (string name) => Serve(Path.Combine(data, "files"), name));
        app.MapGet("packages/{name}", (string name) => Serve(packages, name));

        Payment.Map(app);
        WeChat.Map(app);

        return app;

        IResult SignIn(string phone, Account account)
        {
            account.Token = Guid.NewGuid().ToString("N");
            return Answer(phone, account);
        }
    }

    /// <summary>This server's address, for links in its answers.</summary>
    internal static string Base(HttpRequest req) => $"{req.Scheme}://{req.Host}/";

    /// <summary>A plain HTML page of the stand-ins.</summary>
    internal static IResult Page(string body) =>
        Results.Content("<!DOCTYPE html><html><body>" + body + "</body></html>", "text/html; charset=utf-8");

    // A LoginResponse.
    private static IResult Answer(string phone, Account a) => Results.Json(new
    {
        code = 0,
        msg = "",
        token = a.Token,
        phone,
        permissions = a.Permissions,
        head_url = a.HeadUrl,
    });

    private static IResult Refuse(string langKey) => Results.Json(new { code = 1, msg = langKey });

    // The code is used up when it matches.
    private static bool UseCaptcha(string phone, string? captcha) =>
        !string.IsNullOrEmpty(captcha) && Captchas.TryRemove(new KeyValuePair<string, string>(phone, captcha));

    // The launcher's APIEncrypt: lower-case hex MD5 of the UTF-8 bytes of the concatenated values.
    private static bool Signed(string? encryption, params string?[] values) =>
        string.Equals(encryption, Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(string.Concat(values)))),
            StringComparison.OrdinalIgnoreCase);

    private static JsonNode? ReadJson(string path) => JsonNode.Parse(File.ReadAllText(path), documentOptions: JsonRead);

    // Relative Image/Download links in a data list become absolute links on this server.
    private static JsonNode? Absolute(JsonNode? list, string baseUrl)
    {
        foreach (var item in list!.AsArray())
            foreach (var key in new[] { "Image", "Download" })
                if (item?[key] is JsonValue v && v.TryGetValue(out string? s) && !s.Contains("://"))
                    item[key] = baseUrl + s;
        return list;
    }

    private sealed class Account
    {
        public string? Password { get; set; } // md5 hex as sent by the launcher; null for accounts made by SMS, WeChat or Google
        public string Token { get; set; } = "";
        public string? WxId { get; set; }
        public string Permissions { get; set; } = "0";
        public string HeadUrl { get; set; } = "";
    }

    // The JSON body of every account request (each route reads the members it needs; the rest are ignored).
    private sealed class Body
    {
        public string? phone { get; set; }
        public string? password { get; set; }
        public string? token { get; set; }
        public string? captcha { get; set; }
        public string? machineId { get; set; }
        public string? wxId { get; set; }
        public string? nickname { get; set; }
        public string? headUrl { get; set; }
        public string? email { get; set; }
        public string? googleId { get; set; }
        public string? os { get; set; }
        public string? cpu { get; set; }
        public string? gpu { get; set; }
        public string? version { get; set; }
        public string? encryption { get; set; }
    }
}
