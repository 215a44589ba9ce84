// Stand-in for the HandyControl library: a password box that shows a title above and a placeholder inside.
using System.Windows;
using System.Windows.Controls;

namespace HandyControl.Controls;

/// <summary>
/// Hosts a WPF <see cref="System.Windows.Controls.PasswordBox"/> and shows <see cref="TitleElement"/>.Title above it
/// and <see cref="InfoElement"/>.Placeholder inside it while it is empty (template in Themes/Generic.xaml).
/// </summary>
[TemplatePart(Name = HostPart, Type = typeof(Decorator))]
[TemplatePart(Name = PlaceholderPart, Type = typeof(UIElement))]
public class PasswordBox : Control
{
    private const string HostPart = "PART_Host";
    private const string PlaceholderPart = "PART_Placeholder";

    private readonly System.Windows.Controls.PasswordBox _inner = new() { Padding = new Thickness(4, 3, 4, 3) };
    private Decorator? _host;
    private UIElement? _placeholder;

    static PasswordBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PasswordBox), new FrameworkPropertyMetadata(typeof(PasswordBox)));
        FocusableProperty.OverrideMetadata(typeof(PasswordBox), new FrameworkPropertyMetadata(false));
        IsTabStopProperty.OverrideMetadata(typeof(PasswordBox), new FrameworkPropertyMetadata(false));
    }

    public PasswordBox()
    {
        _inner.PasswordChanged += (_, _) => UpdatePlaceholder();
    }

    /// <summary>The password typed into the inner box.</summary>
    public string Password
    {
        get => _inner.Password;
        set => _inner.Password = value;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (_host != null)
            _host.Child = null;
        _host = GetTemplateChild(HostPart) as Decorator;
        if (_host != null)
            _host.Child = _inner;
        _placeholder = GetTemplateChild(PlaceholderPart) as UIElement;
        UpdatePlaceholder();
    }

    private void UpdatePlaceholder()
    {
        if (_placeholder != null)
            _placeholder.Visibility = _inner.Password.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
    }
}
