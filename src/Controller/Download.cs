using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using RMLauncher.Properties;
using RMLauncher.Tools;

namespace RMLauncher.Controller;

/// <summary>
/// Keeps the editor's folder beside the launcher at the version the server offers.
/// </summary>
public class Download
{
    private static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Resources.FolderName);

    private DataInfo? data;

    private class DataInfo
    {
        public string version { get; set; } = "";
        public string url { get; set; } = "";
        public long size { get; set; }
    }

    private class ChangelogInfo
    {
        public string version { get; set; } = "";
        public string html { get; set; } = "";
    }

    /// <summary>
    /// Records the installed version; the editor counts as installed while it exists.
    /// </summary>
    public static string GetVersionFile() => Path.Combine(Folder, "version.txt");

    private static string? InstalledVersion() => File.Exists(GetVersionFile()) ? File.ReadAllText(GetVersionFile()).Trim() : null;

    public async Task<(bool need, bool error)> IsNeedUpdateData()
    {
        data = await ApiHelper.GetAsync<DataInfo>("api/dt_launcher/data?t=" + ApiHelper.Timestamp());
        if (data == null) return (false, true);

        return (InstalledVersion() != data.version, false);
    }

    public async Task<(bool isNeedShow, string html)> IsNeedShowChangelog()
    {
        var changelog = await ApiHelper.GetAsync<ChangelogInfo>("api/dt_launcher/changelog?t=" + ApiHelper.Timestamp());
        if (changelog == null || changelog.version == InstalledVersion()) return (false, "");

        return (true, changelog.html);
    }

    /// <summary>
    /// Downloads the package that IsNeedUpdateData found, tried again until it arrives, extracts it
    /// over the editor's folder and records its version. Progress is (downloaded, size, bytesPerSecond).
    /// </summary>
    public async Task DownloadFile(Action<long, long, long> progress, Action finished)
    {
        var zip = Folder + ".zip";
        while (!await ApiHelper.DownloadFileAsync(data!.url, zip, (read, total, sinceLastReport, bytesPerSecond) => progress(read, data.size, bytesPerSecond)))
            await Task.Delay(1000);

        try
        {
            await Task.Run(() =>
            {
                ZipFile.ExtractToDirectory(zip, Folder, true);
                File.WriteAllText(GetVersionFile(), data.version);
                File.Delete(zip);
            });
        }
        catch (Exception e)
        {
            ApiHelper.LogException(e);
        }

        finished();
    }
}
