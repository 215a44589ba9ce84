// Stand-in for the HandyControl library: the attached Placeholder property shown inside empty input controls.
using System.Windows;

namespace HandyControl.Controls;

/// <summary>Attached <c>Placeholder</c> text that <see cref="TextBox"/> and <see cref="PasswordBox"/> show while empty.</summary>
public static class InfoElement
{
    public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached(
        "Placeholder", typeof(string), typeof(InfoElement), new FrameworkPropertyMetadata(null));

    public static void SetPlaceholder(DependencyObject element, string value) => element.SetValue(PlaceholderProperty, value);

    public static string? GetPlaceholder(DependencyObject element) => (string?)element.GetValue(PlaceholderProperty);
}
