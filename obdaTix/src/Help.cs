using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Stan;
using Stan._Image;

namespace obdaTix
{
    /// <summary>
    /// Метаданные файла изображения.
    /// </summary>
    public class shMetaData
    {
    }

    /// <summary>
    /// Чтение и запись кадров в файлы TIFF и BMP (через System.Drawing, старший байт значений).
    /// </summary>
    public static class Help
    {
        public static _Image16G LoadTIFF(string file, out shMetaData meta)
        {
            meta = new shMetaData();
            return LoadBMP(file);
        }

        public static _Image16G LoadBMP(string file)
        {
            using (Bitmap bmp = new Bitmap(file))
                return new _Image16G(bmp);
        }

        /// <summary>
        /// Читает файл по расширению: .tiff - LoadTIFF, иначе LoadBMP.
        /// </summary>
        public static IImage LoadImage(string file, out shMetaData meta)
        {
            if (Path.GetExtension(file) == ".tiff")
                return LoadTIFF(file, out meta);
            meta = new shMetaData();
            return LoadBMP(file);
        }

        /// <summary>
        /// Записывает _Image16G или _Image16C в TIFF или BMP по расширению пути; view - вид,
        /// который записывает кадр. Возвращает, записан ли файл.
        /// </summary>
        public static bool SaveImage(IImage image, string path, object view = null)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            ImageFormat format = ext == ".tiff" ? ImageFormat.Tiff : ext == ".bmp" ? ImageFormat.Bmp : null;
            if (image == null || format == null)
                return false;
            try
            {
                using (Bitmap bmp = image.isColorImage() ? ((_Image16C)image).ToBmp() : ((_Image16G)image).ToBmp())
                    bmp.Save(path, format);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("SaveImage " + path + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Путь без расширения в каталоге записи: префикс и время, например
        /// "Cam5148-18.04.2014 12-08 18 636".
        /// </summary>
        public static string GetFName(string prefix)
        {
            return Path.Combine(Singleton<GData>.Instance.settings.savePath, prefix + "-" + DateTime.Now.ToString("dd.MM.yyyy HH-mm ss fff"));
        }
    }
}
