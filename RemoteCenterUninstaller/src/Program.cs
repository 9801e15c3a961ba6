using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;

internal static class Program
{
    private const string ProductName = "RemoteCenter";
    private const string ProductDataDirectoryName = "RemoteCenter";
    private const string InstallRegistryPath = @"SOFTWARE\RemoteCenter";
    private const string UninstallRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\RemoteCenter";
    private const string TargetPathVariable = "RC_UNINSTALL_TARGET";

    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        string installPath = GetInstallPath();
        if (string.IsNullOrWhiteSpace(installPath) || !Directory.Exists(installPath))
        {
            // Falls back to this executable's own folder when the registry has no usable path; the
            // trailing separator is trimmed so the path passed to rmdir does not end in a
            // backslash before the closing quote.
            installPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        }

        DialogResult confirm = MessageBox.Show(
            "Deseja remover o RemoteCenter deste computador?",
            "Desinstalar RemoteCenter",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);

        if (confirm != DialogResult.Yes)
        {
            return;
        }

        bool keepData = MessageBox.Show(
            "Deseja manter os dados locais e configurações?",
            "Configurações",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question) == DialogResult.Yes;

        // Only registry failures can reach the catch, since the file and folder helpers swallow
        // their own errors; on failure the install folder is kept.
        try
        {
            RemoveShortcuts();
            RemoveRegistry();

            if (!keepData)
            {
                DeleteDirectorySafe(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    ProductDataDirectoryName));

                DeleteDirectorySafe(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    ProductDataDirectoryName));
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Não foi possível concluir a desinstalação.\n\n" + ex.Message,
                "Desinstalar RemoteCenter",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        MessageBox.Show(
            "RemoteCenter foi removido com sucesso.",
            "Desinstalar RemoteCenter",
            MessageBoxButtons.OK,
            MessageBoxIcon.Information);

        RemoveInstallDirectoryDeferred(installPath);
    }

    private static string GetInstallPath()
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstallRegistryPath))
        {
            return key != null ? Convert.ToString(key.GetValue("InstallPath")) : string.Empty;
        }
    }

    private static void RemoveShortcuts()
    {
        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        string startMenu = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu),
            "Programs",
            ProductName);

        DeleteFileSafe(Path.Combine(desktop, ProductName + ".lnk"));
        DeleteDirectorySafe(startMenu);
    }

    private static void RemoveRegistry()
    {
        // Passing false makes a missing key a no-op instead of an exception, so a repeated or
        // partial uninstall still reaches the data cleanup.
        Registry.LocalMachine.DeleteSubKeyTree(InstallRegistryPath, false);
        Registry.LocalMachine.DeleteSubKeyTree(UninstallRegistryPath, false);
    }

    private static void DeleteFileSafe(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Best effort: a locked or missing folder is skipped silently so one failure does not stop the
    /// remaining cleanup.
    /// </summary>
    private static void DeleteDirectorySafe(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        catch
        {
        }
    }

    private static void RemoveInstallDirectoryDeferred(string installPath)
    {
        // Nothing is scheduled when the folder is already gone.
        if (string.IsNullOrWhiteSpace(installPath) || !Directory.Exists(installPath))
        {
            return;
        }

        // The four-second wait lets this process exit and release its own executable before rmdir
        // runs; without it the folder still holds a locked file and is left behind.
        string command = "/c timeout /t 4 /nobreak > nul & rmdir /s /q \"%" + TargetPathVariable + "%\"";

        ProcessStartInfo startInfo = new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = command,
            CreateNoWindow = true,
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden
        };
        // The path travels in an environment variable rather than being spliced into the command
        // text, so quotes, ampersands or other cmd metacharacters in the folder name cannot alter
        // the command.
        startInfo.EnvironmentVariables[TargetPathVariable] = installPath;

        Process.Start(startInfo);
    }
}
