/*
 * Page shown after a cancelled payment; its only button raises ToggleSubscriptionPlan for the host
 * to handle.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RMLauncher.Pages.Recharge;

public partial class RechargeCancel : Page
{
    public event EventHandler? ToggleSubscriptionPlan;
    public RechargeCancel()
    {
        InitializeComponent();
    }

    private void ButtonRechargeCancelled_Click(object sender, RoutedEventArgs e)
    {
        ToggleSubscriptionPlan?.Invoke(this, EventArgs.Empty);
    }
}
