/*
 * Holds a single-channel image as a row-major ushort array with its width, height, element count
 * and source pixel format. It is built empty, from a Bitmap through BitmapBytes.GetWords16, or
 * around an existing array; CopyAray2Bitmap writes each value's high byte into all three channels
 * of a 24bpp bitmap, so reading a 24bpp bitmap and writing it back gives a grey image of its blue
 * channel.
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
  public class _ImageData16
  {
    public ushort[] data;
    public int wid;
    public int hig;
    private int len;
    public PixelFormat pixelFormat;
    public int Length { get { return len; } }

    public _ImageData16(int width, int height)
    {
      data = new ushort[height * width];
      hig = height;
      wid = width;
      len = wid * hig;
      pixelFormat = PixelFormat.Undefined;
    }

    public _ImageData16(Bitmap bmp)
    {
      hig = bmp.Height;
      wid = bmp.Width;
      len = wid * hig;
      data = BitmapBytes.GetWords16(bmp);
      pixelFormat = bmp.PixelFormat;
    }

    /// <summary>
    /// arr is stored as given, not copied, so later changes to it show in this image; its length is
    /// not checked against width times height.
    /// </summary>
    public _ImageData16(ushort[] arr, int width, int height, PixelFormat pixelFormat)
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
    public _ImageData16 Clone()
    {
      _ImageData16 ret = new _ImageData16();
      ret.wid = this.wid;
      ret.hig = this.hig;
      ret.data = (ushort[])this.data.Clone();
      ret.len = this.len;
      ret.pixelFormat = pixelFormat;

      return ret;
    }

    /// <summary>
    /// Конструктор иничиализирует все поля 0
    /// </summary>
    private _ImageData16()
    {
    }

    public ushort this[int idx]
    {
      get { return data[idx]; }
    }

    public ushort this[int idx, int idy]
    {
      get
      {
        // Row-major: with wid 640, pixel (10, 2) is data[2 * 640 + 10], that is data[1290].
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
        // A bitmap passed in must be at least wid by hig, since that whole rectangle is locked.
        bmp = new Bitmap(wid, hig, PixelFormat.Format24bppRgb);
      }
      BitmapData bmd = bmp.LockBits
(new Rectangle(0, 0, wid, hig), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
      int padding = bmd.Stride - wid * 3;


      byte* ptr = (byte*)(bmd.Scan0.ToPointer());
      for (int i = 0; i < data.Length; i++)
      {
        // Takes the high byte, undoing the scaling in GetWords16: 51200 >> 8 = 200.
        int b = (data[i] >> 8) & 0xff;

        *ptr++ = (byte)b;
        *ptr++ = (byte)b;
        *ptr++ = (byte)b;
        if ((i + 1) % wid == 0) { ptr += padding; }
      }
      bmp.UnlockBits(bmd);


    }

    /// <summary>
    /// Обнулить
    /// </summary>
    public void Zero()
    {
      for (int i = 0; i < this.Length; i++)
      {
        data[i] = 0;
      }
    }

  }
}
