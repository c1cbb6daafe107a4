using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Stan._Image
{
    /// <summary>
    /// Монохромное изображение, 16 бит на пиксель.
    /// </summary>
    public class _Image16G : _ImageBase<ushort>
    {
        private Histogram _histogram;

        public System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Произвольная метка владельца (LoopArray хранит здесь свой элемент).
        /// </summary>
        public object tag;

        public _Image16G(int width, int height) : base(width, height) { }

        /// <summary>
        /// Создает изображение по Bitmap (байт пикселя в битах 8..15).
        /// </summary>
        public _Image16G(Bitmap bmp)
            : base(BitmapBytes.GetWords16(bmp), bmp.Width, bmp.Height, bmp.PixelFormat) { }

        public ushort this[int idx, int idy]
        {
            get { return data[idy * wid + idx]; }
            set { data[idy * wid + idx] = value; }
        }

        /// <summary>
        /// Задаёт метку кадра: 0 - одиночный, 1 - нечётный, 2 - чётный.
        /// </summary>
        public void SetOddEven(int value = 0)
        {
            oddEven = (enOddEvenframe)value;
        }

        /// <summary>
        /// Копирует пиксели и метку кадра в im.
        /// </summary>
        public void Copy(_Image16G im)
        {
            if (im.wid != wid || im.hig != hig)
                throw new ArgumentException("_Image16G.Copy: изображения разного размера");
            Array.Copy(data, im.data, len);
            im.oddEven = oddEven;
        }

        public _Image16G Clone()
        {
            _Image16G t = new _Image16G((ushort[])data.Clone(), wid, hig, pixelFormat);
            t.oddEven = oddEven;
            return t;
        }

        private _Image16G(ushort[] arr, int width, int height, PixelFormat pixelFormat)
            : base(arr, width, height, pixelFormat) { }

        /// <summary>
        /// Гистограмма; создаётся один раз и пересчитывается при следующих вызовах.
        /// </summary>
        public Histogram GetHistogram(int bits)
        {
            if (_histogram == null) _histogram = new Histogram(data, bits);
            else _histogram.ReCalculate();
            return _histogram;
        }

        public override Bitmap ToBmp()
        {
            Bitmap b = null;
            CopyAray2Bitmap(ref b);
            return b;
        }

        public override void Zero()
        {
            Array.Clear(data, 0, len);
            _histogram = null;
        }

        /// <summary>
        /// Записывает изображение в Bitmap 24bpp оттенками серого (старший байт значений), как
        /// _ImageData16 над теми же данными.
        /// </summary>
        public override void CopyAray2Bitmap(ref Bitmap bmp)
        {
            new _ImageData16(data, wid, hig, pixelFormat).CopyAray2Bitmap(ref bmp);
        }
    }
}
