/*
 * Asks the user to confirm an action. Yes records the choice and closes the window, and OnYes runs
 * only once the window has closed. No, or closing the window any other way, leaves the result at
 * No, so nothing runs. On load, the window's own keys and the Caption key are swapped for
 * localized text.
 */
using System;
using System.Windows;

namespace WWMPCLauncher
{
    public partial class ConfirmDialogWindow
    {
        public Action OnYes { get; set; }

        /// <summary>
        /// A localization key, shown localized.
        /// </summary>
        public string Caption { get; set; }

        // No until Yes is pressed, so closing the dialog does nothing.
        private ConfirmDialogResult _result = ConfirmDialogResult.No;

        public ConfirmDialogWindow()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Closed += OnClosed;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            MyExtension.Localize(this);
            CaptionTextBlock.Text = MyExtension.Localize(Caption);
        }

        private void OnClosed(object sender, EventArgs e)
        {
            if (_result == ConfirmDialogResult.Yes)
            {
                OnYes();
            }
        }

        private void YesButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Set before Close, because OnClosed reads it to decide whether to run OnYes.
            _result = ConfirmDialogResult.Yes;
            Close();
        }

        private void NoButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
