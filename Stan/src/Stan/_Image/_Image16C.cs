using System.Drawing;
using System.Drawing.Imaging;

namespace Stan._Image
{
    /// <summary>
    /// Представляет цветное изображение, хранящееся как массив RGBPixel (каналы красный-зелёный-синий по ushort).
    /// </summary>
    public class _Image16C : _ImageBase<RGBPixel>
    {
        /// <summary>
        /// EXPERIMENTAL! Сохранённая гистограмма изображения, чтобы не пересчитывать каждый тик таймера новую гистограмму.
        /// </summary>
        private HistogramC _histogram;

        /// <summary>
        /// EXPERIMENTAL! Stopwatch для отладки. Делаю отдельным полем, чтобы не создавать новые объекты каждый тик таймера для отслеживания производительности.
        /// </summary>
        public System.Diagnostics.Stopwatch stopWatch;

        /// <summary>
        /// Создает пустое изображение заданного размера
        /// </summary>
        /// <param name="width">Ширина изображения</param>
        /// <param name="height">Высота изображения</param>
        public _Image16C(int width, int height)
            : base(width, height)
        {
            // Marks the image as colour, as every constructor of this class does.
            isColor = true;
            // Created once per image so that timing on every timer tick does not allocate a new
            // Stopwatch.
            stopWatch = new System.Diagnostics.Stopwatch();
        }
        /// <summary>
        /// Создает пустое изображение
        /// </summary>
        public _Image16C()
        {
            isColor = true;
            stopWatch = new System.Diagnostics.Stopwatch();
        }

        /// <summary>
        /// Создает изображение по Bitmap
        /// </summary>
        /// <param name="bmp">Bitmap, из которого будет создано изображение</param>
        public _Image16C(Bitmap bmp)
        {
            
            // The size comes from the bitmap, and len must equal wid * hig because every loop in
            // this class runs to len.
            hig = bmp.Height;
            wid = bmp.Width;
            len = wid * hig;
            // Pixel data is read out of the bitmap itself, so any later change to bmp does not
            // reach this image.
            data = BitmapBytes.GetWordsColor(bmp);
            pixelFormat = bmp.PixelFormat;
            isColor = true;
            stopWatch = new System.Diagnostics.Stopwatch();
        }

        /// <summary>
        /// Создает изображение по массиву
        /// </summary>
        /// <param name="arr">Массив, из которого будет создано изображение</param>
        /// <param name="width">Ширина изображения. Не должна быть больше, чем ширина в bytesPerPixel * wid</param>
        /// <param name="height">Высота изображения. Не должна быть больше, чем высота</param>
        /// <param name="pixelFormat">PixelFormat, подразумевающийся массивом NOTE: Не проверяется!</param>
        public _Image16C(RGBPixel[] arr, int width, int height, PixelFormat pixelFormat)
            : base(arr, width, height, pixelFormat)
        {
            isColor = true;
            stopWatch = new System.Diagnostics.Stopwatch();
        }

        /// <summary>
        /// Создает изображение по массиву, хранящему каждый канал пикселя ushort'ом
        /// </summary>
        /// <param name="arr">Массив, из которого будет создано изображение</param>
        /// <param name="width">Ширина изображения. Не должна быть больше, чем ширина в bytesPerPixel * wid</param>
        /// <param name="height">Высота изображения. Не должна быть больше, чем высота</param>
        /// <param name="pixelFormat">PixelFormat, подразумевающийся массивом NOTE: Не проверяется!</param>
        public _Image16C(ushort[] arr, int width, int height, PixelFormat pixelFormat)
        {
            isColor = true;
            // The source array holds three ushort channels per pixel in red, green, blue order, so
            // arr needs at least width * height * 3 elements; for a 2x2 image that is 12 values.
            RGBPixel[] localData = new RGBPixel[width * height];
            wid = width;
            hig = height;
            this.pixelFormat = pixelFormat;
            len = wid * hig;
            for (int i = 0; i < len; ++i)
            {
                // Pixel i reads channels i*3, i*3+1 and i*3+2; pixel 1, for example, takes arr[3],
                // arr[4] and arr[5].
                localData[i].red = arr[i * 3];
                localData[i].green = arr[i * 3 + 1];
                localData[i].blue = arr[i * 3 + 2];
            }
            data = localData;
        }

