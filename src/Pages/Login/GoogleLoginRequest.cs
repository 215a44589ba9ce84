/*
 * Body posted to the Google login endpoint. The caller sets the Google profile fields and their
 * encryption value, while the machine, OS, CPU, GPU and version details fill themselves in at
 * construction.
 */
using RMLauncher.Tools;

namespace RMLauncher.Pages.Login
{
    public class GoogleLoginRequest
    {
        public string machineId { get; set; } = ComputerInfo.GetMachineId();
        public string os { get; set; } = ComputerInfo.GetOperatingSystem();
        public string cpu { get; set; } = ComputerInfo.GetCpuModel();
        public string gpu { get; set; } = ComputerInfo.GetGpuModel();
        public string version { get; set; } = DtGlobal.Instance.Version;

        public string? email { get; set; }
        public string? googleId { get; set; }
        public string? nickname { get; set; }
        public string? headUrl { get; set; }
        public string? encryption { get; set; }
    }
}
