/*
 * Runs the startup checks before any window appears. It checks system compatibility, derives a
 * machine ID, prepares the log file, passes a -DtOpenFile argument to ApiHelper.RoadMathProcess,
 * and keeps a single launcher running. The machine ID is read from a fixed HKCR CLSID key, created
 * there if absent, and then replaced by the uppercase result of ApiHelper.HashMd5. When a step
 * lacks rights, the executable is relaunched through ApiHelper.AdminStart and this process shuts
 * down. The named mutex taken here is released in OnExit, and three exception hooks send unhandled
 * errors to ApiHelper.LogException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using RMLauncher.Controller;
using RMLauncher.Langs;
using RMLauncher.Tools;
using Application = System.Windows.Application;
using MessageBox = HandyControl.Controls.MessageBox;

namespace RMLauncher;

/// <summary>
///     App.xaml 的交互逻辑
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Name of the system-wide mutex that marks a running launcher; a later process that finds it
    /// already created activates the first one and exits.
    /// </summary>
    private const string MutexName = "{9F0E66F9-A0AB-4809-97CC-3230854472BD}";
    private static Mutex? mutex;
    private const  int   SW_RESTORE = 9;

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll", EntryPoint = "IsIconic")]
    private static extern bool IsIconic(IntPtr hWnd);

    protected override void OnStartup(StartupEventArgs e)
    {
        // 设置语言
        Lang.DefaultLanguage();

        // 检查系统兼容性
        var sysCompatibility = ApiHelper.CheckSystemCompatibility();
        // Item1 is the pass flag and Item2 the message shown before shutting down.
        if (!sysCompatibility.Item1)
        {
            MessageBox.Error(sysCompatibility.Item2);
            Shutdown();
            return;
        }

        ComputerInfo.IsUniqueGPU();

        // 使用注册表 CLSID 项中保存的值作为机器唯一标识
        using var hkcr = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);
        // The 64-bit view is opened explicitly, so the same key is read and written whatever the
        // process bitness.
        using var subKey = hkcr.OpenSubKey("CLSID\\{68D0F8CC-D567-4F34-901C-63120BABA504}");
        DtGlobal.Instance.MachineID = subKey?.GetValue("")?.ToString() ?? "";
        // When no value is stored, a new GUID is written so later starts read the same ID;
        // creating a key under HKCR can fail for an ordinary user, which triggers the elevated
        // restart.
        if (string.IsNullOrWhiteSpace(DtGlobal.Instance.MachineID))
            try
            {
                using var subKeyNew = hkcr.CreateSubKey("CLSID\\{68D0F8CC-D567-4F34-901C-63120BABA504}");

                DtGlobal.Instance.MachineID = Guid.NewGuid().ToString();
                subKeyNew.SetValue("", DtGlobal.Instance.MachineID);
            }
            catch (UnauthorizedAccessException)
            {
                ApiHelper.AdminStart(Process.GetCurrentProcess().MainModule!.FileName, "");
                Shutdown();
                return;
            }

        if (!string.IsNullOrWhiteSpace(DtGlobal.Instance.MachineID))
            //不展示明文机器码
            DtGlobal.Instance.MachineID = ApiHelper.HashMd5(DtGlobal.Instance.MachineID).ToUpper();

        if (string.IsNullOrWhiteSpace(DtGlobal.Instance.MachineID))
        {
            MessageBox.Error("程序初始化数据失败！请使用管理员启动。\nFailed to initialize program data! Please run as administrator.");
            Shutdown();
            return;
        }

        // 初始化日志文件
        try
        {
            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RMLauncher.log");
            // 50 * 1024 * 1024 = 52,428,800 bytes; a log larger than that is emptied at startup
            // before the start line is appended.
            var maxSize  = 50 * 1024 * 1024;
            if (File.Exists(filePath) && new FileInfo(filePath).Length > maxSize) File.WriteAllText(filePath, string.Empty);
            File.AppendAllText(filePath, $"{DateTime.Now}: 启动程序\n");
        }
        catch (UnauthorizedAccessException)
        {
            // 无权限写入文件，使用管理员权限重启
            ApiHelper.AdminStart(Process.GetCurrentProcess().MainModule!.FileName, "");
            Shutdown();
            return;
        }

        // Example: -DtOpenFile="D:\maps\a.roadmate" is split on the first '=' only, so an '='
        // inside the path survives, and trimming quotes leaves D:\maps\a.roadmate.
        var arg = e.Args.FirstOrDefault(arg => arg.StartsWith("-DtOpenFile="));
        var filename = arg?.Split(new[] {'='}, 2).LastOrDefault()
                            ?.Trim('"');
        // Forwarding happens only when both files exist and RoadMathProcess returns true; this
        // check comes before the mutex, so opening a file works even while another launcher runs.
        if (filename is {Length: > 0} && File.Exists(filename) && File.Exists(Download.GetVersionFile()) && ApiHelper.RoadMathProcess($"-DtOpenFile=\"{filename}\" "))
        {
            Shutdown();
            return;
        }

        mutex = new Mutex(true, MutexName, out var isNewInstance);
        if (!isNewInstance)
        {
            // This process did not gain ownership of the existing mutex, so the field is cleared
            // to keep OnExit from calling ReleaseMutex, which throws for a non-owner.
            mutex = null;
            ActivatePreviousWindow();
            Shutdown();
            return;
        }

        base.OnStartup(e);
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        DispatcherUnhandledException += App_DispatcherUnhandledException;
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // The field is null on every path that exited early or found another instance, so only the
        // owning process releases it.
        mutex?.ReleaseMutex();
        base.OnExit(e);
    }

    private void ActivatePreviousWindow()
    {
        // 检查所有名为 RMLauncher 的进程
        foreach (var process in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
            if (process.Id != Process.GetCurrentProcess().Id)
            {
                var handle = process.MainWindowHandle;
                // A matching process without a main window ends the search and nothing is
                // activated.
                if (handle == IntPtr.Zero) break;

                // 如果窗口已最小化，恢复窗口
                if (IsIconic(handle)) ShowWindow(handle, SW_RESTORE);

                // 激活窗口
                SetForegroundWindow(handle);
                return;
            }
    }

    private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        LogException(e.Exception);
        e.SetObserved();
    }

    private void CurrentDomain_UnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject may not be an Exception, in which case null is logged.
        LogException(e.ExceptionObject as Exception);
    }

    private void App_DispatcherUnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs e)
    {
        LogException(e.Exception);
        e.Handled = true; // 如果需要在异常发生后继续运行程序，请设为 true
    }

    private void LogException(Exception? ex)
    {
        ApiHelper.LogException(ex);
    }
}
