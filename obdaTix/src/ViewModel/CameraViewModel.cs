/*
 * Wraps one camera model (real, gray or color dummy, or an image file) together with its list of
 * Setting objects. The real and dummy constructors read the settings first and then call
 * CommonInit. CommonInit creates the start/stop command, loads saved settings when the global flag
 * is set, and marks the camera stopped unless sync is internal. Settings are found by Id. The sync
 * and input modes are decoded from the selected enum entry of particular settings, and outside
 * handlers subscribe to PropertyChanged of single settings. Settings are saved and loaded as XML
 * in a file named after the serial number and matched back by list position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using System.IO;
using System.Xml.Serialization;
using obdaTix.Model;
using Stan;
using Stan.Tools;

namespace obdaTix.ViewModel
{
    public class CameraViewModel : IDisposable
    {
        /// <summary>
        /// Only stored and returned through Choiced; the copy constructor carries it over.
        /// </summary>
        private bool isChoiced;
        private int num;
        private string _fname;                                          // имя файла, если mode == image
        private string _sn;
        public ICamera camModel;
        private List<Setting> _settings;
        private Image _imageUI;                    // Image от View
        /// <summary>
        /// Shared by all instances; each non-copy constructor except the parameterless one takes
        /// the next value as Num, so the first camera gets 0. The copy constructor reuses the
        /// source's Num.
        /// </summary>
        static int _camcount = 0;

        // ------------------------------------------------------------------------------
        // PROPS
        public bool Choiced
        {
            get { return isChoiced; }
            set { isChoiced=value ; }
        }

        public string Sn
        {
            get
            {
                return _sn;
            }
            set
            {
                _sn = value;
            }
        }

        public int Num
        {
            get { return num;}
            private set { num = value; }
        }

        public ICommand StartStopCommand
        {
            get ;
            set ;
        }

        /// <summary>
        /// Starts as enRun. Start sets enRun only for internal sync, and Stop always sets enStop.
        /// </summary>
        public enStartSop _runStop = enStartSop.enRun; 
        //
        // ------------------------------------------------------------------------------

        #region CameraViewModel( CameraInfo _camInfo )                             // Создание модели для реальной камеры

        public CameraViewModel(ICamera _camModel)
        {
            camModel = _camModel;
            Num = _camcount++;

            Choiced = false;

            GetSettings();
            // The cast throws InvalidCastException when the model is not a CamModel.
            this.CamType = ((CamModel)_camModel).CameraType;
            CommonInit();
        }

        #endregion

        #region CameraViewModel( CameraViewModel src )

        /* создание нового enCameraType.enCameraType.enImage утилитой вида в результате drag'вы */
        public CameraViewModel(CameraViewModel src)
        {
            // Shares the same camera model object as the source and copies only identity fields;
            // it neither calls GetSettings nor CommonInit, so Settings stays null and
            // StartStopCommand is not set.
            Num = src.Num;
            _sn = new string( src.Sn.ToCharArray() );
            camModel = src.camModel;
            Choiced = src.Choiced;
            CamType = src.CamType;
        }
        
        #endregion

        #region CameraViewModel( int wid, int hig, bool isColor = false )                    // Создание модели для эмулирующей камеры
        public CameraViewModel(int wid, int hig, bool isColor = false)
        {
            // A color dummy and a gray dummy differ in both model class and CamType.
            if (isColor)
            {
                camModel = new CamColorDummyModel(wid, hig);
                this.CamType = enCameraType.enColorDummy;
            }
            else
            {
                camModel = new CamDummyModel(wid, hig);
                this.CamType = enCameraType.enDummy;
            }

            Num = _camcount++;
            Choiced = false;

            // GetSettings must run before CommonInit, because CommonInit calls GetSyncMode, which
            // reads Settings.
            GetSettings();
            CommonInit();
        }

        #endregion

        #region CameraViewModel( string fname )                                    // Создание модели для камеры испльзующей файл
        public CameraViewModel(string fname)
        {
            // Rejected before any field is set.
            if (fname==null) throw new ArgumentNullException("CameraView::fname");

            // Set first, so that in CommonInit both LoadCameraSettings and GetSyncMode return
            // early without touching Settings, which are not read yet. GetSyncMode then gives
            // enWrong, so _runStop becomes enStop.
            CamType = enCameraType.enImage;

            // The file name without its directory serves as the serial number.
            _sn = Path.GetFileName(fname);
            _fname = fname;

            shMetaData meta;
            Stan._Image.IImage img = Help.LoadImage(_fname, out meta);
           
            camModel = new CamImageModel(_fname);
            CommonInit();

            GetSettings();

        }

        #endregion

        #region CameraViewModel

        /* на случай использования как размитый Response*/
        public CameraViewModel()             
        {
            // Only the command is created; camModel and Settings stay null, so most methods here
            // would fail on this instance.
            StartStopCommand = new Command(arg => StartStop());
        }
        #endregion

        private void CommonInit( )
        {
            StartStopCommand = new Command(arg => StartStop());

            // A load failure is shown to the user and construction continues with the model's own
            // values.
            if (GData.Instance.settings.saveSetting)
                try
                {
                    LoadCameraSettings();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ошибка закгрузки параметров камеры: " + ex.Message, GData.GetProgName(), MessageBoxButton.OK, MessageBoxImage.Exclamation );
                }


            // Any mode other than internal, including enWrong, leaves the camera marked stopped.
            if (GetSyncMode() != enCamMode.enInternal)   _runStop = enStartSop.enStop;
            
        }

        #region Setings4Model(Image im, DataCollection dataCollection)
        /// <summary>
        /// Stores the view's image element and passes the data collection to the model.
        /// </summary>
        public void Setings4Model(Image im, DataCollection dataCollection)
        {
            ImageUI = im;
            camModel.SetQueueAndSemaInModel(dataCollection);
        }
        
        #endregion
        
        #region ItsMyCamera()

        public bool ItsMyCamera()
        {
            return false;
        }
        
        #endregion
        
        #region Close()
        /// <summary>
        /// Stops the model and marks the camera stopped.
        /// </summary>
        public void Close()
        {
            Stop();
        }
        #endregion

        #region Dispose()
        public void Dispose()
        {
            this.Close();
            GC.SuppressFinalize(this);
        }
        #endregion

        #region StartStop()
        /// <summary>
        /// Only soft sync reacts, by requesting one frame from the model; in other modes the
        /// command does nothing.
        /// </summary>
        public void StartStop()
        {
            enCamMode mode = GetSyncMode();

            if (mode == enCamMode.enSoft)  SoftStart();
            
        }
        #endregion

        #region Start()

        public void Start()
        {
            camModel.Start();

            if ( GetSyncMode() == enCamMode.enInternal ) _runStop = enStartSop.enRun; 
            else _runStop = enStartSop.enStop;
        }
        #endregion

        #region Stop()
        public void Stop()
        {
            camModel.Stop();
            _runStop = enStartSop.enStop;
        }
        #endregion

        #region SetQueueAndSemaInModel
        public void SetQueueAndSemaInModel(DataCollection dataCollection)
        {
            camModel.SetQueueAndSemaInModel(dataCollection);
        }
        #endregion

        #region RegisterCamModeChangeHandler(System.ComponentModel.PropertyChangedEventHandler camModeDelegate)
        /// <summary>
        /// Attaches the handler to the first setting whose Id matches; if none matches, nothing is
        /// attached. The other Register methods follow the same rule for their own Id.
        /// </summary>
        public void RegisterCamModeChangeHandler(System.ComponentModel.PropertyChangedEventHandler camModeDelegate)
        {
            foreach (Setting set in this.Settings)
            {
                if (set.Id == enIdentificator.SID_SYNC_BSOURCE)
                {
                    set.PropertyChanged += camModeDelegate;
                    break;
                }
            }

        }
        #endregion

        #region RegisterCamInputModeChangeHandler(System.ComponentModel.PropertyChangedEventHandler camModeDelegate)
        public void RegisterCamInputModeChangeHandler(System.ComponentModel.PropertyChangedEventHandler camModeDelegate)
        {
            foreach (Setting set in this.Settings)
            {
                if (set.Id == enIdentificator.SID_SYNC_MODE)
                {
                    set.PropertyChanged += camModeDelegate;
                    break;
                }
            }

        }
        #endregion

        #region enCameraType.enCamType,
        
        public enCameraType CamType { get; private set; }

        #endregion

        #region List<Setting> Settings
        [XmlArray("Collection")]
        [XmlArrayItem("Item")]
        public List<Setting> Settings
        {
            get
            {
                return _settings;
            }
            private set
            {
                _settings = value;
            }
        }
        #endregion

        #region Image (WPF)
        public Image ImageUI
        {
            get
            {
                return _imageUI;
            }
            set
            {
                _imageUI = value;
            }
        }
        #endregion

        #region GetSettings
        /// <summary>
        /// Takes the model's list and makes this view model the parent of every setting. The last
        /// setting with the serial-number Id gives Sn. The list is then ordered by GroupID.
        /// </summary>
        public void GetSettings()
        {
            _settings = camModel.GetSettings( );
            for (int i = 0; i < _settings.Count; i++)
            {
                if (_settings[i].id == enIdentificator.SID_INFO_CAMERA_SERNUM)
                    _sn = new string(_settings[i].valueStr.ToCharArray());

                _settings[i].parent = this;
            }

           // Each pass i swaps neighbours with a larger GroupID in front, tracks the smallest
           // GroupID seen, and moves it to slot i. A pass with no swap ends the method. Example:
           // GroupIDs 2,1,3 become 1,2,3 in pass 0, and pass 1 has no swaps, so the method
           // returns.
           for (int all = _settings.Count, i = 0; i < all; i++)
            {
                int replace = 0;                                        // false - упорядочено

                int  min = i;
                for (int j = i; j < all-i-1; j++)
                {
                    if (_settings[j].GroupID  > _settings[j + 1].GroupID)
                    {
                        Setting t = _settings[j];
                        _settings[j] = _settings[j+1];
                        _settings[j+1] = t;
                        replace = 1;
                    }

                    if (_settings[j].GroupID < _settings[min].GroupID) min = j;
                }
                if (replace == 0) return;

                if (min != i) // i --> min
                {
                    Setting t = _settings[i]; _settings[i] = _settings[min]; _settings[min] = t;
                }

           }


        }
        #endregion

        #region SetSetting(Setting setting)
        /// <summary>
        /// After the model applies the change, every setting is refreshed through UpdateSetting.
        /// </summary>
        public void SetSetting(Setting setting, bool unitOnly =false)
        {
            camModel.SetSetting(setting, unitOnly);
            UpdateSettings();
        }
        #endregion

        #region GetSyncMode() - получить режим синхронизации
        /// <summary>
        /// Image-file cameras always give enWrong. For the others, the sync-source setting's
        /// selected enum entry is compared with the internal, soft and external ids. No matching
        /// setting, or an unrecognized id, gives enWrong.
        /// </summary>
        public enCamMode GetSyncMode()
        {
            if ( CamType == enCameraType.enImage ) return enCamMode.enWrong;

            foreach (Setting set in this.Settings)
            {
                if (set.Id == enIdentificator.SID_SYNC_BSOURCE)
                {
                    int index = set.EnumValues[set.ValueComboSelected].exposOrID;
                    if (index == (int)enIdentificator.LSID_SYNC_INTERNAL) return enCamMode.enInternal;
                    if (index == (int)enIdentificator.LSID_SYNC_SOFT) return enCamMode.enSoft;
                    if (index == (int)enIdentificator.LSID_SYNC_EXTERNAL) return enCamMode.enExternal;
                }
            }
            return enCamMode.enWrong;
        }
        #endregion

        #region GetCamInputMode() - получить режим запуска
        /// <summary>
        /// Same decoding as GetSyncMode, applied to the sync-mode setting and the single, double
        /// and multi frame ids. This method has no image-file shortcut.
        /// </summary>
        public enCamInputMode GetCamInputMode()
        {
            foreach (Setting set in this.Settings)
            {
                if (set.Id == enIdentificator.SID_SYNC_MODE)
                {
                    int index = set.EnumValues[set.ValueComboSelected].exposOrID;

                    if (index == (int)enIdentificator.LSID_SYNC_SINGLE_FRAME) return enCamInputMode.enSingleFrame;
                    if (index == (int)enIdentificator.LSID_SYNC_DOUBLE_FRAME) return enCamInputMode.enDoubleframe;
                    if (index == (int)enIdentificator.LSID_SYNC_MULTI_FRAME) return enCamInputMode.enMultiFrame;

                }
            }
            return enCamInputMode.enWrong;
        }
        #endregion

        #region RegisterResXHandler(PropertyChangedEventHandler ResXDelegate)
        public void RegisterResXHandler(System.ComponentModel.PropertyChangedEventHandler ResXDelegate)
        {
            foreach (Setting set in this.Settings)
            {
                if (set.Id == enIdentificator.SID_ROI_W)        // ROI_W - размер  матрицы
                {
                    set.PropertyChanged += ResXDelegate;
                    break;
                }
            }

        }
        #endregion

        #region RegisterResYHandler(PropertyChangedEventHandler ResYDelegate)
        public void RegisterResYHandler(System.ComponentModel.PropertyChangedEventHandler ResYDelegate)
        {
            foreach (Setting set in this.Settings)
            {
                if (set.Id == enIdentificator.SID_ROI_H)        // ROI_H - размер  матрицы
                {
                    set.PropertyChanged += ResYDelegate;
                    break;
                }
            }

        }
        #endregion

        #region RegisterBeginYHandler(PropertyChangedEventHandler BeginYDelegate)
        public void RegisterBeginYHandler(System.ComponentModel.PropertyChangedEventHandler BeginYDelegate)
        {
            foreach (Setting set in this.Settings)
            {
                if (set.Id == enIdentificator.SID_ROI_Y)        // ROI_Y
                {
                    set.PropertyChanged += BeginYDelegate;
                    break;
                }
            }

        }
        #endregion

        #region RegisterBeginXHandler(PropertyChangedEventHandler BeginXDelegate)
        public void RegisterBeginXHandler(System.ComponentModel.PropertyChangedEventHandler BeginXDelegate)
        {
            foreach (Setting set in this.Settings)
            {
                if (set.Id == enIdentificator.SID_ROI_X)        // ROI_X
                {
                    set.PropertyChanged += BeginXDelegate;
                    break;
                }
            }

        }
        #endregion
        
        #region SaveCameraSettings (fileName = null)
        /// <summary>
        /// Image-file cameras are not saved. By default the file is the program path plus Sn plus
        /// ".settings".
        /// </summary>
        public void SaveCameraSettings(string fileName = null)
        {
            if (CamType == enCameraType.enImage) return;

            string fname = fileName ?? GData.GetProgPath() + Sn + ".settings";
            Stan.Tools.XMLSerializer<List<Setting>>.Save( fname, Settings );
        }
        #endregion

        #region LoadCameraSettings
        /// <summary>
        /// Uses the same default file name as SaveCameraSettings. A missing file leaves the
        /// settings unchanged. A DorlaDorException is shown here; other exceptions, such as XML
        /// errors, go to the caller, which in CommonInit shows them.
        /// </summary>
        public void LoadCameraSettings(string fileName = null)
        {
            try
            {
                if (CamType == enCameraType.enImage) return;

                string fname = fileName ?? GData.GetProgPath() + Sn + ".settings"; ;

                if (File.Exists(fname))
                {
                    List<Setting> lst = Stan.Tools.XMLSerializer<List<Setting>>.Load( fname);

                    int count = lst.Count;
                    // Saved values are copied by position, so the saved list must have exactly as
                    // many entries as the current one.
                    if (count != Settings.Count) 
                        throw new DorlaDorException("Сохраненный набор параметров камеры отличается имеющихся в камере. Восстановление  параметров камеры " + Sn + " невозможно");
                    
                    for (int i = 0; i < count; i++)
                    {
                        Setting set = Settings[i];

                        // Scalars take the pair index before the value. Enums take the selected
                        // entry. Other types, such as strings, are left alone.
                        if (set.Type == enIdentificator.STID_SCALAR)
                        {
                            Setting set0 = lst[i];

                            set.CurPairIndex = set0.CurPairIndex; // это на случай, если в настройках 
                                                                  // изменился набор пар, а величин - нет
                            set.Value = set0._value;
                        }
                        else if (set.Type == enIdentificator.STID_ENUM)
                        {
                            set.ValueComboSelected = lst[i].ValueComboSelected;
                        }
                    }

                    // Целевой контекст  по спецификации не должен меняться сам по себе
                    Settings[ FindSettingByID(enIdentificator.SID_BIN_X)].Value = 1;
                    // Binning is reset to 1 after every load. If either binning setting is absent,
                    // FindSettingByID gives -1 and the indexer throws ArgumentOutOfRangeException,
                    // which is not caught here.
                    Settings[ FindSettingByID(enIdentificator.SID_BIN_Y)].Value = 1;
                }
            }
            catch (DorlaDorException ex)
            {
                MessageBox.Show(ex.Message, GData.GetProgName(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        #endregion

        #region UpdateSettings()
        /// <summary>
        /// Calls UpdateSetting on each setting in list order.
        /// </summary>
        public void UpdateSettings()
        {
            int count = Settings.Count;
            for (int i = 0; i < count; i++) Settings[i].UpdateSetting();
        }
        #endregion

        #region SetGiantResolution()
        /// <summary>
        /// Writes fixed values into ROI width and height, for every setting with those Ids.
        /// </summary>
        public void SetGiantResolution()
        {
            int count = Settings.Count;

            for (int i = 0; i < count; i++)
            {
                Setting set = Settings[i];
                if (set.Id == enIdentificator.SID_ROI_W) set.Value = 9876;
                if (set.Id == enIdentificator.SID_ROI_H) set.Value = 10000;
            }
        }
        #endregion

        #region SoftStart()
        public void SoftStart()
        {
            camModel.SoftSync();
        }

        #endregion

        #region GetFrameSize()
        /// <summary>
        /// Builds the rectangle from the ROI settings; any that are missing stay 0. Image-file
        /// cameras always report origin 0,0.
        /// </summary>
        public Rect GetFrameSize()
        {
            Rect r = new Rect();
            foreach (Setting set in this.Settings)
            {
                if (set.Id == enIdentificator.SID_ROI_X) r.X = set.Value;
                if (set.Id == enIdentificator.SID_ROI_Y) r.Y = set.Value;
                if (set.Id == enIdentificator.SID_ROI_W) r.Width = set.Value;
                if (set.Id == enIdentificator.SID_ROI_H) r.Height = set.Value;
            }

            if (CamType == enCameraType.enImage) r.X = r.Y = 0;

            return r;
        }
        #endregion

        #region GetBinning ( out int binx, out int biny)
        /// <summary>
        /// Each axis defaults to 1 when its setting is absent.
        /// </summary>
        public void GetBinning(out int binx, out int biny)
        {
            binx = biny = 1;

            foreach (Setting set in this.Settings)
            {
                if (set.Id == enIdentificator.SID_BIN_X) binx = set.Value;
                if (set.Id == enIdentificator.SID_BIN_Y) biny = set.Value;
            }
        }
        #endregion

        #region SetSettingValue(Setting set)

        /// <summary>
        /// Copies the value of set into the setting with the same Id. String settings are not
        /// changed. An unknown Id shows a message with the Id in hex.
        /// </summary>
        public void SetSettingValue(Setting set)   // устанавливает valueU
        {
            int indx = FindSettingByID(set.Id);

            if (indx > -1)
            {
                Setting s = _settings[indx];

                switch (set.Type)
                {
                    case enIdentificator.STID_STRING: // скорее всего ничего не делать
                        break;

                    case enIdentificator.STID_SCALAR:
                            s.CurPairIndex = set.CurPairIndex;
                            s.Value = set.Value;
                        break;

                    case enIdentificator.STID_ENUM:
                        s.ValueComboSelected = set.ValueComboSelected;
                        break;
                }
            }
            else
                MessageBox.Show("Неизвестный id setting'a  "+ set.Id.ToString("X"), "SetSettingValue");

        }

        #endregion

        #region FindSettingByID( enIdentificator id )

        /// <summary>
        /// Linear search that returns the first index whose id matches, or -1 when none does.
        /// </summary>
        private int FindSettingByID( enIdentificator id )
        {
            for (int i = 0; i < _settings.Count; i++)
                if (_settings[i].id == id) return i;
            return -1;
        }

        #endregion

        #region   GetFullFrameSize(out int w, out int h)
        /// <summary>
        /// Passed straight to the model.
        /// </summary>
        public void GetFullFrameSize(out int w, out int h)
        {
            camModel.GetFullFrameSize(out w, out h);
        }
        #endregion


    }
}
