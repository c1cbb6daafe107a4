/*
 * Presents a single image file as a camera. The constructor loads a .tiff or .bmp file into ai,
 * records its full size, builds four read-only settings and marks the object ready; other
 * extensions throw. Start then pushes one frame, a copy of ai, through the DataCollection held in
 * _dataCollection. Stop, Close, SetSetting and SoftSync do nothing. _dataCollection must be set
 * before Start is called.
 */
using Stan._Image;
using obdaTix.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace obdaTix.Model
{
    public class CamImageModel : CamBaseModel, ICamera
    {
        private string fileName;

        private int _fullWid;
        private int _fullHig;

        private shMetaData mData;

        public bool isColorCam()
        {
            return false;
        }

        public bool isInited = false;

        public CamImageModel( string imageName) : base( enCameraType.enImage, null)
        {
            fileName = imageName;
            // The capacity of four matches the four entries FillSettings adds.
            camSettings = new List<SettingCam>(4);

            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            // The extension is matched in any case, so ".TIFF" is read; ".tif" falls through to
            // the ArgumentException.
            if (ext == ".tiff")
            {
                // LoadTIFF also hands back the file's metadata through mData.
                ai = Help.LoadTIFF(fileName, out mData);
            }
            else if (ext == ".bmp")
                ai = Help.LoadBMP(fileName);
            else
            {
                ai = new _Image16G(300, 300);
                throw new ArgumentException("Неверное расширение файла");
            }

            // Width and height come from the loaded image and feed both FillSettings and
            // GetSettingValue.
            _fullHig = ai.hig;
            _fullWid = ai.wid;

            FillSettings();
            isInited = true;

            // Marks the source as frame kind 1, the value CamModel gives to odd frames and to
            // frames outside double-frame mode.
            ai.SetOddEven(1);
            
        }


        public void Close()
        {
        }

        public List<Setting> GetSettings()
        {
            List<Setting> sets;
            // Each call builds a new list of Setting objects from camSettings. An uninitialised
            // model yields an empty list.
            if (isInited)
            {

                sets = new List<Setting>(10);
                int l = camSettings.Count;
                for (int i = 0; i < l; i++)
                {
                    SettingCam sCam = camSettings[i];
                    Setting s = new Setting(sCam);

                    sets.Add(s);
                }
                return sets;
            }
            else
            {
                sets = new List<Setting>();
                return sets;
            }
        }


        /// <summary>
        /// Appends four entries per call. The constructor calls it once, so a second call would
        /// duplicate them.
        /// </summary>
        public void FillSettings()
        {
            Pair unit;

            // *****************************************  FileName - start  ***************************

            SettingCam sc = new SettingCam();
            sc.StringObj.ValueStr = Path.GetFileName(fileName);

            sc.DescriptionShort = "Имя файла изображения";
            sc.DescriptionLong = sc.DescriptionShort;
            // The file name is filed under the camera serial-number ID.
            sc.ID = enIdentificator.SID_INFO_CAMERA_SERNUM;
            sc.Name = sc.DescriptionShort;
            sc.TypeID = enIdentificator.STID_STRING;
            sc.IsReadOnly = true;

            camSettings.Add(sc);

            // *****************************************  FileName - finish  **************************

            // *****************************************  FileSize - start  ***************************

            sc = new SettingCam();
            // The size is the file's length in bytes as text; for example, a 1048576-byte file
            // gives "1048576 байт".
            sc.StringObj.ValueStr = new FileInfo(fileName).Length.ToString() + " байт";

            sc.DescriptionShort = "Размер файла изображения";
            sc.DescriptionLong = sc.DescriptionShort;
            sc.ID = enIdentificator.enFleSize;
            sc.Name = "Размер файла";
            sc.TypeID = enIdentificator.STID_STRING;
            sc.IsReadOnly = true;

            camSettings.Add(sc);


            // *****************************************  FileSize - finish  **************************


            // *****************************************  Width - start  ***************************

            sc = new SettingCam();
            // Also sets _wid to the full width, so the model's frame width equals the image width;
            // _hig is set the same way below.
            sc.ScalarObj.Value = _wid = _fullWid;

            sc.DescriptionShort = "Разрешение по горизонтали";
            sc.DescriptionLong = sc.DescriptionShort;
            sc.ID = enIdentificator.SID_ROI_W;
            sc.Name = "Разрешение по X";
            sc.TypeID = enIdentificator.STID_SCALAR;
            sc.IsReadOnly = true;

            // Each scalar setting carries a one-entry unit list holding the pixel unit.
            unit = new Pair(enIdentificator.UID_PIX, "пикс");
            sc.ScalarObj.Units = new List<Pair>(1);
            sc.ScalarObj.Units.Add(unit);

            camSettings.Add(sc);

            // *****************************************  Width - finish  ***************************

            // *****************************************  Higth - start  ***************************

            sc = new SettingCam();
            sc.ScalarObj.Value = _hig = _fullHig;

            sc.DescriptionShort = "Разрешение по вертикали";
            sc.DescriptionLong = sc.DescriptionShort;
            sc.ID = enIdentificator.SID_ROI_H;
            sc.Name = "Разрешение по Y";
            sc.TypeID = enIdentificator.STID_SCALAR;
            sc.IsReadOnly = true;

            unit = new Pair(enIdentificator.UID_PIX, "пикс");
            sc.ScalarObj.Units = new List<Pair>(1);
            sc.ScalarObj.Units.Add(unit);

            camSettings.Add(sc);

            // *****************************************  Higth - finish  ***************************
        }

        /// <summary>
        /// Answers only height and width: SID_ROI_H gives _fullHig and SID_ROI_W gives _fullWid.
        /// Any other ID throws DorlaDorException naming the file. Before initialisation, every ID
        /// returns 1.
        /// </summary>
        public int GetSettingValue(enIdentificator id)
        {
            if (isInited)
            {
                if (id == enIdentificator.SID_ROI_H)
                    return _fullHig;

                if (id == enIdentificator.SID_ROI_W)
                    return _fullWid;

              throw new DorlaDorException(Path.GetFileName( fileName) + " GetSetting: не найден идентификатор");
            }

            return 1;
        }

        public void SetSetting(Setting setting, bool unitOnly = false)
        {
        }

        public void Start()
        {
            // Each Start call queues at most one frame.
            NewFrame();
        }

        public void Stop()
        {
        }


        protected void NewFrame()
        {
            _Image16G dataBuf = null;
            if ( isInited)
            {
                try 
                {
                     dataBuf = (_Image16G)_dataCollection.PopFreeBuf();
                     // With no free buffer, the frame is skipped and only the pool's miss counter
                     // records it.
                     if( null == dataBuf)
                     {
                         System.Diagnostics.Debug.WriteLine("NewFrame : нет свободного буфера " + _dataCollection.FullFreeQueueCount);
                         return;
                     }
                }
                catch (OutOfMemoryException ex)
                {
                    MessageBox.Show(ex.Message, "Не хватает памяти. Программа будет завершена", MessageBoxButton.OK, MessageBoxImage.Hand);
                    // Shutdown is posted to the dispatcher rather than called here.
                    // MessageBox.Show blocks, so the post happens after the box closes, and the
                    // shutdown runs on the UI thread.
                    Application.Current.Dispatcher.BeginInvoke(new Action(
                        delegate {
                            Application.Current.Shutdown(-1);
                        }), null);
                    return;
                }

                // The buffer's stopwatch restarts at this frame.
                dataBuf.stopWatch.Restart();


                // Copy and queue happen together under lockObject, so a buffer is queued only
                // after a complete copy.
                lock (lockObject)
                {
                    try
                    {
                        ai.Copy(dataBuf);     // копируем изображение из файла в новый кадр
                    }
                    catch (ArgumentException )             // некорректные картинки просто проигнорируем. И не будем
                    {                                       // добавлять их во входную очередь
                        _dataCollection.PushFreeBuf(dataBuf);
                        return;
                    }
                    _dataCollection.PushDataBuf(dataBuf);
                }

            }
        }

        public void SoftSync()
        {
        }

    }
}
