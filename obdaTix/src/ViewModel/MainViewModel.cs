/*
 * View model of the main window. Its constructor binds each command to a private method, has
 * InitHardware fill camerasModels, closes the splash screen and wraps every model in a
 * CameraViewModel held in cameras. InWorkCameraList is the observable subset shown as working
 * cameras. After an accepted dialog, the choice command syncs it with each camera's Choiced flag,
 * while the dummy commands add a simulated camera straight to both lists. The exit command only
 * raises ExitEvent and leaves the shutdown to its subscribers.
 */
using System;
using System.Collections.Generic;
using Stan._Image;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Shell;

using obdaTix.View;
using obdaTix.Model;
using System.Windows.Media;
using System.Windows.Controls;

namespace obdaTix.ViewModel
{
    //   <summary>
    //    ModelView для главного окна
    //   </summary>
    internal class MainViewModel
    {
        /// <summary>
        /// Используется для оповещения о завершениии работы текущего ViewModel
        /// </summary>
        public event Action ExitEvent;

        public List<Model.ICamera> camerasModels;
        public List<CameraViewModel> cameras;
        InitHardware _initHardware;

        public ObservableCollection<CameraViewModel> InWorkCameraList { get; set; }
        public ICommand ClickCommand { get; set; }
        public ICommand ChoiceCamCommand { get; set; }  // Команда на выбор камеры 
        public ICommand ExitCommand { get; set; }  //  Команда на выход из программы
        public ICommand DummyCamCommand { get; set; }  //  Команда на создание dummy камеры - в режиме отладки - ЧБ
        public ICommand ColorDummyCamCommand { get; set; }  //  Команда на создание dummy камеры - в режиме отладки - Color

        #region Конструктор  
        public MainViewModel()
        {
            cameras = new List<CameraViewModel>();
            camerasModels = new List<ICamera>();

            ClickCommand = new Command(arg => ClickMethod());
            ChoiceCamCommand = new Command(arg => ChoiceCamMethod());
            ExitCommand = new Command(arg => ExitMethod());
            DummyCamCommand = new Command(arg => DummyCamMethod());
            ColorDummyCamCommand = new Command(arg => ColorDummyCamMethod());

            InWorkCameraList = new ObservableCollection<CameraViewModel>();

            //Получаем модели камер
            _initHardware = new InitHardware(camerasModels);

            //Закрываем сплэш
            App.splashScreen.Close(new TimeSpan(1000));

            //Создаем ViewModel для камер
            for (int cyc = 0; cyc < camerasModels.Count; cyc++)
                cameras.Add(new CameraViewModel(camerasModels[cyc]));       
        }
        #endregion

        void ClickMethod()
        {
        }

        void ChoiceCamMethod()
        {
            if (ChoiceCamViewModel.ShowDialog(cameras))
            {
                for (int cyc = 0; cyc < cameras.Count; cyc++)
                    if (cameras[cyc].Choiced)
                    {
                        // The Contains checks keep each camera in the working list at most once
                        // and leave cameras that are already working in place. The list therefore
                        // keeps the order in which cameras were first chosen.
                        if (!InWorkCameraList.Contains(cameras[cyc]))
                        {
                            InWorkCameraList.Add(cameras[cyc]);
                        }
                    }
                    else
                        if (InWorkCameraList.Contains(cameras[cyc]))
                        {
                            InWorkCameraList.Remove(cameras[cyc]);
                        }
            }
        }
        void ExitMethod()
        {
            RaiseExitEvent();
        }

        void DummyCamMethod()
        {
            // A 1400 by 1000 monochrome dummy, as the command comment says. It skips the choice
            // dialog and goes straight into work.
            CameraViewModel testView = new CameraViewModel(1400, 1000, false);
            cameras.Add(testView);
            InWorkCameraList.Add(testView);
        }
        void ColorDummyCamMethod()
        {
            CameraViewModel testView = new CameraViewModel(1200, 900, true);
            cameras.Add(testView);
            InWorkCameraList.Add(testView);
        }

        public void RaiseExitEvent()
        {
            if (ExitEvent != null)     // if there's any subscribers, raise the event
                ExitEvent();
        }

    }
}
