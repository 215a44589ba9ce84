namespace RMLauncher.Properties;


[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
{

    private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

    public static Settings Default
    {
        get
        {
            return defaultInstance;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("-1")]
    public int Language
    {
        get
        {
            return ((int)(this["Language"]));
        }
        set
        {
            this["Language"] = value;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("https://www.launcher-site.example/")]
    public string ServerUrl
    {
        get
        {
            return ((string)(this["ServerUrl"]));
        }
        set
        {
            this["ServerUrl"] = value;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("https://payment.vendor.example/")]
    public string PaymentUrl
    {
        get
        {
            return ((string)(this["PaymentUrl"]));
        }
        set
        {
            this["PaymentUrl"] = value;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("https://open.weixin.qq.com/")]
    public string WXOpenUrl
    {
        get
        {
            return ((string)(this["WXOpenUrl"]));
        }
        set
        {
            this["WXOpenUrl"] = value;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("https://api.weixin.qq.com/")]
    public string WXApiUrl
    {
        get
        {
            return ((string)(this["WXApiUrl"]));
        }
        set
        {
            this["WXApiUrl"] = value;
        }
    }
}
