using System.Drawing;
using System.Drawing.Imaging;

namespace Stan._Image
{
    /// <summary>
    /// Общая основа изображений _Image16G и _Image16C: данные построчно, размеры и формат.
    /// </summary>
    public abstract class _ImageBase<T> : IImage
    {
        /// <summary>
        /// Данные изображения, построчно: пиксель (x, y) лежит в y * wid + x.
        /// </summary>
        public T[] data;
        public int wid;
        public int hig;
        /// <summary>
        /// Длина изображения (ширина * высота).
        /// </summary>
        protected int len;
        public int Len { get { return len; } }
        public PixelFormat pixelFormat;
        protected bool isColor;
        /// <summary>
        /// Одиночный, нечётный или чётный кадр.
        /// </summary>
        public enOddEvenframe oddEven;

        protected _ImageBase() { }

        protected _ImageBase(int width, int height)
            : this(new T[width * height], width, height, PixelFormat.Undefined) { }

        protected _ImageBase(T[] arr, int width, int height, PixelFormat pixelFormat)
        {
            // The array is kept by reference, not copied.
            data = arr;
            wid = width;
            hig = height;
            len = wid * hig;
            this.pixelFormat = pixelFormat;
        }

        public bool isColorImage() { return isColor; }

        public abstract Bitmap ToBmp();

        public abstract void Zero();

        public abstract void CopyAray2Bitmap(ref Bitmap bmp);
    }
}
