/*
 * Shows live 16-bit grayscale frames from one camera view model. The user can zoom, flip, amplify
 * and freeze them, and save single frames or whole series to disk. The constructor hands the
 * DataCollection buffer pool and the upper Image to the view model, then starts a background
 * thread. That thread waits on the pool's semaphore, pops each frame, keeps copies of the latest
 * odd and even frames, saves series frames, and passes the rest synchronously to the UI thread,
 * where they are filtered and copied into WriteableBitmaps. View-model handlers keep the sync
 * mode, input mode and frame bounds current, and CalculateViewsSize turns the zoom mode and
 * control size into image sizes. Close must run to end the update thread and close the camera.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Xml.Serialization;
using System.ComponentModel;

using Stan;
using Stan._Image;

using obdaTix.Model;
using obdaTix.ViewModel;
using obdaTix.View.Filters;

namespace obdaTix.View
{
   public partial class CamView : UserControl, IDisposable, INotifyPropertyChanged
   {
      /// <summary>
      /// Handlers receive the stored copy of the odd frame, on the update thread, not the UI
      /// thread.
      /// </summary>
      public delegate void ImageUpdatedDelegate(IImage dat);
      /// <summary>
      /// Lets CallDispathImage call itself again through Dispatcher.Invoke when it is entered from
      /// the update thread.
      /// </summary>
      public delegate void CallDispathImageDelegate(IImage imgData);
      public event ImageUpdatedDelegate ImageUpdatedEvent;
      /// <summary>
      /// Zoom modes read by CalculateViewsSize: enAll fits both axes, enHorizontal and enVertical
      /// fit one axis, and enManual keeps the value set through Mashtab. en100 matches no branch
      /// there, so the current scale is kept.
      /// </summary>
      private enum enMashtabType { en100, enAll, enHorizontal, enVertical, enManual };

      /// <summary>
      /// Executing it runs StopKadrCommand_Executed, which toggles freeze frame the same way the
      /// button does.
      /// </summary>
      public static RoutedCommand StopKadrCommand = new RoutedCommand();

      protected CameraViewModel _vmodel;
      protected enCamMode _camMode;
      /// <summary>
      /// Setting the sync mode also decides which controls work. Start is disabled in internal and
      /// external modes, freeze frame works only in internal mode, and the three block-mode radio
      /// buttons are enabled only in external mode.
      /// </summary>
      protected enCamMode CamMode
      {
         get { return _camMode; }
         set
         {
            _camMode = value;
            if ((_camMode == enCamMode.enInternal) || (_camMode == enCamMode.enExternal))
               butStart.IsEnabled = false;
            else
               butStart.IsEnabled = true;
            butStopKadr.IsEnabled = (_camMode == enCamMode.enInternal) ? true : false;
            butSave.IsEnabled = true;

            if (_camMode == enCamMode.enExternal)
            {
               rbBlocked.IsEnabled = true;
               rbWillBlock.IsEnabled = true;
               rbNonBlock.IsEnabled = true;
               // Entering external mode starts from the non-blocking choice.
               rbNonBlock.IsChecked = true;              
            }
            else
            {
               rbBlocked.IsEnabled = false;
               rbWillBlock.IsEnabled = false;
               rbNonBlock.IsEnabled = false;
               // Outside external mode the field is set directly, so ChangeExternalBlockModeColors
               // does not run and UpdateImage stops dropping frames as blocked.
               _extrnalBlockMode = enExternalBlockMode.NonBlock;              
            }
         }
      }

      protected enCamInputMode _camInputMode;
      public enCamInputMode CamInputMode
      {
         get { return _camInputMode; }
         set
         {
            _camInputMode = value;
            // A DorlaDorException from resizing is swallowed, so the new mode is kept even if the
            // view could not be resized.
            try
            {
               CalculateViewsSize();
            }
            catch (DorlaDorException)
            {
               return;
            }
         }
      }

      public CameraViewModel VModel
      {
         get { return _vmodel; }
         private set { _vmodel = value; }
      }

      /// <summary>
      /// The view model's serial, used in automatic file names by Save2File.
      /// </summary>
      public string CamName
      {
         get { return this.GetName(); }
      }

      /// <summary>
      /// Copy of the latest frame that is not even. The update thread writes it; the UI reads it
      /// for the brightness readout, saving, sizing and ProcessImage.
      /// </summary>
      private _Image16G _oddImage;
      public _Image16G OddImage
      {
         get { return _oddImage; }
         private set 
         { 
            _oddImage = value;
            // While the view is not shown (hidden, or collapsed by the tab switch), each new odd or
            // not-split frame goes to ImageUpdatedEvent. This runs on the update thread.
            if (!_isShown)
               CallImageUpdatedEvent(_oddImage);
         }
      }

      /// <summary>
      /// Copy of the latest even frame; only Save2File reads it, in double-frame mode.
      /// </summary>
      private _Image16G _evenImage;

      /// <summary>
      /// Visibility == Visible, kept on the UI thread for the update thread, which may not read a
      /// dependency property.
      /// </summary>
      protected volatile bool _isShown = true;

      /// <summary>
      /// Every dependency property change passes through here; after the base call only Visibility
      /// is acted on.
      /// </summary>
      protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
      {
         base.OnPropertyChanged(e);
         if (e.Property == VisibilityProperty)
            _isShown = (Visibility)e.NewValue == Visibility.Visible;
      }

      /// <summary>
      /// Raised from the OddImage setter on the update thread, so handlers that touch controls must
      /// marshal to the UI thread themselves.
      /// </summary>
      protected void CallImageUpdatedEvent(IImage im)
      {      
         if(ImageUpdatedEvent != null)
            ImageUpdatedEvent(im);
      }      

      /// <summary>
      /// Frames written in the current series. The update thread increments it, StartSaveFrames and
      /// StartStopEvent reset it, and Wait4EndOfSeries compares it with the target.
      /// </summary>
      public int amSavedImages = 0;

      /// <summary>
      /// Freeze-frame state, where enStop holds the picture in internal mode; the constructor
      /// switches it to enRun.
      /// </summary>
      protected enStartSop _stopKadr = enStartSop.enStop;
      /// <summary>
      /// UpdateImage reads this field for every frame. Blocked drops frames after they are counted;
      /// WillBlock lets one displayed frame through before marking input blocked.
      /// </summary>
      protected enExternalBlockMode _extrnalBlockMode = enExternalBlockMode.NonBlock;
      /// <summary>
      /// Assigning through the property also recolors the three radio buttons.
      /// </summary>
      protected enExternalBlockMode ExtrnalBlockMode
      {
         get
         {
            return _extrnalBlockMode;
         }
         set
         {
            _extrnalBlockMode = value;
            ChangeExternalBlockModeColors();
         }
      }

      private bool _disposed = false;
      protected bool _writeEnable = false;
      /// <summary>
      /// Set by Close. It ends the UpdateImage loop and makes UpdateControls return at once.
      /// </summary>
      protected bool _goOut = false;

      /// <summary>
      /// The handlers registered with the view model are held in fields for the life of the view.
      /// </summary>
      private PropertyChangedEventHandler camModeDelegate;
      private PropertyChangedEventHandler camInputModeDelegate;

      private PropertyChangedEventHandler ResXDelegate;
      private PropertyChangedEventHandler ResYDelegate;
      private PropertyChangedEventHandler BeginXDelegate;
      private PropertyChangedEventHandler BeginYDelegate;

      private bool _externalInputBlocked = false;
      /// <summary>
      /// Only a true value touches the UI: it checks rbBlocked, through a synchronous Invoke when
      /// called from the update thread. Setting false leaves the radio buttons as they are, and
      /// UpdateImage decides by _extrnalBlockMode, not by this flag.
      /// </summary>
      protected bool ExternalInputBlocked
      {
         get
         {
            return _externalInputBlocked;
         }
         set
         {
            _externalInputBlocked = value;
            if (value)
            {
               if (image.CheckAccess())
                  rbBlocked.IsChecked = true;
               else
                  image.Dispatcher.Invoke((Action)(() => rbBlocked.IsChecked = true));
            }
         }
      }

      /// <summary>
      /// Counts every frame popped since start, blocked ones included; UpdateControls shows it.
      /// </summary>
      private int _cntReceived = 0;
      protected int CntReceived
      {
         get
         {
            return _cntReceived;
         }
         set
         {
            _cntReceived = value;
         }
      }

      public int tabIndex;

      /// <summary>
      /// Frame bounds from the view-model settings. Each setter refreshes its size label as end
      /// minus begin, so begin 100 and end 740 show 640.
      /// </summary>
      private int _xBegin = 0;
      private int XBegin
      {
         get { return _xBegin; }
         set
         {
            _xBegin = value;
            labResX.Content = _xEnd - value;
         }
      }

      private int _yBegin = 0;
      private int YBegin
      {
         get { return _yBegin; }
         set
         {
            _yBegin = value;
            labResY.Content = _yEnd - value;
         }
      }

      private int _xEnd = 0;
      private int XEnd
      {
         get { return _xEnd; }
         set
         {
            _xEnd = value;
            labResX.Content = _xEnd - _xBegin;
         }
      }

      private int _yEnd = 0;
      private int YEnd
      {
         get { return _yEnd; }
         set
         {
            _yEnd = value;
            labResY.Content = _yEnd - _yBegin;
         }
      }

      /// <summary>
      /// Half of the last frame passed to CallDispathImage.
      /// </summary>
      protected enOddEvenframe oddEven = enOddEvenframe.enSingleFrame;
      /// <summary>
      /// Display scale, where 1.0 sizes the image at one unit per pixel. It starts at 1.4, and
      /// enAll mode recomputes it on the first layout.
      /// </summary>
      private double _mashtab = 1.4d;
      private enMashtabType mashtabType = enMashtabType.enAll;
      /// <summary>
      /// Values equal to the current one or below 0.1 are ignored. Others are rounded to two
      /// decimals and switch to manual zoom: 0.5 gives the label "50%" and an image half the frame
      /// size.
      /// </summary>
      public double Mashtab
      {
         get
         {
            return _mashtab;
         }
         set
         {
            if (value != _mashtab)
            {
               if (value >= 0.1)
               {
                  _mashtab = Math.Round(value, 2);
                  mashtabType = enMashtabType.enManual;
                  CalculateViewsSize();
                  labZoom.Content = string.Format("{0}%", _mashtab * 100);
                  OnPropertyChanged("Mashtab");
               }
            }
         }
      }

      /// <summary>
      /// When true, ProcessFilters compresses pixel values through Sqrt before the other filters.
      /// </summary>
      public bool isSqrt { get; set; }

      private bool _flipH = false;
      /// <summary>
      /// A real change redraws the stored odd frame through ProcessImage with the new flip; FlipV
      /// works the same way.
      /// </summary>
      public bool FlipH
      {
         get { return _flipH; }
         set
         {
            if (_flipH != value)
            {
               _flipH = value;
               OnPropertyChanged("FlipH");
               ProcessImage();
            }
         }
      }

      private bool _flipV = false;
      public bool FlipV
      {
         get { return _flipV; }
         set
         {
            if (_flipV != value)
            {
               _flipV = value;
               OnPropertyChanged("FlipV");
               ProcessImage();
            }
         }
      }

      protected int _gain;
      /// <summary>
      /// Gain stays 1 or even: values up to 1 become 1, odd values above 1 round up, and even
      /// values are kept. So 3 gives 4 and 6 stays 6. The stored frame is then redrawn.
      /// </summary>
      public int Gain
      {
         get { return _gain; }
         set
         {
            if (value <= 1)
               _gain = 1;
            else if (value % 2 == 0)
               _gain = value;
            else
               _gain = value + 1;

            labGain.Content = _gain + "x";
            ProcessImage();
         }
      }

      /// <summary>
      /// The pixel readout in image_MouseMove works only while this is true.
      /// </summary>
      protected bool _showBrightness = false;
      /// <summary>
      /// Milliseconds measured by the frame's own stopwatch when display ends; UpdateControls shows
      /// it.
      /// </summary>
      protected long duration = 0;
      PerformanceCounter total_cpu =
                       new PerformanceCounter
                       ("Process", "% Processor Time",
                         "_Total");
      PerformanceCounter process_cpu =
                       new PerformanceCounter
                       ("Process", "% Processor Time",
                         "BelviTia.vshost");
      /// <summary>
      /// When false, UpdateImage skips display while counting and saving go on; DisableMinorOutputs
      /// and EnableMinorOutputs switch it.
      /// </summary>
      private bool enableOutput = true;
      /// <summary>
      /// Cleared by StopSaveFrames; Wait4EndOfSeries ends its series once it sees false.
      /// </summary>
      private bool saveSeries = true;

      /// <summary>
      /// The view model serves both as DataContext for bindings and as VModel for code.
      /// </summary>
      public CamView(CameraViewModel _vm)
      {
         DataContext = _vm;
         VModel = _vm;

         // Controls exist only after InitializeComponent, and the CamMode setter further down
         // already uses them.
         InitializeComponent();

         labWrited.Content = "Записано " + amSavedImages + "/" + Singleton<GData>.Instance.settings.amFrames;
         _stopwatch4FpsAdjust = new Stopwatch();

         DockPanel.SetDock(VideoPanel, Dock.Top);
         DockPanel.SetDock(VideoPanelDivider, Dock.Top);
         DockPanel.SetDock(VideoPanel1, Dock.Bottom);

         dataGrid.ItemsSource = VModel.Settings;

         // Registering these handlers keeps the sync mode, input mode and frame bounds here in
         // step with the view model.
         camModeDelegate = new PropertyChangedEventHandler(CamModePropertyEventHandler);
         _vmodel.RegisterCamModeChangeHandler(camModeDelegate);
         camInputModeDelegate = new PropertyChangedEventHandler(CamInputModePropertyEventHandler);
         _vmodel.RegisterCamInputModeChangeHandler(camInputModeDelegate);

         ResXDelegate = new PropertyChangedEventHandler(ResXEventHandler);
         _vmodel.RegisterResXHandler(ResXDelegate);
         ResYDelegate = new PropertyChangedEventHandler(ResYEventHandler);
         _vmodel.RegisterResYHandler(ResYDelegate);
         BeginXDelegate = new PropertyChangedEventHandler(BeginXEventHandler);
         _vmodel.RegisterBeginXHandler(BeginXDelegate);
         BeginYDelegate = new PropertyChangedEventHandler(BeginYEventHandler);
         _vmodel.RegisterBeginYHandler(BeginYDelegate);

         // Pulling the current sync mode also sets the button states.
         CamMode = _vmodel.GetSyncMode();

         VModel.SetGiantResolution();

         if (_camMode == enCamMode.enExternal)
         {
            rbBlocked.IsEnabled = true;
            rbWillBlock.IsEnabled = true;
            rbNonBlock.IsEnabled = true;
         }

         image.VerticalAlignment = VerticalAlignment.Top;
         image1.VerticalAlignment = VerticalAlignment.Bottom;
         image.HorizontalAlignment = HorizontalAlignment.Left;
         image1.HorizontalAlignment = HorizontalAlignment.Left;

         image.Stretch = Stretch.Uniform;

         _stopKadr = enStartSop.enRun;

         // The frame rectangle supplies the four bounds. The pool is sized from their differences
         // and gets a color flag for the two color camera types.
         Rect r = _vmodel.GetFrameSize();
         XBegin = (int)r.X;
         YBegin = (int)r.Y;
         XEnd = (int)r.Width;
         YEnd = (int)r.Height;
         dataCollection = new DataCollection(XEnd - XBegin, YEnd - YBegin,
            _vmodel.CamType == enCameraType.enColorDummy || _vmodel.CamType == enCameraType.enHardwareColor,
            null, 3);

          // The view model receives the upper image control and the pool before the update thread
          // starts waiting on that pool and before Start.
          _vm.Setings4Model(image, dataCollection);

         // Close interrupts the thread wherever it waits; that ends the loop.
         _thUpdate = new Thread(() => { try { UpdateImage(); } catch (ThreadInterruptedException) { } });
         _thUpdate.IsBackground = true;
         _thUpdate.Name = "UpdateImage_" + VModel.Num;
         _thUpdate.Priority = ThreadPriority.AboveNormal;
         _thUpdate.Start();

         // Reads the current input mode, which also sizes the views; the handler ignores its
         // arguments, so null is passed.
         CamInputModePropertyEventHandler(null, null);

         CntReceived = 0;

         flipHFilter = new FlipHFilter();
         flipVFilter = new FlipVFilter();
         gainFilter = new GainFilter();

         // Start runs last, after the filter objects that ProcessFilters uses have been created.
         _vmodel.Start();
      }

      #region Video decoding
      protected DataCollection dataCollection;

      #endregion

      /// <summary>
      /// Leaves the view model, pool, threads and filters unset.
      /// </summary>
      public CamView()
      {
      }
      private Thread _thUpdate;
      private Thread thWait4EndOfSeries;

      public string GetName()
      {
         return _vmodel.Sn;
      }

      private void AfterLoad(object sender, RoutedEventArgs e)
      {
         int x, y;
         _vmodel.GetFullFrameSize(out x, out y);
      }

      /// <summary>
      /// Toggles freeze frame. While it is stopped, UpdateImage in internal mode no longer displays
      /// frames but still stores, counts and saves them. The argument e is null when the command
      /// calls this, so Handled is left untouched.
      /// </summary>
      void StopKadrEvent(object sender, RoutedEventArgs e)
      {
         if (_stopKadr == enStartSop.enStop)
         {
            butStopKadr.Content = "Стоп-кадр";
            _stopKadr = enStartSop.enRun;
         }
         else
         {
            _stopKadr = enStartSop.enStop;
            butStopKadr.Content = "Продолжить...";
         }
         if (e != null)
            e.Handled = true;
      }

      /// <summary>
      /// Acts only in internal mode and only changes the button label from VModel._runStop. When
      /// the camera is not running, it also creates savePath and resets the saved-frame count.
      /// </summary>
      private void StartStopEvent(object sender, RoutedEventArgs e)
      {
         if (_camMode == enCamMode.enInternal)
         {
            if (VModel._runStop == enStartSop.enRun)
            {
               butStart.Content = "Старт";
            }
            else
            {
               butStart.Content = "Стоп";
               Directory.CreateDirectory(Singleton<GData>.Instance.settings.savePath);
               amSavedImages = 0;
            }
         }
      }

      /// <summary>
      /// Окончание работы приложения.
      /// Останов и освобождение камер.
      /// </summary>
      public void Close()
      {
         // _goOut is set before the interrupt. The thread ends at whichever it meets first: the
         // flag check or the interrupt at its next wait.
         _goOut = true;
         _thUpdate.Interrupt();
         _vmodel.Close();
      }

      #region IDisposable Members
      /// <summary>
      /// The _disposed flag makes repeated calls, the finalizer's included, dispose the view model
      /// only once.
      /// </summary>
      public void Dispose()
      {
         if (!_disposed)
         {
            _disposed = true;
            if (_vmodel != null)
               _vmodel.Dispose();

            GC.SuppressFinalize(this);
         }
      }
      ~CamView()
      {
         Dispose();
      }
      #endregion

      #region File save data
      /// <summary>
      /// Кнопка сохранения текущего кадра в файл
      /// в каталоге GData.settings.savePath
      /// и с расширением GData.settings.saveExtension
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void SaveImageEvent(object sender, RoutedEventArgs e)
      {
         // Saving is allowed in soft or external sync, under freeze frame, or for an enImage
         // camera. In internal mode while running, the button does nothing.
         if ((_vmodel.GetSyncMode() == enCamMode.enSoft) ||
             (_vmodel.GetSyncMode() == enCamMode.enExternal) ||
             (_stopKadr == enStartSop.enStop) || (VModel.CamType == enCameraType.enImage))
         {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.DefaultExt = "." + Singleton<GData>.Instance.settings.saveExtension;
            // Index 0 lists tiff first and any other index lists bmp first, so the dialog opens on
            // the type that matches the configured extension.
            if(Singleton<GData>.Instance.settings.saveExtensionIndex == 0)
            dlg.Filter = "tiff-файлы(.tiff)|*.tiff|bmp-файлы(.bmp)|*.bmp";
            else dlg.Filter =  "bmp-файлы(.bmp)|*.bmp|tiff-файлы(.tiff)|*.tiff";
            dlg.InitialDirectory = Singleton<GData>.Instance.settings.savePath;

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
               string fileName = dlg.FileName;
               try
               {
                  // Save2File writes the stored odd frame, and in double-frame mode also the even
                  // one beside it.
                  if (!Save2File(_oddImage, fileName))
                     MessageBox.Show("Ошибка сохранения изображения", GData.GetProgName(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
               }
               catch(System.ArgumentNullException erx)
               {
                  MessageBox.Show("Ошибка сохранения изображения: " + erx.Message , GData.GetProgName(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
               }
            }
         }
      }

      /// <summary>
      /// Кнопка сохранения текущей серии
      /// в каталоге GData.settings.savePath
      /// и с расширением GData.saveExtension
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void SaveImageSeriesEvent(object sender, RoutedEventArgs e)
      {
         // The button text tells which action comes next: the start label starts a series, and any
         // other label stops it.
         if (string.Compare("Сохр.серию", (string)butSaveSeries.Content) == 0)
         {
            StartSaveFrames();
         }
         else
         {
            StopSaveFrames();
         }
      }

      public void StartSaveFrames()
      {
         ButSaveSeriesColor(true);
         butSaveSeries.Content = "Ост.серию";
         saveSeries = true;
         // The new watcher replaces the field, and one left from an earlier series sees this and
         // quits.
         thWait4EndOfSeries = new Thread(Wait4EndOfSeries);
         thWait4EndOfSeries.IsBackground = true;
         thWait4EndOfSeries.Priority = ThreadPriority.BelowNormal;
         thWait4EndOfSeries.Name = "Wait4EndOfSeries";
         thWait4EndOfSeries.Start();
         Directory.CreateDirectory(Singleton<GData>.Instance.settings.savePath);
         amSavedImages = 0;
         // Writing is enabled last, after the folder exists and the counter is reset, because
         // UpdateImage saves as soon as it sees this flag.
         _writeEnable = true;
      }

      /// <summary>
      /// Changes the button, so it must run on the UI thread; the watcher reaches it through the
      /// dispatcher.
      /// </summary>
      public void StopSaveFrames()
      {
         saveSeries = false;
         butSaveSeries.Content = "Сохр.серию";
         ButSaveSeriesColor(false);
         _writeEnable = false;
      }

      private void Wait4EndOfSeries()
      {
         int framesAmount;
         framesAmount = Singleton<GData>.Instance.settings.amFrames;
         // Odd and even frames each count, so 100 frames set in double-frame mode means 200 saves,
         // as in UpdateImage.
         if (CamInputMode == enCamInputMode.enDoubleframe)
            framesAmount <<= 1;
         while (true)
         {
            // Checks twice a second.
            Thread.Sleep(500);
            // A series started again meanwhile has its own watcher, which takes over.
            if (thWait4EndOfSeries != Thread.CurrentThread)
               break;
            if ((amSavedImages >= framesAmount) || !saveSeries)
            {
               // The reset is queued on the UI thread without waiting. StopSaveFrames runs last in
               // it, so its label is the one that stays.
               butSaveSeries.Dispatcher.BeginInvoke(
                  (Action)(() =>{
                     butSaveSeries.ClearValue(BackgroundProperty);
                     butSaveSeries.Content = "Сохранить серию";
                     StopSaveFrames();
                  })
                  );
               break;
            }
         }
      }

      /// <summary>
      /// Green while a series is being saved; otherwise the style's background returns.
      /// </summary>
      public void ButSaveSeriesColor(bool saving)
      {
         if (saving)
            butSaveSeries.Background = Brushes.GreenYellow;
         else
            butSaveSeries.ClearValue(BackgroundProperty);

      }

      #endregion

      #region EventHandlers

      /// <summary>
      /// Non-blocking and will-block both clear the blocked flag; any other sender selects Blocked.
      /// </summary>
      private void ExternalBlockModeEvent(object sender, RoutedEventArgs e)
      {
         if (sender == rbNonBlock)
         {
            ExtrnalBlockMode = enExternalBlockMode.NonBlock;
            ExternalInputBlocked = false;
         }
         else if (sender == rbWillBlock)
         {
            ExtrnalBlockMode = enExternalBlockMode.WillBlock;
            ExternalInputBlocked = false;
         }
         else
            ExtrnalBlockMode = enExternalBlockMode.Blocked;
      }

      /// <summary>
      /// Each resize recomputes the image size for the current zoom mode.
      /// </summary>
      private void SizeChangedEvent(object sender, SizeChangedEventArgs e)
      {
         CalculateViewsSize();
      }

      /// <summary>
      /// Only at exactly 100% does the mouse position in the image equal a pixel index.
      /// </summary>
      protected virtual void image_MouseMove(object sender, MouseEventArgs e)
      {
         if (_showBrightness)
            if (_mashtab == 1.0)
            {
               Point ps = e.GetPosition(image);
               // Before the first frame, and past the last column or row, nothing is read.
               if (_oddImage == null || ps.Y > _oddImage.hig - 1 || ps.X > _oddImage.wid - 1)
                  return;
               // The raw value is shifted right by four bits, so 4096 shows as 256.
               labelBrightness.Content = string.Format("{0}:{1} - {2}", (int)ps.X, (int)ps.Y, _oddImage[((int)ps.X), ((int)ps.Y)] >> 4);
            }
            else
            {
               labelBrightness.Content = "Масштаб не 100%";
            }
      }

      /// <summary>
      /// Turning the readout on forces 100% zoom through Mashtab, which also switches to manual
      /// zoom when the scale changes.
      /// </summary>
      private void chbBrightness_Checked(object sender, RoutedEventArgs e)
      {
         if ((bool)chbBrightness.IsChecked)
         {
            _showBrightness = true;
            Mashtab = 1d;
         }
         else
            _showBrightness = false;
      }

      /// <summary>
      /// If the scale was not already 1, the Mashtab setter turns the type into enManual. Otherwise
      /// en100 stays and CalculateViewsSize keeps scale 1.
      /// </summary>
      private void ButMashtab100Event(object sender, RoutedEventArgs e)
      {
         mashtabType = enMashtabType.en100;
         Mashtab = 1d;
         CalculateViewsSize();
      }
      private void ButMashtabFillEvent(object sender, RoutedEventArgs e)
      {
         mashtabType = enMashtabType.enAll;
         CalculateViewsSize();
      }
      private void ButMashtabHEvent(object sender, RoutedEventArgs e)
      {
         mashtabType = enMashtabType.enHorizontal;
         CalculateViewsSize();
      }

      private void ButMashtabVEvent(object sender, RoutedEventArgs e)
      {
         mashtabType = enMashtabType.enVertical;
         CalculateViewsSize();
      }
      #endregion

      /// <summary>
      /// Starts with UpdateImage; CallDispathImage reads it to measure the time between frames.
      /// </summary>
      protected Stopwatch _stopwatch4FpsAdjust;

      protected FlipHFilter flipHFilter;
      protected FlipVFilter flipVFilter;
      protected GainFilter gainFilter;

      /// <summary>
      /// Throttle state, touched only on the UI thread inside CallDispathImage.
      /// </summary>
      protected long _oldDur4Adjust = 0;
      protected long _sumDur4Adjust = 0;
      /// <summary>
      /// Процедура потока обновления изображений
      /// </summary>
      protected virtual void UpdateImage()
      {
         _stopwatch4FpsAdjust.Start();
         while (!_goOut)
         {
            // The 8 ms timeout lets the loop see _goOut even when no frame arrives.
            if (!dataCollection.inputSema.WaitOne(8))
            {
               if (_goOut)
                  break;
               else
                  continue;
            }
            // A null pop goes straight back to waiting and returns nothing to the pool.
            _Image16G im = (_Image16G)dataCollection.PopDataBuf();
            if (im == null)
            {
               continue;
            }
            CntReceived++;
            try
            {
               // This continue still runs the finally, so the buffer goes back to the pool.
               if (_extrnalBlockMode == enExternalBlockMode.Blocked)
               {
                  continue;
               }
               // The stored frames are copies: the pooled buffer is filtered in place below and
               // then refilled by the camera.
               if (im.oddEven == enOddEvenframe.enEven)
                  _evenImage = im.Clone();
               else
                  OddImage = im.Clone();

               int amFrames;
               if (_camInputMode != enCamInputMode.enDoubleframe)
                  amFrames = Singleton<GData>.Instance.settings.amFrames;
               else
                  amFrames = Singleton<GData>.Instance.settings.amFrames << 1;

               // Each saved frame counts toward the limit, odd and even alike, so double-frame
               // mode allows twice the setting.
               if (_writeEnable && amSavedImages < amFrames)
               {
                  amSavedImages++;
                  // Without a file name, Save2File builds one from the camera name and the frame
                  // half.
                  Save2File(im);
               }

               // Synchronous: the labels are refreshed on the UI thread before display.
               UpdateControls();

               // Hidden views and disabled output stop here, after saving. Odd frames still reach
               // ImageUpdatedEvent through the OddImage setter.
               if (!_isShown || !enableOutput)
                  continue;

               if (CamName == "Dummy1")
                  System.Diagnostics.Debug.WriteLine("Вывод " + CamName);


               // In internal mode a freeze frame keeps the current picture; in other modes every
               // frame that reaches this point is displayed.
               if ((_camMode != enCamMode.enInternal) || (_stopKadr == enStartSop.enRun))
               {
                  CallDispathImage(im);
                  // In WillBlock mode one displayed frame gets through, and then input is marked
                  // blocked.
                  if (_extrnalBlockMode == enExternalBlockMode.WillBlock)
                     ExternalInputBlocked = true;
               }
            }
            finally
            {
               // The buffer goes back only after CallDispathImage has run synchronously on the UI
               // thread, because the filters there rewrite it in place.
               dataCollection.PushFreeBuf(im);
            }
         }
      }

      public virtual void CallDispathImage(IImage iimage)
      {
         if (!image.CheckAccess())
         {
            // Invoke with Send priority makes the update thread wait until display is done, which
            // keeps the pooled buffer in use until then.
            image.Dispatcher.Invoke(DispatcherPriority.Send, new CallDispathImageDelegate(CallDispathImage), iimage);
         }
         else
         {
            _Image16G imgData = (_Image16G)iimage;
            // The time since the previous call adds to a running sum. A frame is drawn once the
            // sum reaches 40 ms, and the sum then resets. With frames every 15 ms the sums are 15,
            // 30 and 45, so every third frame is drawn; double-frame mode draws every frame.
            long _dur4Adjust = _stopwatch4FpsAdjust.ElapsedMilliseconds;
            long dur = _dur4Adjust - _oldDur4Adjust;
            _oldDur4Adjust = _dur4Adjust;
            _sumDur4Adjust += dur;
            oddEven = imgData.oddEven;

            if ((_camInputMode == enCamInputMode.enDoubleframe) || (_sumDur4Adjust >= 40))
            {
               _sumDur4Adjust = 0;

               System.Windows.Controls.Image imToRender;
               // Calibration, multi-frame and dummy cameras draw into the upper image. Otherwise
               // odd frames go up, and every other frame, single frames included, goes to the
               // lower image.
               if (_camInputMode == enCamInputMode.enCalibration || _camInputMode == enCamInputMode.enMultiFrame || _vmodel.CamType == enCameraType.enDummy)
               {
                  imToRender = image;
               }
               else
               {
                  System.Diagnostics.Debug.WriteLine(CamName + ":isOddFrame = " + oddEven);
                  imToRender = (oddEven == enOddEvenframe.enOdd) ? image : image1;
               }

               // Color cameras are not drawn here; the filters and the bitmap copy apply only to
               // grayscale frames.
               if (!_vmodel.camModel.isColorCam())
               {
                  //Применение фильтров
                  ProcessFilters(imgData);
               
                  _Image2Bitmap(imgData, imToRender);
               }
            }

            // The histogram updates on every call, including frames the throttle does not draw.
            if (imgData.oddEven != enOddEvenframe.enEven)//For not calling histogram updating twice
            {
               histogram.Update(imgData);
            }

            // Ends the frame's timing; UpdateControls shows the value with the next frame.
            imgData.stopWatch.Stop();
            duration = imgData.stopWatch.ElapsedMilliseconds;
         }
      }

      /// <summary>
      /// Size of the stored odd frame, or 0 by 0 before the first one.
      /// </summary>
      public void GetImageSize(out int w, out int h)
      { 
         if (_oddImage != null)
         {
            w = _oddImage.wid;
            h = _oddImage.hig;
         }
         else
            w = h = 0;
      }

      /// <summary>
      /// wb holds frames that are not even and wb1 holds even frames; each is recreated when the
      /// frame size changes.
      /// </summary>
      protected WriteableBitmap wb = null;
      protected WriteableBitmap wb1 = null;

      /// <summary>
      /// Отображение изображения в отдельном потоке, посланным 
      /// из потока UpdateImage.
      /// </summary>
      /// <param name="src"></param>
      /// <param name="rec"></param>
      /// <returns></returns>
      protected WriteableBitmap _Image2Bitmap(_Image16G src, System.Windows.Controls.Image rec)
      {
         // The bitmap is picked by frame half, not by the target control, and rec only receives it
         // when it is created.
         var pixels = src.wid * src.hig;
         WriteableBitmap wbr;
         var width = src.wid;

         if (!(src.oddEven == enOddEvenframe.enEven))
         {
               // Each bitmap is rebuilt when the frame size changes. Source is set only
               // when a bitmap is created, so later frames rewrite the same back buffer.
               if ((wb == null) || (wb.PixelWidth != width || wb.PixelHeight != src.hig))
               {
                  wb = new WriteableBitmap(width, src.hig, 72, 72, PixelFormats.Gray16, null);
                  rec.Source = wb;
               }
               wbr = wb;
         }
               else
               {
                  if ((wb1 == null) || (wb1.PixelWidth != width || wb1.PixelHeight != src.hig))
                  {
                     wb1 = new WriteableBitmap(width, src.hig, 72, 72, PixelFormats.Gray16, null);
                     rec.Source = wb1;
                  }
                  wbr = wb1;
               }

               // Lock gives write access to the back buffer until Unlock.
               wbr.Lock();

               unsafe
               {
                  ushort* pD = (ushort*)wbr.BackBuffer;
                  // Stride in 16-bit units. After each row's last pixel the pointer jumps over row
                  // padding: width 1000 with a 2048-byte stride skips 24 units.
                  var backBufferStride = wbr.BackBufferStride/2;
                  fixed (ushort* fst = src.data)
                  {
                     ushort* pC = fst;
                     for (var pix = 0; pix < pixels; pix++, pC++, pD++ )
                     {
                        *pD  = *pC;
         
                        if ((pix + 1) % width == 0)
                           pD += backBufferStride - width;
                     }
                  }
               }

               // The whole frame is marked dirty, so WPF redraws all of it after Unlock.
               wbr.AddDirtyRect(new Int32Rect(0, 0, width, src.hig));
               wbr.Unlock();
               return wbr;
      }
      /// <summary>
      /// Works in place, in the order square root, horizontal flip, vertical flip, then gain; a
      /// gain of 1 is skipped.
      /// </summary>
      protected void ProcessFilters(_Image16G data)
      {
         if (isSqrt) Sqrt(data);
         if (FlipH) flipHFilter.ProcessFilter(data, null, 0);
         if (FlipV) flipVFilter.ProcessFilter(data, null, 0);
         if (_gain > 1)
         {
            gainFilter.ProcessFilter(data, null, _gain);
         }
      }

      /// <summary>
      /// Each value becomes (root + 6) shifted left by 8, clamped to 0..65535. So 10000 gives (100
      /// + 6) &lt;&lt; 8 = 27136, 0 gives 1536, and 65535 gives 261 &lt;&lt; 8 = 66816, which is
      /// clamped to 65535.
      /// </summary>
      private void Sqrt(_Image16G imgDat)
      {
         var Len = imgDat.Len;
         var data = imgDat.data;

         for (int i = 0; i < Len; i++)
         {
            int origin = data[i];
            if (origin < 0)
               origin = -(int)(Math.Sqrt(-origin));
            else
               origin = (int)Math.Sqrt(origin);

            origin = (origin + 6) << 8;

            if (origin < 0)
               origin = 0;
            if (origin > ushort.MaxValue)
               origin = ushort.MaxValue;
            data[i] = (ushort)origin;
         }
      }

      /// <summary>
      /// Повторная обработка изображения с 
      /// применением фильтров. Сброс настроек фильтра.
      /// </summary>
      protected virtual void ProcessImage()
      {
         // A clone is filtered, so the stored frame keeps raw values and later setting changes
         // start from them again. The result goes to the upper image.
         if (OddImage != null)
         {
            _Image16G newImage = OddImage.Clone();
            ProcessFilters(newImage);
            _Image2Bitmap(newImage, image);
         }
      }

      /// <summary>
      /// Обновляет информацию на экране. 
      /// </summary>
      protected void UpdateControls()
      {
         // After Close, labels are no longer touched.
         if (_goOut)
            return;

         // From the update thread the method runs itself again on the UI thread and waits. Before
         // the label is initialized it skips the update.
         if (labWrited.CheckAccess() == false)
         {
            if (labWrited.IsInitialized)
            {
                  labWrited.Dispatcher.Invoke(new Action(UpdateControls));
            }
            return;
         }
            // The target doubles in double-frame mode, as in UpdateImage.
            labWrited.Content = "Записано " + amSavedImages + "/" + ((_camInputMode != enCamInputMode.enDoubleframe) ? Singleton<GData>.Instance.settings.amFrames : Singleton<GData>.Instance.settings.amFrames << 1);
            labCntFrames.Content = _cntReceived;
            labDur.Content = duration;
      }

      /// <summary>
      /// Runs on each view-model sync-mode change and passes the new mode through the CamMode
      /// setter.
      /// </summary>
      private void CamModePropertyEventHandler(object sender, PropertyChangedEventArgs e)
      {
         CamMode = _vmodel.GetSyncMode();
      }
      private void CamInputModePropertyEventHandler(object sender, PropertyChangedEventArgs e)
      {
         CamInputMode = _vmodel.GetCamInputMode();
      }

      /// <summary>
      /// The sender is the changed Setting, and its Value becomes the new bound; the three handlers
      /// below work the same way.
      /// </summary>
      private void ResXEventHandler(object sender, PropertyChangedEventArgs e)
      {
         XEnd = ((Setting)sender).Value;
      }

      private void ResYEventHandler(object sender, PropertyChangedEventArgs e)
      {
         YEnd = ((Setting)sender).Value;
      }

      private void BeginXEventHandler(object sender, PropertyChangedEventArgs e)
      {
         XBegin = ((Setting)sender).Value;
      }

      private void BeginYEventHandler(object sender, PropertyChangedEventArgs e)
      {
         YBegin = ((Setting)sender).Value;
      }

      /// <summary>
      /// The selected block mode shows light green, and the other two show light gray.
      /// </summary>
      private void ChangeExternalBlockModeColors()
      {
         Brush colorOn = Brushes.LightGreen;
         Brush colorOff = Brushes.LightGray;

         if (ExtrnalBlockMode == enExternalBlockMode.NonBlock)
         {
            rbNonBlock.Foreground = colorOn;
            rbBlocked.Foreground = colorOff;
            rbWillBlock.Foreground = colorOff;
         }
         else if (ExtrnalBlockMode == enExternalBlockMode.WillBlock)
         {
            rbWillBlock.Foreground = colorOn;
            rbBlocked.Foreground = colorOff;
            rbNonBlock.Foreground = colorOff;
         }
         else
         {
            rbBlocked.Foreground = colorOn;
            rbWillBlock.Foreground = colorOff;
            rbNonBlock.Foreground = colorOff;
         }
      }

      /// <summary>
      /// Save current frame
      /// </summary>
      public virtual bool Save2File(IImage im = null, string fileName = null)
      {
         // The result is false when the single save fails.
         bool fileSaved = false;
         string fname = fileName;
         // The frame passed in is saved; without one, the stored odd frame.
         _Image16G frame = im != null ? (_Image16G)im : _oddImage;
         if (fileName == null)
         {
            fname = Help.GetFName("Cam" + CamName)
               + ((frame.oddEven != enOddEvenframe.enEven) ? "." + Singleton<GData>.Instance.settings.saveExtension : " Second." + Singleton<GData>.Instance.settings.saveExtension);
         }
         fileSaved = Help.SaveImage(frame, fname, this);

         // In double-frame mode a save under a chosen name also writes the even frame next to the
         // odd one: "X.tiff" also writes "X Second.tiff". A series saves each frame by itself.
         // The result is true if either write succeeded.
         if (_camInputMode == enCamInputMode.enDoubleframe && fileName != null)
         {
            // Everything after the last dot is replaced by the configured extension.
            int ind = fname.LastIndexOf('.');
            fname = fname.Substring(0, ind) + " Second." + Singleton<GData>.Instance.settings.saveExtension;
            fileSaved |= Help.SaveImage(_evenImage, fname, null);
         }

         return fileSaved;
      }

      /// <summary>
      /// Заполнение поля экрана возможным изображением
      /// или только горизонталь
      /// </summary>
      protected virtual void CalculateViewsSize(IImage im = null)
      {
         // Starts from the stored odd frame's size, or from XEnd and YEnd before any frame.
         int h = 1, w = 1;
         if (_oddImage == null)
         {
            h = YEnd;
            w = XEnd;
         }
         else
         {
            h = _oddImage.hig;
            w = _oddImage.wid;
         }

         // Manual zoom sizes from the given image or the stored odd frame; with neither, nothing
         // is resized.
         if (mashtabType == enMashtabType.enManual)
         {
            if (im != null)
            {
               h = im.isColorImage() ? ((_Image16C)im).hig : ((_Image16G)im).hig;
               w = im.isColorImage() ? ((_Image16C)im).wid : ((_Image16G)im).wid;
            }
            else
            {
               if (OddImage == null) return;
               h = this.OddImage.hig;
               w = this.OddImage.wid;
            }

            image.StretchDirection = StretchDirection.Both;
         }
         else
         {
            if (mashtabType == enMashtabType.enAll)
            {
               // Before layout the height is 0, and the method returns without sizing.
               if (this.ActualHeight == 0) return;

               // The space left beside the panels gives a scale per axis, and the smaller one
               // wins. A height of 600 for 480 rows gives 1.25, and a width of 700 for 640 columns
               // gives 1.09375, so the scale becomes 1.09.
               int h1 = (int)(this.ActualHeight - gridTop.RowDefinitions[0].ActualHeight - VideoPanelDivider.ActualHeight - 15);
               double hmashtab;
               // In double-frame mode two images are stacked, so each frame gets half the height.
               if (this.CamInputMode == enCamInputMode.enDoubleframe)
               {
                  hmashtab = (double)h1 / 2 / h;
               }
               else
               {
                  // Outside double-frame mode the lower image is collapsed to zero height.
                  image1.Height = 0;
                  hmashtab = (double)h1 / h;
               }

               int w1 = (int)(this.ActualWidth - grid.ColumnDefinitions[0].ActualWidth - grid.ColumnDefinitions[1].ActualWidth - 20);
               double wmashtab = (double)w1 / w;

               if (wmashtab < hmashtab)
                  _mashtab = wmashtab;
               else
                  _mashtab = hmashtab;
               _mashtab = Math.Round(_mashtab, 2);
            }
            else
               if (mashtabType == enMashtabType.enHorizontal)
               {

                  int w1 = (int)(this.ActualWidth - grid.ColumnDefinitions[0].ActualWidth - grid.ColumnDefinitions[1].ActualWidth - 20);
                  _mashtab = (double)w1 / w;
                  _mashtab = Math.Round(_mashtab, 2);
               }
               else
                  if (mashtabType == enMashtabType.enVertical)
                  {
                     int h1 = (int)(this.ActualHeight - gridTop.RowDefinitions[0].ActualHeight - VideoPanelDivider.ActualHeight - 15);

                     // Vertical fit in double-frame mode leaves the scale as it was.
                     if (this.CamInputMode != enCamInputMode.enDoubleframe)
                     {
                        image1.Height = 0;
                        _mashtab = (double)h1 / h;
                        _mashtab = Math.Round(_mashtab, 2);
                     }
                  }
         }

         // Both images take the scaled size; in double-frame mode the lower image matches the
         // upper one's height.
         image.Width = w * _mashtab;
         image.Height = h * _mashtab;
         if (this.CamInputMode == enCamInputMode.enDoubleframe)
            image1.Height = image.Height;
         slZoom.Value = _mashtab;
         labZoom.Content = string.Format("{0}%", _mashtab * 100);

         System.Diagnostics.Debug.WriteLine("CalculateViewsSize: _mashtab:" + _mashtab + " ActualWidth:"
            + this.ActualWidth + " image.Width:" + image.Width);
      }

      /// <summary>
      /// Passes the file name straight to the view model.
      /// </summary>
      public void LoadCameraSettings(string fname)
      {
         _vmodel.LoadCameraSettings(fname);
      }

      /// <summary>
      /// Passes a null event, so StopKadrEvent marks nothing as handled.
      /// </summary>
      public void StopKadrCommand_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         StopKadrEvent(this, null);
      }

      #region INotifyPropertyChanged Members
      /// <summary>
      /// Occurs when property changed.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// Raised on the calling thread; Mashtab, FlipH and FlipV call it on change.
      /// </summary>
      protected virtual void OnPropertyChanged(string propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      #endregion


      /// <summary>
      /// Turns off the histogram and the brightness readout and stops frame display. Counting,
      /// saving and ImageUpdatedEvent go on.
      /// </summary>
      internal void DisableMinorOutputs()
      {
         histogram.chbOnOff.IsChecked = false;
         chbBrightness.IsChecked = false;
         enableOutput = false;
      }

      /// <summary>
      /// Only display comes back; both check boxes stay off until the user turns them on.
      /// </summary>
      internal void EnableMinorOutputs()
      {
         enableOutput = true;
      }
   }
}
