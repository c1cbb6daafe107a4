/*
 * Base for in-place image filters. _Applay stores the frame, a second frame and an extra object in
 * fields, then calls the subclass's ProcessFilter on the first frame, so subclasses may read
 * ImageDataCopy during processing. BytesPerPixel maps System.Drawing pixel formats to their byte
 * size.
 */
using System.Windows.Threading;
using Stan._Image;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Imaging;
using System.Windows.Interop;

namespace obdaTix.View.Filters
{
    public abstract class Filter
    {
        protected _Image16G ImageData;
        protected _Image16G ImageDataCopy;
        private object obj;
        /// <summary>
        /// 65535 is the largest ushort and so the ceiling for 16-bit samples; GainFilter clamps to
        /// it.
        /// </summary>
        protected static int maxValue = 65535;

        internal string name = null;
        internal Control rb = null;


        /// <summary>
        /// The meaning of parametr and parametr1 is up to each filter: GainFilter uses parametr1 as
        /// the multiplier, and the flip filters ignore both.
        /// </summary>
        abstract public void ProcessFilter(IImage data, object parametr = null, int parametr1 = 0);

        public Filter( Control rb)
        {
            this.rb = rb;
        }

        public Filter() {}

        public void _Applay(_Image16G ImageData, _Image16G ImageDataCopy, object parametr = null, int parametr1 = 0, object o = null)
        {
            this.ImageData = ImageData;
            this.ImageDataCopy = ImageDataCopy;
            this.obj = o;

            ProcessFilter(ImageData, parametr, parametr1);
        }


        public static int BytesPerPixel(System.Drawing.Imaging.PixelFormat format)
        {
            switch (format)
            {
                case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
                    return 1;

                case System.Drawing.Imaging.PixelFormat.Format16bppGrayScale:
                case System.Drawing.Imaging.PixelFormat.Format16bppRgb555:
                case System.Drawing.Imaging.PixelFormat.Format16bppRgb565:
                    return 2;

                // For example, Format24bppRgb gives 3 and Format48bppRgb gives 6.
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    return 3;

                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                    return 4;

                case System.Drawing.Imaging.PixelFormat.Format48bppRgb:
                    return 6;

                case System.Drawing.Imaging.PixelFormat.Format64bppArgb:
                case System.Drawing.Imaging.PixelFormat.Format64bppPArgb:
                    return 8;

                default:
                    // Any other format, including 1 bpp and 4 bpp indexed ones, throws, and the
                    // exception's constructor already shows a message box.
                    throw new InvalidPixelFormatException( format);
            }
        }
    }
}
