/*
 * Tests both answers to the uninstaller's first question by first creating the traces it removes:
 * a temporary install folder named in the registry, an uninstall registry key, a desktop shortcut
 * file and two application data folders. Uninstall prepends the stubs directory to PATH, runs the
 * uninstaller's entry point through OnUiThread, and answers each message box in order while
 * recording its text. The tests then check the dialog sequence and which traces survive, including
 * the install folder, which disappears only some time after the uninstaller returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using static RemoteCenter.Tests.TestSupport;

namespace RemoteCenter.Tests
{
    public class UninstallerTests
    {
        private const string InstallKey = @"SOFTWARE\RemoteCenter";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\RemoteCenter";
        private static readonly string Shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "RemoteCenter.lnk");
        private static readonly string[] DataFolders =
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RemoteCenter"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RemoteCenter")
        };

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Yes_RemovesShortcutKeysAndDataUnlessKept_ThenTheInstallFolderAfterExit(bool keepData)
        {
            string installPath = Install();
            List<string> messages = Uninstall(DialogResult.Yes, keepData ? DialogResult.Yes : DialogResult.No);

            Assert.Equal(new[] { "Deseja remover o RemoteCenter deste computador?", "Deseja manter os dados locais e configurações?", "RemoteCenter foi removido com sucesso." }, messages);
            Assert.False(File.Exists(Shortcut));
            Assert.Null(Registry.LocalMachine.OpenSubKey(InstallKey));
            Assert.Null(Registry.LocalMachine.OpenSubKey(UninstallKey));
            Assert.All(DataFolders, folder => Assert.Equal(keepData, Directory.Exists(folder)));
            // The cmd.exe stand-in waits four seconds before it removes the folder.
            Assert.True(Directory.Exists(installPath));
            // Allows up to 15 seconds for the folder to disappear after the entry point has
            // returned.
            WaitUntil(() => !Directory.Exists(installPath), 15);
            Assert.False(Directory.Exists(installPath));
        }

        [Fact]
        public void No_LeavesEverything()
        {
            string installPath = Install();
            // Answering No to the first question must end the run with no further boxes.
            Assert.Single(Uninstall(DialogResult.No));
            Assert.True(File.Exists(Shortcut));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(InstallKey));
            Assert.All(DataFolders, folder => Assert.True(Directory.Exists(folder)));
            // Waits longer than the delayed folder removal would take, so a scheduled deletion
            // would have happened by now.
            System.Threading.Thread.Sleep(5000);
            Assert.True(Directory.Exists(installPath));
        }

        private static string Install()
        {
            // A fresh GUID per call keeps folders left by earlier runs from affecting this one.
            string installPath = Path.Combine(Path.GetTempPath(), "RemoteCenter instalado " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(installPath);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallKey))
            {
                key.SetValue("InstallPath", installPath);
            }
            Registry.LocalMachine.CreateSubKey(UninstallKey).Close();
            Directory.CreateDirectory(Path.GetDirectoryName(Shortcut));
            // An empty file is enough, since the tests only check that it exists.
            File.WriteAllText(Shortcut, string.Empty);
            foreach (string folder in DataFolders)
            {
                Directory.CreateDirectory(folder);
            }
            return installPath;
        }

        /// <summary>
        /// Runs the uninstaller with cmd.exe's stand-in on PATH, giving the answers in turn to its
        /// questions; returns the texts of the message boxes it showed.
        /// </summary>
        private static List<string> Uninstall(params DialogResult[] answers)
        {
            Environment.SetEnvironmentVariable("PATH", StubsDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            List<string> messages = new List<string>();
            // Invokes the uninstaller's entry point with no arguments on the shared UI thread; its
            // message boxes reach the callback in the order they open.
            OnUiThread(() => Assembly.Load("RemoteCenterUninstaller").EntryPoint.Invoke(null, null), delegate(Form box)
            {
                messages.Add(MessageText(box));
                // Setting DialogResult closes a modal box with that answer. With answers Yes, No:
                // the first box gets Yes, the second No, and the third, past the end of answers,
                // gets OK.
                box.DialogResult = messages.Count <= answers.Length ? answers[messages.Count - 1] : DialogResult.OK;
            });
            return messages;
        }
    }
}
