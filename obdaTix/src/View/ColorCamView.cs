/*
 * Shows frames from a color camera. UpdateImage runs a loop that waits on the data collection's
 * semaphore and takes each data buffer. It keeps clones of the latest odd and even frames, saves a
 * series when writing is enabled, and hands the frame to CallDispathImage. It then always returns
 * the buffer to the free pool. CallDispathImage moves to the UI thread, limits drawing to about
 * one frame per 40 ms outside double-frame mode, applies flip and gain filters in place and copies
 * the pixels into Rgb48 bitmaps. Redraw, sizing and the brightness readout work from the stored
 * odd frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using obdaTix.View.Filters;
using Stan;
using Stan._Image;
using obdaTix.ViewModel;
using obdaTix.Model;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using obdaTix.Properties;


namespace obdaTix.View
{
    public class ColorCamView : CamView
    {
        private _Image16C _oddImage;
        public _Image16C OddImage
        {
            get { return _oddImage; }
            private set
            {
                _oddImage = value;
                // While the view is not shown nothing is drawn, so listeners get the new odd frame
                // from here instead.
                if (!_isShown)
                    CallImageUpdatedEvent(_oddImage);
            }
        }
        /// <summary>
        /// Latest even frame of a double-frame pair; Save2File writes it as the second file.
        /// </summary>
        private _Image16C _evenImage;

        /// <summary>
        /// Square-root display is disabled and the histogram is set up for color frames.
        /// </summary>
        public ColorCamView(CameraViewModel _vm)
            : base(_vm)
        {
            chbSqrt.IsEnabled = false;
            histogram.Init4ColorCam();
        }
        /// <summary>
        /// Worker loop that runs until _goOut is set. It notices the flag within about 8 ms because
        /// each semaphore wait times out after that.
        /// </summary>
        protected override void UpdateImage()
        {
            _stopwatch4FpsAdjust.Start();
            while (!_goOut)
            {
                if (!dataCollection.inputSema.WaitOne(8))
                {
                    if (_goOut)
                        return;
                    continue;
                }
                _Image16C thisImage = (_Image16C)dataCollection.PopDataBuf();
                // With no buffer, nothing is processed and nothing goes back to the pool.
                if (thisImage == null)
                {
                    continue;
                }
                // Counted before the block check, so frames dropped while blocked still count as
                // received.
                CntReceived += 1;
                try
                {
                    // Skipping a blocked frame still runs the finally block, which returns the
                    // buffer.
                    if (_extrnalBlockMode == enExternalBlockMode.Blocked)
                    {
                        continue;
                    }

                    // The stored frames are copies: the pooled buffer is filtered in place when
                    // drawn and then refilled by the camera.
                    if (thisImage.oddEven == enOddEvenframe.enEven)
                        _evenImage = thisImage.Clone();
                    else
                        OddImage = thisImage.Clone();

                    int amFrames;
                    // In double-frame mode each shot yields an odd and an even frame, so the
                    // series limit doubles: with amFrames 10, 20 frames are saved.
                    amFrames = _camInputMode != enCamInputMode.enDoubleframe
                        ? Singleton<GData>.Instance.settings.amFrames
                        : Singleton<GData>.Instance.settings.amFrames*2;
                    if (_writeEnable && amSavedImages < amFrames)
                    {
                        amSavedImages += 1;
                        // Saved before CallDispathImage filters the buffer in place, so files hold
                        // the frame without flip or gain.
                        Save2File(thisImage);
                    }

                    UpdateControls();
                    if (!_isShown)
                    {
                        continue;
                    }
                    // Frames are drawn whenever the camera mode is not internal, and in internal
                    // mode only while running. A frame drawn under WillBlock then sets
                    // ExternalInputBlocked.
                    if ((_camMode != enCamMode.enInternal) || _stopKadr == enStartSop.enRun)
                    {
                        CallDispathImage(thisImage);
                        if (_extrnalBlockMode == enExternalBlockMode.WillBlock)
                            ExternalInputBlocked = true;
                    }
                }
                finally
                {
                    // Every popped buffer returns here: on continue, on an exception and after
                    // drawing. Drawing has finished by then because CallDispathImage invokes the
                    // UI thread synchronously.
                    dataCollection.PushFreeBuf(thisImage);
                }
            }
        }

        /// <summary>
        /// Returns true if at least one file was written.
        /// </summary>
        public override bool Save2File(IImage im = null, string fileName = null)
        {
            bool success;
            string fileName2 = fileName;
            // The frame passed in is saved; without one, the stored odd frame.
            _Image16C frame = im != null ? (_Image16C)im : _oddImage;
            // A generated name gets " Second" before the extension for even frames, so the odd and
            // even files of a series stay apart.
            if (fileName == null)
                fileName2 = (fileName ?? Help.GetFName("Cam" + CamName)) +
                            (frame.oddEven != enOddEvenframe.enEven
                                 ? "." + Singleton<GData>.Instance.settings.saveExtension
                                 : " Second." + Singleton<GData>.Instance.settings.saveExtension);
            success = Help.SaveImage(frame, fileName2);
            // A save under a chosen name also writes the even frame; a series saves each frame by
            // itself.
            if (_camInputMode == enCamInputMode.enDoubleframe && fileName != null)
            {
                // The extension is cut at the last dot, so "a.b.tiff" becomes "a.b Second." plus
                // the save extension; a name without a dot is kept whole.
                int lastIndexOf = fileName2.LastIndexOf( '.');
                fileName2 = (lastIndexOf >= 0 ? fileName2.Substring(0, lastIndexOf) : fileName2) + " Second." + Singleton<GData>.Instance.settings.saveExtension;
                success |= Help.SaveImage(_evenImage, fileName2);
            }
            return success;
        }

        public override void CallDispathImage(IImage iimage)
        {
            // Called from the worker thread, it re-enters itself on the image's dispatcher with
            // Invoke at Send priority. That blocks the caller until drawing is done.
            if (!image.CheckAccess())
            {
                image.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
                    new CallDispathImageDelegate(CallDispathImage), iimage);
                return;
            }
            _Image16C _image = (_Image16C)iimage;
            // Milliseconds since the previous call accumulate, and drawing happens once 40 or more
            // have built up, after which the sum resets. With frames every 15 ms the sums run 15,
            // 30, 45, so every third frame is drawn. Double-frame mode draws every frame.
            long curDur = _stopwatch4FpsAdjust.ElapsedMilliseconds;
            long add = curDur - _oldDur4Adjust;
            _oldDur4Adjust = curDur;
            _sumDur4Adjust += add;
            oddEven = _image.oddEven;
            if (_camInputMode == enCamInputMode.enDoubleframe || _sumDur4Adjust >= 40)
            {
                _sumDur4Adjust = 0;
                System.Windows.Controls.Image pbImage;
                // Odd frames go to image and even ones to image1 only in double-frame mode of a
                // camera other than the color emulator. All other cases always use image.
                if (_camInputMode == enCamInputMode.enSingleFrame || _camInputMode == enCamInputMode.enMultiFrame ||
                    _vmodel.CamType == enCameraType.enColorDummy)
                {
                    pbImage = image;
                }
                else
                {
                    //  если двойной кадр, то чередуем четный и нечетный кадры 
                    System.Diagnostics.Debug.WriteLine(CamName + ":isOddFrame = " + oddEven);
                    if (oddEven == enOddEvenframe.enOdd)
                    {
                        pbImage = image;
                    }
                    else
                    {
                        pbImage = image1;
                    }
                }

                // Filters change the buffer in place. The histogram below therefore sees the
                // filtered frame when it was drawn in this call, and the raw one otherwise.
                ProcessFilters(_image);
                _Image2Bitmap(_image, pbImage);
                
            }
            if (_image.oddEven != enOddEvenframe.enEven)
            {
                histogram.Update(_image);
            }
            // Stops the stopwatch the producer restarted, so duration is the time from producing
            // the frame to handling it here.
            _image.stopWatch.Stop();
            duration = _image.stopWatch.ElapsedMilliseconds;
        }
        
        /// <summary>
        /// Flips run before gain, and gain is applied only above 1; a null frame is left alone.
        /// </summary>
        protected void ProcessFilters(_Image16C data)
        {
            if (data != null)
            {
                if(FlipH) flipHFilter.ProcessFilter(data, null, 0);
                if (FlipV) flipVFilter.ProcessFilter(data, null, 0);
                if (_gain > 1)
                {
                    gainFilter.ProcessFilter(data, null, _gain);

                }
            }
        }

        protected override void ProcessImage()
        {
            if (OddImage != null)
            {
                // Filters work on a clone, so the stored odd frame stays raw and repeated redraws
                // do not apply flips or gain twice.
                var newImage = OddImage.Clone();
                ProcessFilters(newImage);
                _Image2Bitmap(newImage, image);
            }
        }
       
        /// <summary>
        /// Отображение цветного кадра: нечётный и одиночный в wb, чётный в wb1 (Rgb48 - те же
        /// три ushort красный, зелёный, синий, что у RGBPixel).
        /// </summary>
        protected WriteableBitmap _Image2Bitmap(_Image16C src, System.Windows.Controls.Image rec)
        {
            bool even = src.oddEven == enOddEvenframe.enEven;
            WriteableBitmap wbr = even ? wb1 : wb;
            // A new bitmap is made only when none exists for this parity or the size has changed.
            // Only then is it attached to rec, so later frames of the same parity reach that same
            // control through the bitmap.
            if (wbr == null || wbr.PixelWidth != src.wid || wbr.PixelHeight != src.hig)
            {
                wbr = new WriteableBitmap(src.wid, src.hig, 72, 72, PixelFormats.Rgb48, null);
                rec.Source = wbr;
                if (even) wb1 = wbr; else wb = wbr;
            }
            CopyRgb48(src, wbr);
            return wbr;
        }

        /// <summary>
        /// Копирует цветной кадр в WriteableBitmap формата Rgb48 того же размера.
        /// </summary>
        internal static unsafe void CopyRgb48(_Image16C src, WriteableBitmap wbr)
        {
            wbr.Lock();
            // The pixel array is pinned so the pointer stays valid during the copy; wbr must be at
            // least the size of src.
            fixed (RGBPixel* first = src.data)
                for (int y = 0; y < src.hig; y++)
                {
                    // Destination rows start every BackBufferStride bytes, which may include
                    // padding, while source rows are packed wid pixels apart. Each row copies
                    // wid*3 ushorts, which is 3072 for a width of 1024.
                    ushort* pD = (ushort*)((byte*)wbr.BackBuffer + y * wbr.BackBufferStride);
                    ushort* pS = (ushort*)(first + y * src.wid);
                    for (int i = 0; i < src.wid * 3; i++)
                        pD[i] = pS[i];
                }
            // The whole frame is marked dirty so WPF redraws it after Unlock.
            wbr.AddDirtyRect(new Int32Rect(0, 0, src.wid, src.hig));
            wbr.Unlock();
        }

        protected override void CalculateViewsSize(IImage dummy = null)
        {
            // View sizes always follow the stored odd frame, whatever argument is passed.
            base.CalculateViewsSize(_oddImage);
        }
        protected override void image_MouseMove(object sender, MouseEventArgs e)
        {
            if (_showBrightness )
                if (Mashtab == 1.0)
                {
                    Point point = e.GetPosition(image);
                    // The cursor position is read at scale 1.0, where view points match pixels;
                    // before the first frame, and past the frame edge, nothing is read.
                    if(_oddImage == null || point.Y >(_oddImage.hig-1) || point.X >(_oddImage.wid-1))
                        return;
                    RGBPixel pix = _oddImage[(int)point.X, (int)point.Y];      
                    // Weighted luma of the 16-bit channels. The weights add up to 1, so a pure red
                    // pixel of 65535 gives 19594, shown as "x:y - 0x4c8a".
                    int bright = (int)(0.299 * pix.red + 0.587 * pix.green + 0.114 * pix.blue);
                    if (bright > ushort.MaxValue) bright = ushort.MaxValue;
                    labelBrightness.Content = string.Format("{0}:{1} - 0x{2:x}", (int)point.X, (int)point.Y, bright);
                }
                else labelBrightness.Content = "Масштаб не 100%";
        }

    }
}
