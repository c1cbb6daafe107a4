/*
 * Adapts the camera view to single still images. It hides the frame counters and disables the
 * streaming and blocking controls. Flip, sqrt and gain changes all re-run VModel.Start. Saving
 * accepts only 16-bit grayscale images.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using obdaTix.ViewModel;
using Stan._Image;
using Stan;

namespace obdaTix.View
{
  internal class ImageView : CamView
  {


    public ImageView(ViewModel.CameraViewModel _vm)
      : base(_vm)
    {
      this.Loaded += new RoutedEventHandler(AfterLoad);
      // Set in the constructor, so the mode is in place before AfterLoad runs.
      _camInputMode = ViewModel.enCamInputMode.enSingleFrame;
    }

    private void AfterLoad(object sender, RoutedEventArgs e)
    {

      
      labWrited.Visibility = Visibility.Hidden;
      labCntFrames.Visibility = Visibility.Hidden;
      labRemain.Visibility = Visibility.Hidden;

      rbBlocked.IsEnabled = false;
      rbNonBlock.IsEnabled = false;
      rbWillBlock.IsEnabled = false;
      butStart.IsEnabled = false;
      butStopKadr.IsEnabled = false;

    
      // Both check states of every flip and sqrt box share one handler, so any toggle re-runs
      // VModel.Start.
      chbFlipH.Checked += new RoutedEventHandler(chbFlipH_Checked);
      chbFlipH.Unchecked += new RoutedEventHandler(chbFlipH_Checked);
      chbFlipV.Checked += new RoutedEventHandler(chbFlipH_Checked);
      chbFlipV.Unchecked += new RoutedEventHandler(chbFlipH_Checked);

      slGain.ValueChanged += new RoutedPropertyChangedEventHandler<double>(GainValueChanged);
      chbSqrt.Checked += new RoutedEventHandler(chbFlipH_Checked);
      chbSqrt.Unchecked += new RoutedEventHandler(chbFlipH_Checked);
      
      
      // Called only after the handlers are attached, so the first image comes up with the current
      // settings.
      VModel.Start();
    }

    public override bool Save2File(IImage im, string path = null)
    {
      // A direct cast, so any image other than _Image16G throws InvalidCastException.
      _Image16G im16 = (_Image16G)im;

      // A null path shows a message and returns false without saving.
      if (path == null) { MessageBox.Show("path == 0", "ImageView::Save2File"); ; return false; }

      return Help.SaveImage(im16, path, null); 
    }

    private void chbFlipH_Checked(object sender, RoutedEventArgs args)
    {
      VModel.Start();
    }
    private void GainValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      VModel.Start();
    }
  }
}
