using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GalbeLor
{
    static class CONSTANTS
    {
        /// <summary>
        /// The extensions the import dialog lists, lower case with the dot.
        /// </summary>
        public static readonly string[] VideoExtension = { ".avi", ".mp4", ".mkv", ".vob", ".cva", ".mov", ".asf" };

        /// <summary>
        /// Seconds from the clip start; a rate of 0 or below counts as 1, as in VideoLoader.
        /// </summary>
        public static double GetTimefromFramePosition(int frame, double fps)
        {
            if (fps <= 0)
            {
                fps = 1;
            }
            return frame / fps;
        }

        /// <summary>
        /// Whole seconds as 00:00:00, e.g. 3725.4 gives 01:02:05.
        /// </summary>
        public static string GetTimeString(double seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(0, Math.Floor(seconds)));
            return string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        public static ImageSource ImageSourceForBitmap(Bitmap bmp)
        {
            IntPtr handle = bmp.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(handle);
            }
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
