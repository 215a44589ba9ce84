// Stand-in for the HandyControl library: internal helpers that run work on the application's UI thread.
using System;
using System.Windows;

namespace HandyControl.Controls;

internal static class UiThread
{
    /// <summary>Runs <paramref name="action"/> on the UI thread and waits for its result.</summary>
    public static T Invoke<T>(Func<T> action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
            return action();
        return dispatcher.Invoke(action);
    }

    /// <summary>Runs <paramref name="action"/> on the UI thread; from another thread it is queued, not awaited.</summary>
    public static void Post(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
            action();
        else if (!dispatcher.HasShutdownStarted)
            dispatcher.BeginInvoke(action);
    }

    /// <summary>The application's active window, else its main window if it is shown. Call on the UI thread.</summary>
    public static System.Windows.Window? ActiveWindow()
    {
        var app = Application.Current;
        if (app == null)
            return null;
        foreach (System.Windows.Window window in app.Windows)
        {
            if (window.IsActive)
                return window;
        }
        return app.MainWindow is { IsVisible: true } main ? main : null;
    }
}
