// Stand-in for the HandyControl library: the attached Title property shown above input controls.
using System.Windows;

namespace HandyControl.Controls;

/// <summary>Attached <c>Title</c> text that <see cref="TextBox"/> and <see cref="PasswordBox"/> show above the box.</summary>
public static class TitleElement
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached(
        "Title", typeof(string), typeof(TitleElement), new FrameworkPropertyMetadata(null));

    public static void SetTitle(DependencyObject element, string value) => element.SetValue(TitleProperty, value);

    public static string? GetTitle(DependencyObject element) => (string?)element.GetValue(TitleProperty);
}
