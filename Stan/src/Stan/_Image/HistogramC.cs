using System;

namespace Stan._Image
{
    /// <summary>
    /// Класс цветовой гистограммы.
    /// </summary>
    public class HistogramC //отвечает за построение гистограммы
    {
        /// <summary>
        /// Канал красного цвета.
        /// </summary>
        public long[] dataR;
        /// <summary>
        /// Канал синего цвета.
        /// </summary>
        public long[] dataB;
        /// <summary>
        ///  Канал зеленого цвета.
        /// </summary>
        public long[] dataG;

        /// <summary>
        /// Битов на канал (на цвет)
        /// </summary>
        private int bits;
        /// <summary>
        /// Длина обсчитаемой гистограммы
        /// </summary>        
        public long DataLen { get { return dataR.LongLength; } }

        /// <summary>
        /// Данные от которых рассчитываем гистограмму.
        /// </summary>
        private RGBPixel[] source;
        /// <summary>
        /// Конструктор класса гистограммы
        /// </summary>
        /// <param name="dat">Данные, на основе которых строить гистограмму</param>
        /// <param name="_bits">Битов на канал</param>
        public HistogramC(RGBPixel[] dat, int _bits) //конструктор
        {
            // The pixel array is held by reference, so a recount sees any changes made to it.
            source = dat;
            bits = _bits;
            ReCalculate();
        }
        
        /// <summary>
        /// Максимальная величина (частота встречаемости) канала
        /// </summary>
        public long maxValueR;
        /// <summary>
        /// Максимальная величина (частота встречаемости) канала
        /// </summary>
        public long maxValueB;
        /// <summary>
        /// Максимальная величина (частота встречаемости) канала
        /// </summary>
        public long maxValueG;

        /// <summary>
        /// Построить гистограмму на основе данных.
        /// </summary>
        public unsafe void ReCalculate()
        {
            // Only dataG is checked, because all three arrays are always allocated together.
            if (dataG != null)
            {
                // Зануление гистограммы
                int binCount = dataG.Length;
                fixed (long* dr = dataR, db = dataB, dg = dataG)
                {
                    long* pdr = dr, pdb = db, pdg = dg;
                    for (int i = 0; i < binCount; ++i, ++pdr, ++pdb, ++pdg)
                        *pdr = *pdb = *pdg = 0;
                }
            }
            else
            {
                // There are 2^bits bins per channel; with bits = 10 that is 1024.
                dataG = new long[(int)(Math.Pow(2, bits))];
                dataB = new long[(int)(Math.Pow(2, bits))];
                dataR = new long[(int)(Math.Pow(2, bits))];
            }
            int len = source.Length;
            // Each channel is shifted down by 16 - bits; with bits = 8, a value of 40000 goes to
            // bin 156.
            int shift = 16 - bits;
            // The maxima are reset here because the bins were cleared above.
            maxValueR = maxValueG = maxValueB = 0;
            for (int i = 0; i < len; ++i)
            {
                var pixel = source[i];
                int col = pixel.blue >> shift;
                ++dataB[col]; 
                if (maxValueB < dataB[col]) 
                    maxValueB = dataB[col];
                // Red
                col = pixel.red >> shift;
                ++dataR[col];
                if (maxValueR < dataR[col]) maxValueR = dataR[col];

                col = pixel.green >> shift;
                ++dataG[col];
                if (maxValueG < dataG[col]) maxValueG = dataG[col];
            }
        }

    // Закрылся класс частотной характеристики.
    }
}
