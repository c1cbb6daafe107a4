/*
 * Tests the obdaTix frame pipeline. It covers a buffer pool that moves images between free and
 * data queues and counts failed pops and refused pushes, and a fixed ring of images. It also
 * covers saving and loading frames as TIFF and BMP, the default program settings and their XML
 * round trip, and a check that sees a second run by name. The save test points the shared GData
 * settings at a temp directory, so it changes process-wide state.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using global::obdaTix;
using Stan;
using Stan._Image;
using Tests.Stan;
using Xunit;

namespace Tests.obdaTix
{
    public class ObdaTixTests
    {
        [Fact]
        public void FramePoolHandsBuffersRoundAndKeepsItsLimit()
        {
            // Two grey 4 by 3 buffers; after two pops the pool is empty, so the third pop returns
            // null and FullFreeQueueCount becomes 1.
            var pool = new DataCollection(4, 3, false, "test", 2);
            IImage a = pool.PopFreeBuf(), b = pool.PopFreeBuf();
            Assert.IsType<_Image16G>(a);
            Assert.Null(pool.PopFreeBuf());
            Assert.Equal(1, pool.FullFreeQueueCount);

            pool.PushDataBuf(a);
            pool.PushDataBuf(b);
            // The data queue already holds the two buffers, so this extra image is refused and
            // counted in RejectDataQueueCount.
            pool.PushDataBuf(new _Image16G(4, 3));
            Assert.Equal(1, pool.RejectDataQueueCount);
            Assert.True(pool.inputSema.WaitOne(0));
            // Data buffers come back in push order, a then b, and a further pop finds nothing.
            Assert.Same(a, pool.PopDataBuf());
            Assert.Same(b, pool.PopDataBuf());
            Assert.Null(pool.PopDataBuf());
            Assert.Equal(1, pool.FullDataQueueCount);

            pool.PushFreeBuf(a);
            // After reallocation no signal is pending on inputSema, and new free buffers are 5 by
            // 2, so Len is 10.
            pool.ReAllocBuffers(5, 2);
            Assert.False(pool.inputSema.WaitOne(0));
            var fresh = (_Image16G)pool.PopFreeBuf();
            Assert.Equal(10, fresh.Len);

            var colour = new DataCollection(2, 2, true);
            Assert.True(colour.PopFreeBuf().isColorImage());
        }

        [Fact]
        public void FrameRingHandsOutFreeImagesAndTakesThemBack()
        {
            var ring = new LoopArray(new[] { new _Image16G(2, 2), new _Image16G(2, 2), new _Image16G(2, 2) });
            _Image16G a = ring.Pop(), b = ring.Pop();
            Assert.NotSame(a, b);
            // Three images were given, yet the third Pop throws; pushing one back lets a Pop
            // succeed again.
            Assert.Throws<DorlaDorException>(() => ring.Pop());
            ring.Push(a);
            Assert.NotNull(ring.Pop());
        }

        [Fact]
        public void SavedFramesReadBackWithTheirHighBytes()
        {
            string dir = Path.Combine(Path.GetTempPath(), "obdaTix-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            Singleton<GData>.Instance.settings.savePath = dir;
            var frame = new _Image16G(ImageTests.MakeBitmap());
            // Only the high byte of each sample survives a save, so 0xAB12 reads back as 0xAB00.
            frame[1, 0] = 0xAB12;

            string name = Help.GetFName("Cam7");
            Assert.Equal(dir, Path.GetDirectoryName(name));
            // GetFName puts the file in savePath and follows the prefix with fixed digit groups
            // but no extension, so the loop below can append one.
            Assert.Matches(@"^Cam7-\d\d\.\d\d\.\d{4} \d\d-\d\d \d\d \d{3}$", Path.GetFileName(name));

            foreach (string ext in new[] { ".tiff", ".bmp" })
            {
                Assert.True(Help.SaveImage(frame, name + ext, null));
                shMetaData meta;
                var back = (_Image16G)Help.LoadImage(name + ext, out meta);
                Assert.Equal(3, back.wid);
                Assert.Equal(0xAB00, back[1, 0]);
                // This pixel reads back as 31 in the high byte: 31 << 8 = 7936.
                Assert.Equal(31 << 8, back[2, 1]);
            }
            Assert.Equal(0xAB00, Help.LoadBMP(name + ".bmp")[1, 0]);

            var colour = new _Image16C(ImageTests.MakeBitmap());
            Assert.True(Help.SaveImage(colour, name + " colour.bmp"));
            using (var bmp = new Bitmap(name + " colour.bmp"))
                Assert.Equal(Color.FromArgb(190, 22, 31).ToArgb(), bmp.GetPixel(2, 1).ToArgb());

            // An unsupported extension or a missing folder gives false rather than an exception.
            Assert.False(Help.SaveImage(frame, name + ".png"));
            Assert.False(Help.SaveImage(frame, Path.Combine(dir, "missing", "x.bmp")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ProgramSettingsStartUsableAndRoundTrip()
        {
            var settings = new shSetSettings();
            // BaseDirectory ends with a separator; trimming it lets the path compare equal to
            // GetDirectoryName output.
            string progPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            Assert.Equal(Path.Combine(progPath, "Save"), settings.savePath);
            Assert.Equal(progPath, Path.GetDirectoryName(settings.ProgSettingFileName));
            Assert.Equal("tiff", settings.saveExtension);
            Assert.Equal(0, settings.saveExtensionIndex);

            settings.amFrames = 25;
            settings.saveExtension = "bmp";
            settings.saveExtensionIndex = 1;
            settings.saveSetting = true;
            var xmlS = new XmlSerializer(typeof(shSetSettings));
            var stream = new MemoryStream();
            xmlS.Serialize(stream, settings);
            stream.Position = 0;
            var back = (shSetSettings)xmlS.Deserialize(stream);
            Assert.Equal(25, back.amFrames);
            Assert.Equal("bmp", back.saveExtension);
            Assert.Equal(1, back.saveExtensionIndex);
            Assert.True(back.saveSetting);
        }

        [Fact]
        public void SecondInstanceIsSeen()
        {
            string name = "obdaTix-test-" + Guid.NewGuid();
            // The first call sees no instance under this fresh name; the second sees the first.
            Assert.False(RunOnlyOne.ChekRunProgramm(name));
            Assert.True(RunOnlyOne.ChekRunProgramm(name));
        }
    }
}
