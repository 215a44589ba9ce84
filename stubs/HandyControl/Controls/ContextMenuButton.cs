// Stand-in for the HandyControl library: a button that opens its context menu when clicked.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace HandyControl.Controls;

/// <summary>A button that opens <see cref="Menu"/> below itself when clicked.</summary>
public class ContextMenuButton : Button
{
    public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(
        nameof(Menu), typeof(ContextMenu), typeof(ContextMenuButton), new PropertyMetadata(null));

    public ContextMenuButton()
    {
        Content = "\u22EE";
    }

    /// <summary>The menu opened on click.</summary>
    public ContextMenu? Menu
    {
        get => (ContextMenu?)GetValue(MenuProperty);
        set => SetValue(MenuProperty, value);
    }

    protected override void OnClick()
    {
        base.OnClick();
        if (Menu is not { } menu)
            return;
        // The placement target gives the menu this button's resources and DataContext.
        menu.PlacementTarget = this;
        menu.Placement = PlacementMode.Bottom;
        menu.IsOpen = true;
    }
}
