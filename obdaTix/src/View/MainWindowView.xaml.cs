using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using obdaTix.Model;
using obdaTix.UIs;
using obdaTix.ViewModel;
using Thread = System.Threading.Thread;

namespace obdaTix.View
{
    /// <summary>
    /// Interaction logic for MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : Window
    {
        public static RoutedCommand choiceCamCommand = new RoutedCommand();			// Команда меню "Выбор камеры"
        public static RoutedCommand setSettingsCommand = new RoutedCommand();		// Команда меню "Установки"
        public static RoutedCommand LoadImageCommand = new RoutedCommand();			// Команда меню "Загрузка изображения"
        public static RoutedCommand LoadDummyCommand = new RoutedCommand();			// Команда меню "Загрузка эмулятора монохромной камеры"
        public static RoutedCommand LoadColorDummyCommand = new RoutedCommand();	// Команда меню "Загрузка эмулятора цветной камеры"

        private List<CamView> _camViews;				// Активные камеры
        private List<ThumbnailView> _thumbViews;		// Облегчённые изображения камер

        /// <summary>
        /// Автосохранение настроек
        /// </summary>
        private void AutoSaveCamerasSettings()
        {
	        foreach (CamView camView in _camViews)
              camView.VModel.SaveCameraSettings(null);
        }

		/// <summary>
		/// Сохранение параметров всех камер в конфигурационных файлах. Ввод имени через диалог.
		/// </summary>
		private void SaveCamerasSettings()
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			
			saveFileDialog.DefaultExt = ".settings";
			saveFileDialog.Filter = "файлы настроек(.settings)|*.settings";
            saveFileDialog.InitialDirectory = GData.GetProgPath();
			saveFileDialog.OverwritePrompt = true;

		    // One dialog per active view, in list order. Cancelling skips only that view.
		    foreach (CamView camView in _camViews)
		    {
                saveFileDialog.Title = "Сохранение для серийного номера " + camView.VModel.Sn;
                // The name is prefilled with the serial number and a wildcard, e.g. serial 1234
                // gives "1234_*.settings".
                saveFileDialog.FileName = camView.VModel.Sn + "_*.settings";

		        bool? result = saveFileDialog.ShowDialog();

		        // Если все нормально, то сохраняем настройки
		        if ((bool) result)
		        {
                    camView.VModel.SaveCameraSettings(saveFileDialog.FileName);
		        }
		    }
		}

        /// <summary>
        /// Загрузка параметров в камеру из конфигурационного файла. Ввод имени через диалог.
        /// </summary>
        private void LoadCamerasSettings()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            
            openFileDialog.DefaultExt = ".settings";
            openFileDialog.Filter = "файлы настроек(.settings)|*.settings";
            openFileDialog.InitialDirectory = GData.GetProgPath();

