// Stand-in for the HandyControl library: a toggle button that shows a progress bar while checked.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace HandyControl.Controls;

/// <summary>A toggle button that fills with <see cref="Progress"/> (0–100) while it is checked.</summary>
public class ProgressButton : ToggleButton
{
    public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register(
        nameof(Progress), typeof(double), typeof(ProgressButton),
        new FrameworkPropertyMetadata(0.0, null, CoerceProgress));

    static ProgressButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressButton), new FrameworkPropertyMetadata(typeof(ProgressButton)));
    }

    /// <summary>The progress shown, in percent (coerced to 0–100).</summary>
    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    private static object CoerceProgress(DependencyObject d, object? value)
    {
        double progress = value is double v && !double.IsNaN(v) ? v : 0.0;
        return Math.Clamp(progress, 0.0, 100.0);
    }
}
