/*
 * Drives a hardware camera through the VSCOMSVRLib COM interface. GetSettings walks the device's
 * settings, caches handles to mode, exposure, period, width, height and sync mode, and records the
 * original size. Close, Stop and SetSetting use those handles, so GetSettings must run first.
 * Start subscribes the frame handler once and runs the device; each device frame event then copies
 * pixels into a free DataCollection buffer and queues it. Stop and Close switch the device to a
 * fixed mode value and drain its frame queue. Binning changes resize ai and reallocate the pool
 * buffers.
 */
using System;
using System.Timers;
using System.Diagnostics;
using System.Collections.Generic;
using VSCOMSVRLib;
using Stan._Image;
using obdaTix.ViewModel;
using System.Windows.Controls;
using System.Windows;

namespace obdaTix.Model
{
    public class CamModel : CamBaseModel, ICamera
    {
        #region Поля

        private VsComDevice _deviceReg;

        // Буфер камеры
        private VsComFrameBuffer _frameBufferReg;   // буфер с кадрами

        /// <summary>
        /// True until the first Start. It guards the one-time subscription and tells Close whether
        /// there is a handler to remove.
        /// </summary>
        private bool _firstRun;
        private Control imageUI;

        #region Поля, отвечающие за синхронное добавление кадров

        private bool inWork = false;                // объект в работе? Когда false, все кадры дропаются
                                                    // ручками

        private _IVsComFrameBufferEvents_NewFrameEventHandler eHandlerReg;
                                                    // обработчик событий по добавлению кадра
        #endregion

        // Общий буфер
        private _Image16G _imgData;                 // Специализированный внутренний формат буфера

        private Stopwatch _stopwatch;

  
        public VsComSetting _modeSetting;
        public VsComSetting _periodSetting;
        public VsComSetting _exposSetting;
        public VsComSetting _widSetting;
        public VsComSetting _higSetting;
        private VsComSetting _syncModeSetting;
        private string serNum;
        /// <summary>
        /// Which half of a pair the next frame is in double-frame sync mode; false means the next
        /// frame is marked odd.
        /// </summary>
        private bool _nextEven;
        #endregion

        public CamModel(VsComDevice device) : base(enCameraType.enHardware)
        {
            _deviceReg = device;
            _frameBufferReg = device.FrameBuffer;
            _firstRun = true;
            _stopwatch = new Stopwatch();
            // Built once, so the same delegate instance is added in Start and removed in Close.
            eHandlerReg = new _IVsComFrameBufferEvents_NewFrameEventHandler(NewFrame);
        }

        /// <summary>
        /// Takes the device's next frame; drops it when not inWork or when no pool buffer is free,
        /// else copies its pixels into the buffer and queues it. Frames are odd, or alternate odd
        /// and even in double-frame sync mode.
        /// </summary>
        private void NewFrame()
        {
            VsComFrame frame;
            _frameBufferReg.GetNextFrame(out frame);
            // With no frame there is nothing to free, so it returns before the try block.
            if (frame == null)
                return;
            try
            {
                // Frames dropped here, or for lack of a buffer, are still freed by the finally
                // block.
                if (!inWork)
                    return;
                _Image16G dataBuf = (_Image16G)_dataCollection.PopFreeBuf();
                if (dataBuf == null)
                {
                    Debug.WriteLine("NewFrame : нет свободного буфера " + _dataCollection.FullFreeQueueCount);
                    return;
                }
                dataBuf.stopWatch.Restart();
                lock (lockObject)
                {
                    ushort[] pixels = frame.GetBuffer();
                    // A frame of another size (the size is being changed) goes back unused.
                    if (pixels.Length != dataBuf.Len)
                    {
                        _dataCollection.PushFreeBuf(dataBuf);
                        return;
                    }
                    Array.Copy(pixels, dataBuf.data, dataBuf.Len);
                    // Trace in double-frame mode, starting with _nextEven false: the first frame
                    // is marked 1 and _nextEven becomes true; the second is marked 2 and it flips
                    // back. Outside that mode every frame is 1 and _nextEven is reset to false, so
                    // entering the mode starts on an odd frame.
                    bool doubleFrame = _syncModeSetting != null &&
                        _syncModeSetting.EnumObj.ValueID == (int)enIdentificator.LSID_SYNC_DOUBLE_FRAME;
                    dataBuf.SetOddEven(doubleFrame && _nextEven ? 2 : 1);
                    _nextEven = doubleFrame && !_nextEven;
                    _dataCollection.PushDataBuf(dataBuf);
                }
            }
            finally
            {
                frame.Free();
            }
        }

