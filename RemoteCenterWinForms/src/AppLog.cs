using System;
using System.IO;

namespace RemoteCenterWinForms
{
    internal static class AppLog
    {
        public static readonly string LogPath = Path.Combine(AppPaths.DataDirectory, "app.log");

        public static void Write(Exception exception)
        {
            Directory.CreateDirectory(AppPaths.DataDirectory);
            File.AppendAllText(LogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + exception + Environment.NewLine);
        }
    }
}
