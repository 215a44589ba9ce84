/*
 * Lets the user pick a plan and decides where the recharge button leads. The Chinese language
 * setting or the enterprise option opens an external page; otherwise a PlanEventArgs with the plan
 * length and price is raised through TogglePaymentEnglish. The Checked handlers only change the
 * button label.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RMLauncher.Pages.Recharge;

public partial class SubscriptionPlan : Page
{
    public event EventHandler<PlanEventArgs>? TogglePaymentEnglish;
    public SubscriptionPlan()
    {
        InitializeComponent();
    }

    private void ButtonRecharge_Click(object sender, RoutedEventArgs e)
    {
        // Chinese opens a group link instead of the in-app payment flow.
        if (Properties.Settings.Default.Language == (int)Langs.Languages.Chinese)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://qm.qq.com/cgi-bin/qm/qr?k=EXAMPLE_KEY&jump_from=webapi&authKey=EXAMPLE_AUTH_KEY") { UseShellExecute = true });
            return;
        }
        // The enterprise choice is tested before the plan buttons, so it opens the contact page
        // whatever else is checked.
        if (ButtonEnterprise.IsChecked == true)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.vendor.example/contactus/") { UseShellExecute = true });
            return;
        }

        // Example: annual gives Time Year with Price 588, monthly gives Month with 68; when
        // neither is checked, no event is raised.
        PlanEventArgs args = new PlanEventArgs();
        if (ButtonAnnualPlan.IsChecked == true)
        {
            args.Time = PlanEventArgs.PlanTime.Year;
            args.Price = 588;
        }
        else if (ButtonMonthlyPlan.IsChecked == true)
        {
            args.Time = PlanEventArgs.PlanTime.Month;
            args.Price = 68;
        }
        else
        {
            return;
        }
        TogglePaymentEnglish?.Invoke(this, args);
    }

    /// <summary>
    /// ButtonRecharge can still be null if a Checked event fires before the button is created; the
    /// ?. skips the call in that case.
    /// </summary>
    private void ButtonAnnualPlan_Checked(object sender, RoutedEventArgs e) => ButtonRecharge?.SetResourceReference(ContentProperty, "Lang.UpgradeNow");
    private void ButtonMonthlyPlan_Checked(object sender, RoutedEventArgs e) => ButtonRecharge?.SetResourceReference(ContentProperty, "Lang.UpgradeNow");
    private void ButtonEnterprise_Checked(object sender, RoutedEventArgs e) => ButtonRecharge?.SetResourceReference(ContentProperty, "Lang.ContactSales");
}

public class PlanEventArgs : EventArgs
{
    public PlanTime Time;
    /// <summary>
    /// Until a plan sets them, Time keeps its default of Null and Price stays -1.
    /// </summary>
    public int Price = -1;

    public enum PlanTime
    {
        Null,
        Year,
        Month
    }
}