        public List<Setting> GetSettings()
        {
            List<Setting> sets = new List<Setting>(10);

            VsComSettingIterator iterator = _deviceReg.Settings;
            // End is 0 while the iterator still points at a setting.
            for( iterator.Reset(); iterator.End == 0; iterator.Next())
            {
                VsComSetting set = iterator.Current;
                // Every setting, whether cached or not, is added to the returned list after this
                // switch.
                switch (set.ID)
                {
                    case (int)enIdentificator.SID_MODE:
                        _modeSetting = set;
                        break;
                    case (int)enIdentificator.SID_EXPOSITION:
                        _exposSetting = set;
                        break;
                    case (int)enIdentificator.SID_PERIOD:
                        _periodSetting = set;
                        break;
                    case (int)enIdentificator.SID_INFO_CAMERA_SERNUM:
                        serNum = set.StringObj.Value;
                        break;

                    case (int)enIdentificator.SID_ROI_W:
                        _widSetting = set;
                        // _origWid and _origHig are the sizes read here; SetSetting divides them
                        // by the binning factor.
                        _wid = _origWid = set.ScalarObj.Value;
                        break;

                    case (int)enIdentificator.SID_SYNC_MODE:
                        _syncModeSetting = set;
                        break;

                    case (int)enIdentificator.SID_ROI_H:
                        _hig = _origHig = set.ScalarObj.Value;
                        _higSetting = set;
                        break;

                    // isColorCam returns the flag set here, so it reports colour only after
                    // GetSettings has seen this setting and value.
                    case 12551:
                        if (set.EnumObj.ValueID == 20521)
                        {
                            isColor = true;
                            CameraType = enCameraType.enHardwareColor;
                        }
                        break;
                }
                Setting newSetting = new Setting(set);
                sets.Add(newSetting);
            }

            return sets;
        }

       public int  GetSettingValue(enIdentificator id)
        {
            throw new  NotImplementedException("GetSetting не реализована");
        }

