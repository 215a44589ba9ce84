/*
 * Shows a changelog, given as an HTML string, inside a WebView2 control with a dark scrollbar
 * style. The constructor stores the HTML, builds the XAML controls, then starts the asynchronous
 * set-up. That set-up returns to the constructor at its first await, so the page loads only after
 * the WebView2 core is ready. The style is added by script once navigation completes; it is not
 * part of the HTML itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using static RMLauncher.Tools.ApiHelper;

namespace RMLauncher.Dialog
{
    /// <summary>
    /// ChangelogDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ChangelogDialog : HandyControl.Controls.Window
    {
        /// <summary>
        /// Held until the WebView2 core exists, because NavigateToString can only be called after
        /// EnsureCoreWebView2Async finishes.
        /// </summary>
        private string htmlContent;

        public ChangelogDialog(string html)
        {
            htmlContent = html;
            InitializeComponent();
            InitializeWebView();
        }

        private async void InitializeWebView()
        {
            // CoreWebView2 is null until this await completes, so every step below must come after
            // it.
            await ChangelogWeb.EnsureCoreWebView2Async(await InitWebEnv());

            var css = @"
                                /* 滑动条背景颜色 */
                                ::-webkit-scrollbar {
                                    width: 8px;
                                    height: 8px;
                                    background-color: #1D1E24;
                                }
    
                                ::-webkit-scrollbar-track {
                                    background-color: #1D1E24;
                                }

                                ::-webkit-scrollbar-corner {
                                    background-color: #1D1E24;
                                }

                                /* 滑动条拖动颜色 */
                                ::-webkit-scrollbar-thumb {
                                    background-color: #414454;
                                    border-radius: 4px;
                                }
    
                                ::-webkit-scrollbar-thumb:hover {
                                    background-color: #525666;
                                }

                                ::-webkit-scrollbar-thumb:active {
                                    background-color: #63677D;
                                }

                                li {
                                    color: #676a6c;
                                }
                        ";

            var script = $@"
                            var style = document.createElement('style');
                            style.type = 'text/css';
                            style.innerHTML = `{css}`;
                            document.head.appendChild(style);";

            // The handler is attached before navigation starts so that the first load also gets
            // the style. It runs again after every later navigation in this control.
            ChangelogWeb.CoreWebView2.NavigationCompleted += async (sender, e) =>
            {
                await ChangelogWeb.CoreWebView2.ExecuteScriptAsync(script);
            };
            ChangelogWeb.CoreWebView2.NavigateToString(htmlContent);
        }
    }
}
