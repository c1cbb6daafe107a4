/*
 * Shows a dialog in which the user ticks which cameras to use. The static ShowDialog returns false
 * for an empty list, marks a lone camera as chosen and then builds the model. The constructor
 * wraps each camera in a new CameraViewModel, all ticked, and only an accepted dialog copies the
 * ticks back to the original list by index. After one accepted dialog, the static bFirstRun blocks
 * later ones: the constructor shows a message and leaves view null, so ShowDialog returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using obdaTix.View;

namespace  obdaTix.ViewModel
{
	internal class ChoiceCamViewModel
	{

        static bool bFirstRun = true;
        List<CameraViewModel> _camerasOri;

        ChoiceCamWindowView view;
        public List<CameraViewModel> Cameras { get; set; }


        public Command OkCommand { get; private set; }
        public Command CancelCommand { get; private set; }


        private ChoiceCamViewModel(List<CameraViewModel> _cameras)
        {
            if (bFirstRun == false)
            { 
                MessageBox.Show("Повторный выбор камер невозможен", GData.GetProgName(), MessageBoxButton.OK, MessageBoxImage.Information); 
                return;
            }
            List<CameraViewModel> cams = new List<CameraViewModel>(_cameras.Count);
            _camerasOri = _cameras;

            for (int cyc=0; cyc<_cameras.Count; cyc++)
            {
                cams.Add(new CameraViewModel(_cameras[cyc]));
                cams[cams.Count - 1].Choiced = true;
            }

            Cameras = cams;

            //Создаем команды
            OkCommand = new Command(arg =>
            {
                view.DialogResult = true;
                view.Close();
            });

            CancelCommand = new Command(arg => view.Close());

            view = new ChoiceCamWindowView();
            view.DataContext = this;
            view.Topmost = true;
        }

        public bool ShowDialog()
        {
            if (view != null)
                if (view.ShowDialog() == true)
                {
                    // Ticks are copied by index, so Cameras and _camerasOri must keep the same
                    // order and length. Cancelling leaves the originals as they were.
                    bFirstRun = false;
                    for (int cyc = 0; cyc < Cameras.Count; cyc++)
                        _camerasOri[cyc].Choiced = Cameras[cyc].Choiced;

                    return true;
                }

            return false;
        }

        public static bool ShowDialog(List<CameraViewModel> _cameras)
        {
            if (_cameras.Count == 0)
                return false;

            if (_cameras.Count == 1)
                _cameras[0].Choiced  = true;

            ChoiceCamViewModel model = new ChoiceCamViewModel(_cameras);
            return model.ShowDialog();
        }
    }
}
