using System;
using System.Drawing.Imaging;
using System.Drawing;

namespace Building
{
    /// <summary>
    /// Класс, упрощающий работу с технологическими, неформатированными изображениями в Building-ах.
    /// </summary>
    public class _ImageDataXY32
    {
        /// <summary>
        /// Данные изображения. Доступ для удобства (для доступа в интерфейс класса _Image4).
        /// </summary>
        internal UInt32[,] data;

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
        internal _ImageDataXY32 (int width, int height)
        {
            // The array is indexed [y, x], so rows come first.
            data = new UInt32[height, width];
            hig = height;
            wid = width;
            len = wid * hig;
            pixelFormat = PixelFormat.Undefined;
        }
        /// <summary>
        /// Конструктор _Image по указанному Bitmap.
        /// </summary>
        internal _ImageDataXY32(Bitmap bmp) { }
        /// <summary>
        /// Конструктор _Image по списку значений и указанным параметрам ширины, высоты и формата пикселей.
        /// Функция не выполняет никаких проверок того, насколько хорошо сходятся параметры высоты и ширины.
        /// </summary>
        /// <param name="arr">Массив, соответствующий значениям хранимого изображения.</param>
        /// <param name="width">Ширина хранимого массива</param>
        /// <param name="height">Высота хранимого массива</param>
        /// <param name="pixelFormat">Формат пикселей хранимого изображения.</param>
        internal _ImageDataXY32 (UInt32 [,] arr, int width, int height, PixelFormat pixelFormat)
        {
            // The array is kept by reference, and its size is not checked against width and
            // height.
            data = arr;
            hig = height;
            wid = width;
            len = wid * hig;
            this.pixelFormat = pixelFormat;
        }

        /// <summary>
        /// Clone: клонирование объекта
        /// </summary>
        /// <returns>_ImageDataXY32 с полями, копированными от текущего объекта</returns>
        public _ImageDataXY32 Clone()
        {
            _ImageDataXY32 t=new _ImageDataXY32();
            t.wid = this.wid;
            t.hig = this.hig;
            // Clone on a UInt32[,] copies every value.
            t.data = (UInt32[,])this.data.Clone();
            t.len = this.len;
            t.pixelFormat = this.pixelFormat;
            return t;
        }

        /// <summary>
        /// Закрытый конструктор по умолчанию, обеспечивающий инициализацию в случае методов Copy, Clone или подобных
        /// </summary>
        private _ImageDataXY32() {}
        
        /// <summary>
        /// Доступ к хранимому изображению посредством координат
        /// </summary>
        /// <param name="x">Координата пикселя по х</param>
        /// <param name="y">Координата пикселя по y</param>
        /// <returns>Значение пикселя с заданными координатами</returns>
        public uint this[int x, int y]
        {
            // The indexer takes (x, y) but reads data[y, x], to match the row-first layout.
            get { return data[y, x]; }
            set { data[y, x] = value; }
        }
    }
}
