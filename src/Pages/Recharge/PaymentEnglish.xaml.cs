/*
 * Shows the chosen plan and runs its payment. SetPaymentPlan has to be called first so that the
 * plan length is stored. The payment button then creates an order, opens its URL in the default
 * browser and checks the order every five seconds, reporting the outcome through
 * ToggleRechargeSuccess or ToggleRechargeCancel.
 */
using RMLauncher.Langs;
using RMLauncher.Pages.Load;
using RMLauncher.Tools;
using System;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RMLauncher.Pages.Recharge;

public partial class PaymentEnglish : Page
{
    /// <summary>
    /// Plan length stored by SetPaymentPlan; it stays Null, the enum's first member, until that
    /// call.
    /// </summary>
    private PlanEventArgs.PlanTime Time;

    public event EventHandler? ToggleSubscriptionPlan;
    public event EventHandler? ToggleRechargeSuccess;
    public event EventHandler? ToggleRechargeCancel;
    public PaymentEnglish()
    {
        InitializeComponent();
    }
    public void SetPaymentPlan(PlanEventArgs e)
    {
        // The name is a resource reference, so it follows a later language change; any Time other
        // than Year shows the monthly label.
        TextPlanName.SetResourceReference(TextBlock.TextProperty, e.Time == PlanEventArgs.PlanTime.Year
                                                                  ? "Lang.AnnualPlan"
                                                                  : "Lang.MonthlyPlan");

        TextPlanMoney.Text = e.Price.ToString();
        Time = e.Time;
    }

    private async void ButtonPayment_Click(object sender, RoutedEventArgs e)
    {
        // An order is requested only when a phone number is stored or the plan length is neither
        // Year nor Month; otherwise the click does nothing.
        if (!string.IsNullOrEmpty(DtGlobal.Instance.Phone) ||
            (Time != PlanEventArgs.PlanTime.Year && 
             Time != PlanEventArgs.PlanTime.Month))
        {
            Loading.Show(LoadingFrame, Lang.Text("Lang.CreateOrder"));

            string? baseUrl = Properties.Settings.Default.PaymentUrl;
            // Example: Year gives base + "PayPal/OrderAnnualPlan/", Month gives
            // "PayPal/OrderMonthlyPlan/", and any other value gives just "PayPal/".
            string url = baseUrl + $"PayPal/{(Time == PlanEventArgs.PlanTime.Year?"OrderAnnualPlan/" : Time == PlanEventArgs.PlanTime.Month?"OrderMonthlyPlan/" : "")}";
            string parameters = string.Format($"?userId={{0}}&t={DateTime.Now.Ticks}", HttpUtility.UrlEncode(DtGlobal.Instance.Phone));
            PaymentOrder? order = await ApiHelper.GetAsync<PaymentOrder>(url + parameters);

            // Both an order id and a payment URL are needed; if either is blank, only the overlay
            // is closed.
            if (order is not null && !string.IsNullOrWhiteSpace(order.Order) && !string.IsNullOrWhiteSpace(order.Url))
            {
                Loading.Show(LoadingFrame, Lang.Text("Lang.Recharging"));

                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(order.Url) { UseShellExecute = true });
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(5);
                // "Ok" and "Cancel" stop the timer, close the overlay and raise the matching
                // event; any other reply keeps it polling.
                timer.Tick += async (s, e) =>
                {
                    string? result = await ApiHelper.GetAsync(baseUrl + string.Format("OrderPlan/Query/?order={0}&t={1}", order.Order, DateTime.Now.Ticks));
                    if (result!.Equals("Ok"))
                    {
                        Loading.Close(LoadingFrame);
                        timer.Stop();
                        ToggleRechargeSuccess?.Invoke(this, EventArgs.Empty);
                    }
                    else if(result.Equals("Cancel"))
                    {
                        Loading.Close(LoadingFrame);
                        timer.Stop();
                        ToggleRechargeCancel?.Invoke(this, EventArgs.Empty);
                    }
                };
                timer.Start();
            }
            else
            {
                Loading.Close(LoadingFrame);
            }
        }
    }

    private void ButtonBack_Click(object sender, RoutedEventArgs e)
    {
        ToggleSubscriptionPlan?.Invoke(this, EventArgs.Empty);
    }
}
