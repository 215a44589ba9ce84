// Stand-in for the HandyControl library: a borderless dialog window shown over the main window.
using System;
using System.Windows;

namespace HandyControl.Controls;

/// <summary>
/// A borderless window, centred on the application's main window, whose content is a new view
/// created by <see cref="Show{T}"/>. It is shown non-modally so callers can chain
/// <c>Initialize</c> and await <c>GetResultAsync</c> (HandyControl.Tools.Extension).
/// </summary>
public class Dialog : System.Windows.Window
{
    private Dialog()
    {
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.WidthAndHeight;
        ShowInTaskbar = false;
        BorderBrush = System.Windows.Media.Brushes.Gray;
        BorderThickness = new Thickness(1);
    }

    /// <summary>True once the window has closed.</summary>
    internal bool IsClosed { get; private set; }

    /// <summary>Shows a new <typeparamref name="T"/> in a dialog over the main window. <paramref name="token"/> is unused.</summary>
    public static Dialog Show<T>(string token = "") where T : new()
    {
        var dialog = new Dialog { Content = new T() };
        var owner = Application.Current?.MainWindow;
        if (owner is { IsVisible: true } && !ReferenceEquals(owner, dialog))
        {
            dialog.Owner = owner;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        dialog.Show();
        return dialog;
    }

    protected override void OnClosed(EventArgs e)
    {
        IsClosed = true;
        base.OnClosed(e);
    }
}
