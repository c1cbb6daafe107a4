using System;
using System.Reflection;
using System.Windows.Forms;

namespace Stan
{
    /// <summary>
    /// Stan.Singleton с указанием параметров.
    /// </summary>
    /// <typeparam name="T">Тип класса, для которого нужно создать Singleton. Тип должен быть ссылочным и иметь непубличный конструктор без параметров.</typeparam>
    public class Singleton<T> where T : class
    {
        /// <summary>
        /// Protected so that only derived classes can create it.
        /// </summary>
        protected Singleton() { }
        /// <summary>
        /// The nested class's static field is set the first time Instance is read, and the CLR runs
        /// that setup only once.
        /// </summary>
        private sealed class SingletonCreator<S>
            where S : class
        {
            /// <summary>
            /// Uses the non-public constructor that takes no parameters. If T has no such
            /// constructor, GetConstructor returns null and the first read of Instance throws.
            /// </summary>
            private static readonly S instance =
                (S)typeof(S).GetConstructor(
                     BindingFlags.Instance | BindingFlags.NonPublic,
                     null, new Type[0], new ParameterModifier[0])
                 .Invoke(null);
            public static S CreatorInstance { get { return instance; } }
        }
        public static T Instance
        {
            get { return SingletonCreator<T>.CreatorInstance; }
        }
    }


    /// <summary>
    /// Класс Singleton без параметров.
    /// </summary>
    public class Singleton
    {
        /// <summary>
        /// Protected конструктор Singleton'а. Без доп. параметров.
        /// </summary>
        protected Singleton() { }
        /// <summary>
        /// Nested so that the instance is created the first time it is needed.
        /// </summary>
        private sealed class SingletonCreator
        {
            private static readonly Singleton instance = new Singleton();
            public static Singleton Instance { get { return instance; } }
        }
        /// <summary>
        /// Метод для возврата ссылки на Singleton.
        /// </summary>
        public static Singleton Instance
        {
            get { return SingletonCreator.Instance; }
        }
    }
}
