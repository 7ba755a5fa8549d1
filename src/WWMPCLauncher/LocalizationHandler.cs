/*
 * Keeps one shared table of texts, keyed first by language code and then by text key, and Load
 * replaces it wholesale from an embedded JSON resource. Language is the current UI culture's
 * three-letter code, such as eng. Until Load runs the table is empty, so every key localizes to
 * itself.
 */
using System.Collections.Generic;
using System.Globalization;

namespace WWMPCLauncher
{
    /// <summary>
    /// Holds the launcher's texts per language, read from the embedded localization file.
    /// </summary>
    public class LocalizationHandler
    {
        public static LocalizationHandler Instance { get; } = new LocalizationHandler();

        public Dictionary<string, Dictionary<string, string>> Texts { get; private set; } = new Dictionary<string, Dictionary<string, string>>();

        public string Language => CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName;

        public void Load(string fileName)
        {
            Texts = MiniJSON.MiniJsonHelper.Deserialize<Dictionary<string, Dictionary<string, string>>>(Utility.GetResourceText(fileName));
        }
    }
}
