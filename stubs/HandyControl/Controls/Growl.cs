// Stand-in for the HandyControl library: short notices that close by themselves.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace HandyControl.Controls;

/// <summary>
/// Shows a small coloured notice near the top right corner of the main window (or of the screen)
/// that closes itself after about three seconds, or when clicked. Callable from any thread.
/// </summary>
public static class Growl
{
    private const double NoticeWidth = 280;
    private const double Gap = 8;
    private static readonly List<System.Windows.Window> OpenNotices = new();

    public static void Success(string text) => Show(text, Color.FromRgb(0x2D, 0xB8, 0x4D));

    public static void Error(string text) => Show(text, Color.FromRgb(0xDB, 0x33, 0x40));

    public static void Warning(string text) => Show(text, Color.FromRgb(0xE9, 0xAF, 0x20));

    private static void Show(string text, Color color) => UiThread.Post(() =>
    {
        var app = Application.Current;
        var main = app?.MainWindow is { IsVisible: true } w && w.WindowState != WindowState.Minimized ? w : null;
        Rect area = main != null && main.WindowState == WindowState.Normal
            ? new Rect(main.Left, main.Top, main.ActualWidth, main.ActualHeight)
            : SystemParameters.WorkArea;

        double top = area.Top + (main != null ? 40 : Gap);
        foreach (var open in OpenNotices)
            top += open.ActualHeight + Gap;

        var notice = new System.Windows.Window
        {
            WindowStyle = WindowStyle.None,
            AllowsTransparency = true,
            Background = Brushes.Transparent,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            ShowActivated = false,
            Topmost = true,
            WindowStartupLocation = WindowStartupLocation.Manual,
            Width = NoticeWidth,
            SizeToContent = SizeToContent.Height,
            Left = area.Right - NoticeWidth - 16,
            Top = top,
            Content = new Border
            {
                Background = new SolidColorBrush(color),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(12, 8, 12, 8),
                Child = new TextBlock { Text = text, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap },
            },
        };
        // A notice must never become the application's main window.
        if (app != null && ReferenceEquals(app.MainWindow, notice))
            app.MainWindow = null;
        if (main != null)
            notice.Owner = main;

        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        timer.Tick += (_, _) => notice.Close();
        notice.MouseLeftButtonUp += (_, _) => notice.Close();
        notice.Closed += (_, _) =>
        {
            timer.Stop();
            OpenNotices.Remove(notice);
        };

        OpenNotices.Add(notice);
        notice.Show();
        timer.Start();
    });
}
