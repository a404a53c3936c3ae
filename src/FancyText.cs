using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Windows.Media.Imaging;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Pictures of a short text, such as the "+n" and "-n" that float over a student after an
    /// award: the text in foreColor on a soft halo of backColor.
    /// </summary>
    public static class FancyText
    {
        /// <summary>
        /// Draws text in foreColor over a halo of backColor that reaches blurAmount pixels around
        /// it and fades out, on a transparent picture just big enough for both.
        /// </summary>
        public static BitmapImage BitmapImageFromText(string text, Font font, Color foreColor, Color backColor, int blurAmount)
        {
            SizeF size;
            using (Bitmap measure = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(measure))
            {
                size = g.MeasureString(text, font);
            }
            using (Bitmap bitmap = new Bitmap((int)Math.Ceiling(size.Width) + blurAmount * 2, (int)Math.Ceiling(size.Height) + blurAmount * 2))
            using (MemoryStream ms = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    // The halo: the text drawn faintly at every offset within blurAmount, so it
                    // is strongest next to the letters.
                    using (Brush halo = new SolidBrush(Color.FromArgb(255 / (blurAmount + 1), backColor)))
                    {
                        for (int x = -blurAmount; x <= blurAmount; x++)
                        {
                            for (int y = -blurAmount; y <= blurAmount; y++)
                            {
                                if (x * x + y * y <= blurAmount * blurAmount)
                                {
                                    g.DrawString(text, font, halo, blurAmount + x, blurAmount + y);
                                }
                            }
                        }
                    }
                    using (Brush fore = new SolidBrush(foreColor))
                    {
                        g.DrawString(text, font, fore, blurAmount, blurAmount);
                    }
                }
                bitmap.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
