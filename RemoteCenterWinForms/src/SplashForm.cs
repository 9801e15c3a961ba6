using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace RemoteCenterWinForms
{
    internal sealed class SplashForm : Form
    {
        private readonly Timer fadeInTimer;
        private readonly Timer closeTimer;
        private readonly Timer loadingTimer;
        private readonly BackgroundWorker extractionWorker;
        private readonly Image splashImage;
        private DateTime splashStartedAt;
        private bool extractionComplete;
        private int loadingProgress;
        public Exception StartupError { get; private set; }

        public SplashForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.Black;
            ClientSize = new Size(600, 650);
            TopMost = true;
            Opacity = 1;
            DoubleBuffered = true;
            splashImage = LoadSplashImage();

            fadeInTimer = new Timer();
            fadeInTimer.Interval = 30;
            fadeInTimer.Tick += FadeInTimerTick;

            closeTimer = new Timer();
            closeTimer.Interval = 2200;
            closeTimer.Tick += CloseTimerTick;

            loadingTimer = new Timer();
            loadingTimer.Interval = 24;
            loadingTimer.Tick += LoadingTimerTick;

            extractionWorker = new BackgroundWorker();
            extractionWorker.WorkerReportsProgress = true;
            extractionWorker.DoWork += ExtractionWorkerDoWork;
            extractionWorker.ProgressChanged += ExtractionWorkerProgressChanged;
            extractionWorker.RunWorkerCompleted += ExtractionWorkerRunWorkerCompleted;

            Shown += SplashFormShown;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // This sets the layered-window extended style, which the window needs for
                // RenderLayeredWindow's per-pixel alpha update. With that style, normal WM_PAINT
                // output is not what appears on screen.
                cp.ExStyle |= 0x00080000; // WS_EX_LAYERED
                return cp;
            }
        }

        /// <summary>
        /// Work starts only once the window is shown, so the handle exists for RenderLayeredWindow
        /// and the 1400 ms minimum display time is measured from when the splash first appears.
        /// </summary>
        private void SplashFormShown(object sender, EventArgs e)
        {
            splashStartedAt = DateTime.UtcNow;
            loadingTimer.Start();
            closeTimer.Start();
            extractionWorker.RunWorkerAsync();
            RenderLayeredWindow();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.Clear(Color.Black);
            Rectangle imageArea = new Rectangle(20, 0, ClientSize.Width - 40, ClientSize.Height - 100);
            if (splashImage != null)
            {
                graphics.DrawImage(splashImage, ContainImageRectangle(splashImage, imageArea));
            }

            DrawLoading(graphics);
        }

        private void RenderLayeredWindow()
        {
            if (!IsHandleCreated || ClientSize.Width <= 0 || ClientSize.Height <= 0)
            {
                return;
            }

            // A premultiplied-ARGB bitmap is used because layered windows composite premultiplied
            // alpha, and a transparent clear makes everything outside the image and bar invisible.
            using (Bitmap bitmap = new Bitmap(ClientSize.Width, ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.Clear(Color.Transparent);
                Rectangle imageArea = new Rectangle(20, 0, ClientSize.Width - 40, ClientSize.Height - 100);
                if (splashImage != null)
                {
                    graphics.DrawImage(splashImage, ContainImageRectangle(splashImage, imageArea));
                }
                DrawLoading(graphics);
                // Every visual change must go through this call. Invalidating the form alone would
                // not update a layered window.
                NativeMethods.UpdateLayeredWindow(Handle, bitmap, 255, Left, Top);
            }
        }

        private void DrawLoading(Graphics graphics)
        {
            int barWidth = 250;
            int barHeight = 8;
            int barX = (ClientSize.Width - barWidth) / 2;
            int barY = ClientSize.Height - 148;
            Rectangle track = new Rectangle(barX, barY, barWidth, barHeight);
            using (GraphicsPath trackPath = CreateRoundedRectangle(track, 4))
            using (SolidBrush trackBrush = new SolidBrush(Color.FromArgb(70, 22, 42, 68)))
            {
                graphics.FillPath(trackBrush, trackPath);
            }

            // The bar always shows at least 18 px so it is visible at 0%, and it is capped at the
            // 250-px track width.
            int activeWidth = Math.Max(18, (int)Math.Round(barWidth * (loadingProgress / 100.0)));
            Rectangle active = new Rectangle(barX, barY, Math.Min(barWidth, activeWidth), barHeight);
            using (GraphicsPath activePath = CreateRoundedRectangle(active, 4))
            using (LinearGradientBrush activeBrush = new LinearGradientBrush(
                active,
                Color.FromArgb(0, 255, 210),
                Color.FromArgb(128, 88, 255),
                0F))
            {
                graphics.FillPath(activeBrush, activePath);
            }

            for (int i = 0; i < 3; i++)
            {
                int dotSize = 6;
                int gap = 16;
                int dotX = ((ClientSize.Width - ((dotSize * 3) + (gap * 2))) / 2) + (i * (dotSize + gap));
                int dotY = barY + 22;
                // Each dot is 22 steps out of phase with the previous one. Alpha peaks at 220 when
                // the phase is 50 and falls to 70 at 0 or 100, giving a travelling pulse as
                // progress advances.
                int phase = (loadingProgress + (i * 22)) % 100;
                int alpha = 70 + (int)(150 * (1 - (Math.Abs(50 - phase) / 50.0)));
                using (SolidBrush dotBrush = new SolidBrush(Color.FromArgb(alpha, 180, 235, 255)))
                {
                    graphics.FillEllipse(dotBrush, dotX, dotY, dotSize, dotSize);
                }
            }
        }

        private static Image LoadSplashImage()
        {
            Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RemoteCenterWinForms.splash.png");
            if (resourceStream != null)
            {
                return Image.FromStream(resourceStream);
            }

            string splashPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "splash.png");
            return File.Exists(splashPath) ? Image.FromFile(splashPath) : null;
        }

        private static Rectangle CoverImageRectangle(Image image, Rectangle target)
        {
            double scale = Math.Max((double)target.Width / image.Width, (double)target.Height / image.Height);
            int width = (int)Math.Ceiling(image.Width * scale);
            int height = (int)Math.Ceiling(image.Height * scale);
            int x = target.Left + (target.Width - width) / 2;
            int y = target.Top + (target.Height - height) / 2;
            return new Rectangle(x, y, width, height);
        }

        private static Rectangle ContainImageRectangle(Image image, Rectangle target)
        {
            double scale = Math.Min((double)target.Width / image.Width, (double)target.Height / image.Height);
            int width = (int)Math.Round(image.Width * scale);
            int height = (int)Math.Round(image.Height * scale);
            int x = target.Left + (target.Width - width) / 2;
            int y = target.Top + (target.Height - height) / 2;
            return new Rectangle(x, y, width, height);
        }

        private static GraphicsPath CreateRoundedRectangle(Rectangle bounds, int radius)
        {
            int diameter = radius * 2;
            GraphicsPath path = new GraphicsPath();
            Rectangle arc = new Rectangle(bounds.Location, new Size(diameter, diameter));

            path.AddArc(arc, 180, 90);
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }

        private void LoadingTimerTick(object sender, EventArgs e)
        {
            // The timer alone advances the bar only up to 96, so it never looks finished before
            // the worker reports completion, which sets it to 100.
            if (!extractionComplete && loadingProgress < 96)
            {
                loadingProgress = Math.Min(96, loadingProgress + 1);
            }
            RenderLayeredWindow();
        }

        private void FadeInTimerTick(object sender, EventArgs e)
        {
            if (Opacity < 1)
            {
                Opacity = Math.Min(1, Opacity + 0.08);
                return;
            }
            fadeInTimer.Stop();
        }

        private void CloseTimerTick(object sender, EventArgs e)
        {
            // The splash closes on a startup error without waiting for the minimum display time.
            // The caller reads StartupError after the form closes.
            if (StartupError != null)
            {
                closeTimer.Stop();
                loadingTimer.Stop();
                Close();
                return;
            }

            if (!extractionComplete)
            {
                return;
            }

            // After extraction finishes, the splash still stays up for at least 1400 ms in total.
            // Checks happen only every 2200 ms, so the real minimum is one close-timer interval.
            if ((DateTime.UtcNow - splashStartedAt).TotalMilliseconds < 1400)
            {
                return;
            }

            closeTimer.Stop();
            loadingTimer.Stop();
            Close();
        }

        private void ExtractionWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            worker.ReportProgress(4);
            AnyDeskRemoval.Uninstall();
            worker.ReportProgress(18);
            // Extraction progress from 0 to 100 is mapped onto 18 to 100 overall. For example, 50
            // becomes 18 + 41 = 59.
            AppPaths.EnsurePayloadExtracted(delegate(int value)
            {
                worker.ReportProgress(18 + (value * 82 / 100));
            });
        }

        private void ExtractionWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The maximum is kept so a worker report never moves the bar backwards past what the
            // timer already drew.
            loadingProgress = Math.Max(loadingProgress, e.ProgressPercentage);
            RenderLayeredWindow();
        }

        private void ExtractionWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                StartupError = e.Error;
            }

            // The bar is forced to 100 even when the work failed, and extractionComplete lets
            // CloseTimerTick proceed.
            loadingProgress = 100;
            extractionComplete = true;
            RenderLayeredWindow();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                fadeInTimer.Dispose();
                closeTimer.Dispose();
                loadingTimer.Dispose();
                extractionWorker.Dispose();
                if (splashImage != null)
                {
                    splashImage.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
