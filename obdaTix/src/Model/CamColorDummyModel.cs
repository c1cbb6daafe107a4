using System;
using System.Diagnostics;
using Stan._Image;

namespace obdaTix.Model
{
    /// <summary>
    /// Эмулятор цветной камеры: те же параметры, темп, синхронизация и программный запуск, что у
    /// CamDummyModel; кадры _Image16C строятся из монохромного кадра эмулятора.
    /// </summary>
    internal class CamColorDummyModel : CamDummyModel, ICamera
    {
        private _Image16C _colorImage;

        public CamColorDummyModel(int wid, int hig)
            : base(wid, hig)
        {
        }

        /// <summary>
        /// Красный - яркость монохромного кадра, зелёный - её половина, синий - её дополнение.
        /// </summary>
        protected override void FillImage()
        {
            base.FillImage();
            lock (lockObject)
            {
                _Image16G mono = _Image;
                if (_colorImage == null || _colorImage.Len != mono.Len)
                    _colorImage = new _Image16C(mono.wid, mono.hig);
                for (int i = 0; i < mono.Len; i++)
                {
                    ushort v = mono.data[i];
                    _colorImage.data[i].red = v;
                    _colorImage.data[i].green = (ushort)(v >> 1);
                    _colorImage.data[i].blue = (ushort)(ushort.MaxValue - v);
                }
            }
        }

        /// <summary>
        /// Копирует цветной кадр в свободный буфер и ставит его в очередь.
        /// </summary>
        protected override void CallNewFrameEvent()
        {
            _Image16C thisImage = (_Image16C)_dataCollection.PopFreeBuf();
            if (thisImage == null)
            {
                Debug.WriteLine("NewFrame : нет свободного буфера " + _dataCollection.FullFreeQueueCount);
                return;
            }
            thisImage.stopWatch.Restart();
            lock (lockObject)
            {
                try
                {
                    _colorImage.Copy(thisImage);
                }
                catch (ArgumentException)
                {
                    _dataCollection.PushFreeBuf(thisImage);
                    return;
                }
                _dataCollection.PushDataBuf(thisImage);
            }
        }

        public new bool isColorCam()
        {
            return true;
        }
    }
}
