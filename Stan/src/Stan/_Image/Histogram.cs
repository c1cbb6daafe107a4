using System;

namespace Stan._Image
{
    /// <summary>
    ///  КЛАСС ДЛЯ ПОСТРОЕНИЯ ГИСТОГРАММЫ!!!
    /// </summary>
    public class Histogram //отвечает за построение гистограммы
    {
        /// <summary>
        /// Частоты встречаемости по бинам
        /// </summary>
        private long[] data;
        /// <summary>
        /// Бит на канал
        /// </summary>
        private int bits;
        /// <summary>
        /// Длина данных
        /// </summary>        
        public long DataLen { get { return data.LongLength; } }
        /// <summary>
        /// Данные изображения
        /// </summary>
        private ushort[] source;
        /// <summary>
        /// конструктор класса гистограммы
        /// </summary>
        /// <param name="dat">начальные данные</param>
        /// <param name="_bits">Бит на канал</param>
        public Histogram(ushort[] dat, int _bits) //конструктор
        {
            // The source array is held by reference, so ReCalculate counts whatever it holds at
            // that moment.
            source = dat;
            bits = _bits;
            ReCalculate();
        }
        /// <summary>
        /// Максимальная величина (частота встречаемости) 
        /// </summary>
        public long maxValue;

        /// <summary>
        /// Построить гистограмму на основе данных
        /// </summary>
        public unsafe void ReCalculate()
        {
            // On a recount the bins are cleared in place and no new array is allocated.
            if (data != null)
            {
                // Зануление гистограммы
                int binCount = data.Length;
                fixed (long* d = data)
                {
                    long* pd = d;
                    for (int i = 0; i < binCount; ++i, ++pd)
                        *pd = 0;
                }
            }
            else
            {
                // There are 2^bits bins; with bits = 8 that is 256.
                data = new long[(int)(Math.Pow(2, bits))];
            }
            int len = source.Length;
            // Each 16-bit value is shifted down to bits bits. With bits = 8, the value 0xABCD goes
            // to bin 0xAB. bits must lie between 1 and 16, or the index goes out of range.
            int shift = 16 - bits;
            maxValue = 0;

            for (int i = 0; i < len; ++i)
            {
                var col = (ushort)(source[i] >> shift);
                ++data[col];
                // maxValue is tracked as the counts grow, so a second pass is not needed.
                if (maxValue < data[col]) maxValue = data[col];
            }

        }
        /// <summary>
        /// Доступ к хранимому, линейным индексированием
        /// </summary>
        /// <param name="idx">Индекс</param>
        /// <returns>Частота встречаемости в бине idx</returns>
        public long this[int idx]
        {
            get
            {
                return data[idx];
            }
        }
        
    // Закрылся класс частотной характеристики.
    }
}
