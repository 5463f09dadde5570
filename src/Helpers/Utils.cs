/*
 * Copies a bitmap into a new 16-bit ARGB1555 bitmap pixel by pixel through unsafe pointers. Pixels
 * equal to 0x8000 or 0xFFFF are not copied, so those spots keep the new bitmap's initial contents.
 * The source is only read.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace VellaTra.Helpers
{
    public static class Utils
    {
        // Razor uses color code 0x8000 (boring black) to allow transparent pixels.
        public static unsafe Bitmap ConvertBmp(Bitmap bmp)
        {
            BitmapData bd_src = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format16bppArgb1555);
            ushort* line_src = (ushort*)bd_src.Scan0;
            // Stride counts bytes, so shifting right by one gives the row step in 16-bit pixels,
            // padding included.
            int delta_src = bd_src.Stride >> 1;

            Bitmap new_bmp = new Bitmap(bmp.Width, bmp.Height, System.Drawing.Imaging.PixelFormat.Format16bppArgb1555);
            BitmapData bd_dst = new_bmp.LockBits(new Rectangle(0, 0, new_bmp.Width, new_bmp.Height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format16bppArgb1555);
            ushort* line_dst = (ushort*)bd_dst.Scan0;
            int delta_dst = bd_dst.Stride >> 1;

            for (int y = 0; y < bmp.Height; ++y, line_src += delta_src, line_dst += delta_dst)
            {
                ushort* cur_src = line_src;
                ushort* cur_dst = line_dst;

                for (int x = 0; x < bmp.Width; ++x)
                {
                    // Both values are passed over, so they do not reach the copy.
                    if (cur_src[x] == 0x8000 || cur_src[x] == 0xFFFF)
                    {
                        continue;
                    }

                    cur_dst[x] = cur_src[x];
                }
            }

            // Both locks must be released before the bitmaps are used again; new_bmp goes to the
            // caller.
            bmp.UnlockBits(bd_src);
            new_bmp.UnlockBits(bd_dst);

            return new_bmp;
        }
    }
}
