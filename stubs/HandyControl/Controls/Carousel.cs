// Stand-in for the HandyControl library: a carousel that shows one item at a time and moves on by itself.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace HandyControl.Controls;

/// <summary>
/// Shows the selected item of <c>ItemsSource</c> through <c>ItemTemplate</c> and selects the next item
/// every few seconds while loaded, wrapping round to the first.
/// </summary>
public class Carousel : Selector
{
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(4) };

    static Carousel()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Carousel), new FrameworkPropertyMetadata(typeof(Carousel)));
    }

    public Carousel()
    {
        _timer.Tick += (_, _) => ShowNext();
        Loaded += (_, _) => _timer.Start();
        Unloaded += (_, _) => _timer.Stop();
    }

    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
        base.OnItemsChanged(e);
        if (SelectedIndex < 0 && Items.Count > 0)
            SelectedIndex = 0;
    }

    private void ShowNext()
    {
        int count = Items.Count;
        if (count > 1)
            SelectedIndex = (SelectedIndex + 1) % count;
    }
}
