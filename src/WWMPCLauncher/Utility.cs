using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace WWMPCLauncher
{
    public static class Utility
    {
        /// <summary>
        /// The text of the embedded resource whose name ends with <paramref name="name"/>.
        /// </summary>
        public static string GetResourceText(string name)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = assembly.GetManifestResourceNames().First(x => x.EndsWith(name));

            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The MD5 of the file, in lowercase hex.
        /// </summary>
        public static string GetChecksum(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return string.Concat(md5.ComputeHash(stream).Select(x => x.ToString("x2")));
            }
        }
    }
}
