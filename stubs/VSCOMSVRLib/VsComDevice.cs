// Stand-in for the camera vendor's COM library (VSCOMSVRLib): a device manager with one simulated
// monochrome camera that sends frames of a moving gradient. Not the vendor's code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace VSCOMSVRLib
{
    public class VsComDeviceManager
    {
        private readonly List<VsComPair> _prototypes = new List<VsComPair>();

        public void Initialize()
        {
            _prototypes.Clear();
            _prototypes.Add(new VsComPair(1, "Simulated camera"));
        }

        public VsComPairIterator DevicePrototypeList { get { return new VsComPairIterator(_prototypes); } }

        public VsComDeviceCreator CreateFactory(VsComPair prototype) { return new VsComDeviceCreator(prototype); }
    }

    public class VsComDeviceCreator
    {
        private readonly VsComPair _prototype;
        internal VsComDeviceCreator(VsComPair prototype) { _prototype = prototype; }
        public VsComDevice Create() { return new VsComDevice("SIM" + _prototype.ID.ToString("D4")); }
    }

    public class VsComFrame
    {
        private ushort[] _pixels;
        internal VsComFrame(ushort[] pixels) { _pixels = pixels; }
        /// <summary>The frame's pixels, width × height values row by row.</summary>
        public ushort[] GetBuffer() { return _pixels; }
        public void Free() { _pixels = null; }
    }

    public class VsComFrameBuffer
    {
        private const int Capacity = 16;
        private readonly ConcurrentQueue<VsComFrame> _frames = new ConcurrentQueue<VsComFrame>();

        public event _IVsComFrameBufferEvents_NewFrameEventHandler NewFrame;

        /// <summary>The oldest queued frame, or null when none is left.</summary>
        public void GetNextFrame(out VsComFrame frame)
        {
            if (!_frames.TryDequeue(out frame)) frame = null;
        }

        internal void Add(VsComFrame frame)
        {
            VsComFrame dropped;
            _frames.Enqueue(frame);
            while (_frames.Count > Capacity) _frames.TryDequeue(out dropped);
            var handler = NewFrame;
            if (handler != null) handler();
        }
    }

    public class VsComDevice
    {
        private const int SensorWidth = 1280, SensorHeight = 1024, BinMax = 4;
        internal const int Idle = 20494, Capture = 20495, UnitPix = 16385, UnitUs = 16386, UnitMs = 16387;
        internal const int Internal = 20481, Soft = 20482, External = 20483;
        private const int Scalar = 4097, EnumType = 4098, Text = 4099, Info = 8193, Sync = 8194, Adjust = 8195;

        private readonly List<VsComSetting> _settings = new List<VsComSetting>();
        private readonly VsComSetting _mode, _period, _width, _height, _syncSource;
        private readonly VsComFrameBuffer _frameBuffer = new VsComFrameBuffer();
        private volatile bool _running;
        private Thread _thread;
        private int _shift;

        internal VsComDevice(string serialNumber)
        {
            Add(12548, Text, Info, "Серийный номер").StringObj = new VsComString { Value = serialNumber };
            _mode = AddEnum(12337, Sync, "Режим захвата", Capture, new VsComPair(Capture, "Захват"), new VsComPair(Idle, "Ожидание"));
            _mode.EnumObj.changed = () => { if (_mode.EnumObj.ValueID == Idle) _running = false; };
            _syncSource = AddEnum(12321, Sync, "Источник синхронизации", Internal,
                new VsComPair(Internal, "Внутренняя"), new VsComPair(Soft, "Программная"), new VsComPair(External, "Внешняя"));
            AddEnum(12322, Sync, "Режим синхронизации", 20484,
                new VsComPair(20484, "Одиночный кадр"), new VsComPair(20485, "Двойной кадр"), new VsComPair(20486, "Серия кадров"));
            _period = AddScalar(12290, Adjust, "Период", 100, 1, 1000000, UnitMs, UnitUs, UnitMs);
            AddScalar(12292, Adjust, "Экспозиция", 50, 1, 1000000, UnitMs, UnitUs, UnitMs);
            _width = AddScalar(12313, Adjust, "Ширина", SensorWidth, 1, SensorWidth, UnitPix, UnitPix);
            _height = AddScalar(12314, Adjust, "Высота", SensorHeight, 1, SensorHeight, UnitPix, UnitPix);
            AddScalar(12315, Adjust, "Биннинг по X", 1, 1, BinMax, 0).ScalarObj.extra[ID.ID_Sensor_Bin_Max] = BinMax;
            AddScalar(12316, Adjust, "Биннинг по Y", 1, 1, BinMax, 0).ScalarObj.extra[ID.ID_Sensor_Bin_Max] = BinMax;
        }

        private VsComSetting Add(int id, int type, int group, string name)
        {
            var s = new VsComSetting { ID = id, TypeID = type, GroupID = group, Name = name };
            _settings.Add(s);
            return s;
        }

        private VsComSetting AddEnum(int id, int group, string name, int value, params VsComPair[] values)
        {
            var s = Add(id, EnumType, group, name);
            s.EnumObj = new VsComEnum();
            s.EnumObj.values.AddRange(values);
            s.EnumObj.ValueID = value;
            return s;
        }

        private VsComSetting AddScalar(int id, int group, string name, int value, int min, int max, int unit, params int[] units)
        {
            var s = Add(id, Scalar, group, name);
            s.ScalarObj = new VsComScalar { min = min, max = max, Unit = unit };
            foreach (int u in units)
                s.ScalarObj.units.Add(new VsComPair(u, u == UnitPix ? "пикс" : u == UnitUs ? "мкс" : "мс"));
            s.ScalarObj.Value = value;
            return s;
        }

        public VsComSettingIterator Settings { get { return new VsComSettingIterator(_settings); } }

        public VsComFrameBuffer FrameBuffer { get { return _frameBuffer; } }

        /// <summary>
        /// Starts capture: while the mode is not idle and the sync source is internal, one frame a
        /// period. Switching the mode to idle ends the capture until the next Run.
        /// </summary>
        public void Run()
        {
            if (_mode.EnumObj.ValueID == Idle) return;
            _running = true;
            if (_thread != null) return;
            _thread = new Thread(() =>
            {
                while (true)
                {
                    if (_running && _syncSource.EnumObj.ValueID == Internal) SendFrame();
                    var p = _period.ScalarObj;
                    Thread.Sleep(Math.Max(1, p.Unit == UnitUs ? p.Value / 1000 : p.Value));
                }
            });
            _thread.IsBackground = true;
            _thread.Name = "VsComDevice";
            _thread.Start();
        }

        /// <summary>A software trigger: one frame.</summary>
        public void SoftSync()
        {
            SendFrame();
        }

        private void SendFrame()
        {
            int w = _width.ScalarObj.Value, h = _height.ScalarObj.Value, span = w + h;
            var pixels = new ushort[w * h];
            int shift = Interlocked.Add(ref _shift, 16);
            for (int y = 0, i = 0; y < h; y++)
                for (int x = 0; x < w; x++, i++)
                    pixels[i] = (ushort)(((x + y + shift) % span) * 65535L / span);
            _frameBuffer.Add(new VsComFrame(pixels));
        }
    }
}
