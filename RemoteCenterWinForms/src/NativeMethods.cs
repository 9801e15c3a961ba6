using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RemoteCenterWinForms
{
    internal static class NativeMethods
    {
        private const int UlwAlpha = 2;
        private const byte AcSrcAlpha = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct NativePoint
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BlendFunction
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        [DllImport("user32.dll", EntryPoint = "UpdateLayeredWindow")]
        private static extern bool UpdateLayeredWindowNative(IntPtr hwnd, IntPtr hdcDst, ref NativePoint pptDst, ref NativePoint psize, IntPtr hdcSrc, ref NativePoint pptSrc, int crKey, ref BlendFunction pblend, int dwFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObject);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Shows the premultiplied bitmap as the layered window's content at (left, top). Without
        /// user32 (Mono off Windows) the window is repainted instead, and its OnPaint draws the same
        /// picture.
        /// </summary>
        public static void UpdateLayeredWindow(IntPtr handle, Bitmap bitmap, byte opacity, int left, int top)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                Control.FromHandle(handle).Invalidate();
                return;
            }

            IntPtr screenDc = GetDC(IntPtr.Zero);
            IntPtr memoryDc = CreateCompatibleDC(screenDc);
            IntPtr bitmapHandle = bitmap.GetHbitmap(Color.FromArgb(0));
            IntPtr previous = SelectObject(memoryDc, bitmapHandle);
            try
            {
                NativePoint destination = new NativePoint { X = left, Y = top };
                NativePoint size = new NativePoint { X = bitmap.Width, Y = bitmap.Height };
                NativePoint source = new NativePoint();
                BlendFunction blend = new BlendFunction { SourceConstantAlpha = opacity, AlphaFormat = AcSrcAlpha };
                UpdateLayeredWindowNative(handle, screenDc, ref destination, ref size, memoryDc, ref source, 0, ref blend, UlwAlpha);
            }
            finally
            {
                SelectObject(memoryDc, previous);
                DeleteObject(bitmapHandle);
                DeleteDC(memoryDc);
                ReleaseDC(IntPtr.Zero, screenDc);
            }
        }
    }
}
