// Stand-in for OpenCvSharp.Extensions.BitmapConverter (package OpenCvSharp4.Extensions, not served
// from the package source used here): the two calls the program makes, copying pixels between a
// System.Drawing.Bitmap (24 or 32 bits per pixel) and a Mat (CV_8UC3 or CV_8UC4).
using System.Drawing;
using System.Drawing.Imaging;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        public static Bitmap ToBitmap(this Mat src)
        {
            PixelFormat format = src.Channels() == 4 ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb;
            Bitmap dst = new Bitmap(src.Cols, src.Rows, format);
            BitmapData data = dst.LockBits(new Rectangle(0, 0, dst.Width, dst.Height), ImageLockMode.WriteOnly, format);
            try
            {
                using Mat pixels = Mat.FromPixelData(src.Rows, src.Cols, src.Type(), data.Scan0, data.Stride);
                src.CopyTo(pixels);
            }
            finally
            {
                dst.UnlockBits(data);
            }
            return dst;
        }

        public static Mat ToMat(Bitmap src)
        {
            bool alpha = Image.IsAlphaPixelFormat(src.PixelFormat);
            PixelFormat format = alpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb;
            Mat dst = new Mat(src.Height, src.Width, alpha ? MatType.CV_8UC4 : MatType.CV_8UC3);
            BitmapData data = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.ReadOnly, format);
            try
            {
                using Mat pixels = Mat.FromPixelData(src.Height, src.Width, dst.Type(), data.Scan0, data.Stride);
                pixels.CopyTo(dst);
            }
            finally
            {
                src.UnlockBits(data);
            }
            return dst;
        }
    }
}
