// Stand-in for the HandyControl library: a placeholder profile picture.
using System.Windows;
using System.Windows.Controls;

namespace HandyControl.Controls;

/// <summary>A 40×40 grey circle with a person outline (template in Themes/Generic.xaml).</summary>
public class Gravatar : Control
{
    static Gravatar()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Gravatar), new FrameworkPropertyMetadata(typeof(Gravatar)));
        FocusableProperty.OverrideMetadata(typeof(Gravatar), new FrameworkPropertyMetadata(false));
    }
}
