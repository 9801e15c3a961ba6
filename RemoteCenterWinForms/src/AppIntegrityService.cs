using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace RemoteCenterWinForms
{
    internal static class AppIntegrityService
    {
        public static string GetAppVersion()
        {
            return LicenseConfig.AppVersion;
        }

        public static string GetCurrentExecutableSha256()
        {
            using (FileStream stream = File.OpenRead(Application.ExecutablePath))
            {
                return Sha256Hex(stream);
            }
        }

        /// <summary>
        /// Lower-case hex, as the license server stores hashes.
        /// </summary>
        public static string Sha256Hex(Stream stream)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
