/*
 * Shows camera frames as a small preview picture. GetImage can be called from any thread; off the
 * UI thread it re-enters itself there through Dispatcher.Invoke. On the UI thread, and only while
 * the control is visible, the frame is copied into a WriteableBitmap that serves as the source of
 * the image element. Gray frames are copied pixel by pixel into a Gray16 bitmap, and other frames
 * go to an Rgb48 bitmap filled by ColorCamView.CopyRgb48.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Stan._Image;


namespace obdaTix.View
{
    /// <summary>
    /// Логика взаимодействия для ThumbnailView.xaml
    /// </summary>
    public partial class ThumbnailView : UserControl
    {
        /// <summary>
        /// Lets GetImage pass itself to the dispatcher with the frame as its argument.
        /// </summary>
        delegate void GetImageDelegate(IImage dat);
        private GetImageDelegate getImageDelegate ;

        /// <summary>
        /// Bitmap shown by the image element. It is null until the first frame arrives and is then
        /// reused from frame to frame.
        /// </summary>
        WriteableBitmap wb = null;

        public ThumbnailView( )
        {
            InitializeComponent();
           // Built once, so every cross-thread call reuses the same delegate.
           getImageDelegate = new GetImageDelegate(GetImage);
 
        }

        #region GetImage (IImage dat)
        /// <summary>
        /// Используется для дриблых превьюшек
        /// </summary>
        public void GetImage(IImage dat)
        {
            // CheckAccess is false off the UI thread. If the image element is not yet initialized,
            // the frame is dropped.
            if (!image.CheckAccess())
            {
                // Invoke is synchronous: the frame thread waits until the copy is done. The
                // re-entered call checks visibility, which only the UI thread may read.
                if (image.IsInitialized) image.Dispatcher.Invoke( getImageDelegate , dat);
                
            }
            else if (this.Visibility == Visibility.Visible)
                ImgData2Bmp(dat);
        }
        #endregion

        #region Image16G2Bmp(IImage iimage, Image rec)

        private void ImgData2Bmp(IImage iimage)
        {
            // The path is chosen by runtime type name. Only _Image16G takes the gray path; any
            // other IImage is cast to _Image16C, and the cast throws InvalidCastException if it is
            // not one.
            if (iimage.GetType().Name == "_Image16G") Image16G2Bmp( iimage , image);
            else Image16C2Bmp(iimage, image);
        }
        private unsafe void Image16G2Bmp(IImage iimage,  Image rec)
        {
            _Image16G imgData = (_Image16G)iimage;
            int cnt = imgData.wid * imgData.hig;


            int width = imgData.wid;
            // The bitmap is made from the frame's size and reused until the size changes.
            if (wb == null || wb.PixelWidth != width || wb.PixelHeight != imgData.hig)
            {
                wb = new WriteableBitmap(width, imgData.hig, 72, 72,
                                            PixelFormats.Gray16, null);
                rec.Source = wb;
            }

            // Lock, AddDirtyRect and Unlock bracket the write so WPF shows the new back buffer
            // contents.
            wb.Lock();

            ushort* wpix = (ushort*)wb.BackBuffer;
            // Stride is counted in bytes and each pixel is 2 bytes, so after every row wpix skips
            // the row padding. For example, width 100 with a stride of 208 gives endLine 103 and a
            // jump of 4 pixels.
            int endLine = wb.BackBufferStride / 2 - 1;

            fixed (ushort* pix = imgData.data)
            {
                ushort* pic = pix;
                for (int i = 0; i < cnt; i++, pic++, wpix++)
                {
                    *wpix = *pic;

                    if ((i + 1) % width == 0)
                        wpix += endLine + 1 - width;
                }
            }

            wb.AddDirtyRect(new Int32Rect(0, 0, width, imgData.hig));
            wb.Unlock();
            rec.InvalidateVisual();
        }

        /// <summary>
        /// Цветная миниатюра, как Image16G2Bmp делает серую.
        /// </summary>
        private void Image16C2Bmp(IImage iimage, Image rec)
        {
            _Image16C imgData = (_Image16C)iimage;
            if (wb == null || wb.PixelWidth != imgData.wid || wb.PixelHeight != imgData.hig)
            {
                wb = new WriteableBitmap(imgData.wid, imgData.hig, 72, 72, PixelFormats.Rgb48, null);
                rec.Source = wb;
            }
            ColorCamView.CopyRgb48(imgData, wb);
            rec.InvalidateVisual();
        }

        #endregion

        #region MouseUpEvent
        private void MouseUpEvent(object sender, MouseButtonEventArgs e)
        {
            // Puts the control size in the label before showing the message box.
            labName.Content = Width.ToString() + "x" + Height.ToString();

            MessageBox.Show("Не реализовано", "ThumbnailView_MouseUp", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        #endregion
    }
}
