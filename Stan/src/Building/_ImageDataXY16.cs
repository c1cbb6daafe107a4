using System;
using System.Drawing.Imaging;
using System.Drawing;

namespace Building
{
    /// <summary>
    /// Класс, упрощающий работу с технологическими, неформатированными изображениями в Building-ах.
    /// </summary>
    public class _ImageDataXY16
    {
        /// <summary>
        /// Данные изображения. Доступ для удобства (для доступа в интерфейс класса _Image4).
        /// </summary>
        ushort[,] data;
        /// <summary>
        /// Данные изображения. Внимание, отдаётся ссылка на внутренний массив! Осторожно с этим!
        /// </summary>
        public ushort[,] Data { get { return data; } }

        /// <summary>
        /// Ширина хранимого изображения
        /// </summary>
        internal int wid;
        /// <summary>
        /// Высота хранимого изображения
        /// </summary>
        internal int hig;
        /// <summary>
        /// Длина хранимого изображения
        /// </summary>
        int len;
        /// <summary>
        /// Длина хранимого изображения
        /// </summary>
        public int Length { get { return len; } }
        /// <summary>
        /// PixelFormat изображения.
        /// </summary>
        public PixelFormat pixelFormat;

        /// <summary>
        /// Конструктор _Image по высоте и ширине.
        /// Избегать создания класса без высоты и ширины, если не использовать фабричные методы создания этого класса из качестве глубокой копии - 
        /// тогда создание класса без параметров оправдано.
        /// </summary>
        /// <param name="width">Ширина хранимого изображения</param>
        /// <param name="height">Высота хранимого изображения</param>
        internal _ImageDataXY16 (int width, int height)
        {
            // The array is indexed [y, x], so rows come first.
            data = new UInt16[height, width];
            hig = height;
            wid = width;
            len = wid * hig;
            pixelFormat = PixelFormat.Undefined;
        }
        /// <summary>
        /// Конструктор _Image по указанному Bitmap.
        /// </summary>
        internal _ImageDataXY16(Bitmap bmp) { }
        /// <summary>
        /// Конструктор _Image по списку значений и указанным параметрам ширины, высоты и формата пикселей.
        /// Функция не выполняет никаких проверок того, насколько хорошо сходятся параметры высоты и ширины.
        /// </summary>
        /// <param name="arr">Массив, соответствующий значениям хранимого изображения.</param>
        /// <param name="width">Ширина хранимого массива</param>
        /// <param name="height">Высота хранимого массива</param>
        /// <param name="pixelFormat">Формат пикселей хранимого изображения.</param>
        internal _ImageDataXY16 (UInt16 [,] arr, int width, int height, PixelFormat pixelFormat)
        {
            // The array is kept by reference, and its size is not checked.
            data = arr;
            hig = height;
            wid = width;
            len = wid * hig;
            this.pixelFormat = pixelFormat;
        }
        /// <summary>
        /// Конструктор _Image по списку значений и указанным параметрам ширины, высоты и формата пикселей.
        /// Функция не выполняет никаких проверок того, насколько хорошо сходятся параметры высоты и ширины.
        /// </summary>
        /// <param name="arr">Массив, соответствующий значениям хранимого изображения.</param>
        /// <param name="width">Ширина хранимого массива</param>
        /// <param name="height">Высота хранимого массива</param>
        /// <param name="pixelFormat">Формат пикселей хранимого изображения.</param>
        internal _ImageDataXY16(UInt16[] arr, int width, int height, PixelFormat pixelFormat)
        {
            hig = height;
            wid = width;
            this.pixelFormat = pixelFormat;
            len = wid * hig;
            // A new array is built, so later changes to arr are not seen here.
            data = new ushort[hig, wid];
            int index=0;
            // arr is laid out row by row; element i * width + j becomes data[i, j].
            for (int i = 0; i < height; ++i)
                for (int j = 0; j < width; ++j, ++index)
                    data[i, j] = arr[index];
        }

        /// <summary>
        /// Clone: клонирование объекта
        /// </summary>
        /// <returns>_ImageDataXY16 с полями, копированными от текущего объекта</returns>
        public _ImageDataXY16 Clone()
        {
            _ImageDataXY16 t=new _ImageDataXY16();
            t.wid = this.wid;
            t.hig = this.hig;
            // Clone on a ushort[,] copies every value.
            t.data = (UInt16[,])this.data.Clone();
            t.len = this.len;
            t.pixelFormat = this.pixelFormat;
            return t;
        }

        /// <summary>
        /// Закрытый конструктор по умолчанию, обеспечивающий инициализацию в случае методов Copy, Clone или подобных
        /// </summary>
        _ImageDataXY16() {}

        /// <summary>
        /// Доступ к хранимому изображению посредством координат
        /// </summary>
        /// <param name="x">Координата пикселя по х</param>
        /// <param name="y">Координата пикселя по y</param>
        /// <returns>Значение пикселя с заданными координатами</returns>
        public ushort this[int x, int y]
        {
            // The indexer takes (x, y) but reads data[y, x].
            get { return data[y, x]; }
            set { data[y, x] = value; }
        }

        #region Работа с отрисовкой (попытка)
        /// <summary>
        /// ОБРАТИ ВНИМАНИЕ! Картинка конвертируется в монохромную при этой операции (берется старший байт значений)!
        /// Создает Bitmap по данным объекта.
        /// 
        /// Новая реализация, работающая с двумерным изображением: [wid,hig] => bmp([wid*3+alligment, hig])
        /// </summary>        
        public unsafe Bitmap ToBmp()
        {
            Bitmap b = new Bitmap(wid, hig);
            // The bitmap is always 24bpp, whatever pixelFormat holds.
            BitmapData bmData = b.LockBits(new Rectangle(0, 0, wid, hig), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            int nOffset = bmData.Stride - wid * 3;
            byte* ptr = (byte*)bmData.Scan0.ToPointer();
            // Наверное, можно сделать это быстрее, используя отдельные индексы к вычислению Red, Blue и Green из Stan.RGB, но здесь и так неплохо.
            for (int i = 0, j=0; i < hig; ++i)
                for (j = 0; j < wid; ++j)
                {
                    // The row padding is skipped at the start of each row after the first.
                    if ((i > 0) && (j == 0))
                        ptr += nOffset;
                    // cast нужен, чтобы от переполнения не было
                    *(ptr+1) =  *(ptr+2)= *ptr= (byte)((data[i,j] >> 8) & 0xFF);
                    ptr += 3;
                }
            b.UnlockBits(bmData);
            return b;
        }
        #endregion
    }
}
