/*
 * Carries the phone, password and encryption fields of an account login. Each new instance fills
 * in the machine id, OS, CPU, GPU and launcher version itself when it is constructed.
 */
using RMLauncher.Tools;

namespace RMLauncher.Pages.Login
{
    public class AccountLoginRequest
    {
        public string? phone { get; set; }
        public string? password { get; set; }
        public string? encryption { get; set; }

        /// <summary>
        /// These initializers run on every construction, so callers only set phone, password and
        /// encryption.
        /// </summary>
        public string machineId { get; set; } = ComputerInfo.GetMachineId();
        public string os { get; set; } = ComputerInfo.GetOperatingSystem();
        public string cpu { get; set; } = ComputerInfo.GetCpuModel();
        public string gpu { get; set; } = ComputerInfo.GetGpuModel();
        public string version { get; set; } = DtGlobal.Instance.Version;
    }
}
