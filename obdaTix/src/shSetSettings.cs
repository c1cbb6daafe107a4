using System;
using System.IO;

namespace obdaTix
{
    /// <summary>
    /// Общие настройки программы; хранятся в XML-файле рядом с программой.
    /// </summary>
    [Serializable]
    public class shSetSettings
    {
        /// <summary>Кадров в серии.</summary>
        public int amFrames = 10;
        /// <summary>Каталог записи кадров.</summary>
        public string savePath = Path.Combine(GData.GetProgPath(), "Save");
        /// <summary>Тип файла: "tiff" или "bmp".</summary>
        public string saveExtension = "tiff";
        /// <summary>Тип файла в фильтрах диалогов: 0 - tiff, 1 - bmp.</summary>
        public int saveExtensionIndex = 0;
        /// <summary>Сохранять и восстанавливать параметры камер.</summary>
        public bool saveSetting = false;
        /// <summary>Файл настроек программы.</summary>
        public string ProgSettingFileName = Path.Combine(GData.GetProgPath(), "ProgSettings.xml");
    }
}
