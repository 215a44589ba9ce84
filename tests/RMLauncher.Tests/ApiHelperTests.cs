/*
 * Checks ApiHelper's offline helpers and LoginType.CheckAccount without any server: failed
 * requests, MD5 signatures, size text, scene data folders and account format. Each test stands
 * alone, and the copy test works in a fresh temp folder.
 */
using RMLauncher.Pages.Login;
using RMLauncher.Tools;
using Xunit;

namespace RMLauncher.Tests;

public class ApiHelperTests
{
    [Fact]
    public async Task Unreachable_server_gives_null_on_get_and_a_refusal_with_a_lang_key_on_post()
    {
        // Port 1 on loopback is expected to have no listener, so both calls fail to connect.
        const string closed = "http://127.0.0.1:1/api/dt_editor/login/";
        Assert.Null(await ApiHelper.GetAsync<CheckVersionResponse>(closed));

        var refusal = await ApiHelper.PostAsync<AccountLoginRequest, LoginResponse>(closed, new AccountLoginRequest());
        // A failed post still returns an object rather than null, with a nonzero code and a
        // language key the UI can look up.
        Assert.NotEqual(0, refusal.code);
        Assert.Equal("Lang.NetworkAnomaly", refusal.msg);
    }

    [Fact]
    public void Signature_is_the_md5_of_the_values_joined_in_either_call_form()
    {
        Assert.Equal("e10adc3949ba59abbe56e057f20f883e", ApiHelper.HashMd5("123456"));
        // APIEncrypt joins its arguments with no separator before hashing, so 13800000000, pw and
        // SALT are hashed as 13800000000pwSALT.
        Assert.Equal(ApiHelper.HashMd5("13800000000pwSALT"), ApiHelper.APIEncrypt("13800000000", "pw", "SALT"));
        Assert.Equal(ApiHelper.APIEncrypt("13800000000", "pw", "SALT"), ApiHelper.APIEncrypt(new[] { "13800000000", "pw", "SALT" }));
    }

    [Theory]
    [InlineData(512, "512 B")]
    [InlineData(1536, "1.5 KB")]
    [InlineData(3355443, "3.2 MB")]
    [InlineData(1181116006, "1.1 GB")]
    public void File_sizes_take_the_largest_unit_below_them(long bytes, string text)
    {
        // The cases show division in steps of 1024 with one-decimal rounding: 3355443 / 1048576 is
        // 3.1999998 and shows as 3.2 MB, and 1181116006 / 1073741824 is 1.0999999996 and shows as
        // 1.1 GB.
        Assert.Equal(text, ApiHelper.FormatFileSize(bytes));
    }

    [Fact]
    public void A_scene_copy_takes_its_data_folder_along()
    {
        var dir  = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(dir, "Road.roadmate");
        File.WriteAllText(file, "scene");
        // The data folder is the scene file's path without its .roadmate extension, here dir/Road.
        var data = ApiHelper.GetRMDataPath(file);
        Assert.Equal(Path.Combine(dir, "Road"), data);
        Directory.CreateDirectory(Path.Combine(data, "Maps"));
        File.WriteAllText(Path.Combine(data, "Maps", "map.txt"), "map");

        // As a recent project is copied: the data folder goes under the new name beside the file.
        var copy = ApiHelper.GetRMDataPath(dir, "Road_Copy");
        ApiHelper.CopyDirectory(data, copy);

        // The two-argument form, given the folder and the new name, gives the same path that the
        // one-argument form gives for Road_Copy.roadmate, so the copied scene finds its data.
        Assert.Equal(copy, ApiHelper.GetRMDataPath(Path.Combine(dir, "Road_Copy.roadmate")));
        Assert.Equal("map", File.ReadAllText(Path.Combine(copy, "Maps", "map.txt")));
    }

    [Theory]
    [InlineData(LoginType.Phone, "13800000000", null)]
    [InlineData(LoginType.Phone, "1380000000", "Lang.PleaseEnterValidPhoneNumber")]
    [InlineData(LoginType.Phone, "1380000000x", "Lang.PleaseEnterValidPhoneNumber")]
    [InlineData(LoginType.Email, "user@example.com", null)]
    [InlineData(LoginType.Email, "user.example.com", "Lang.PleaseEnterValidEmail")]
    public void An_account_must_have_the_form_of_its_type(LoginType type, string account, string? error)
    {
        // CheckAccount returns null for a valid account and a language key otherwise; the 10-digit
        // phone and the phone ending in a letter both fail, and an email without @ fails.
        Assert.Equal(error, type.CheckAccount(account));
    }
}
