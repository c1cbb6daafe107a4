using System.IO;
using System.Runtime.Serialization;

namespace Stan.Tools
{
    /// <summary>
    /// Класс упрощающий сериализацию и десериализацию объектов
    /// </summary>
    /// <typeparam name="T">Тип сериализуемого объекта</typeparam>
    public class ObjectSerialization<T>
    {
        /// <summary>
        /// The path is only set in the constructor; Close resets it to an empty string, after which
        /// Serialize and Deserialize fail.
        /// </summary>
        string CurrentFile = "";  //путь для соxранения результата
        FileStream FS;            //поток файла
        /// <summary>
        /// Установка пути сериализации
        /// </summary>
        /// <param name="s">путь для сохранения </param>
        public ObjectSerialization(string s)
        {
            CurrentFile = s;
        }
        /// <summary>
        /// Сериализация
        /// </summary>
        /// <param name="data">Объект для сериализации</param>
        public void Serialize(T data)
        {
            // The stream is closed even if WriteObject throws.
            FS = new FileStream(CurrentFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);//создаю поток
            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(T));   //создаю сериализатор
                serializer.WriteObject(FS, data);                       //серилизую 
            }
            finally
            {
                FS.Close();                                    //закрываю поток
            }
        }
        /// <summary>
        /// Дисериализация
        /// </summary>
        /// <returns>Полученный объект</returns>
        public object Deserialize()
        {
            // A missing file throws here. The result is returned as object, so the caller has to
            // cast it to T.
            FS = new FileStream(CurrentFile, FileMode.Open, FileAccess.Read, FileShare.Read);//создаю поток
            object LData;                                               //промежуточная объект
            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(T));  //создаю сериализатор
                LData = serializer.ReadObject(FS);     //Дессиарилизую
            }
            finally
            {
                FS.Close();//закрываю поток
            }
            return LData;                                      //возвращаю результат
        }
        /// <summary>
        /// обнуляю путь
        /// </summary>
        public void Close()
        {
            CurrentFile = "";
        }
    }
}
