// Stand-in for the HandyControl library: the window base class of the app's windows.
namespace HandyControl.Controls;

/// <summary>A plain WPF window.</summary>
public class Window : System.Windows.Window
{
}