        /// <summary>
        /// Возвращает Bitmap, построенный по данным объекта.
        /// </summary>
        /// <returns>Bitmap, построенный по данным объекта</returns>
        public override unsafe Bitmap ToBmp()
        {
            // The bitmap always has 24 bits per pixel, whatever pixelFormat holds.
            Bitmap b = new Bitmap(wid, hig);
            BitmapData bmData = b.LockBits(new Rectangle(0, 0, wid, hig), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            // Stride is rounded up to a multiple of 4 bytes. For wid = 5 the stride is 16 and the
            // row data is 15 bytes, so 1 padding byte is skipped at the start of every row after
            // the first.
            int nOffset = bmData.Stride - wid * 3;
            byte* ptr = (byte*)bmData.Scan0.ToPointer();
            // Наверное, можно сделать это быстрее, используя отдельные индексы к вычислению Red, Blue и Green из Stan.RGB, но здесь и так неплохо.
            for (int i = 0, x = 0, y = 0; y < hig; ++y)
            {
                for (x = 0; x < wid; ++x)
                {
                    // The padding is skipped when a new row begins, so the first row starts right
                    // at Scan0.
                    if ((y > 0) && (x == 0))
                        ptr += nOffset;
                    // cast нужен, чтобы от переполнения не было
                    *ptr = (byte)(data[i].blue >> 8);
                    *(ptr + 1) = unchecked((byte)(data[i].green >> 8));
                    *(ptr + 2) = unchecked((byte)(data[i].red >> 8));
                    // Each 24bpp pixel takes 3 bytes. Only the high byte of each 16-bit channel is
                    // written, so 0xABCD becomes 0xAB. Format24bppRgb keeps blue in the first
                    // byte and red in the third.
                    ptr += 3;
                    ++i;
                }
            }
            // The bits must be unlocked before the bitmap is drawn or locked again.
            b.UnlockBits(bmData);
            return b;
        }

        /// <summary>
        /// Зануляет изображение
        /// </summary>
        public override void Zero()
        {
            for (int i = 0; i < len; ++i)
                data[i].red = data[i].green = data[i].blue = 0;
            // The cached histogram is dropped, so the next GetHistogram builds a new one.
            _histogram = null;
        }

        /// <summary>
        /// Для цветного изображения ничего не делает.
        /// </summary>
        public override void CopyAray2Bitmap(ref Bitmap bmp) { }


        /// <summary>
        /// концептуально тоже, что и .Clone, только возвращает тип _Image16C
        /// </summary>
        /// <returns>_Image16C, со всеми данными от объекта</returns>
        public virtual unsafe _Image16C Clone()
        {
            // The parameterless constructor leaves all fields unset, so each one is copied below.
            _Image16C t = new _Image16C();
            t.wid = this.wid;

            t.hig = this.hig;
            // A new array is made, so the clone never shares pixels with this image.
            t.data = new RGBPixel[wid * hig];

            fixed (RGBPixel* source = this.data)
                fixed (RGBPixel* target = t.data)
                {
                    // RGBPixel is copied as three ushorts in a row, so the loop moves len * 3
                    // words. This depends on RGBPixel holding exactly three ushort fields with no
                    // padding.
                    int wordCount = len * 3;
                    ushort* p = (ushort*)target, s = (ushort*)source;
                    for (int i = 0; i < wordCount; i++)
                    { *p = *s; ++s; ++p; }
                }
            // isColor is not copied here, and neither is the histogram.
            t.len = this.len;
            t.pixelFormat = this.pixelFormat;
            return t;
        }
        /// <summary>
        /// Копирует данный объект в im. Осуществляется побитное копирование.
        /// </summary>
        /// <param name="im">Объект, в который копируется данный объект.</param>
        public unsafe void Copy(_Image16C im)
        {
            // Only the pixel count is checked. Images of 4x6 and 6x4 pass, and wid and hig of im
            // stay as they were.
            if (im.len != len)
                throw new System.ArgumentException("_Image16Color.Copy: изображения разного размера");
            int wordCount = len * 3;
            fixed (RGBPixel* source = this.data)
                fixed (RGBPixel* target = im.data)
                {
                    ushort* p = (ushort*)target, s = (ushort*)source;
                    for (int i = 0; i < wordCount; i++)
                    { *p = *s; ++s; ++p; }
                }
        }


        /// <summary>
        /// Гистограма.
        /// </summary>
        /// <returns>HistogramC, рассчитанный для объекта.</returns>
        public HistogramC GetHistogram(int bits)
        {
            // The first call fixes the bit depth. Later calls recount against the same source
            // array and ignore a changed bits value, and if Zero ran in between, the cache is
            // rebuilt.
            if (_histogram == null) _histogram = new HistogramC(data, bits);
            else _histogram.ReCalculate();
            return _histogram;
        }

        #region Индексаторы для интегрирования класса с кодом, предполагающим единоразмерную межстрочную адресацию пикселей изображения (через [i]), или двумерную (используя [i,j])
            /// <summary>
            /// Линейный доступ к элементу data (без учета ширины)
            /// </summary>
            /// <param name="idx">Индекс индексируемого элемента</param>
            /// <returns>RGBPixel в позиции idx в массиве хранимых данных</returns>
            public RGBPixel this[int idx]
            {
                get { return data[idx]; }
                // Each channel is assigned separately, so the pixel in the array is changed in
                // place.
                set { data[idx].red = value.red; data[idx].green = value.green; data[idx].blue = value.blue; }
            }
            /// <summary>
            /// Доступ к элементу data с учетом ширины
            /// </summary>
            /// <param name="idx">Позиция индексируемого элемента по ширине</param>
            /// <param name="idy">Позиция индексируемого элемента по высоте</param>
            /// <returns>RGBPixel в позиции idx,idy в массиве хранимых данных</returns>
            public RGBPixel this[int idx, int idy]
            {
                // Data is stored row by row, so (x, y) maps to y * wid + x; with wid = 10, pixel
                // (3, 2) is element 23. No bounds check is made per axis, so an x of wid or more
                // reads from the next row.
                get { return data[idy * wid + idx]; }
                set { int k = idy * wid + idx;  data[k].red = value.red; data[k].green = value.green; data[k].blue = value.blue; }
            }
        #endregion
    }
}
