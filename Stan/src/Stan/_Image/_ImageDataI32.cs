using System;
using System.Drawing;

namespace Stan._Image
{
    /// <summary>
    /// Класс, упрощающий работу с технологическими, неформатированными изображениями.
    /// Интерфейс представлен вместе с реализацией, отдельного интерфейса не предполагается.
    /// </summary>
    [Serializable]
    public class _ImageDataI32
    {
        /// <summary>
        /// снятые данные (для проброса в интерфейс)
        /// </summary>
        public Int32[] data;
        /// <summary>
        /// Ширина объекта
        /// </summary>
        public int wid;
        /// <summary>
        /// Высота объекта
        /// </summary>
        public int hig;
        /// <summary>
        /// Длина объекта (ширина * высота).
        /// </summary>
        int len;
        /// <summary>
        /// Длина объекта.
        /// </summary>
        public int Length { get { return len; } }
        /// <summary>
        /// Формат загруженного изображения (почти полностью игнорируется).
        /// </summary>
        public System.Drawing.Imaging.PixelFormat pixelFormat;

        /// <summary>
        /// Конструктор по ширине, высоте.
        /// </summary>
        /// <param name="width">Ширина, заданная изображению</param>
        /// <param name="height">Высота, заданная изображению</param>
        public _ImageDataI32(int width, int height)
        {
            // The array is stored row by row, so its length is height * width.
            data = new Int32[height * width];
            hig = height;
            wid = width;
            len = wid * hig;
            pixelFormat = System.Drawing.Imaging.PixelFormat.Undefined;
        }
        /// <summary>
        /// Конструктор по Bitmap.
        /// </summary>
        /// <param name="bmp">Bitmap, из которого будут получены данные. Никаких проверок и перехвата ошибок не выполняется.</param>
        public _ImageDataI32(System.Drawing.Bitmap bmp)
        {
            hig = bmp.Height;
            wid = bmp.Width;
            len = wid * hig;
            // The array comes from BitmapBytes, and this constructor makes no further checks.
            data = BitmapBytes.GetWordsI32(bmp);
            pixelFormat = bmp.PixelFormat;
        }

        /// <summary>
        /// Конструктор по инициализированному списку данных.
        /// </summary>
        /// <param name="arr">Сырые данные, ширина и высота изображения интреп-я _Image 
        /// должны быть согласованны с числом элементов в arr.</param>
        /// <param name="width">Ширина, предполагаема данной информацией.</param>
        /// <param name="height">Высота, предполагаема данной информацией.</param>
        /// <param name="pixelFormat">Будет скопировано без изменений и игнорировано.</param>
        public _ImageDataI32(int[] arr, int width, int height, System.Drawing.Imaging.PixelFormat pixelFormat)
        {
            // The array is stored by reference, not copied, so the caller and this object share
            // the same pixels.
            data = arr;
            hig = height;
            wid = width;
            len = wid * hig;
            this.pixelFormat = pixelFormat;
        }

        /// <summary>
        /// Clone: клонирование объекта
        /// </summary>
        /// <returns>_ImageDataI32 с полями, копированными от текущего объекта</returns>
        public _ImageDataI32 Clone()
        {
            // The protected constructor leaves every field unset, so each one is set here.
            _ImageDataI32 t = new _ImageDataI32();
            t.wid = this.wid;
            t.hig = this.hig;
            // Array.Clone makes a shallow copy, which is a full copy for an int array.
            t.data = (Int32[])this.data.Clone();
            t.len = this.len;
            t.pixelFormat = this.pixelFormat;
            return t;
        }



