/*
 * Builds buffers and images from one small bitmap. Each monochrome type keeps the blue byte
 * shifted into bits 8..15 and writes it back as grey. Copy, Clone and Zero leave separate arrays
 * and reject other sizes, and histograms count the grey or colour values.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Building;
using Stan._Image;
using Xunit;

namespace Tests.Stan
{
    public class ImageTests
    {
        /// <summary>A 3x2 24bpp bitmap (stride padded) whose pixel (x, y) has its own colour.</summary>
        internal static Bitmap MakeBitmap(PixelFormat format = PixelFormat.Format24bppRgb)
        {
            Bitmap bmp = new Bitmap(3, 2, format);
            for (int y = 0; y < 2; y++)
                for (int x = 0; x < 3; x++)
                    bmp.SetPixel(x, y, Color.FromArgb(255, 10 + x * 40 + y * 100, 20 + x, 30 + y));
            return bmp;
        }

        [Fact]
        public void MonochromeBuffersReadTheBitmapAndWriteItBack()
        {
            Bitmap bmp = MakeBitmap();
            var d16 = new _ImageData16(bmp);
            var d32 = new _ImageData32(bmp);
            var di32 = new _ImageDataI32(bmp);
            var dg = new _ImageData<int>(bmp);
            // Blue, the first byte of each pixel, lands in bits 8..15.
            Assert.Equal((ushort)(31 << 8), d16[1, 1]);
            Assert.Equal((uint)(31 << 8), d32[2, 1]);
            Assert.Equal(30 << 8, di32[0, 0]);
            Assert.Equal(31 << 8, dg[1, 1]);

            Bitmap back = null;
            d16.CopyAray2Bitmap(ref back);
            // Only the high byte comes back, so 31 << 8 becomes grey 31 in all three channels.
            Assert.Equal(Color.FromArgb(31, 31, 31).ToArgb(), back.GetPixel(2, 1).ToArgb());
            d32.CopyAray2Bitmap(ref back);
            Assert.Equal(Color.FromArgb(30, 30, 30).ToArgb(), back.GetPixel(2, 0).ToArgb());
            di32.CopyAray2Bitmap(ref back);
            Assert.Equal(Color.FromArgb(31, 31, 31).ToArgb(), back.GetPixel(0, 1).ToArgb());
            dg.CopyAray2Bitmap(ref back);
            Assert.Equal(Color.FromArgb(30, 30, 30).ToArgb(), back.GetPixel(1, 0).ToArgb());

            // Wraps d16's array as 16bpp greyscale; pixel (1, 1) still reads as grey 31.
            var xy = new _ImageDataXY16(d16.data, 3, 2, PixelFormat.Format16bppGrayScale);
            Assert.Equal(Color.FromArgb(31, 31, 31).ToArgb(), xy.ToBmp().GetPixel(1, 1).ToArgb());
        }

        [Fact]
        public void BuffersCopyCloneAndZero()
        {
            var src = new _ImageDataI32(MakeBitmap());
            // The clone still holds 30 << 8 after src.Zero, so the clone has its own array.
            var clone = src.Clone();
            var copy = new _ImageDataI32(3, 2);
            src.Copy(copy);
            src.Zero();
            Assert.Equal(30 << 8, clone[0]);
            Assert.Equal(31 << 8, copy[1, 1]);
            Assert.Equal(0, src[0]);
            // A 2x2 target holds 4 values against the source's 6, so Copy throws.
            Assert.Throws<ArgumentException>(() => clone.Copy(new _ImageDataI32(2, 2)));

            var d16 = new _ImageData16(MakeBitmap());
            var c16 = d16.Clone();
            d16.Zero();
            Assert.Equal((ushort)(30 << 8), c16[0]);

            var d32 = new _ImageData32(MakeBitmap());
            var copy32 = new _ImageData32(3, 2);
            var c32 = d32.Clone();
            d32.Copy(copy32);
            d32.Zero();
            Assert.Equal((uint)(31 << 8), copy32[1, 1]);
            Assert.Equal((uint)(30 << 8), c32[2, 0]);
            Assert.Throws<ArgumentException>(() => c32.Copy(new _ImageData32(2, 2)));
            Assert.Throws<ArgumentException>(() => new _ImageData<int>(MakeBitmap()).Copy(new _ImageData<int>(2, 2)));
        }

        [Fact]
        public void Grey16ImageRoundTripsCopiesAndCounts()
        {
            var im = new _Image16G(MakeBitmap());
            Assert.False(im.isColorImage());
            Assert.Equal(6, im.Len);
            Assert.Equal(Color.FromArgb(31, 31, 31).ToArgb(), im.ToBmp().GetPixel(1, 1).ToArgb());

            // The value 1 maps to enOdd; Copy carries the frame mark to the target along with the
            // pixels.
            im.SetOddEven(1);
            var target = new _Image16G(3, 2);
            im.Copy(target);
            Assert.Equal(enOddEvenframe.enOdd, target.oddEven);
            Assert.Equal((ushort)(30 << 8), target[2, 0]);
            // A 2x3 target has the same length of 6, but Copy compares width and height, so it
            // still throws.
            Assert.Throws<ArgumentException>(() => im.Copy(new _Image16G(2, 3)));

            var clone = im.Clone();
            im.Zero();
            Assert.Equal((ushort)(31 << 8), clone[0, 1]);

            // With 8 bits the bins count high bytes. Bins 30 and 31 hold 3 pixels each, so the
            // maximum is 3.
            Histogram h = clone.GetHistogram(8);
            Assert.Equal(3, h[30]);
            Assert.Equal(3, h.maxValue);
            clone[0, 0] = 200 << 8;
            // The second GetHistogram call recalculates the same Histogram over the changed data,
            // so bin 200 now counts the edited pixel.
            Assert.Equal(1, clone.GetHistogram(8)[200]);
        }

        [Fact]
        public void ColourImageKeepsItsChannels()
        {
            // 24bpp and 32bpp ARGB bitmaps must yield the same channels.
            foreach (PixelFormat format in new[] { PixelFormat.Format24bppRgb, PixelFormat.Format32bppArgb })
            {
                var im = new _Image16C(MakeBitmap(format));
                Assert.True(im.isColorImage());
                RGBPixel p = im[2, 1];
                Assert.Equal(190 << 8, p.red);
                Assert.Equal(22 << 8, p.green);
                Assert.Equal(31 << 8, p.blue);
                Assert.Equal(Color.FromArgb(190, 22, 31).ToArgb(), im.ToBmp().GetPixel(2, 1).ToArgb());
            }
            // An image built from an array also reports itself as colour.
            var fromArray = new _Image16C(new RGBPixel[4], 2, 2, PixelFormat.Format48bppRgb);
            Assert.True(fromArray.isColorImage());

            var src = new _Image16C(MakeBitmap());
            var clone = src.Clone();
            src.Zero();
            Assert.Equal(10 << 8, clone[0].red);
            Assert.Throws<ArgumentException>(() => clone.Copy(new _Image16C(2, 2)));
            HistogramC h = clone.GetHistogram(8);
            // Red values 10, 50, 90, 110, 150 and 190 each occur once, so maxValueR is 1. Green
            // 20, 21 and 22 occur twice each, giving maxValueG 2. Blue 30 and 31 occur three times
            // each, giving maxValueB 3.
            Assert.Equal(1, h.dataR[110]);
            Assert.Equal(3, h.dataB[31]);
            Assert.Equal(3, h.maxValueB);
            Assert.Equal(2, h.maxValueG);
            Assert.Equal(1, h.maxValueR);
        }
    }
}