        public void Close()
        {
            // A second Close finds _deviceReg null and returns at once.
            if( _deviceReg == null)
                return;
            
            // Sets the same mode value Stop uses, plus fixed period and exposure values, before
            // releasing the device. This needs the handles GetSettings caches.
            _modeSetting.EnumObj.ValueID = 20494;
            _periodSetting.ScalarObj.Unit = 16387;
            _periodSetting.ScalarObj.Value = 900;
            _exposSetting.ScalarObj.Unit = 16387;
            _exposSetting.ScalarObj.Value = 900;

            // The handler was added only by the first Start, so removal is skipped if Start never
            // ran.
            if (!_firstRun)
                _frameBufferReg.NewFrame -= eHandlerReg;
            eHandlerReg = null;
            // Waits 400 ms before draining, as Stop does; ClearBuf then takes at least one more
            // second.
            System.Threading.Thread.Sleep(400);
            ClearBuf();
            _stopwatch.Stop();
            _deviceReg = null;
            // A full collection, a wait for finalizers, and a second collection also reclaim
            // objects whose finalizers ran in between.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        public void Start()
        {
            // Start can run many times, but the handler is subscribed only on the first call, so
            // each frame event reaches NewFrame once.
            if (_firstRun)
            {
                _firstRun = false;
                _deviceReg.FrameBuffer.NewFrame += eHandlerReg;    // подписываем обработчик
            }

            // inWork is set before Run, so frames raised as soon as the device runs are kept
            // rather than dropped.
            inWork = true;
            _deviceReg.Run();

            Debug.WriteLine("Camera Started: " + serNum);
        }

        public void Stop()
        {
            if (_deviceReg != null)
            {
                int oldMode = _modeSetting.EnumObj.ValueID;         // запоминаем старый режим
                _modeSetting.EnumObj.ValueID = 20494;           // режим захвата (режеим Idle)

                // Stop costs a 400 ms pause plus two ClearBuf calls of at least one second each,
                // so it takes at least 2.4 s even with an empty queue.
                System.Threading.Thread.Sleep(400);

                ClearBuf();

                _stopwatch.Stop();

                _modeSetting.EnumObj.ValueID = oldMode;             // возвращаем старый режим
                Debug.WriteLine("Camera Stoped");

                ClearBuf();
            }
        }

        /// <summary>
        /// Sleeps one second before each poll and frees frames until GetNextFrame gives null, so n
        /// queued frames take about n+1 seconds. It stops at once if there is no frame buffer.
        /// </summary>
        private void ClearBuf()
        {
            VsComFrame frame = null;
            while (true)
            {
                System.Threading.Thread.Sleep(1000);

                if (_frameBufferReg != null)
                {
                    _frameBufferReg.GetNextFrame(out frame);    // чистим очередь кадров
                    if (frame == null)
                        break;
                    frame.GetBuffer();
                    frame.Free();
                }
                else
                    break;
            }
        }

        public void SoftSync()
        {
            _deviceReg.SoftSync();
        }


        public void SetSetting(Setting setting, bool unitOnly = false)
        {
            switch (setting.Type)
            {
                case enIdentificator.STID_SCALAR:
                    if (enIdentificator.SID_BIN_X == setting.id)
                    {

                        // A factor above the sensor's bin maximum breaks out of the switch. The
                        // read-back lines below are then skipped too, and the Setting keeps the
                        // rejected value.
                        if (setting.Value > setting.comSetting.ScalarObj[ID.ID_Sensor_Bin_Max])
                            break;
                        lock (lockObject)
                        {
                            setting.comSetting.ScalarObj.Value = setting.Value;
                            // Width is the stored original divided by the factor with integer
                            // division: 2048 at factor 2 gives 1024, and at factor 3 gives 682.
                            _wid = _origWid / setting.comSetting.ScalarObj.Value;
                            _widSetting.ScalarObj.Value = _wid;

                            // ai and the pool buffers are rebuilt at the new size under
                            // lockObject, which NewFrame also holds. A frame of the old size then
                            // fails NewFrame's length check and its buffer goes back unused.
                            this.ai = new _Image16G(_wid, _hig);

                            if( null != _dataCollection)
                                _dataCollection.ReAllocBuffers(_wid, _hig);

                        }
                    }
                    else if (enIdentificator.SID_BIN_Y == setting.id)
                    {
                        if (setting.Value > setting.comSetting.ScalarObj[ID.ID_Sensor_Bin_Max])
                            break;
                        lock (lockObject)
                        {
                            setting.comSetting.ScalarObj.Value = setting.Value;
                            // Height uses _origHig the same way, while ai keeps the current _wid,
                            // so X and Y binning combine.
                            _hig = _origHig / setting.comSetting.ScalarObj.Value;
                            _higSetting.ScalarObj.Value = _hig;
                            this.ai = new _Image16G(_wid, _hig);

                            if (null != _dataCollection)
                                _dataCollection.ReAllocBuffers(_wid, _hig);

                        }                        
                    }
                    else if ( !unitOnly)
                            setting.comSetting.ScalarObj.Value = setting.Value;
                    else
                            setting.comSetting.ScalarObj.Unit = setting.UnitPairs[setting.CurPairIndex].id;

                    // For other scalars, unitOnly chooses between writing the value and writing
                    // the unit of the selected pair. Both unit and value are then read back from
                    // the device, so the Setting shows what the device holds.
                    setting.Unit2CurPairIndex(setting.comSetting.ScalarObj.Unit);
                    setting.Value = setting.comSetting.ScalarObj.Value;
                    break;

                case enIdentificator.STID_ENUM:
                    // Writes the ID of the selected combo entry, then reselects the entry by the
                    // ID the device reports.
                    setting.comSetting.EnumObj.ValueID = setting.EnumValues[setting.ValueComboSelected].exposOrID;
                    setting.ValueComboSelected = setting.ValueId2ComboValueSelected(setting.comSetting.EnumObj.ValueID);
                    break;


                case enIdentificator.STID_STRING:
                    
                   
                    // The two temperature readings pass silently. Any other string setting shows a
                    // message and is not written.
                    if( setting.Id != enIdentificator.SID_TERMO_CAMERA_VALUE && setting.Id != enIdentificator.SID_TERMO_SENSOR_VALUE)
                        System.Windows.MessageBox.Show("Строковый параметр изменить нельзя");

                    break;

                default:
                    System.Windows.MessageBox.Show("Неизвестный тип параметра");
                    break;
            }
        }

        public void SetUI(Control ui)
        {
            imageUI = ui;
        }

        public bool isColorCam()
        {
            return isColor;
        }

        public void FillSettings()
        {
        }

    }
}
