using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace RemoteCenterWinForms
{
    /// <summary>
    /// Removes an AnyDesk installation from this computer: its running processes, its program and
    /// data folders, and its entry in the installed programs. With none installed it does nothing.
    /// </summary>
    internal static class AnyDeskRemoval
    {
        public static void Uninstall()
        {
            foreach (Process process in Process.GetProcessesByName("AnyDesk"))
            {
                using (process)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }

            Environment.SpecialFolder[] folders =
            {
                Environment.SpecialFolder.ProgramFilesX86,
                Environment.SpecialFolder.ProgramFiles,
                Environment.SpecialFolder.CommonApplicationData,
                Environment.SpecialFolder.ApplicationData
            };
            foreach (Environment.SpecialFolder folder in folders)
            {
                // A folder this system does not have comes back empty, which must not become a
                // relative "AnyDesk" path.
                string root = Environment.GetFolderPath(folder);
                string path = Path.Combine(root, "AnyDesk");
                if (root.Length > 0 && Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }

            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\AnyDesk", false);
        }
    }
}
