/*
 * Measures elapsed seconds with the Win32 performance counter. Start stores the counter; Stop
 * reads it again with the frequency and returns the difference divided by the frequency, so
 * 5,000,000 ticks at 10,000,000 per second give 0.5.
 */
using System;
using System.Runtime.InteropServices;

namespace obdaTix
{
    public class RunningTime
    {
        #region тестовые функции
        [DllImport("kernel32.dll")]
        private static extern short QueryPerformanceCounter(ref Int64 x);

        [DllImport("kernel32.dll")]
        private static extern short QueryPerformanceFrequency(ref Int64 x);

        private Int64 ctr1 = 0;
        private Int64 ctr2 = 0;
        private Int64 freq = 0;

        public void Start()
        {
            QueryPerformanceCounter(ref ctr1);
        }

        public double Stop()
        {
            QueryPerformanceCounter(ref ctr2);
            QueryPerformanceFrequency(ref freq);
            return ( (double)(ctr2 - ctr1) / freq );
        }

        #endregion
    }
}
