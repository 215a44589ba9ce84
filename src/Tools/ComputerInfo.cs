using System;
using System.Management;

namespace RMLauncher.Tools;

/// <summary>
/// Machine facts sent with each sign-in. Names come from WMI and are empty where WMI can't answer.
/// </summary>
public static class ComputerInfo
{
    public static string GetMachineId() => DtGlobal.Instance.MachineID;

    public static string GetOperatingSystem() => Query("Win32_OperatingSystem", "Caption");

    public static string GetCpuModel() => Query("Win32_Processor", "Name");

    public static string GetGpuModel() => Query("Win32_VideoController", "Name");

    public static bool IsUniqueGPU()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_VideoController");
            return searcher.Get().Count == 1;
        }
        catch (Exception e)
        {
            ApiHelper.LogException(e);
            return false;
        }
    }

    private static string Query(string table, string property)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {table}");
            foreach (var item in searcher.Get())
                return item[property]?.ToString()?.Trim() ?? "";
        }
        catch (Exception)
        {
            // No WMI here: the name stays empty.
        }

        return "";
    }
}
