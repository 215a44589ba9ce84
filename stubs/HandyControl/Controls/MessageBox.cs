// Stand-in for the HandyControl library: modal error and warning message boxes.
using System.Windows;

namespace HandyControl.Controls;

/// <summary>Modal message boxes owned by the application's active window; callable from any thread.</summary>
public static class MessageBox
{
    public static MessageBoxResult Error(string text) => Show(text, "Error", MessageBoxImage.Error);

    public static MessageBoxResult Warning(string text) => Show(text, "Warning", MessageBoxImage.Warning);

    private static MessageBoxResult Show(string text, string caption, MessageBoxImage image) => UiThread.Invoke(() =>
    {
        var owner = UiThread.ActiveWindow();
        return owner != null
            ? System.Windows.MessageBox.Show(owner, text, caption, MessageBoxButton.OK, image)
            : System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, image);
    });
}
