using System;
using System.Drawing;

namespace Stan._Image
{
    /// <summary>
    /// Класс, упрощающий работу с технологическими, неформатированными изображениями.
    /// Интерфейс представлен вместе с реализацией, отдельного интерфейса не предполагается.
    /// </summary>
    [Serializable]
    public class _ImageData<T>
    {
        /// <summary>
        /// снятые данные (для проброса в интерфейс)
        /// </summary>
        public T[] data;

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
        /// Закрываем конструктор по умолчанию. Должен быть использован только Copy или похожими методами инициализации.
        /// </summary>
        protected _ImageData() { }

        /// <summary>
        /// Конструктор по ширине, высоте.
        /// </summary>
        /// <param name="width">Ширина, заданная изображению</param>
        /// <param name="height">Высота, заданная изображению</param>
        public _ImageData(int width, int height)
        {
            // The array is stored row by row, with length height * width.
            data = new T[height * width];
            hig = height;
            wid = width;
            len = wid * hig;
            pixelFormat = System.Drawing.Imaging.PixelFormat.Undefined;
        }

        /// <summary>
        /// Конструктор по Bitmap.
        /// </summary>
        /// <param name="bmp">Bitmap из которого будут получены данные (как у _ImageDataI32, T должен быть int).</param>
        public _ImageData(System.Drawing.Bitmap bmp)
            : this((T[])(object)BitmapBytes.GetWordsI32(bmp), bmp.Width, bmp.Height, bmp.PixelFormat)
        {
        }

        /// <summary>
        /// Конструктор по инициализированному списку данных.
        /// </summary>
        /// <param name="arr">Сырые данные, ширина и высота изображения интреп-я _Image 
        /// должны быть согласованны с числом элементов в arr.</param>
        /// <param name="width">Ширина, предполагаема данной информацией.</param>
        /// <param name="height">Высота, предполагаема данной информацией.</param>
        /// <param name="pixelFormat">Будет скопировано без изменений и игнорировано.</param>
        public _ImageData(T[] arr, int width, int height, System.Drawing.Imaging.PixelFormat pixelFormat)
        {
            // The array is kept by reference, not copied.
            data = arr;
            hig = height;
            wid = width;
            len = wid * hig;
            this.pixelFormat = pixelFormat;
        }


        /// <summary>
        /// Clone: клонирование объекта
        /// </summary>
        /// <returns>_ImageData с полями, копированными от текущего объекта</returns>
        public _ImageData<T> Clone()
        {
            // The protected constructor leaves every field unset.
            _ImageData<T> t = new _ImageData<T>();
            t.wid = this.wid;
            t.hig = this.hig;
            // Array.Clone makes a shallow copy; if T is a reference type, the elements are shared.
            t.data = (T[])this.data.Clone();
            t.len = this.len;
            t.pixelFormat = this.pixelFormat;
            return t;
        }

        #region Индексаторы для интегрирования класса с кодом, предполагающим единоразмерную межстрочную адресацию пикселей изображения (через [i]), или двумерную (используя [i,j])
        /// <summary>
        /// Линейный доступ к элементу data по индексу. Get only.
        /// </summary>
        /// <param name="idx">Индекс индексируемого элемента</param>
        /// <returns>элемент T в позиции idx в массиве хранимых данных</returns>
        public T this[int idx]
        {
            get { return data[idx]; }
        }
        /// <summary>
        /// Доступ к элементу data с учетом ширины. Get/Set access.
        /// </summary>
        /// <param name="idx">Позиция индексируемого элемента по ширине</param>
        /// <param name="idy">Позиция индексируемого элемента по высоте</param>
        /// <returns>элемент T в позиции idx,idy в массиве хранимых данных data</returns>
        public T this[int idx, int idy]
        {
            // Row by row: (x, y) maps to y * wid + x.
            get { return data[idy * wid + idx]; }
            set { data[idy * wid + idx] = value; }
        }
        #endregion
        
        /// <summary>
        /// ОБРАТИ ВНИМАНИЕ! Картинка конвертируется в монохромную при этой операции (берутся биты 8..15 значений, T должен быть int)!
        /// Реально копирует данные из внутренней переменной интерфейса в Bitmap. Размер Bitmap предполагается, что соответствует wid и hig.
        /// </summary>
        public unsafe void CopyAray2Bitmap(ref System.Drawing.Bitmap bmp)
        {
            // A null bitmap is created at wid x hig in 24bpp format.
            if (bmp == null) bmp = new Bitmap(wid, hig, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData bmData = bmp.LockBits(new Rectangle(0, 0, wid, hig), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // This is the number of padding bytes per row after the 3 * wid pixel bytes.
            int nOffset = bmData.Stride - wid * 3;
            byte* ptr = (byte*)bmData.Scan0.ToPointer();
            // Наверное, можно сделать это быстрее, используя отдельные индексы к вычислению Red, Blue и Green из Stan.RGB, но здесь и так неплохо.
            T p;
            byte pix;
            for (int i = 0; i < data.Length; ++i)
            {
                // Если ширина != длина, то учитывать выравнивание.
                if ((i != 0) && (i % wid == 0)) ptr += nOffset;

                p = data[i];
                // T is boxed and unboxed as int, so for any T other than int this throws an
                // InvalidCastException. Bits 8..15 become the grey level.
                pix = (byte)(((int)(object)p >> 8) & 0xff);
                *ptr = pix;
                *(ptr + 1) = pix;
                *(ptr + 2) = pix;
                ptr += 3;

            }

            bmp.UnlockBits(bmData);

        }

        /// <summary>
        /// Копирует данный объект в im. Осуществляется поэлементное копирование.
        /// </summary>
        /// <param name="im">Объект, в который копируется данный объект.</param>
        public void Copy(_ImageData<T> im)
        {
            // The size is checked before it is copied to im, so a target of another length throws.
            if (im.len != len) throw new System.ArgumentException("_ImageData32.Copy: изображения разного размера");
            im.len = this.len;
            im.wid = this.wid;
            im.hig = this.hig;
            for (int i = 0; i < len; ++i) im.data[i] = this.data[i];
        }


    }
}