            foreach (CamView camView in _camViews)
            {
                openFileDialog.Title = "Восстановление для серийного номера " + camView.VModel.Sn;
                openFileDialog.FileName = camView.VModel.Sn + "_*.settings";

                bool? result = openFileDialog.ShowDialog();

                // Если все нормально, то загружаем настройки
                if ((bool)result)
                {
                    camView.LoadCameraSettings(openFileDialog.FileName);
                }
            }
        }

		/// <summary>
		/// Обработка уведомлений об изменении настроек общего доступа
		/// </summary>
		/// <param name="o">Изменившая установка</param>
		/// <param name="prop">Данные об изменившейся установке</param>
		private void SettingChanged(object o, System.ComponentModel.PropertyChangedEventArgs prop)
		{
			// The sender must be a Setting. One change is applied to all views in _camViews,
			// including ones opened from image files.
			Setting setting = (Setting)o;

			foreach (CamView camView in _camViews)
			{
				camView.VModel.SetSettingValue(setting);
			}
		}

		private Thread thWait4EndOfSeries;			// Поток ожидающий окончания сохранения серии
		private int _thumbnailSize = 300;

		private void timerTick(Object sender, EventArgs e)
		{

		    float total_percentage = total_cpu.NextValue();
            float process_percentage = process_cpu.NextValue();
            // A counter's first NextValue returns 0, so an early tick may only prime the counters.
            // Returning here also avoids dividing by zero.
            if (total_percentage == 0) return;
            // The result is this process's share of all CPU time used, not of machine capacity.
            // For example, process 30 and total 120 give 25%.
            var percentage = process_percentage / total_percentage * 100;

            // Load control uses two thresholds: minor outputs go off above 75% and come back only
            // below 70%. Between 70 and 75 the state is unchanged, so a load hovering near one
            // value does not toggle outputs on every 300 ms tick.
            if (percentage>75)
			{
				// The flag makes DisableMinorOutputs and EnableMinorOutputs run only on a state
				// change, not on every tick.
				if (enableMinorOutputs)
				{
					enableMinorOutputs = false;
					DisableMinorOutputs();
				}
			}
			else if (percentage<70)
				if (!enableMinorOutputs)
				{
					enableMinorOutputs = true;
					EnableMinorOutputs();
				}

			labCPU.Content = ((int)percentage).ToString() + "%";
		}

		private void DisableMinorOutputs()
		{
			foreach (CamView camView in _camViews)
				camView.DisableMinorOutputs();
		}

		private void EnableMinorOutputs()
		{
			foreach (CamView camView in _camViews)
				camView.EnableMinorOutputs();
		}

		DispatcherTimer timer = null;
		private PerformanceCounter total_cpu;
        private PerformanceCounter process_cpu;
		private bool enableMinorOutputs = true;
		private bool saveSeries = true;				// Признак продолжения сохранения серии

		public int Reserv { get; set; }
		public CSetsCam Cam4CommonSets { get; private set; } 

        public MainWindowView()
        {
            Cam4CommonSets = new CSetsCam(SettingChanged);
            InitializeComponent();

			Title = "DorlaDor v." + Assembly.GetExecutingAssembly().GetName().Version;

			// Восстанавливаем сохранённые настройки программы: до MainViewModel, которая создаёт
			// камеры и читает saveSetting
			LoadProgSettings();

			_camViews = new List<CamView>(1);
			_thumbViews = new List<ThumbnailView>(1);

            total_cpu = new PerformanceCounter("Process", "% Processor Time", "_Total");
            process_cpu = new PerformanceCounter("Process", "% Processor Time", "BelviTia");

            try
            {
                // This probe forces the counter lookup, so a missing "BelviTia" instance throws
                // here rather than on the first tick. The value itself is discarded.
                process_cpu.NextValue();
            }
            catch (InvalidOperationException ex)
            {
                // Fallback instance name, used when the first one cannot be read.
                process_cpu = new PerformanceCounter("Process", "% Processor Time", "BelviTia.vshost");
            }
			
			// DispatcherTimer ticks run on the UI thread, so timerTick can set labCPU and call the
			// views directly.
			timer = new DispatcherTimer(DispatcherPriority.Send);
			timer.Tick += timerTick;
			timer.Interval = new System.TimeSpan(0, 0, 0, 0, 300);
			Thread.Sleep(100);
			timer.Start();
		}

        /// <summary>
        /// Обработка изменения списка рабочих камер: для каждой новой камеры
        /// создаётся вкладка и облегчённое изображение
        /// </summary>
        /// <param name="sender">Список рабочих камер</param>
        /// <param name="e"></param>
        public void CamCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender must be an ObservableCollection<CameraViewModel>. The change arguments
            // are ignored and the whole list is rescanned; a camera that already owns a tab is
            // skipped, so repeated notifications never add a second tab for it.
            ObservableCollection<CameraViewModel> cameras = (ObservableCollection<CameraViewModel>)sender;
            int tabCount = tabControl.Items.Count;

            foreach (CameraViewModel cvm in cameras)
            {
                // Проверяем, есть ли уже вкладка для этой камеры
                bool exists = false;

                for (int i = 0; i < tabCount; i++)
                {
                    // The common-view tab has no Tag, hence the null check. Every other tab's Tag
                    // is a CamView or a subclass.
                    CamView tabView = (CamView)((TabItem)tabControl.Items[i]).Tag;
                    if (tabView != null && tabView.VModel == cvm)
                    {
                        exists = true;
                        break;
                    }
                }

                if (exists) continue;

                CamView camView;
                if (cvm.CamType == enCameraType.enColorDummy || cvm.CamType == enCameraType.enHardwareColor)
                    camView = new ColorCamView(cvm);
                else
                    camView = new CamView(cvm) { DataContext = cvm };

                _camViews.Add(camView);	// Добавляем камеру в коллекцию активных

                TabItem ti = new TabItem();
                ti.Name = "Cam" + camView.VModel.Num;
                ti.Content = camView;
                ti.Header = "Камера " + camView.GetName();
                ti.Tag = camView;
                tabControl.Items.Add(ti);
                // The new tab is selected, and tabIndex records its position at the time of
                // insertion.
                tabControl.SelectedIndex = tabControl.Items.Count - 1;
                camView.tabIndex = tabControl.Items.Count - 1;

                // Облегчённое изображение на общей вкладке
                ThumbnailView thumbView = new ThumbnailView();
                camView.ImageUpdatedEvent += thumbView.GetImage;
                _thumbViews.Add(thumbView);
                thumbView.Width = _thumbnailSize;
                thumbView.Visibility = Visibility.Visible;
                wrapPanel.Children.Add(thumbView);
                thumbView.labName.Content = camView.VModel.Sn + "  " + thumbView.Width + "x" + thumbView.Height;

                // Первая камера задаёт набор общих настроек
                if (_camViews.Count == 1)
                {
                    Cam4CommonSets.SetSettings(_camViews[0].VModel.Settings);
                    dataGrid.ItemsSource = Cam4CommonSets.Settings;
                    dataGrid.DataContext = _camViews[0].VModel.Settings;
                }
            }
        }

        /// <summary>
        /// Закрытие окна: сохранение настроек и освобождение камер
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClosingEvent(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // При ошибке сохранения настроек программы предлагаем повторить попытку
            while (!SaveProgSettings())
            {
                if (MessageBox.Show("Если Вы устранили ошибку, то нажмите 'Да', чтобы повторить попытку сохранения настроек программы",
                        GData.GetProgName(), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    break;
            }

            if (GData.Instance.settings.saveSetting) AutoSaveCamerasSettings();

            // Camera settings are saved above before the views are disposed.
            foreach (CamView camView in _camViews)
                camView.Dispose();
        }

        private void ExitEvent(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void AfterLoad(object sender, RoutedEventArgs e)
        {
            // Создаем, в случае необходимости директорию, 
            // куда сохраняем кадры
            try
            {
                // CreateDirectory does nothing if the folder exists. The program settings are
                // already loaded, so it uses the savePath from the settings file. On failure the
                // settings dialog opens so another path can be chosen.
                Directory.CreateDirectory(GData.Instance.settings.savePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка создания каталога записи." + ex.Message, GData.GetProgName() + " : CamView", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                
                ((MainWindowView)(Application.Current.MainWindow)).setSettingsCommand_Executed(null, null);
            }

        	MainViewModel mvm = (MainViewModel)this.DataContext;
			
			// Устанавливаем соответствие интерфейса и CamModel
			foreach (var cm in mvm.camerasModels)
				cm.SetUI(this);

			// Подписка на события
			mvm.InWorkCameraList.CollectionChanged += CamCollectionChanged;
			mvm.ExitEvent += () => Close();

			// Устанавливаем камеру по умолчанию
			mvm.ChoiceCamCommand.Execute(0);

			// Уменьшаем высоту кнопок
			butSoftstartAllCams.Height = butSaveSeries.Height = mnu.ActualHeight - 1;
		}

        /// <summary>
        /// Обработка события Выбор камеры...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ChoiceCamCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((MainViewModel)(this.DataContext)).ChoiceCamCommand.Execute(null);
        }

        /// <summary>
        /// Вызван пункт меню Установки...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void setSettingsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetSettingEvent(null, null);
        }

        /// <summary>
        /// Вызван пунк меню Загрузка потока...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void LoadImageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadImageEvent(null, null);
        }

        /// <summary>
        /// Вызван пунк меню Загрузка имитатора монохромной камерыменю
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void LoadDummyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((MainViewModel)(this.DataContext)).DummyCamCommand.Execute(null);
        }

        /// <summary>
        /// Вызван пунк меню Загрузка имитатора цветной камерыменю
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void LoadColorDummyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((MainViewModel)(this.DataContext)).ColorDummyCamCommand.Execute(null);
        }

		/// <summary>
		/// Обработка установки настроек общего применения 
		/// </summary>
		private void SetSettingEvent(object sender, RoutedEventArgs e)
        {
            shSetSettings setSettings = new shSetSettings();

            // Загружаем настойки из GData
            // В эти данные пользователь внесёт изменения
            setSettings.amFrames = GData.Instance.settings.amFrames;
            setSettings.savePath = GData.Instance.settings.savePath;
            setSettings.saveExtension = GData.Instance.settings.saveExtension;
            setSettings.saveExtensionIndex = GData.Instance.settings.saveExtensionIndex;
            setSettings.saveSetting = GData.Instance.settings.saveSetting;

            SettingsDia settingsDia = new SettingsDia(setSettings);
            bool? result = settingsDia.ShowDialog();

            // Если все нормально, то сохраняем настройки
            if (settingsDia.DialogResult.HasValue && settingsDia.DialogResult.Value)
            {
                GData.Instance.settings.amFrames = setSettings.amFrames;
                GData.Instance.settings.savePath = setSettings.savePath;
                GData.Instance.settings.saveExtension = setSettings.saveExtension;
                GData.Instance.settings.saveExtensionIndex = setSettings.saveExtensionIndex;
                GData.Instance.settings.saveSetting = setSettings.saveSetting;
            }
        }

        /// <summary>
        /// Загрузка параметров камер из конфигурационного файла
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadCamerasSettings(object sender, RoutedEventArgs e)
        {
            LoadCamerasSettings();
        }
        
        /// <summary>
        /// Сохранение параметров камер в конфигурационный файл
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveCamerasSettings(object sender, RoutedEventArgs e)
        {
            SaveCamerasSettings();
        }
		
		/// <summary>
		/// Загрузка последовательности файлов
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LoadImageEvent(object sender, RoutedEventArgs e)
		{
			// Работа с диалогом выбора файла
			OpenFileDialog fileDialog = new OpenFileDialog();
		
			// Index 0 selects TIFF as the default extension; any other index selects BMP.
			if (GData.Instance.settings.saveExtensionIndex == 0)
				fileDialog.DefaultExt = ".tiff";
			else
				fileDialog.DefaultExt = ".bmp";

			fileDialog.Filter = "изображения(.tiff, .bmp)|*.tiff;*bmp";
			
			fileDialog.InitialDirectory = GData.Instance.settings.savePath;
			bool? result = fileDialog.ShowDialog();
			
			if ((bool)result)
			{
				CameraViewModel cvm;
				
				// Получение данных о файле
                try
                {
                    // ArgumentNullException derives from ArgumentException, so it must be caught
                    // first to get its own message.
                    cvm = new CameraViewModel(fileDialog.FileName);
                }
                catch (ArgumentNullException anex)
                {
                    MessageBox.Show("Не задано имя файла(" + anex.Message + ")", GData.GetProgName(), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                catch (ArgumentException aex)
                {
                    MessageBox.Show(aex.Message, GData.GetProgName(), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

				// Если данные получены
				if (cvm != null)
				{
					// Adding the image view to _camViews makes common settings, series saving and
					// soft start include it. No thumbnail is made for it, so _thumbViews can hold
					// fewer entries than _camViews.
					ImageView imageView = new ImageView(cvm);
					_camViews.Add(imageView);	// Добавляем камеру в коллекцию активных
                    
                    TabItem ti = new TabItem();
                    ti.Name = "Cam" + imageView.VModel.Num;
                    ti.Content = imageView;
                    ti.Header = imageView.GetName();
                    ti.Tag = imageView;
					tabControl.Items.Add(ti);
					tabControl.SelectedIndex = tabControl.Items.Count - 1;
					imageView.tabIndex = tabControl.Items.Count - 1;
				}
			}
		}

		private void ThumbnailView_MouseUp(object sender, MouseButtonEventArgs e)
		{
            MessageBox.Show("Не реализовано", "ThumbnailView_MouseUp", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		private void AboutEvent(object sender, RoutedEventArgs e)
		{
			AboutBox aboutBox = new AboutBox();
			aboutBox.ShowDialog();
		}

		/// <summary>
		/// Обработка события переключения вкладки
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TabControlSelectionEvent(object sender, SelectionChangedEventArgs e)
		{
			if (_camViews.Count<=0) return;

			// Tab 0 is the common view: all camera views are collapsed and the thumbnail size is
			// re-applied.
			if (((TabControl)sender).SelectedIndex == 0)
			{
				CheckThumbnailSize();

				foreach (CamView View in _camViews)
				{
					View.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				CamView selectedCamera = (CamView) ((TabItem) ((TabControl) sender).SelectedItem).Tag;

				foreach (CamView View in _camViews)
				{
					if (View == selectedCamera)
						View.Visibility = Visibility.Visible;
					else
						View.Visibility = Visibility.Collapsed;
				}
			}
		}
		
		/// <summary>
		/// Обработка Enter в ntbSize - вводится новый размер для облегчения изображений
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ThumbnailSizeChangedEvent(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				CheckThumbnailSize();
		}
		
		/// <summary>
		/// Проверка и обработка нового размера облегчённых изображений
		/// </summary>
		private void CheckThumbnailSize()
		{
			int result;

			// Если в TextBox введено целое число 
			if (Int32.TryParse(ntbSize.Text, out result))
			{
				// Проверяем, чтобы размер был в установленном диапазоне
				result = (result < 611) ? result : 611;
				result = (result > 70) ? result : 70;
				
				_thumbnailSize = result;
				ntbSize.Text = result.ToString();
				
				ChangeThumbnailsSize();
			}
		}
		
		/// <summary>
		/// Обработка изменения размера или пропорции облегчённого изображения
		/// </summary>
		private void ChangeThumbnailsSize()
		{
			int width, height;

			// Without a camera there is no thumbnail to size; the new size waits for the first one.
			if (_camViews.Count == 0) return;

			// Получаем размер изображения от камеры
			_camViews[0].GetImageSize(out width, out height);
			
			int totalWidth = _thumbnailSize;

		    int miniSize = _thumbViews.Count > 0 ? (int) _thumbViews[0].labName.Height : 0;

		    // Height keeps the first camera's aspect ratio and adds the caption height. For a
		    // 640x480 image at size 300: 300 / 1.333 = 225, plus the caption. With width 0 it
		    // falls back to 300 / 1.34 = 223 and no caption height is added.
		    int totalHeight = width!=0 ? (int)(totalWidth / ((float)width / (float)height)) + miniSize : (int)(totalWidth/1.34);
			
			// Every thumbnail gets the same 10-pixel left and top margin; the WrapPanel does the
			// placement.
			int top = 10, left = 10, margin = left;
					
			for (int i = 0; i < _thumbViews.Count; i++)
			{
				ThumbnailView thumbView = _thumbViews[i];
				thumbView.Margin = new Thickness(margin, top, 0, 0);
				thumbView.Width = totalWidth;
				thumbView.Height = totalHeight;
			}
		}
		
		/// <summary>
		/// Обработка потери фокуса ntbSize - введен новый размер облегчённых кадров
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ntbSize_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			CheckThumbnailSize();
		}

		/// <summary>
		/// Начало / остановка сохранения серии кадров
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SaveFrameSeriesEvent(object sender, RoutedEventArgs e)
		{
			// The button caption doubles as the start/stop state. Its text must match exactly here
			// and where it is reset on stop and on completion.
			if (string.Compare((string)butSaveSeries.Content, "Сохранить серию") == 0)
			{
                saveSeries = true;
				// The background thread does not keep the process alive if the window closes
				// during a series.
				thWait4EndOfSeries = new Thread(this.Wait4EndOfSeries);
				thWait4EndOfSeries.IsBackground = true;
				thWait4EndOfSeries.Priority = ThreadPriority.BelowNormal;
				thWait4EndOfSeries.Name = "Wait4EndOfSeries";
				
				thWait4EndOfSeries.Start();
				
				butSaveSeries.Content = "Остановить сохранение";
				
				if (_camViews.Count > 0)
				{
					butSaveSeries.Background = System.Windows.Media.Brushes.GreenYellow;
					
					foreach (CamView View in _camViews)
					{
						View.StartSaveFrames();
					}
				}
			}
			else
			{
			    // Stopping only clears the flag. The watcher thread notices within about 500 ms
			    // and calls StopSaveFrames.
			    saveSeries = false;
                
                // Принудительная остановка записи
				butSaveSeries.Content = "Сохранить серию";
			}
		}
		
		/// <summary>
		/// Ожидание завершения записи серии
		/// </summary>
		private void Wait4EndOfSeries()
		{
			// Target = amFrames times the number of views, doubled when the first view is in
			// double-frame mode. For example, 100 frames, 3 cameras and double-frame give 600.
			int necessNumOfFrames,
			savedNumOfFrames = 0;

			//Необходимое колличество кадров
			necessNumOfFrames = GData.Instance.settings.amFrames * _camViews.Count;
			
			if (_camViews.Count > 0 && _camViews[0].CamInputMode == enCamInputMode.enDoubleframe)
				necessNumOfFrames <<= 1;	// Удваиваем

			while (true)
			{
				Thread.Sleep(500);	// Ждём 0.5 секунд
				
				// A series started again meanwhile has its own watcher, which takes over.
				if (thWait4EndOfSeries != Thread.CurrentThread)
					break;

				if (_camViews.Count > 0)
				{
					savedNumOfFrames = 0;

					// A copy, as the UI thread may add a view meanwhile.
					foreach (CamView View in _camViews.ToArray())
						savedNumOfFrames += View.amSavedImages;

					// Если необходимое количество кадров сохранено
					if ((savedNumOfFrames >= necessNumOfFrames) || !saveSeries)
					{
						// Controls may be touched only on the UI thread, so the reset is posted to
						// the Dispatcher and the loop ends without waiting for it.
						Dispatcher.BeginInvoke(new System.Action(() => 
						    {
								butSaveSeries.ClearValue(BackgroundProperty);
								butSaveSeries.Content = "Сохранить серию";
								
							    foreach (CamView View in _camViews)
									View.StopSaveFrames();
							}), null);
						
						break;
					}
				}
				else
				{
					// With no camera view there is nothing to stop; only the caption goes back.
					Dispatcher.BeginInvoke(new System.Action(() => butSaveSeries.Content = "Сохранить серию"), null);
					break;
				}
			}
		}

        /// <summary>
        /// Запуск всех активных камер с программным запуском кадров
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButSoftStartAllCamsEvent(object sender, RoutedEventArgs e)
        {
            // Every view is checked before any is started, so nothing starts unless all are in
            // soft-start mode.
            foreach (var cv in _camViews)
            	if (cv.VModel.GetSyncMode() != enCamMode.enSoft)
            	{
            		MessageBox.Show("Для использования этой функции переведите все камеры в режим программного старта", GData.GetProgName(), MessageBoxButton.OK, MessageBoxImage.Information);
            		return;
            	}

            foreach (var cv in _camViews)
            	cv.VModel.StartStop();
        }

		private void tiCommonView_DragEnter(object sender, DragEventArgs e)
		{

		}

		private void tiCommonView_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
		{

		}

		private void tiCommonView_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{

		}

		private void tiCommonView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{

		}

		private void tiCommonView_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{

		}
		
        /// <summary>
        /// Сохранение настроек программы в файле в XML-формате 
        /// </summary>
        private bool SaveProgSettings()
        {
            // FileMode.Create truncates an existing file. A false return, also when the file cannot
            // be opened, drives the retry loop in ClosingEvent.
            Stream writeStream = null;

            try
            {
                writeStream = new FileStream(GData.Instance.settings.ProgSettingFileName, FileMode.Create, FileAccess.Write);
                XmlSerializer xmlS = new XmlSerializer(typeof(shSetSettings));
                xmlS.Serialize(writeStream, GData.Instance.settings);
            }
            catch (Exception e)
            {
                MessageBox.Show("Ошибка сохранения файла настроек : " + e.Message + System.Environment.NewLine +
                   System.Environment.NewLine + e.StackTrace,
                   "Exception thrown by " + e.Source,
                   MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            finally
            {
                if (writeStream != null) writeStream.Close();
            }

            return true;
        }
        
        /// <summary>
        /// Восстановление ранее сохранённых настроек программы
        /// </summary>
        private void LoadProgSettings()
        {
            if (File.Exists(GData.Instance.settings.ProgSettingFileName))

                using (Stream readStream = new FileStream(GData.Instance.settings.ProgSettingFileName, FileMode.Open, FileAccess.Read))
                {
                    // An empty or missing file keeps the current settings. A deserialization error
                    // shows a message and also keeps them. On success the whole settings object is
                    // replaced.
                    if (readStream.Length == 0)
                        return;
                        
                    try
                    {
                        XmlSerializer xmlS = new XmlSerializer(typeof(shSetSettings));
                        GData.Instance.settings = (shSetSettings)xmlS.Deserialize(readStream);
                
                    }
                    catch (System.Exception xee)
                    {
                      string mess = "Ошибка загрузки настроек: " + xee.Message;
                      MessageBox.Show(mess, "Exception thrown by " + xee.Source,
                                      MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }
        }
    }
}
