/*
 * Base for simulated cameras that make frames in software instead of reading a device. Subclasses
 * supply FillImage to draw a frame, and SetNewFrameEvent and CallNewFrameEvent to hook and raise
 * the frame notification. The constructor calls SetNewFrameEvent, so that override runs before the
 * subclass constructor body. Start runs a background thread that, until Close sets goOut, fills
 * and announces a frame every exposure period unless Stop or soft sync mode pauses it. In soft
 * sync mode, SoftSync makes one frame on the caller's thread. _syncModeSetting and _exposSetting
 * must be set before Start or SoftSync, as both are read without a null check.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using Stan._Image;

using obdaTix.ViewModel;

namespace obdaTix.Model
{
    /// <summary>
    /// BaseModel для dummy камер
    /// </summary>
    abstract class CamDummyBaseModel : CamBaseModel
    {

        #region переменные

        protected SettingCam _exposSetting;
        protected SettingCam _periodSetting;
        protected SettingCam _syncModeSetting;

        protected SettingCam _binningX;
        protected SettingCam _binningY;
        protected SettingCam _widSetting;
        protected SettingCam _higSetting;


        public string serNum;

        #endregion

        protected Thread thUpdate;

        /// <summary>
        /// Указатель функции установки функции NewFrameEventHandler 
        /// </summary>
        protected abstract void SetNewFrameEvent();

        /// <summary>
        /// Вызываем событие NewFrameEventHandler
        /// </summary>
        protected abstract void CallNewFrameEvent();

        /// <summary>
        /// Заполнение изображения
        /// </summary>
        protected abstract void FillImage();

        protected bool goOut = false;
        protected bool stopUpdate = false;
        protected int cnt = 0;
        public CamDummyBaseModel(int wid, int hig, enCameraType camType) :
            base(enCameraType.enDummy)
        {
            camSettings = new List<SettingCam>(7);
            _origWid = _wid = wid;
            _origHig = _hig = hig;
            // _num is shared by all CamBaseModel instances and is already incremented by the base
            // constructor, so if this is the first camera of any kind created, it is named Dummy1.
            CameraName = "Dummy" + _num;

            SetNewFrameEvent();
        }

        public void Close()
        {
            Stop();

            goOut = true;
            // Close assumes Start has created thUpdate. The thread can be asleep for up to a
            // second or one exposure period before it sees goOut, so after waiting one second it
            // is aborted.
            thUpdate.Join(1000);
            thUpdate.Abort();
        }
        
        #region Работа с камерами

        /// <summary>
        /// Получение настроек камеры
        /// </summary>
        public List<ViewModel.Setting> GetSettings()
        {
            List<ViewModel.Setting> _settings = new List<ViewModel.Setting>(10);

            var len = camSettings.Count;
            for (int cyc = 0; cyc < len; cyc++)
            {
                SettingCam camSetting = camSettings[cyc];

                // A later setting with the same ID overwrites the remembered one. Every setting,
                // remembered or not, is also wrapped in a Setting for the caller.
                if (camSetting.ID == enIdentificator.SID_EXPOSITION)
                    _exposSetting = camSetting;
                else
               if (camSetting.ID == enIdentificator.SID_PERIOD)
                    _periodSetting = camSetting;
                else
                    if (camSetting.ID == enIdentificator.SID_INFO_CAMERA_SERNUM)
                    serNum = camSetting.StringObj.ValueStr;
                else
                    if (camSetting.ID == enIdentificator.SID_EXPOSITION)
                    _exposSetting = camSetting;

                Setting v = new Setting(camSetting);
                _settings.Add(v);
            }
             return _settings;
        }

        public int GetSettingValue(enIdentificator id)
        {
            return 0;
        }

        public void SoftSync()
        {
            if (_syncModeSetting.EnumObj.ValueID == enIdentificator.ERID_SOFT)
            {
                FillImage();
                CallNewFrameEvent();
            }
        }

        /// <summary>
        /// Старт приема изображений с камеры
        /// </summary>
        public void Start()
        {
            // Start after Stop resumes the frames; while the thread runs, no second one is started.
            stopUpdate = false;
            if (thUpdate != null && thUpdate.IsAlive)
                return;
            // The thread is a background one, so the process can exit without Close.
            thUpdate = new Thread(UpdateImageThread);
            thUpdate.Name = CameraName + "Update";
            thUpdate.IsBackground = true;
            thUpdate.Start();
        }

        /// <summary>
        /// Остановка приема изображений
        /// </summary>
        public void Stop()
        {
            stopUpdate = true;
        }

        private void UpdateImageThread()
        {
            while (!goOut)
            {
                if (stopUpdate==false && _syncModeSetting.EnumObj.ValueID != enIdentificator.ERID_SOFT)
                {
                    FillImage();
                    CallNewFrameEvent();

                   // Thread.Sleep takes milliseconds, so an exposure value of 100 gives somewhat
                   // under ten frames a second, as FillImage and the event add their own time.
                   Thread.Sleep(_exposSetting.ScalarObj.Value);
                }
                else
                    Thread.Sleep(1000);
            }
        }


        #endregion

    }
}
