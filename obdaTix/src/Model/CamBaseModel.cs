using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;


using Stan._Image;

namespace obdaTix.Model
{
    /// <summary>
    /// The order of these values matters, because they serve as indices into mFlyShowCamWindows.
    /// </summary>
    public enum enCameraType // Индексы в mFlyShowCamWindows
    {
        enFl, // Fly - До 3.0  - не МАКИ>14 bit, внешний запуск
        enGV, // GigE - > 3.0  - МАКИ 14 bit или 16 bit, внешний (есть, запатентованная) и внутренний запуск (программа есть)
        enUSB, // USB - до 3.0, цветная или ЧБ. Внешний запуск
        enDummy, // создается другой программой и шлет кадры в главную
        enImage, // файл изображения
        enHardware, // камера через библиотеку производителя
        enHardwareColor, // цветная камера через библиотеку производителя
        enColorDummy // эмулятор цветной камеры
    }

    /// <summary>
    /// BaseModel для всех камер (Например USB, GigE)
    /// </summary>
    public abstract class CamBaseModel : INotifyPropertyChanged, System.IDisposable
    {

        #region переменные
        /// <summary>
        /// Static, so it counts every camera model created in the process; subclasses use it to
        /// number names like "Dummy" + _num.
        /// </summary>
        protected static int _num = 0;
        public List<SettingCam> camSettings;
        private enCameraType _cameraType;
        #endregion

        #region Свойства
        public enCameraType CameraType
        {
            get { return _cameraType; }
            protected set { _cameraType = value; }
        }

        bool throwOnInvalidPropertyName;

        protected virtual bool ThrowOnInvalidPropertyName { get { return throwOnInvalidPropertyName; } private set { throwOnInvalidPropertyName = value; } }

        protected string _cameraName;
        public string CameraName
        {
            get { return _cameraName; }
            set
            {
                if (_cameraName != value)
                {
                    _cameraName = value;
                    OnPropertyChanged("CameraName");
                }
            }
        }

        #endregion

        // Для блокировки при 2х потоках
        protected object lockObject = new object();
        protected IImage iimage;
        protected _Image16G ai;
        protected DataCollection _dataCollection;

        /// <summary>
        /// _wid/_hig hold the current frame size and _origWid/_origHig the full frame size that
        /// GetFullFrameSize returns.
        /// </summary>
        protected int _hig;
        protected int _wid;
        protected int _origWid;
        protected int _origHig;


        public delegate void NewFrameDelegate(int id);
        public NewFrameDelegate newFrameDelegate = null;


        #region Функции

        protected  bool isColor = false;

        /// <summary>
        /// _num goes up before a subclass constructor body runs, so the first camera sees 1.
        /// </summary>
        protected CamBaseModel(enCameraType type, DataCollection dataCollection = null)
        {
            _cameraType = type;
            _dataCollection = dataCollection;
            ThrowOnInvalidPropertyName = true;
            ++_num;
        }

        /// <summary>
        /// Swaps in the data collection after construction, replacing whatever the constructor was
        /// given.
        /// </summary>
        public void SetQueueAndSemaInModel(DataCollection dataCollection)
        {
            _dataCollection = dataCollection;
        }

        #region Событие измнения свойства
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Checked for null because the event has no subscribers until the view binds to it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Функции обработки ошибок при изменении свойств

        /// <summary>
        /// Warns the developer if this Object does not have
        /// a public property with the specified name. This
        /// method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,
            // public, instance property on this Object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                // In DEBUG builds a wrong name in OnPropertyChanged throws, since
                // ThrowOnInvalidPropertyName is set to true in the constructor.
                string msg = "Invalid property name: " + propertyName;

                if (ThrowOnInvalidPropertyName)
                    throw new System.Exception(msg);
                else
                    Debug.Fail(msg);
            }
        }
        #endregion

        #region Реализация интерфейса IDisposable
        public void Dispose()
        {
            this.OnDispose();
            // After an explicit Dispose the finalizer no longer runs, so only the "Disposed" line
            // is written.
            System.GC.SuppressFinalize(this);
        }

        protected virtual void OnDispose()
        {
            string msg = string.Format("{0}  ({1}) Disposed", this.GetType().Name, this.GetHashCode());
            System.Diagnostics.Debug.WriteLine(msg);
        }
        #endregion

        #region Деструктор 
        ~CamBaseModel()
        {
            string msg = string.Format("{0}  ({1}) Finalized", this.GetType().Name, this.GetHashCode());
            System.Diagnostics.Debug.WriteLine(msg);
        }
        #endregion

        #endregion

        #region Методы для работы с параметрами камеры
        public string GetName()
        {
            return CameraName;
        }

        /// <summary>
        /// Окно для камеры; нужно только камере производителя (CamModel), остальным - нет.
        /// </summary>
        public void SetUI(System.Windows.Controls.Control ui) { }

        public void GetFullFrameSize(out int w, out int h)
        {
            w = _origWid;
            h = _origHig;
        }

        #endregion

    }
}
