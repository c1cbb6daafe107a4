using System;
using System.Drawing;
using System.IO;
using Stan._Image;
using Stan.Tools;

namespace StanExample
{
    /// <summary>
    /// Reads a bitmap into an _Image16G, prints its histogram's fullest bin, stores a thumbnail
    /// record in an SQLLite index and reads it back.
    /// Usage: StanExample.exe [image file]; without one it draws a small gradient.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Bitmap bmp;
            if (args.Length > 0)
                bmp = new Bitmap(args[0]);
            else
            {
                bmp = new Bitmap(64, 32, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                        bmp.SetPixel(x, y, Color.FromArgb(x * 4, x * 4, x * 4));
            }
            string name = args.Length > 0 ? Path.GetFileName(args[0]) : "gradient";

            _Image16G image = new _Image16G(bmp);
            Histogram hist = image.GetHistogram(8);
            int fullest = 0;
            for (int i = 0; i < hist.DataLen; i++)
                if (hist[i] == hist.maxValue) { fullest = i; break; }
            Console.WriteLine("{0}: {1}x{2}, fullest bin {3} with {4} pixels", name, image.wid, image.hig, fullest, hist.maxValue);

            string dbFile = Path.Combine(Path.GetTempPath(), "StanExample.db");
            SQLLite index = new SQLLite(dbFile, "thumbs", 100);
            index.Insert(new shDBRecord { path = Path.GetFullPath(name), name = name, date = DateTime.Now.Ticks });
            shDBRecord newest = index.GetRecords(0, 1)[0];
            Console.WriteLine("index {0}: {1} records, newest #{2} {3} ({4})", dbFile, index.GetAmRecords(), newest.num_auto, newest.name, new DateTime(newest.date));
            index.Close();
        }
    }
}
