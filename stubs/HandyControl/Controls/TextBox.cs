// Stand-in for the HandyControl library: a text box that shows a title above and a placeholder inside.
using System.Windows;

namespace HandyControl.Controls;

/// <summary>
/// A text box that shows <see cref="TitleElement"/>.Title above the box and <see cref="InfoElement"/>.Placeholder
/// inside it while the text is empty (template in Themes/Generic.xaml).
/// </summary>
public class TextBox : System.Windows.Controls.TextBox
{
    static TextBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBox), new FrameworkPropertyMetadata(typeof(TextBox)));
    }
}
