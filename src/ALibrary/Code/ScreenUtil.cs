using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ALibrary.Code
{
    class ScreenUtil
    {
        /// <summary>
        /// Size in pixels of screen number AScreen, 1 being the first.
        /// </summary>
        public static void GetScreenSize(ref decimal AWidth, ref decimal AHeight, int AScreen)
        {
            System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.AllScreens[AScreen - 1].Bounds;
            AWidth = bounds.Width;
            AHeight = bounds.Height;
        }

        /// <summary>
        /// Saves ASource scaled to fit AWidth x AHeight, proportions kept, as a JPEG at ADest. A source
        /// that is "" or missing writes nothing and gives 0 x 0.
        /// </summary>
        public static void MakeThumbnail(int AWidth, int AHeight, string ASource, string ADest, out int ANewWidth, out int ANewHeight)
        {
            ANewWidth = 0;
            ANewHeight = 0;
            if (ASource == "" || !File.Exists(ASource))
                return;
            using (Image source = Image.FromFile(Path.GetFullPath(ASource)))
            {
                Rectangle r = Fit(source, 0, AWidth, AHeight);
                ANewWidth = r.Width;
                ANewHeight = r.Height;
                using (Bitmap thumb = new Bitmap(r.Width, r.Height))
                {
                    using (Graphics g = Graphics.FromImage(thumb))
                        g.DrawImage(source, 0, 0, r.Width, r.Height);
                    SaveJpeg(thumb, ADest);
                }
            }
        }

        /// <summary>
        /// One AWidth x AHeight JPEG at ADest with the three pictures side by side, each scaled to fit
        /// its third. A name that is "" or missing leaves its third blank.
        /// </summary>
        public static void DrawOneImage(int AWidth, int AHeight, string AImage1, string AImage2, string AImage3, string ADest)
        {
            int third = AWidth / 3;
            using (Bitmap result = new Bitmap(AWidth, AHeight))
            {
                using (Graphics g = Graphics.FromImage(result))
                {
                    g.Clear(Color.Black);
                    string[] images = { AImage1, AImage2, AImage3 };
                    for (int i = 0; i < 3; i++)
                    {
                        if (images[i] == "" || !File.Exists(images[i]))
                            continue;
                        using (Image source = Image.FromFile(Path.GetFullPath(images[i])))
                            g.DrawImage(source, Fit(source, i * third, third, AHeight));
                    }
                }
                SaveJpeg(result, ADest);
            }
        }

        // The largest rectangle of the image's proportions inside AWidth x AHeight, centred, from AX.
        private static Rectangle Fit(Image AImage, int AX, int AWidth, int AHeight)
        {
            decimal scale = Math.Min((decimal)AWidth / AImage.Width, (decimal)AHeight / AImage.Height);
            int w = Math.Max(1, (int)Math.Round(AImage.Width * scale));
            int h = Math.Max(1, (int)Math.Round(AImage.Height * scale));
            return new Rectangle(AX + (AWidth - w) / 2, (AHeight - h) / 2, w, h);
        }

        private static void SaveJpeg(Image AImage, string ADest)
        {
            string dest = Path.GetFullPath(ADest);
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            AImage.Save(dest, ImageFormat.Jpeg);
        }
    }
}
