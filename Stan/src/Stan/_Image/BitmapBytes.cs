/*
 * Copies a Bitmap's pixels into a flat, row-major array with one element per pixel, reading the
 * locked bits in the bitmap's own format and skipping the padding at the end of each stride. The
 * single-channel methods read 24bpp RGB, 8bpp indexed and 32bpp ARGB and keep only the first byte
 * of each pixel, which is blue for the RGB formats and the palette index for 8bpp; GetWordsColor
 * reads three colour bytes. Each byte moves into the high byte of a 16-bit range, so 200 becomes
 * 51200. Other formats leave every element 0.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Stan._Image
{
  public static class BitmapBytes
  {
    /// <summary>
    /// Values land in a uint array but stay within 0 to 65280, so the upper 16 bits are always
    /// zero.
    /// </summary>
    public static unsafe uint[] GetWords32(Bitmap input)
    {
      int w = input.Width;
      // Pixels are read in order; a row ends when (i + 1) % w is 0, and the stride padding is
      // skipped there.
      int count = input.Width * input.Height;

      BitmapData bmData = input.LockBits(
              new Rectangle(0, 0, input.Width, input.Height),
              ImageLockMode.ReadOnly, input.PixelFormat);

      uint[] bytes = new uint[count];

      if (input.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
      {
        // Stride is rounded up to a multiple of four bytes, so a 3-pixel-wide 24bpp row has stride
        // 12 and padding 3, skipped after pixels 2, 5, 8 and so on.
        int padding = bmData.Stride - w * 3;

        byte* imgPtr = (byte*)(bmData.Scan0.ToPointer());

        for (int i = 0; i < count; i++)
        {
          bytes[i] = (uint)(*imgPtr << 8);
          imgPtr += 3;
          if ((i + 1) % w == 0) { imgPtr += padding; }
        }
      }

      if (input.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
      {
        // For 8bpp a width of 5 gives stride 8 and padding 3.
        int padding = bmData.Stride - w;

        byte* imgPtr = (byte*)(bmData.Scan0.ToPointer());

        for (int i = 0; i < count; i++)
        {
          bytes[i] = (uint)(*imgPtr << 8);
          imgPtr += 1;
          if ((i + 1) % w == 0) { imgPtr += padding; }
        }
      }

      if (input.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
      {
        // A 32bpp row is already a multiple of four bytes, so padding is 0 here.
        int padding = bmData.Stride - w * 4;

        byte* imgPtr = (byte*)(bmData.Scan0.ToPointer());

        for (int i = 0; i < count; i++)
        {
          bytes[i] = (uint)(*imgPtr << 8);
          imgPtr += 4;
          if ((i + 1) % w == 0) { imgPtr += padding; }
        }
      }
      // The lock has to be released before the bitmap can be locked or drawn again.
      input.UnlockBits(bmData);

      return bytes;
    }

    /// <summary>
    /// Same as GetWords32 but into ushort; 65280 is the largest value, so the cast never loses
    /// bits.
    /// </summary>
    public static unsafe ushort[] GetWords16(Bitmap input)
    {
      int w = input.Width;
      int count = input.Width * input.Height;

      BitmapData bmData = input.LockBits(
              new Rectangle(0, 0, input.Width, input.Height),
              ImageLockMode.ReadOnly, input.PixelFormat);

      ushort[] bytes = new ushort[count];

      if (input.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
      {
        int padding = bmData.Stride - w * 3;

        byte* imgPtr = (byte*)(bmData.Scan0.ToPointer());

        for (int i = 0; i < count; i++)
        {
          bytes[i] = (ushort)(*imgPtr << 8);
          imgPtr += 3;
          if ((i + 1) % w == 0) { imgPtr += padding; }
        }
      }

      if (input.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
      {
        int padding = bmData.Stride - w;

        byte* imgPtr = (byte*)(bmData.Scan0.ToPointer());

        for (int i = 0; i < count; i++)
        {
          bytes[i] = (ushort)(*imgPtr << 8);
          imgPtr += 1;
          if ((i + 1) % w == 0) { imgPtr += padding; }
        }
      }

      if (input.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
      {
        int padding = bmData.Stride - w * 4;

        byte* imgPtr = (byte*)(bmData.Scan0.ToPointer());

        for (int i = 0; i < count; i++)
        {
          bytes[i] = (ushort)(*imgPtr << 8);
          imgPtr += 4;
          if ((i + 1) % w == 0) { imgPtr += padding; }
        }
      }
      input.UnlockBits(bmData);

      return bytes;
    }

    /// <summary>
    /// Получить цветное изображение
    /// </summary>
    public static unsafe RGBPixel[] GetWordsColor(Bitmap input)
    {
      int w = input.Width;
      int count = input.Width * input.Height;
      // Bytes per pixel: 24bpp and 32bpp ARGB are read; for any other format every value stays 0.
      int step = input.PixelFormat == PixelFormat.Format24bppRgb ? 3 :
                 input.PixelFormat == PixelFormat.Format32bppArgb ? 4 : 0;

      BitmapData bmData = input.LockBits(
              new Rectangle(0, 0, input.Width, input.Height),
              ImageLockMode.ReadOnly, input.PixelFormat);

      RGBPixel[] pixels = new RGBPixel[count];

      if (step != 0)
      {
        int padding = bmData.Stride - w * step;

        byte* imgPtr = (byte*)(bmData.Scan0.ToPointer());

        for (int i = 0; i < count; i++)
        {
          // Blue is the first byte in memory, then green, then red.
          pixels[i].blue = (ushort)(*imgPtr << 8);
          // For 32bpp the fourth byte, alpha, is stepped over and not stored.
          pixels[i].green = (ushort)(*(imgPtr + 1) << 8);
          pixels[i].red = (ushort)(*(imgPtr + 2) << 8);
          imgPtr += step;
          if ((i + 1) % w == 0) { imgPtr += padding; }
        }
      }
      input.UnlockBits(bmData);

      return pixels;
    }

    /// <summary>
    /// Получить монохромное одноканальное изображение в Int32 
    /// </summary>
    /// <param name="input">Исходный битмап</param>
    public static unsafe Int32[] GetWordsI32(Bitmap input)
    {
      // Same as GetWords16 but into Int32; the values are never negative.
      int w = input.Width;
      int count = input.Width * input.Height;

      BitmapData bmData = input.LockBits(
              new Rectangle(0, 0, input.Width, input.Height),
              ImageLockMode.ReadOnly, input.PixelFormat);

      Int32[] bytes = new Int32[count];

    if (input.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
    {
      int padding = bmData.Stride - w * 3;

      byte* imgPtr = (byte*)(bmData.Scan0.ToPointer());

      for (int i = 0; i < count; i++)
      {
        bytes[i] = *imgPtr << 8;
        imgPtr += 3;
        if ((i + 1) % w == 0) { imgPtr += padding; }
      }
    }

    if (input.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
    {
      int padding = bmData.Stride - w;

      byte* imgPtr = (byte*)(bmData.Scan0.ToPointer());

      for (int i = 0; i < count; i++)
      {
        bytes[i] = *imgPtr << 8;
        imgPtr += 1;
        if ((i + 1) % w == 0) { imgPtr += padding; }          
          }
    }

    if (input.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
    {
      int padding = bmData.Stride - w * 4;

      byte* imgPtr = (byte*)(bmData.Scan0.ToPointer());

      for (int i = 0; i < count; i++)
      {
        bytes[i] = *imgPtr << 8;
        imgPtr += 4;
        if ((i + 1) % w == 0) { imgPtr += padding; }
      }
    }
      input.UnlockBits(bmData);

      return bytes;
    }

  }
}
