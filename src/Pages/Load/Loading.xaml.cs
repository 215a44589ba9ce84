/*
 * Shows a loading page with a tip text inside a caller-supplied Frame and hides it again. Show and
 * Close first move onto the frame's dispatcher thread. ShowInternal then either updates an
 * existing Loading page's text or clears the back stack and installs a new page. CloseInternal
 * clears the back stack, empties the frame and collapses it. Exceptions in either path are logged
 * and swallowed, so callers are never interrupted.
 */
using RMLauncher.Models;
using RMLauncher.Tools;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace RMLauncher.Pages.Load
{
    public partial class Loading : Page, INotifyPropertyChanged
    {
        private string _loadingText = "载入中...";
        public string LoadingText
        {
            get => _loadingText;
            set
            {
                // Raising the event only on a real change avoids redundant binding updates when
                // Show repeats the same tip.
                if (_loadingText != value)
                {
                    _loadingText = value;
                    OnPropertyChanged(nameof(LoadingText));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Loading()
        {
            InitializeComponent();
            // Makes the page its own binding source, so LoadingText change notifications reach the
            // view.
            DataContext = this;
        }

        public static void Show(Frame frame, string tip)
        {
            // A Frame may only be touched on its UI thread. Calls from other threads go through a
            // synchronous Invoke, so Show returns only after the page is in place.
            if (frame.Dispatcher.CheckAccess())
            {
                ShowInternal(frame, tip);
            }
            else
            {
                frame.Dispatcher.Invoke(() =>
                {
                    ShowInternal(frame, tip);
                });
            }
        }

        private static void ShowInternal(Frame frame, string tip)
        {
            try
            {
                // If a Loading page is already shown, only its text changes, so repeated Show
                // calls never stack pages.
                if (frame.Content is Loading exist)
                {
                    exist.LoadingText = tip;
                    if (frame.Visibility != System.Windows.Visibility.Visible)
                        frame.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Removing back entries stops the frame from keeping the pages it navigated
                    // through earlier.
                    while (frame.CanGoBack)
                        frame.RemoveBackEntry();

                    frame.Visibility = System.Windows.Visibility.Visible;

                    Loading page = new Loading();
                    page.LoadingText = tip;
                    frame.Content = page;
                }
            }
            catch (Exception ex)
            {
                ApiHelper.LogException(ex);
            }
        }

        public static void Close(Frame frame)
        {
            if (frame.Dispatcher.CheckAccess())
            {
                CloseInternal(frame);
            }
            else
            {
                frame.Dispatcher.Invoke(() =>
                {
                    CloseInternal(frame);
                });
            }
        }

        private static void CloseInternal(Frame frame)
        {
            try
            {
                while (frame.CanGoBack)
                    frame.RemoveBackEntry();

                // Clearing Content and navigating to null leaves the frame empty before it
                // collapses. A later Show then takes the new-page branch instead of reusing this
                // page.
                frame.Content = null;
                frame.Navigate(null);
                frame.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                ApiHelper.LogException(ex);
            }
        }
    }
}
