using System;
using System.Drawing;
using System.Windows.Forms;

namespace RemoteCenterWinForms
{
    /// <summary>
    /// The modal security warning: Show waits for its button, ShowCountdown closes itself when the
    /// seconds run out.
    /// </summary>
    internal sealed class SecurityWarningDialog : Form
    {
        private readonly DialogActionButton closeButton;
        private readonly Timer countdownTimer;
        private int secondsRemaining;

        private SecurityWarningDialog(string title, string message)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(480, 260);
            BackColor = Color.FromArgb(3, 10, 20);

            Label titleLabel = new Label();
            titleLabel.Text = title;
            titleLabel.Font = new Font("Segoe UI", 15F, FontStyle.Bold);
            titleLabel.ForeColor = Color.FromArgb(255, 210, 120);
            titleLabel.SetBounds(24, 18, 432, 34);
            Controls.Add(titleLabel);

            Label messageLabel = new Label();
            messageLabel.Text = message;
            messageLabel.Font = new Font("Segoe UI", 10F, FontStyle.Regular);
            messageLabel.ForeColor = Color.White;
            messageLabel.SetBounds(24, 58, 432, 130);
            Controls.Add(messageLabel);

            closeButton = new DialogActionButton();
            closeButton.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            closeButton.ForeColor = Color.FromArgb(4, 12, 16);
            closeButton.FillColor = Color.FromArgb(255, 190, 90);
            closeButton.HoverFillColor = Color.FromArgb(255, 214, 140);
            closeButton.BorderColor = Color.FromArgb(255, 224, 160);
            closeButton.BackColor = BackColor;
            closeButton.SetBounds(150, 200, 180, 44);
            closeButton.Click += delegate
            {
                Close();
            };
            Controls.Add(closeButton);

            countdownTimer = new Timer();
            countdownTimer.Interval = 1000;
            countdownTimer.Tick += CountdownTimerTick;
        }

        public static void Show(IWin32Window owner, string title, string message, string buttonText)
        {
            using (SecurityWarningDialog dialog = new SecurityWarningDialog(title, message))
            {
                dialog.closeButton.Text = buttonText;
                dialog.ShowDialog(owner);
            }
        }

        public static void ShowCountdown(IWin32Window owner, string title, string message, int seconds)
        {
            using (SecurityWarningDialog dialog = new SecurityWarningDialog(title, message))
            {
                dialog.secondsRemaining = seconds;
                dialog.UpdateCountdownText();
                dialog.countdownTimer.Start();
                dialog.ShowDialog(owner);
            }
        }

        private void CountdownTimerTick(object sender, EventArgs e)
        {
            secondsRemaining--;
            if (secondsRemaining <= 0)
            {
                countdownTimer.Stop();
                Close();
                return;
            }

            UpdateCountdownText();
        }

        private void UpdateCountdownText()
        {
            closeButton.Text = "Fechando em " + secondsRemaining + "s";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                countdownTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
