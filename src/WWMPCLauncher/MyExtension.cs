using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace WWMPCLauncher
{
    public static class MyExtension
    {
        // Held for the launcher's life, so a second launcher finds it taken.
        private static Mutex _globalMutex;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr handle, int command);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);

        private const int SwRestore = 9;

        public static void CheckGlobalMutex(string appId, string title)
        {
            _globalMutex = new Mutex(true, "Global\\" + appId, out var createdNew);
            if (createdNew)
            {
                return;
            }

            var handle = FindWindow(null, title);
            if (handle != IntPtr.Zero)
            {
                ShowWindow(handle, SwRestore);
                SetForegroundWindow(handle);
            }

            Environment.Exit(0);
        }

        /// <summary>
        /// The key's text in the user's language, else in English, else the key itself.
        /// </summary>
        public static string Localize(string key)
        {
            var texts = LocalizationHandler.Instance.Texts;
            foreach (var language in new[] { LocalizationHandler.Instance.Language, "eng" })
            {
                if (texts.TryGetValue(language, out var table) && table.TryGetValue(key, out var text))
                {
                    return text;
                }
            }

            return key;
        }

        /// <summary>
        /// Replaces the keys in the window's TextBlock texts and string contents with their texts.
        /// </summary>
        public static void Localize(Window window)
        {
            Localize((DependencyObject)window);
        }

        private static void Localize(DependencyObject element)
        {
            if (element is TextBlock textBlock)
            {
                // Only a key is replaced, so inlines such as links stay.
                var text = Localize(textBlock.Text);
                if (text != textBlock.Text)
                {
                    textBlock.Text = text;
                }
            }
            else if (element is ContentControl control && control.Content is string content)
            {
                control.Content = Localize(content);
            }

            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
            {
                Localize(child);
            }
        }

        /// <summary>
        /// True when the server's launcher version differs from the local one, so the launcher must update.
        /// </summary>
        public static bool CheckUpdated(LauncherVersionData local, LauncherVersionData latest)
        {
            return local.LauncherVersion != latest.LauncherVersion;
        }

        public static void Update(LauncherVersionData local, LauncherVersionData latest)
        {
            local.LauncherVersion = latest.LauncherVersion;
        }
    }
}
