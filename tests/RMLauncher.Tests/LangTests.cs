/*
 * Guards the translation dictionaries by collecting every Lang.* key that the source and server
 * code refer to. It then checks that the Chinese dictionary defines all of them plus the marker
 * key, and that the English dictionary has exactly the same key set. The repository root is found
 * by walking up from the test binaries.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace RMLauncher.Tests;

public class LangTests
{
    private const string Marker = "A29C8DF2-DB9D-4A49-95D1-8F6A7B345765";

    private static string Root()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "RMLauncher.sln"))) dir = dir.Parent!;
        return dir.FullName;
    }

    private static HashSet<string> Keys(string file)
    {
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        // Each top-level element's x:Key, read in the XAML 2006 namespace, is one key.
        return XDocument.Load(file).Root!.Elements().Select(e => (string)e.Attribute(x + "Key")!).ToHashSet();
    }

    [Fact]
    public void Both_dictionaries_hold_the_marker_and_every_key_in_use()
    {
        var root = Root();
        var used = new[] { "src", Path.Combine("stubs", "Server") }
                   .SelectMany(d => Directory.EnumerateFiles(Path.Combine(root, d), "*.*", SearchOption.AllDirectories))
                   .Where(f => f.EndsWith(".cs") || f.EndsWith(".xaml"))
                   .Where(f => !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}") && !f.Contains($"{Path.DirectorySeparatorChar}Langs{Path.DirectorySeparatorChar}"))
                   .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"(?<=""|DynamicResource )Lang\.[\w.]+").Select(m => m.Value))
                   .ToHashSet();
        Assert.Contains("Lang.NetworkAnomaly", used);

        var chinese = Keys(Path.Combine(root, "src", "Langs", "Chinese.xaml"));
        var english = Keys(Path.Combine(root, "src", "Langs", "English.xaml"));
        Assert.Contains(Marker, chinese);
        Assert.Empty(used.Except(chinese));
        // Comparing the sorted sequences requires both dictionaries to hold the same keys, which
        // carries the marker and every used key over to English.
        Assert.Equal(chinese.OrderBy(k => k), english.OrderBy(k => k));
    }
}