        /// <summary>
        /// This is only for Clone and for derived types; it leaves data null.
        /// </summary>
        protected _ImageDataI32() { }
        #region Индексаторы для интегрирования класса с кодом, предполагающим единоразмерную межстрочную адресацию пикселей изображения (через [i]), или двумерную (используя [i,j])
        /// <summary>
        /// Линейный доступ к элементу data (без учета ширины)
        /// </summary>
        /// <param name="idx">Индекс индексируемого элемента</param>
        /// <returns>Значение в позиции idx в массиве хранимых данных</returns>
        public int this[int idx]
        {
            get { return data[idx]; }
            set { data[idx] = value; }

        }
        /// <summary>
        /// Доступ к элементу data с учетом ширины
        /// </summary>
        /// <param name="idx">Позиция индексируемого элемента по ширине</param>
        /// <param name="idy">Позиция индексируемого элемента по высоте</param>
        /// <returns>Значение в позиции idx,idy в массиве хранимых данных</returns>
        public int this[int idx, int idy]
        {
            // Index is y * wid + x, the same row-by-row layout as the linear indexer.
            get { return data[idy * wid + idx]; }
            set { data[idy * wid + idx] = value; }
        }
        #endregion

        /// <summary>
        /// Реально копирует данные из внутренней переменной интерфейса в Bitmap (монохромно, биты 8..15 каждого значения). Размер Bitmap предполагается, что соответствует wid и hig.
        /// </summary>
        /// <param name="bmp">Битмап куда записывается результат</param>
        public unsafe void CopyAray2Bitmap(ref System.Drawing.Bitmap bmp)
        {
            // A null bitmap is created at wid x hig. A bitmap passed in must be at least that
            // size, or LockBits fails.
            if (bmp == null) bmp = new Bitmap(wid, hig, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData bmData = bmp.LockBits(new Rectangle(0, 0, wid, hig), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // This is the count of padding bytes at the end of each row, since the stride is
            // rounded up to 4 bytes.
            int nOffset = bmData.Stride - wid * 3;
            byte* ptr = (byte*)bmData.Scan0.ToPointer();
            // Наверное, можно сделать это быстрее, используя отдельные индексы к вычислению Red, Blue и Green из Stan.RGB, но здесь и так неплохо.
            for (int i = 0; i < data.Length; ++i)
            {
                // Padding is skipped each time i crosses a row boundary (a multiple of wid). The
                // loop runs to data.Length, so data must not be longer than wid * hig.
                if ((i != 0) && (i % wid == 0)) ptr += nOffset;

                // Only bits 8..15 are kept, so 0x1234 gives 0x12 and higher bits are lost. The
                // value is written to all three channels to make a grey pixel.
                int pix = (data[i] >> 8) & 0xff;
                                
                *ptr = (byte)pix;
                *(ptr + 1) = (byte)pix;
                *(ptr + 2) = (byte)pix;
                ptr += 3;

            }

            // The bitmap must be unlocked before it is used again.
            bmp.UnlockBits(bmData);

        }

        /// <summary>
        /// Копирует данный объект в im. Осуществляется побитное копирование.
        /// </summary>
        /// <param name="im">Объект, в который копируется данный объект.</param>
        public void Copy(_ImageDataI32 im)
        {
            // Only the total length is compared; the width and height of im are not changed.
            if (im.len != len) throw new System.ArgumentException("_ImageData32.Copy: изображения разного размера");
            for (int i = 0; i < len; ++i) im.data[i] = this.data[i];
        }

        /// <summary>
        /// Копирует пиксели данного объекта в im. Осуществляется поячеечное копирование пикселей.
        /// </summary>
        /// <param name="im">Объект, в который копируются пиксели.</param>
        /// <param name="wid">Ширина копируемой области.</param>
        /// <param name="hig">Высота копируемой области.</param>
        public void Copy(_ImageDataI32 im, int wid, int hig)
        {
            // Only the total size of im is checked. im[x, y] uses the width of im, so if im is
            // narrower than wid, rows run into each other.
            if (im.len < wid * hig) throw new System.ArgumentException("ImageType.Copy: слишком маленькое изображение");

            // Both sides are indexed with their own width, so this copies a wid x hig rectangle
            // from the top-left corner.
            for (int y = 0; y < hig; ++y)
                for (int x = 0; x < wid; ++x)
                    im[x, y] = this[x, y];
        }

        /// <summary>
        /// Зануляет изображение
        /// </summary>
        public void Zero() { for (int i = 0; i < Length; ++i) data[i] = 0; }
    }
}
