using System.Threading;

namespace obdaTix
{
    /// <summary>
    /// Проверка, что программа запущена один раз.
    /// </summary>
    public static class RunOnlyOne
    {
        /// <summary>Держится, пока программа работает.</summary>
        private static Mutex _mutex;

        /// <summary>
        /// true, когда другой работающий экземпляр уже занял это имя.
        /// </summary>
        public static bool ChekRunProgramm(string name)
        {
            bool createdNew;
            Mutex mutex = new Mutex(true, name, out createdNew);
            if (createdNew) _mutex = mutex;
            return !createdNew;
        }
    }
}
