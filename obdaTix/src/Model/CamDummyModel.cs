/*
 * Emulates a 16-bit grayscale camera. FillImage draws a moving diagonal ramp into a full-size
 * frame and, when binning is set, sums it into a smaller frame. NewFrame takes a free buffer from
 * the shared data collection, hands it to the current frame's Copy and queues it as data.
 * SetSetting changes binning factors and other entries of the settings list that FillSettings
 * builds at construction. Binning changes, binned-frame generation and the copy in NewFrame all
 * hold lockObject, so sizes and the current frame do not change during the copy. GetWords and
 * FromFile turn a loaded bitmap into frame data.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using Stan;
using Stan._Image;
using obdaTix.ViewModel;

namespace obdaTix.Model
{
    internal class CamDummyModel : CamDummyBaseModel, ICamera 
    {
        /// <summary>
        /// Кадр, который отдаёт эмулятор: то же, что ai у остальных моделей.
        /// </summary>
        protected _Image16G _Image { get { return ai; } set { ai = value; } }
        /// <summary>
        /// Full-size generated frame, _origWid by _origHig; FillImage rewrites it in place on every
        /// call.
        /// </summary>
        protected _Image16G imageOrig;
        /// <summary>
        /// Binned frame of size _wid by _hig. SetSetting allocates a new one whenever a binning
        /// factor changes, and it is null until then.
        /// </summary>
        protected _Image16G imageBinning;

        /// <summary>
        /// Returns one ushort per pixel, row by row, with the source byte moved to the high byte,
        /// so 0x7F becomes 0x7F00. For 24bpp the first byte of each pixel is taken, which is blue
        /// in GDI+ BGR order. For 8bpp indexed the palette index itself is used, not its colour.
        /// Any other pixel format leaves the array all zeros. The bitmap stays locked for the whole
        /// read.
        /// </summary>
        public static unsafe ushort[] GetWords(Bitmap input)
        {
            int width = input.Width;
            int size = input.Width*input.Height;
            
            BitmapData bitmapData = input.LockBits(new Rectangle(0, 0, input.Width, input.Height), ImageLockMode.ReadOnly, input.PixelFormat);
            var output = new ushort[size];
            if (input.PixelFormat == PixelFormat.Format24bppRgb)
            {
                // Stride can be larger than the row's pixel bytes because of padding. After the
                // last pixel of a row the pointer skips those bytes, so the next row starts on its
                // own scan line. For example, width 5 with stride 16 gives 15 pixel bytes and
                // skips 1.
                int offset = bitmapData.Stride - width * 3;
                byte* current = (byte*)bitmapData.Scan0.ToPointer();
                for (int i = 0; i < size; i++)
                {
                    output[i] = (ushort)(current[0] << 8); // blue
                    current += 3;
                    if ((i + 1) % width == 0)
                        current += offset;
                }
            }
            else if (input.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                // Same padding skip with one byte per pixel: width 10 with stride 12 skips 2 bytes
                // per row.
                int offset = bitmapData.Stride - width ;
                byte* current = (byte*)bitmapData.Scan0.ToPointer();
                for (int i = 0; i < size; i++)
                {
                    output[i] = (ushort)(current[0] << 8); // index color
                    current++;
                    if ((i + 1) % width == 0)
                        current += offset;
                }
            }

            input.UnlockBits(bitmapData);
            return output;

        }

        private Bitmap LoadTiff()
        {
            return (Bitmap)Bitmap.FromFile(@"d:\VS\exe\BelviTia-0.6\Save\Cam5148-18.04.2014 12-08 18 636.tiff");
        }

        /// <summary>
        /// Replaces the current frame with one built from the loaded bitmap.
        /// </summary>
        private void FromFile()
        {
            Bitmap b = LoadTiff();
            GetWords(b);
            _Image = new _Image16G(b);
        }

        #region FrameReady event
        /// <summary>
        /// Each SetNewFrameEvent call adds NewFrame once more, so two calls would run NewFrame
        /// twice per event.
        /// </summary>
        private event Action newFrameEvent;

        /// <summary>
        /// Upper limit for the per-pixel cnt offset in FillImage. It grows by 100 every 20 frames
        /// from 500 up to 1800, then restarts at 100, so the stripe width keeps changing.
        /// </summary>
        private int maxAdd = 500;
        /// <summary>
        /// Counts FillImage calls for that 20-frame step.
        /// </summary>
        private int infCount = 1;
        #endregion
        /// <summary>
        /// The current size (_wid, _hig) and the original size both start at the given dimensions.
        /// The current size shrinks only through binning in SetSetting, which always divides the
        /// original size.
        /// </summary>
        public CamDummyModel(int wid, int hig)
            : base(wid, hig, enCameraType.enDummy)
        {
            camSettings = new List<SettingCam>(7);
            _origWid = _wid = wid;
            _origHig = _hig = hig;
            CameraName = "Dummy" + _num;
            imageOrig = new _Image16G(wid, hig);
            imageOrig.SetOddEven();
            imageOrig.pixelFormat = PixelFormat.Format16bppGrayScale;
            FillSettings();
        }
        /// <summary>
        /// Subscribes NewFrame, and CallNewFrameEvent needs that subscription first, since it
        /// invokes the event without a null check.
        /// </summary>
        protected override void SetNewFrameEvent()
        {
            newFrameEvent += NewFrame;
        }
        protected override void CallNewFrameEvent()
        {
            newFrameEvent();
        }
        /// <summary>
        /// Appends the emulator's eight settings to camSettings. It keeps references to the ones
        /// SetSetting updates directly: width, height, both binning factors and sync source. Each
        /// call appends another full set; the constructor calls it once.
        /// </summary>
        public void FillSettings()
        {
            #region SID_INFO_CAMERA_SERNUM
            SettingCam setting = new SettingCam();
            setting.StringObj.ValueStr = CameraName;
            setting.DescriptionShort = "Имя камеры";
            setting.DescriptionLong = setting.DescriptionShort;
            setting.ID = enIdentificator.SID_INFO_CAMERA_SERNUM;
            setting.Name = setting.DescriptionShort;
            setting.TypeID = enIdentificator.STID_STRING;
            setting.IsReadOnly = true;
            camSettings.Add(setting);
            #endregion

            #region enFleSize
            setting = new SettingCam();
            // Frame size at two bytes per pixel, taken from the size before any binning: 640 by
            // 480 gives "614400 байт".
            setting.StringObj.ValueStr = ((_wid * _hig * 2).ToString()) + " байт";
            setting.DescriptionShort = "Размер файла изображения";
            setting.DescriptionLong = setting.DescriptionShort;
            setting.ID = enIdentificator.enFleSize;
            setting.Name = "Размер файла";
            setting.TypeID = enIdentificator.STID_STRING;
            setting.IsReadOnly = true;
            camSettings.Add(setting);
            #endregion
            #region SID_ROI_W
            setting = new SettingCam();
            // imageOrig was built by the constructor with this same width, so _wid does not change
            // here.
            _wid = imageOrig.wid;
            setting.ScalarObj.Value = _wid;
            setting.DescriptionShort = "Разрешение по горизонтали" ;
            setting.DescriptionLong = setting.DescriptionShort;
            setting.ID = enIdentificator.SID_ROI_W;
            setting.Name = "Разрешение по X";
            setting.TypeID = enIdentificator.STID_SCALAR;
            setting.IsReadOnly = true;
            Pair pair = new Pair(enIdentificator.UID_PIX, @"пикс");
            setting.ScalarObj.Units = new List<Pair>(1) ;
            setting.ScalarObj.Units.Add(pair);
            _widSetting = setting;
            camSettings.Add(setting);
            #endregion
            #region SID_ROI_H
            setting = new SettingCam();
            _hig = imageOrig.hig;
            setting.ScalarObj.Value = _hig;
            setting.DescriptionShort = "Разрешение по вертикали";
            setting.DescriptionLong = setting.DescriptionShort;
            setting.ID = enIdentificator.SID_ROI_H;
            setting.Name = "Разрешение по Y";
            setting.TypeID = enIdentificator.STID_SCALAR;
            setting.IsReadOnly = true;
            pair = new Pair(enIdentificator.UID_PIX, "пикс");
            setting.ScalarObj.Units = new List<Pair>(1);
            setting.ScalarObj.Units.Add(pair);
            _higSetting = setting;
            camSettings.Add(setting);
            #endregion
            #region SID_BIN_X
            setting = new SettingCam();
            // Binning starts at 1, so FillImage uses the full-size frame until SetSetting changes
            // a factor.
            setting.ScalarObj.Value = 1;
            setting.DescriptionShort = "Биннинг по X";
            setting.DescriptionLong = setting.DescriptionShort;
            setting.ID = enIdentificator.SID_BIN_X;
            setting.Name = setting.DescriptionShort;
            setting.TypeID = enIdentificator.STID_SCALAR;
            setting.IsReadOnly = true;
            setting.GroupID = enIdentificator.SGID_ADJUST;
            _binningX = setting;
            camSettings.Add(setting);
            #endregion
            #region SID_BIN_Y
            setting = new SettingCam();
            setting.ScalarObj.Value = 1;
            setting.DescriptionShort = "Биннинг по Y";
            setting.DescriptionLong = setting.DescriptionShort;
            setting.ID = enIdentificator.SID_BIN_Y;
            setting.Name = setting.DescriptionShort;
            setting.TypeID = enIdentificator.STID_SCALAR;
            setting.IsReadOnly = true;
            setting.GroupID = enIdentificator.SGID_ADJUST;
            _binningY = setting;
            camSettings.Add(setting);
            #endregion
            #region SID_EXPOSITION
            setting = new SettingCam();
            setting.ScalarObj.Value = 200;
            setting.DescriptionShort = "Экспозиция";
            setting.DescriptionLong = setting.DescriptionShort;
            setting.ID = enIdentificator.SID_EXPOSITION;
            setting.Name = setting.DescriptionShort;
            setting.TypeID = enIdentificator.STID_SCALAR;
            setting.IsReadOnly = true;
            setting.GroupID = enIdentificator.SGID_ADJUST;
            camSettings.Add(setting);
            #endregion
            #region SID_SYNC_BSOURCE

            setting = new SettingCam();
            // Sync source starts at internal and offers internal, software and external (TTL).
            // SetSetting maps the selected index back to one of these IDs.
            setting.EnumObj.ValueID = enIdentificator.ERID_INTERNAL;
            setting.DescriptionShort = "Источник синхронизации";
            setting.DescriptionLong = setting.DescriptionShort;
            setting.ID = enIdentificator.SID_SYNC_BSOURCE;
            setting.Name = setting.DescriptionShort;
            setting.TypeID = enIdentificator.STID_ENUM;
            setting.IsReadOnly = false;
            pair = new Pair(enIdentificator.ERID_INTERNAL, "Внутренняя");
            setting.EnumObj.Values.Add(pair);
            pair = new Pair(enIdentificator.ERID_SOFT, "Программная");
            setting.EnumObj.Values.Add(pair);
            pair = new Pair(enIdentificator.ERID_TTL, "Внешняя");
            setting.EnumObj.Values.Add(pair);
            _syncModeSetting = setting;
            setting.GroupID = enIdentificator.SGID_SYNC;

            camSettings.Add(setting);
            #endregion
        }

        /// <summary>
        /// Routes a changed setting. Exposure and sync source go to their stored settings. Binning
        /// factors also resize the output frame and buffers. Width and height are ignored because
        /// they follow from binning. Any other ID updates every matching entry in camSettings. With
        /// unitOnly, those entries get -1 and the selected unit's id instead of the value.
        /// </summary>
        public void SetSetting(Setting setting, bool unitOnly = false )
        {
            switch (setting.Id)
            {
                case enIdentificator.SID_EXPOSITION:
                    _exposSetting.ScalarObj.Value = setting.Value ;
                    break;
                case enIdentificator.SID_SYNC_BSOURCE:
                    // The combo index selects an entry of EnumValues, and that entry's exposOrID
                    // holds the enum ID to store.
                    _syncModeSetting.EnumObj.ValueID = (enIdentificator)setting.EnumValues[setting.ValueComboSelected].exposOrID;
                    break;
                case enIdentificator.SID_BIN_X:
                    // Factors above 4 are ignored and leave size and buffers unchanged.
                    if (setting.Value <= 4)
                    {
                        lock (lockObject)
                        {
                            _binningX.ScalarObj.Value = setting.Value;
                            // Integer division from the original width: 1280 with factor 3 gives
                            // 426, and FillImage's binning then leaves out the last 2 columns.
                            _wid = _origWid / setting.Value;
                            _widSetting.ScalarObj.Value = _wid;
                            // The new binned frame gets the new width and the current height, and
                            // ReAllocBuffers is passed the same size. The lock keeps FillImage's
                            // binning branch from using the old frame while sizes change.
                            imageBinning = new _Image16G(_wid, _hig);
                            if (null != _dataCollection)
                            {
                                _dataCollection.ReAllocBuffers(_wid, _hig);
                            }
                        }
                    }
                    break;
                case enIdentificator.SID_BIN_Y:
                    if (setting.Value <= 4)
                    {
                        lock (lockObject)
                        {
                            _binningY.ScalarObj.Value = setting.Value ;
                            // Same as for X, using the original height: 1024 with factor 4 gives
                            // 256 rows.
                            _hig = _origHig / setting.Value;
                            _higSetting.ScalarObj.Value = _hig;
                            imageBinning = new _Image16G(_wid, _hig);
                            if (null != _dataCollection)
                            {
                                _dataCollection.ReAllocBuffers(_wid, _hig);
                            }
                        }
                    }
                    break;
                case enIdentificator.SID_ROI_H:
                    break;
                case enIdentificator.SID_ROI_W:
                    break;
                default:
                    // Every entry with this ID is updated, not only the first.
                    foreach (var _setting in camSettings)
                    {
                        if (_setting.ID == setting.Id)
                        {
                            if (!unitOnly)
                                _setting.Set(setting.Value );
                            else
                                _setting.Set(-1, setting.UnitPairs[setting.CurPairIndex].id );
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Drops the frame rather than waiting when no free buffer is available.
        /// </summary>
        protected void NewFrame()
        {
            _Image16G thisImage ;
         
            try
            {
                thisImage = (_Image16G)(_dataCollection.PopFreeBuf());
                if (thisImage == null)
                {
                    Debug.WriteLine("NewFrame : нет свободного буфера " + _dataCollection.FullFreeQueueCount);
                    return;
                }
            }
            catch (OutOfMemoryException ex)
            {
                // Running out of memory while taking a buffer shows a blocking message. Shutdown
                // with exit code -1 is then queued to the UI dispatcher with BeginInvoke, so it
                // runs later rather than inside this call.
                MessageBox.Show(ex.Message, "Не хватает памяти. Программа будет завершена",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                var disp = System.Windows.Application.Current.Dispatcher;
                disp.BeginInvoke(new Action(() => { System.Windows.Application.Current.Shutdown(-1); }));
                return;
            }
            // Restarted when the frame is produced so the time until display can be measured; the
            // color view stops it after drawing.
            thisImage.stopWatch.Restart();
            // The lock keeps SetSetting and the binning branch of FillImage from resizing or
            // switching frames during the copy.
            lock (lockObject)
            {
                try
                {
                    _Image.Copy(thisImage);
                }
                catch (ArgumentException)
                {
                    // If Copy throws ArgumentException, the buffer goes back to the free queue so
                    // the pool does not shrink, and no frame is published.
                    _dataCollection.PushFreeBuf(thisImage);
                    return;
                }
                _dataCollection.PushDataBuf(thisImage);
            }
        }

        /// <summary>
        /// nextVal is the number of pixels per grey step, divided on ints first. 640 by 480 gives
        /// 307200 / 255 = 1204, so pixel index c maps to c / 1204, from 0 up to 255, before moving
        /// to the high byte.
        /// </summary>
        private void FillImage1()
        {
            // заполним изображение униккальными значениями от 0 до 255
            double nextVal = (_wid * _hig) / 255;
            int c = 0;
            for (int y = 0; y < _hig; y++)
            {
                for (int x = 0; x < _wid; x++, c++)
                {
                    int val = (int)(c / nextVal);
                    _Image[x,y] = (ushort)(val << 8);
                }
            }
        }

        /// <summary>
        /// Draws the next test frame into imageOrig and points _Image at it or at the binned copy.
        /// Each pixel is a ramp along x + y plus cnt. cnt grows by one per pixel and wraps once it
        /// exceeds maxAdd, and because it carries over between calls, the stripes shift from frame
        /// to frame.
        /// </summary>
        protected override void FillImage()
        {
            // попробуем делать "полосы" разной ширины

            infCount += 1;
            if (infCount % 20 == 0)
            {
                maxAdd = maxAdd < 1800 ? maxAdd + 100 : 100;
            }
            // Scales so the largest sum stays within 12 bits. With 640 by 480 and maxAdd 500,
            // nextVal = 4095 / 1620 ≈ 2.528, and the largest x + y + cnt, 639 + 479 + 500 = 1618,
            // gives 4090.
            double nextVal = 4095.0 / (_origWid + _origHig + maxAdd);
            ushort lowCounter = 0;
            for (int y = 0; y < _origHig; y++)
            {
                for (int x = 0; x < _origWid; x++)
                {
                    int add = (int)((x + y + cnt) * nextVal);
                    if (add > 4095)
                        add = 4095;
                    // The 12-bit value moves to the top of the ushort, so pixels range from 0 to
                    // 65520 in steps of 16.
                    imageOrig[x,y] = (ushort)(add << 4);
                    if ((lowCounter += 1) == 4096)
                        lowCounter = 0;
                    cnt += 1;
                    if (cnt > maxAdd)
                        cnt = 0;
                }
            }

            // With both factors at 1, _Image is imageOrig itself, not a copy.
            if (_binningX.ScalarObj.Value == 1 && _binningY.ScalarObj.Value == 1)
            {
                _Image = imageOrig;
            }
            else
            {
                lock (lockObject)
                {
                    // SetSetting allocates imageBinning whenever it changes a factor, so it exists
                    // here. Its size is the original size divided by the factors, which keeps
                    // every index x*binX+i and y*binY+j inside imageOrig.
                    _Image = imageBinning;

                    int binX = _binningX.ScalarObj.Value, binY = _binningY.ScalarObj.Value;
                    // Each output pixel is the sum of a binX x binY group, capped at 65535; every
                    // group of the binned frame is written.
                    for (int y = 0; y < imageBinning.hig; y++)
                    {
                        for (int x = 0; x < imageBinning.wid; x++)
                        {
                            uint sum = 0;
                            for (int j = 0; j < binY; j++)
                                for (int i = 0; i < binX; i++)
                                    sum += imageOrig[x * binX + i, y * binY + j];
                            // Bright areas saturate: four pixels of 65440 at 2x2 binning sum to
                            // 261760, stored as 65535.
                            if (sum > UInt16.MaxValue) sum = UInt16.MaxValue;
                            imageBinning[x, y] = (ushort) (sum);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The emulator produces grayscale frames only.
        /// </summary>
        public bool isColorCam()
        {
            return false;
        }
    }
}
