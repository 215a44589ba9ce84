// Stand-in for WeChat sign-in (the QR page, the access token and the user info) that WXLogin reaches
// through the settings WXOpenUrl and WXApiUrl, and for the launcher site's wx.html that the sign-in
// redirects to. A WeChat user is a name typed on the QR page: one name always gives one user.
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace RMLauncher.Server;

internal static class WeChat
{
    public static void Map(WebApplication app)
    {
        // The QR code's page: the name typed goes to connect/confirm, which redirects with its code.
        app.MapGet("connect/qrconnect", (string redirect_uri, string state) => StandIn.Page(
            "<p>Stand-in for the WeChat QR code: type a WeChat name.</p><form action=\"confirm\">" +
            $"<input type=\"hidden\" name=\"redirect_uri\" value=\"{WebUtility.HtmlEncode(redirect_uri)}\">" +
            $"<input type=\"hidden\" name=\"state\" value=\"{WebUtility.HtmlEncode(state)}\">" +
            "<input name=\"name\" required><button type=\"submit\">Sign in</button></form>"));

        app.MapGet("connect/confirm", (string redirect_uri, string state, string name) => Results.Redirect(
            $"{redirect_uri}?code={Convert.ToHexString(Encoding.UTF8.GetBytes(name))}&state={Uri.EscapeDataString(state)}"));

        // The code is the name in hex; the token carries it, and the ids are hashes of it.
        app.MapGet("sns/oauth2/access_token", (string code) => Name(code) is null ? Results.BadRequest() : Results.Json(new
        {
            access_token = "at" + code,
            expires_in = "7200",
            refresh_token = "rt" + code,
            openid = Id("o", code),
            scope = "snsapi_login",
            unionid = Id("u", code),
        }));

        app.MapGet("sns/userinfo", (HttpRequest req, string access_token, string openid) =>
        {
            var code = access_token.StartsWith("at") ? access_token[2..] : "";
            var name = Name(code);
            if (name is null || openid != Id("o", code)) return Results.BadRequest();
            return Results.Json(new
            {
                nickname = name,
                sex = "0",
                province = "",
                city = "",
                country = "",
                headimgurl = StandIn.Base(req) + "files/placeholder.png",
                unionid = Id("u", code),
            });
        });

        // The launcher site's page that the sign-in redirects to: it hands code and state to WXLogin's host object.
        app.MapGet("wx.html", () => StandIn.Page(
            "<script>const q = new URLSearchParams(location.search);" +
            "chrome.webview.hostObjects.JSHelper.SetCodeAndState(q.get('code'), q.get('state'));</script>"));
    }

    private static string? Name(string code)
    {
        try { return code.Length > 0 ? Encoding.UTF8.GetString(Convert.FromHexString(code)) : null; }
        catch (FormatException) { return null; }
    }

    private static string Id(string prefix, string code) => prefix + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(code)))[..28];
}
