/*
 * Switches the UI language between Chinese and English and looks up localized resources. The
 * language is stored in the user settings as an int. DefaultLanguage chooses it at start, falling
 * back to the installed UI culture, and SetLanguage swaps the language resource dictionary and
 * saves the choice. Lookups either read a string once or bind a property dynamically, so bound
 * text follows a later swap.
 */
using RMLauncher.Properties;
using RMLauncher.Tools;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RMLauncher.Langs
{
    public static class Lang
    {
        public static void DefaultLanguage()
        {
            // Only an exact Chinese or English value counts as a saved choice; any other value
            // falls through to the system culture check.
            if (Settings.Default.Language == (int)Languages.Chinese
                || Settings.Default.Language == (int)Languages.English
                )
            {
                SetLanguage(GetLanguage());
                return;
            }

            var systemLang = CultureInfo.InstalledUICulture.Name;
            // For example, zh-CN or zh-TW gives Chinese, while en-US or de-DE gives English.
            if (systemLang.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {
                Settings.Default.Language = (int)Languages.Chinese;
            }
            else
            {
                Settings.Default.Language = (int)Languages.English;
            }

            SetLanguage(Settings.Default.Language == (int)Languages.Chinese ? Languages.Chinese : Languages.English);
        }

        public static void SetLanguage(Languages lang)
        {
            if (lang == Languages.English)
            {
                ChangeLanguage("pack://application:,,,/Langs/English.xaml");
                Settings.Default.Language = (int)Languages.English;
                Settings.Default.Save();
            }
            else
            {
                ChangeLanguage("pack://application:,,,/Langs/Chinese.xaml");
                Settings.Default.Language = (int)Languages.Chinese;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Any stored value other than English, including an unknown one, reads as Chinese.
        /// </summary>
        public static Languages GetLanguage()
        {
            if (Settings.Default.Language == (int)Languages.English)
            {
                return Languages.English;
            }
            else
            {
                return Languages.Chinese;
            }
        }

        public static void ChangeLanguage(string language)
        {
            try
            {
                foreach (ResourceDictionary res in Application.Current.Resources.MergedDictionaries)
                {
                    // The merged dictionary holding this marker key is the language dictionary.
                    // Only the first match gets its Source replaced, and if none matches nothing
                    // changes.
                    if (res.Source != null && res.Count > 0 && res.Contains("A29C8DF2-DB9D-4A49-95D1-8F6A7B345765"))
                    {
                        res.Source = new Uri(language);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                ApiHelper.LogException(e);
            }
        }

        /// <summary>
        /// Falls back to the key itself when the resource is missing (FindResource throws and the
        /// exception is logged), is not a string, or is empty.
        /// </summary>
        public static string Text(string key)
        {
            string value = key;
            try
            {
                value = Application.Current.FindResource(key) as string;
                if (string.IsNullOrEmpty(value))
                {
                    value = key;
                }
            }
            catch (Exception e)
            {
                ApiHelper.LogException(e);
            }
            return value;
        }

        /// <summary>
        /// With an existing key the property tracks the resource dynamically; otherwise the key
        /// text itself is set as a fixed value.
        /// </summary>
        public static void SetResourceLang(FrameworkElement element, DependencyProperty dp, string resourceKey)
        {
            if (Application.Current.TryFindResource(resourceKey) != null)
            {
                element.SetResourceReference(dp, resourceKey);
            }
            else
            {
                element.SetValue(dp, resourceKey);
            }
        }

        public static TextBlock TextBlock(string key)
        {
            var tb = new TextBlock();
            // A dynamic reference, so the text changes when ChangeLanguage swaps the dictionary.
            tb.SetResourceReference(System.Windows.Controls.TextBlock.TextProperty, key);
            return tb;
        }

        /// <summary>
        /// Unlike Text, a missing key is not caught here; FindResource throws to the caller.
        /// </summary>
        public static object Object(string key)
        {
            return Application.Current.FindResource(key);
        }
    }
}
