using RMLauncher.Pages.Recharge;

namespace RMLauncher.Dialog
{
    /// <summary>
    /// Starts on the plans and follows the recharge pages' events until the recharge completes.
    /// </summary>
    public partial class RechargeDialog : HandyControl.Controls.Window
    {
        public RechargeDialog()
        {
            InitializeComponent();
            // The plans page is the entry point, and both "back" and cancel return to it.
            ShowSubscriptionPlan();
        }

        private void ShowSubscriptionPlan()
        {
            var page = new SubscriptionPlan();
            page.TogglePaymentEnglish += (_, args) => ShowPaymentEnglish(args);
            FrameRecharge.Navigate(page);
        }

        private void ShowPaymentEnglish(PlanEventArgs args)
        {
            var page = new PaymentEnglish();
            // The chosen plan must be set before the page is shown.
            page.SetPaymentPlan(args);
            page.ToggleSubscriptionPlan += (_, _) => ShowSubscriptionPlan();
            page.ToggleRechargeSuccess  += (_, _) => ShowRechargeSuccess();
            page.ToggleRechargeCancel   += (_, _) => ShowRechargeCancel();
            FrameRecharge.Navigate(page);
        }

        private void ShowRechargeSuccess()
        {
            var page = new RechargeSuccess();
            // Only the success page closes the dialog. Cancel loops back to the plans.
            page.RechargeCompleted += (_, _) => Close();
            FrameRecharge.Navigate(page);
        }

        private void ShowRechargeCancel()
        {
            var page = new RechargeCancel();
            page.ToggleSubscriptionPlan += (_, _) => ShowSubscriptionPlan();
            FrameRecharge.Navigate(page);
        }
    }
}
