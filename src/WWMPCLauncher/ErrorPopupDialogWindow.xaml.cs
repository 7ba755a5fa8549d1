/*
 * Shows an error popup. The caller sets the code, text and customer-centre URL before the window
 * loads, and OnLoaded writes them into the text blocks and the link. Clicking the link opens its
 * absolute URI through Process.Start, and OK just closes the window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace WWMPCLauncher
{
    public partial class ErrorPopupDialogWindow
    {
        public int ErrorCode { get; set; }
        public string ErrorText { get; set; }
        public string CustomerCenterUrl { get; set; }

        public ErrorPopupDialogWindow()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // If any step throws, for example new Uri on a null or malformed URL, the exception
            // goes to the console and the steps after it are skipped.
            try
            {
                MyExtension.Localize(this);
                // With code 5, the block reads the localized label, a space, then 5.
                ErrorCodeTextBlock.Text = $"{MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_ERROR_CODE")} {ErrorCode}";
                ErrorTextBlock.Text = ErrorText;
                CustomerCenterRun.Text = CustomerCenterUrl;
                CustomerCenterLink.NavigateUri = new Uri(CustomerCenterUrl);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        private void CustomerCenterLink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(e.Uri.AbsoluteUri);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
