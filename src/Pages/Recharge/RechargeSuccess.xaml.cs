/*
 * Page shown after a successful payment. Its button runs the main window's AutoLogin again behind
 * a loading overlay, which refreshes the account data.
 */
using RMLauncher.Langs;
using RMLauncher.Pages.Load;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RMLauncher.Pages.Recharge;

public partial class RechargeSuccess : Page
{
    public event EventHandler? RechargeCompleted;
    public RechargeSuccess()
    {
        InitializeComponent();
    }

    private async void ButtonRechargeCompleted_Click(object sender, RoutedEventArgs e)
    {
        if(Application.Current.MainWindow is MainWindow window)
        {
            Loading.Show(LoadingFrame, Lang.Text("Lang.UpdatingData"));
            // RechargeCompleted is raised only when AutoLogin succeeds; otherwise an error box
            // appears, and the overlay closes in both cases.
            if(await window.AutoLogin())
            {
                RechargeCompleted?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                HandyControl.Controls.MessageBox.Error(Lang.Text("Lang.UpdateFailed"));
            }
            Loading.Close(LoadingFrame);
        }
    }
}
