/*
 * Holds process-wide state in a lazily created singleton: the login session, the machine ID set at
 * startup, the permission names and the editor executable name from the server. UpdateUserLogin
 * copies a login reply and saves phone and token under HKCU, where MainWindow.AutoLogin reads them
 * back. Init fills the permission table and Exe.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;
using RMLauncher.Tools;

namespace RMLauncher;

public sealed class DtGlobal
{
    /// <summary>
    /// Lazy&lt;T&gt; with its default mode creates the instance once even under concurrent first
    /// access.
    /// </summary>
    private static readonly Lazy<DtGlobal> lazy = new(() => new DtGlobal());

    public static DtGlobal Instance => lazy.Value;
    public string Token { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Permissions { get; set; } = "";
    public string HeadUrl { get; set; } = "";
    public string Version { get; set; } = "RMLauncher " + Assembly.GetExecutingAssembly().GetName().Version;
    public string Exe { get; set; } = "RoadMateEditor.exe";
    public string MachineID { get; set; } = "";
    public Dictionary<string, string> PermissionDict = new();

    private DtGlobal()
    {
    }

    public void UpdateUserLogin(LoginResponse loginResponse)
    {
        Token       = loginResponse.token;
        Phone       = loginResponse.phone;
        Permissions = loginResponse.permissions;
        HeadUrl     = loginResponse.head_url;

        // These two registry values are the only input of the later automatic login.
        var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\UE\RoadMateEditor\Login");
        if (key != null)
        {
            key.SetValue("phone", loginResponse.phone);
            key.SetValue("token", loginResponse.token);
            key.Close();
        }
    }

    public async Task<bool> Init()
    {
        //获取字典表
        var permissionResponses = await ApiHelper.PostAsync<List<PermissionResponse>>("api/dt_editor/permissions");
        if (permissionResponses != null)
            foreach (var permissionResponse in permissionResponses)
                PermissionDict.Add(permissionResponse.dictValue, permissionResponse.dictLabel);

        Exe = await ApiHelper.GetAsync("api/dt_launcher/exe?t=" + ApiHelper.Timestamp());

        // True only when the permission list arrived and the server returned a non-empty
        // executable name.
        return permissionResponses != null && !string.IsNullOrEmpty(Exe);
    }

    public string GetPermissionName(string permission)
    {
        if (PermissionDict.ContainsKey(permission)) return PermissionDict[permission];

        // Any code missing from the table is shown as "Free".
        return "Free";
    }

    #region 權限请求类

    public class PermissionResponse : Response
    {
        public string? dictValue { get; set; }
        public string? dictLabel { get; set; }
        public string? cssClass { get; set; }
    }

    #endregion
}
