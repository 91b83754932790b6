/*
 * Turns an image into a Color array indexed [x, y]. It copies a 32-bit ARGB version of the pixels
 * into a managed byte buffer in one Marshal.Copy, then decodes each 4-byte pixel.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace EvdeFen
{
    public class ImageUtils
    {
        public static Color[,] GetColorArrayFromImage(Image image)
        {
            // Working on a copy leaves the caller's image unlocked, and LockBits with
            // Format32bppArgb converts any source format to 4 bytes per pixel.
            Bitmap bitmap = new Bitmap(image);


            // Lock the bitmap's bits.
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), 
                                                    ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // Stride is the byte length of one row, which can include padding, so the buffer size
            // and each row's start use stride rather than Width·4.
            int stride = bitmapData.Stride;

            // Declare an array to hold the bytes of the bitmap.
            byte[] bitmapBytes = new byte[stride * bitmap.Height];

            // Copy the RGB values into the array.
            Marshal.Copy(bitmapData.Scan0, bitmapBytes, 0, bitmapBytes.Length);

            // Unlock the bits.
            bitmap.UnlockBits(bitmapData);

            // Create Array of colors
            Color[,] colors = new Color[bitmap.Width, bitmap.Height];
            int rowStart = 0;

            for (int y = 0; y < bitmap.Height; y++)
            {
                int a = rowStart;
                for (int x = 0; x < bitmap.Width; x++)
                {
                    // In memory each pixel is stored blue, green, red, alpha, so the bytes are
                    // reordered for FromArgb; the pixel at column 2 of row 1 starts at stride + 8.
                    byte blue = bitmapBytes[a];
                    byte green = bitmapBytes[a + 1];
                    byte red = bitmapBytes[a + 2];
                    byte alpha = bitmapBytes[a + 3];
                    colors[x, y] = Color.FromArgb(alpha, red, green, blue);
                    a += 4;
                }
                // Set the scanline to the next row.
                rowStart += stride;
            }
            bitmap.Dispose();

            return colors;
        }
	}
}
