using System;
using System.IO;
using System.IO.Compression;

namespace RemoteCenterWinForms
{
    internal static class AppPaths
    {
        /// <summary>
        /// The per-user data folder, which the uninstaller deletes unless the data is kept.
        /// </summary>
        public static readonly string DataDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "RemoteCenter");

        public static string ResolveIcon()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.ico");
        }

        /// <summary>
        /// Unpacks payload.zip from beside the executable into the data folder, reporting 0 to 100.
        /// A missing or damaged archive throws, which the splash keeps as its StartupError.
        /// </summary>
        public static void EnsurePayloadExtracted(Action<int> progress)
        {
            string target = Path.Combine(DataDirectory, "payload");
            using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "payload.zip")))
            {
                for (int i = 0; i < archive.Entries.Count; i++)
                {
                    ZipArchiveEntry entry = archive.Entries[i];
                    string path = Path.Combine(target, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    if (entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(path, true);
                    }
                    progress((i + 1) * 100 / archive.Entries.Count);
                }
            }
        }
    }
}
