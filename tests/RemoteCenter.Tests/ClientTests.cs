using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using RemoteCenterWinForms;
using Xunit;
using static RemoteCenter.Tests.TestSupport;

namespace RemoteCenter.Tests
{
    public class ClientTests
    {
        private static readonly string PayloadPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "payload.zip");

        private static string ReadLog()
        {
            return File.Exists(AppLog.LogPath) ? File.ReadAllText(AppLog.LogPath) : string.Empty;
        }

        [Fact]
        public void Start_RemovesAnyDesk_ExtractsThePayload_ThenWarnsOfAToolOpenSinceTheStart()
        {
            string anyDesk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AnyDesk");
            Directory.CreateDirectory(anyDesk);
            File.Delete(PayloadPath);
            using (ZipArchive archive = ZipFile.Open(PayloadPath, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("dados/info.txt").Open()))
            {
                writer.Write("payload");
            }

            List<string> opened = new List<string>();
            Stopwatch watch = Stopwatch.StartNew();
            using (Process tool = StartFakeTool("Wireshark"))
            {
                try
                {
                    OnUiThread(() => typeof(SplashForm).Assembly.EntryPoint.Invoke(null, null), form => opened.Add(form.GetType().Name + ":" + form.Text));
                }
                finally
                {
                    tool.Kill();
                }
            }

            Assert.False(Directory.Exists(anyDesk));
            Assert.Equal("payload", File.ReadAllText(Path.Combine(AppPaths.DataDirectory, "payload", "dados", "info.txt")));
            Assert.Equal(new[] { "SplashForm:", "ActivationForm:Ativar RemoteCenter", "SecurityWarningDialog:1º aviso de segurança" }, opened);
            // The warning closed itself after its 20 seconds, and the activation dialog with it.
            Assert.True(watch.Elapsed.TotalSeconds >= 20);
        }

        [Fact]
        public void Start_ReportsADamagedPayloadAndStops()
        {
            File.WriteAllText(PayloadPath, "não é um zip");
            string logBefore = ReadLog();
            List<string> opened = new List<string>();
            OnUiThread(() => typeof(SplashForm).Assembly.EntryPoint.Invoke(null, null), delegate(Form form)
            {
                opened.Add(form.GetType().Name);
                if (form.Text == "RemoteCenter")
                {
                    opened.Add(MessageText(form));
                    form.DialogResult = DialogResult.OK;
                }
            });
            File.Delete(PayloadPath);

            Assert.Equal("SplashForm", opened[0]);
            Assert.StartsWith("Não foi possível iniciar o RemoteCenter.", opened[2]);
            Assert.Equal(3, opened.Count);
            Assert.Contains("InvalidDataException", ReadLog().Substring(logBefore.Length));
        }

        [Fact]
        public void Activation_AnswersAnEmptyKey_ARefusalWithTheAttemptsLeft_ThenLocksForTheRetryAfter()
        {
            using (Process server = StartLicenseServer())
            {
                try
                {
                    OnUiThread(delegate
                    {
                        using (ActivationForm form = new ActivationForm())
                        {
                            form.Show();
                            TextBox key = Field<TextBox>(form, "licenseTextBox");
                            Label status = Field<Label>(form, "statusLabel");
                            Button activate = Field<DialogActionButton>(form, "activateButton");

                            activate.PerformClick();
                            Assert.Equal("Informe a chave de licença.", status.Text);

                            key.Text = "TESTE-" + Guid.NewGuid().ToString("N");
                            activate.PerformClick();
                            WaitUntil(() => activate.Enabled, 10);
                            Assert.Equal("Licença inválida ou não encontrada. Restam 2 de 3 tentativas.", status.Text);

                            for (int i = 0; i < 3; i++)
                            {
                                activate.PerformClick();
                                WaitUntil(() => activate.Enabled || !key.Enabled, 10);
                            }
                            Assert.False(activate.Enabled);
                            Assert.False(key.Enabled);
                            Assert.StartsWith("Limite de 3 tentativas excedido.\r\nTente novamente em ", status.Text);
                            Assert.Equal(DialogResult.None, form.DialogResult);
                        }
                    });
                }
                finally
                {
                    server.Kill();
                }
            }
        }

        [Fact]
        public void Activation_LogsAndShowsANetworkFailure()
        {
            // Nothing listens on the discard port, so the post fails.
            Environment.SetEnvironmentVariable("RC_LICENSE_BASE_URL", "http://127.0.0.1:9/multidesk");
            string logBefore = ReadLog();
            OnUiThread(delegate
            {
                using (ActivationForm form = new ActivationForm())
                {
                    form.Show();
                    Field<TextBox>(form, "licenseTextBox").Text = "TESTE-REDE";
                    Button activate = Field<DialogActionButton>(form, "activateButton");
                    activate.PerformClick();
                    WaitUntil(() => activate.Enabled, 10);
                    Assert.Equal("Não foi possível ativar. Verifique a internet.", Field<Label>(form, "statusLabel").Text);
                }
            });
            Assert.Contains("WebException", ReadLog().Substring(logBefore.Length));
        }

        [Fact]
        public void Renewal_ClosesItselfAtTheDeadline()
        {
            DialogResult result = DialogResult.None;
            Stopwatch watch = Stopwatch.StartNew();
            OnUiThread(delegate
            {
                using (ActivationForm form = new ActivationForm(true, 2))
                {
                    result = form.ShowDialog();
                }
            });
            Assert.Equal(DialogResult.Cancel, result);
            Assert.InRange(watch.Elapsed.TotalSeconds, 1.5, 5);
        }

        [Fact]
        public void Warnings_ForTheSameToolAreQuietFor20Seconds_AndSendNothingWithoutALicense()
        {
            // A post would fail here; without a saved license none is made and the count is 0.
            Environment.SetEnvironmentVariable("RC_LICENSE_BASE_URL", "http://127.0.0.1:9/multidesk");
            List<string> warnings = new List<string>();
            OnUiThread(delegate
            {
                using (Form owner = new Form())
                {
                    SecurityWarningManager manager = new SecurityWarningManager(owner);
                    Assert.True(manager.HandleDetectionAsync(new List<string> { "Fiddler" }).IsCompleted);
                    Assert.True(manager.HandleDetectionAsync(new List<string> { "FIDDLER" }).IsCompleted);
                }
            }, delegate(Form form)
            {
                warnings.Add(form.Text);
                form.Close();
            });
            Assert.Equal(new[] { "1º aviso de segurança" }, warnings);
        }
    }
}
