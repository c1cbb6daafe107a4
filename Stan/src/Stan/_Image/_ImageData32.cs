/*
 * Holds a single-channel image as a row-major uint array with its width, height, element count and
 * source pixel format, filled from a Bitmap by BitmapBytes.GetWords32, from an existing array, or
 * with zeros. CopyAray2Bitmap writes bits 8 to 15 of each value as a grey 24bpp pixel, and Copy
 * moves the pixels into another image with the same element count.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Win32.SafeHandles;

namespace Stan._Image
{
  /// <summary>
  /// Класс под монохромное изображение
  /// </summary>
  [Serializable]
  public class _ImageData32
  {
    public uint[] data;
    public int wid;
    public int hig;
    private int len;
    public PixelFormat pixelFormat;
    public int Length { get { return len; } }

    public _ImageData32(int width, int height)
    {
      data = new uint[height * width];
      hig = height;
      wid = width;
      len = wid * hig;
      pixelFormat = PixelFormat.Undefined;

    }

    public _ImageData32(Bitmap bmp)
    {
      hig = bmp.Height;
      wid = bmp.Width;
      len = wid * hig;
      data = BitmapBytes.GetWords32(bmp);
      pixelFormat = bmp.PixelFormat;
    }

    /// <summary>
    /// arr is kept by reference, not copied, and its length is not checked.
    /// </summary>
    public _ImageData32(uint[] arr, int width, int height, PixelFormat pixelFormat)
    {
      data = arr;
      hig = height;
      wid = width;
      len = wid * hig;
      this.pixelFormat = pixelFormat;
    }
    /// <summary>
    /// Создает копию всех параметров
    /// </summary>
    public _ImageData32 Clone()
    {
      _ImageData32 ret = new _ImageData32();
      ret.wid = this.wid;
      ret.hig = this.hig;
      ret.data = (uint[])this.data.Clone();
      ret.len = this.len;
      ret.pixelFormat = pixelFormat;

      return ret;
    }

    /// <summary>
    /// Конструктор иничиализирует все поля 0
    /// </summary>
    protected _ImageData32()
    {
    }

    public uint this[int idx]
    {
      get { return data[idx]; }
    }

    public uint this[int idx, int idy]
    {
      get
      {
        return data[idy * wid + idx];
      }

      set
      {
        data[idy * wid + idx] = value;
      }

    }

    public unsafe void CopyAray2Bitmap(ref Bitmap bmp)
    {
      if (bmp == null)
      {
        bmp = new Bitmap(wid, hig, PixelFormat.Format24bppRgb);
      }
      BitmapData bmd = bmp.LockBits
            (new Rectangle(0, 0, wid, hig), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
      int padding = bmd.Stride - wid * 3;


      byte* ptr = (byte*)(bmd.Scan0.ToPointer());
      for (int i = 0; i < data.Length; i++)
      {
        // Only bits 8 to 15 are kept: 51200 gives 200, while 70000 (0x11170) gives 0x11, that is
        // 17.
        int b = (int)(data[i] >> 8) & 0xff;

        *ptr++ = (byte)b;
        *ptr++ = (byte)b;
        *ptr++ = (byte)b;
        if ((i + 1) % wid == 0) { ptr += padding; }
      }
      bmp.UnlockBits(bmd);


    }
    /// <summary>
    /// Only the element counts must match, so a 4 by 6 target filled from a 6 by 4 image takes
    /// width 6 and height 4; its pixelFormat is left as it was.
    /// </summary>
    public void Copy(_ImageData32 im)
    {
      // The size is compared before im takes this image's size fields.
      if (im.len != len)
      { throw new ArgumentException("_ImageData32.Copy: изображения разного размера"); }
      im.len = len;
      im.wid = wid;
      im.hig = hig;
      for (int i = 0; i < len; i++)
      { im.data[i] = this.data[i]; }
    }
    /// <summary>
    /// Обнулить
    /// </summary>
    public void Zero()
    {
      // Clears Length elements, the width times height set at construction.
      for (int i = 0; i < this.Length; i++)
      {
        data[i] = 0;
      }
    }

  }
}
