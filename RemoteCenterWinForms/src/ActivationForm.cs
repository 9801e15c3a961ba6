using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace RemoteCenterWinForms
{
    internal sealed class ActivationForm : Form
    {
        private readonly TextBox licenseTextBox;
        private readonly DialogActionButton activateButton;
        private readonly Label statusLabel;
        private readonly Label renewalCountdownLabel;
        private readonly Image logoImage;
        private readonly Timer retryTimer;
        private readonly Timer renewalTimer;
        private readonly bool renewalMode;
        private DateTime renewalDeadline;
        private int retrySecondsRemaining;

        public ActivationForm()
            : this(false, 0)
        {
        }

        public ActivationForm(bool renewalMode, int renewalSeconds)
        {
            this.renewalMode = renewalMode;
            Text = renewalMode ? "Renovar RemoteCenter" : "Ativar RemoteCenter";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(700, 525);
            // The background colour equals TransparencyKey, so every pixel left in this colour
            // becomes see-through. Only the logo and the rounded card remain visible.
            BackColor = Color.FromArgb(1, 2, 3);
            TransparencyKey = Color.FromArgb(1, 2, 3);
            DoubleBuffered = true;
            logoImage = LoadActivationLogo();
            TryLoadIcon();
            retryTimer = new Timer();
            retryTimer.Interval = 1000;
            retryTimer.Tick += RetryTimerTick;
            renewalTimer = new Timer();
            renewalTimer.Interval = 1000;
            renewalTimer.Tick += RenewalTimerTick;

            Panel card = new Panel();
            card.BackColor = Color.FromArgb(3, 10, 20);
            card.Size = new Size(560, 314);
            card.Location = new Point((ClientSize.Width - card.Width) / 2, 186);
            // The Region clips the panel to the rounded shape so its square corners do not show
            // through the transparent form. The Paint handler draws the matching border one pixel
            // inside.
            card.Region = new Region(CreateRoundedRectangle(new Rectangle(0, 0, card.Width, card.Height), 22));
            card.Paint += delegate(object sender, PaintEventArgs e)
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                Rectangle r = card.ClientRectangle;
                r.Inflate(-1, -1);
                using (GraphicsPath path = CreateRoundedRectangle(r, 22))
                using (LinearGradientBrush brush = new LinearGradientBrush(r, Color.FromArgb(210, 5, 18, 36), Color.FromArgb(216, 2, 7, 16), 90F))
                using (Pen border = new Pen(Color.FromArgb(120, 87, 155, 220), 1.3F))
                {
                    e.Graphics.FillPath(brush, path);
                    e.Graphics.DrawPath(border, path);
                }
            };
            Controls.Add(card);

            Label title = new Label();
            title.Text = renewalMode ? "Renovar RemoteCenter" : "Ativar RemoteCenter";
            title.Font = new Font("Segoe UI", 24F, FontStyle.Bold);
            title.ForeColor = Color.White;
            title.TextAlign = ContentAlignment.MiddleCenter;
            title.BackColor = Color.Transparent;
            title.SetBounds(36, 32, 488, 44);
            card.Controls.Add(title);

            Label subtitle = new Label();
            subtitle.Text = renewalMode ? "Sua licença venceu. Informe uma nova chave" : "Informe sua chave para liberar este computador";
            subtitle.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            subtitle.ForeColor = Color.FromArgb(196, 208, 222);
            subtitle.TextAlign = ContentAlignment.MiddleCenter;
            subtitle.BackColor = Color.Transparent;
            subtitle.SetBounds(36, 78, 488, 24);
            card.Controls.Add(subtitle);

            licenseTextBox = new TextBox();
            licenseTextBox.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
            licenseTextBox.CharacterCasing = CharacterCasing.Upper;
            licenseTextBox.BorderStyle = BorderStyle.FixedSingle;
            licenseTextBox.TextAlign = HorizontalAlignment.Center;
            licenseTextBox.SetBounds(52, 122, 456, 38);
            card.Controls.Add(licenseTextBox);

            activateButton = new DialogActionButton();
            activateButton.Text = renewalMode ? "Renovar licença" : "Ativar licença";
            activateButton.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            activateButton.ForeColor = Color.FromArgb(4, 12, 16);
            activateButton.FillColor = Color.FromArgb(45, 230, 190);
            activateButton.HoverFillColor = Color.FromArgb(74, 245, 214);
            activateButton.BorderColor = Color.FromArgb(85, 255, 225);
            activateButton.BackColor = Color.FromArgb(3, 10, 20);
            activateButton.Cursor = Cursors.Hand;
            activateButton.SetBounds(154, 184, 252, 54);
            activateButton.Click += ActivateButtonClick;
            card.Controls.Add(activateButton);

            statusLabel = new Label();
            statusLabel.ForeColor = Color.FromArgb(255, 224, 138);
            statusLabel.TextAlign = ContentAlignment.MiddleCenter;
            statusLabel.BackColor = Color.Transparent;
            statusLabel.Font = new Font("Segoe UI", 10.5F, FontStyle.Bold);
            statusLabel.SetBounds(34, 244, 492, 42);
            card.Controls.Add(statusLabel);

            renewalCountdownLabel = new Label();
            renewalCountdownLabel.ForeColor = Color.FromArgb(155, 235, 255);
            renewalCountdownLabel.TextAlign = ContentAlignment.MiddleCenter;
            renewalCountdownLabel.BackColor = Color.Transparent;
            renewalCountdownLabel.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
            renewalCountdownLabel.SetBounds(34, 284, 492, 20);
            renewalCountdownLabel.Visible = renewalMode;
            card.Controls.Add(renewalCountdownLabel);

            CaptionButton closeButton = new CaptionButton();
            closeButton.CaptionMode = CaptionButtonMode.Close;
            closeButton.Size = new Size(48, 42);
            // The close button is added to the form, not to the card, and sits 14 px in from the
            // card's right edge and 10 px below its top. BringToFront keeps it above the card.
            closeButton.Location = new Point(card.Left + card.Width - 62, card.Top + 10);
            closeButton.Cursor = Cursors.Hand;
            closeButton.Click += delegate
            {
                Close();
            };
            Controls.Add(closeButton);
            closeButton.BringToFront();

            if (renewalMode)
            {
                // Clamped to at least one second so a zero or negative renewalSeconds still starts
                // a countdown that closes the dialog on the first tick, rather than leaving a
                // deadline already in the past.
                renewalDeadline = DateTime.Now.AddSeconds(Math.Max(1, renewalSeconds));
                SetActivationStatus("Digite a nova licença para continuar usando o RemoteCenter.", Color.FromArgb(255, 224, 138));
                UpdateRenewalCountdownText();
                renewalTimer.Start();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            // Clearing to the key colour makes the area around the logo transparent. A different
            // clear colour would show up as a solid rectangle.
            graphics.Clear(TransparencyKey);

            if (logoImage != null)
            {
                // The logo is fitted inside a 200×154 box centred horizontally in the 700-wide
                // client area, 18 px from the top, above the card that starts at y=186.
                Rectangle logoRect = ContainImageRectangle(logoImage, new Rectangle(250, 18, 200, 154));
                graphics.DrawImage(logoImage, logoRect);
            }
        }

        private async void ActivateButtonClick(object sender, EventArgs e)
        {
            string license = licenseTextBox.Text.Trim();
            if (license.Length == 0)
            {
                SetActivationStatus("Informe a chave de licença.", Color.FromArgb(255, 232, 150));
                return;
            }

            activateButton.Enabled = false;
            SetActivationStatus("Validando licença no servidor...", Color.FromArgb(155, 235, 255));
            try
            {
                LicenseResult result = await LicenseManager.ActivateAsync(license);
                if (result.Success)
                {
                    // Setting DialogResult before Close lets the caller opening this with
                    // ShowDialog tell a successful activation apart from a close-button dismissal,
                    // which leaves the result as Cancel.
                    DialogResult = DialogResult.OK;
                    Close();
                    return;
                }

                // The reply is treated as rate-limited if the status says so or if any
                // RetryAfterSeconds value comes back, even when the status text is different.
                if (string.Equals(result.Status, "rate_limited", StringComparison.OrdinalIgnoreCase) || result.RetryAfterSeconds.HasValue)
                {
                    // Without a server value the wait defaults to 60 seconds, which is also the
                    // upper clamp in StartRetryCountdown.
                    int retrySeconds = result.RetryAfterSeconds.HasValue ? result.RetryAfterSeconds.Value : 60;
                    StartRetryCountdown(retrySeconds);
                }
                else
                {
                    SetActivationStatus(BuildFailureMessage(result), Color.FromArgb(255, 170, 180));
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(ex);
                SetActivationStatus("Não foi possível ativar. Verifique a internet.", Color.FromArgb(255, 160, 170));
            }
            finally
            {
                // A rate-limit reply leaves retrySecondsRemaining above zero, so the button stays
                // disabled until RetryTimerTick re-enables it. Success and plain failures
                // re-enable it here.
                if (retrySecondsRemaining <= 0)
                {
                    activateButton.Enabled = true;
                }
            }
        }

        private void SetActivationStatus(string text, Color color)
        {
            statusLabel.Text = text;
            statusLabel.ForeColor = color;
        }

        private string BuildFailureMessage(LicenseResult result)
        {
            string message = string.IsNullOrWhiteSpace(result.Message) ? "Não foi possível ativar a licença." : result.Message;
            if (result.AttemptsRemaining.HasValue)
            {
                int attemptsLimit = result.AttemptsLimit.HasValue ? result.AttemptsLimit.Value : 3;
                message += " Restam " + result.AttemptsRemaining.Value + " de " + attemptsLimit + " tentativas.";
            }
            return message;
        }

        private void StartRetryCountdown(int seconds)
        {
            // Clamped to the range 1 to 60 seconds. For example, a server value of 300 shows 60s,
            // and 0 shows 1s.
            retrySecondsRemaining = Math.Min(60, Math.Max(1, seconds));
            activateButton.Enabled = false;
            // The key box is locked together with the button so the key can't be edited during the
            // wait. Both are unlocked together when the countdown reaches zero.
            licenseTextBox.Enabled = false;
            UpdateRetryCountdownText();
            // Stopping before starting restarts the one-second interval, so a countdown started
            // while another is running does not get an early first tick.
            retryTimer.Stop();
            retryTimer.Start();
        }

        private void RetryTimerTick(object sender, EventArgs e)
        {
            // The countdown is checked after decrementing, so a 1-second wait unlocks on the first
            // tick and never shows "0s".
            retrySecondsRemaining--;
            if (retrySecondsRemaining <= 0)
            {
                retryTimer.Stop();
                // Reset to exactly zero because ActivateButtonClick's finally block reads this
                // value to decide whether the button may be re-enabled.
                retrySecondsRemaining = 0;
                licenseTextBox.Enabled = true;
                activateButton.Enabled = true;
                SetActivationStatus("Você pode tentar novamente. Limite: 3 tentativas.", Color.FromArgb(155, 235, 255));
                return;
            }

            UpdateRetryCountdownText();
        }

        private void UpdateRetryCountdownText()
        {
            SetActivationStatus(
                "Limite de 3 tentativas excedido.\r\nTente novamente em " + retrySecondsRemaining + "s.",
                Color.FromArgb(255, 210, 120));
        }

        private void RenewalTimerTick(object sender, EventArgs e)
        {
            // The close is driven by wall-clock comparison, not by counting ticks, so delayed
            // timer ticks do not stretch the renewal window.
            if (DateTime.Now >= renewalDeadline)
            {
                renewalTimer.Stop();
                // Closing on timeout reports Cancel, the same result as the close button, so
                // callers can't tell an expiry from a manual dismissal by DialogResult alone.
                DialogResult = DialogResult.Cancel;
                Close();
                return;
            }

            UpdateRenewalCountdownText();
        }

        private void UpdateRenewalCountdownText()
        {
            // This method is called from the constructor, so the null check only matters if that
            // call is ever moved above the label's creation.
            if (renewalCountdownLabel == null)
            {
                return;
            }

            TimeSpan remaining = renewalDeadline - DateTime.Now;
            if (remaining < TimeSpan.Zero)
            {
                remaining = TimeSpan.Zero;
            }

            // Whole minutes come from TotalMinutes, so waits over an hour still show as minutes.
            // For example, 75.5 minutes shows as "75:30".
            renewalCountdownLabel.Text =
                "Tempo para renovar: " + ((int)remaining.TotalMinutes).ToString("00") + ":" + remaining.Seconds.ToString("00");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (retryTimer != null)
                {
                    retryTimer.Stop();
                    retryTimer.Dispose();
                }
                if (renewalTimer != null)
                {
                    renewalTimer.Stop();
                    renewalTimer.Dispose();
                }
                if (logoImage != null)
                {
                    logoImage.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void TryLoadIcon()
        {
            try
            {
                // The executable's own icon is preferred. The cloned copy is kept so the extracted
                // handle can be disposed at once, and any failure falls through to the icon file
                // on disk.
                Icon appIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                if (appIcon != null)
                {
                    Icon = (Icon)appIcon.Clone();
                    appIcon.Dispose();
                    return;
                }
            }
            catch
            {
            }

            string iconPath = AppPaths.ResolveIcon();
            if (!File.Exists(iconPath))
            {
                return;
            }

            try
            {
                using (FileStream stream = File.OpenRead(iconPath))
                {
                    Icon = new Icon(stream);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The embedded resource is tried first and logo.png next to the executable second. With
        /// neither present this returns null and OnPaint simply skips the logo.
        /// </summary>
        private static Image LoadActivationLogo()
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RemoteCenterWinForms.logo.png");
            if (stream != null)
            {
                return Image.FromStream(stream);
            }

            string logoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logo.png");
            return File.Exists(logoPath) ? Image.FromFile(logoPath) : null;
        }

        /// <summary>
        /// This scales the image to fill the target, cropping the overflow. ContainImageRectangle
        /// instead scales it to fit inside the target with margins.
        /// </summary>
        private static Rectangle CoverImageRectangle(Image image, Rectangle target)
        {
            double scale = Math.Max((double)target.Width / image.Width, (double)target.Height / image.Height);
            int width = (int)Math.Ceiling(image.Width * scale);
            int height = (int)Math.Ceiling(image.Height * scale);
            int x = target.Left + (target.Width - width) / 2;
            int y = target.Top + (target.Height - height) / 2;
            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// This uses the smaller of the two axis ratios so the whole image fits. For example, a
        /// 400×200 image in a 200×154 box scales by 0.5 to 200×100, offset 27 px down.
        /// </summary>
        private static Rectangle ContainImageRectangle(Image image, Rectangle target)
        {
            double scale = Math.Min((double)target.Width / image.Width, (double)target.Height / image.Height);
            int width = (int)Math.Round(image.Width * scale);
            int height = (int)Math.Round(image.Height * scale);
            int x = target.Left + (target.Width - width) / 2;
            int y = target.Top + (target.Height - height) / 2;
            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Each corner is a quarter arc of a radius-sized circle, added clockwise from top-left.
        /// The bounds must be at least 2×radius in each dimension or the arcs overlap.
        /// </summary>
        internal static GraphicsPath CreateRoundedRectangle(Rectangle bounds, int radius)
        {
            int diameter = radius * 2;
            GraphicsPath path = new GraphicsPath();
            Rectangle arc = new Rectangle(bounds.Location, new Size(diameter, diameter));
            path.AddArc(arc, 180F, 90F);
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270F, 90F);
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0F, 90F);
            arc.X = bounds.Left;
            path.AddArc(arc, 90F, 90F);
            path.CloseFigure();
            return path;
        }
    }
}
