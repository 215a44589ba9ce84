/*
 * Body of the token login request: callers set phone, token and encryption, while machine ID, OS,
 * CPU, GPU and launcher version are filled in when the object is created.
 */
using RMLauncher.Tools;

namespace RMLauncher;

public class AutoLoginRequest
{
    public string phone { get; set; }
    public string token { get; set; }
    public string encryption { get; set; }
    public string machineId { get; set; } = ComputerInfo.GetMachineId();
    public string os { get; set; } = ComputerInfo.GetOperatingSystem();
    public string cpu { get; set; } = ComputerInfo.GetCpuModel();
    public string gpu { get; set; } = ComputerInfo.GetGpuModel();
    public string version { get; set; } = DtGlobal.Instance.Version;
}
