// Stand-in for the camera vendor's COM library (VSCOMSVRLib): the iterators, pairs and settings
// that obdaTix reads. Not the vendor's code; it only lets the program's camera code run.
using System;
using System.Collections.Generic;

namespace VSCOMSVRLib
{
    /// <summary>Keys of a scalar setting's extra values.</summary>
    public enum ID { ID_Sensor_Bin_Max = 1 }

    public delegate void _IVsComFrameBufferEvents_NewFrameEventHandler();

    public class VsComPair
    {
        public VsComPair(int id, string asString) { ID = id; AsString = asString; }
        public int ID { get; private set; }
        public string AsString { get; private set; }
    }

    /// <summary>Walks a list: End is 0 while an item is current and 1 past the last.</summary>
    public class VsComIterator<T>
    {
        private readonly IList<T> _items;
        private int _pos;
        public VsComIterator(IList<T> items) { _items = items; }
        public void Reset() { _pos = 0; }
        public void Next() { _pos++; }
        public int End { get { return _pos < _items.Count ? 0 : 1; } }
        public T Current { get { return _items[_pos]; } }
    }

    public class VsComPairIterator : VsComIterator<VsComPair>
    {
        public VsComPairIterator(IList<VsComPair> items) : base(items) { }
    }

    public class VsComSettingIterator : VsComIterator<VsComSetting>
    {
        public VsComSettingIterator(IList<VsComSetting> items) : base(items) { }
    }

    public class VsComScalar
    {
        internal int min, max = int.MaxValue;
        internal readonly List<VsComPair> units = new List<VsComPair>();
        internal readonly Dictionary<ID, int> extra = new Dictionary<ID, int>();
        internal Action changed;
        private int _value;

        /// <summary>A written value is kept within the setting's range, as the camera does.</summary>
        public int Value
        {
            get { return _value; }
            set { _value = Math.Max(min, Math.Min(max, value)); if (changed != null) changed(); }
        }
        public int Unit { get; set; }
        public VsComPairIterator Units { get { return new VsComPairIterator(units); } }
        public int this[ID id] { get { return extra[id]; } }
    }

    public class VsComEnum
    {
        internal readonly List<VsComPair> values = new List<VsComPair>();
        internal Action changed;
        private int _valueID;

        /// <summary>An ID that is not among the values is not taken.</summary>
        public int ValueID
        {
            get { return _valueID; }
            set { if (values.Exists(p => p.ID == value)) { _valueID = value; if (changed != null) changed(); } }
        }
        public VsComPairIterator Values { get { return new VsComPairIterator(values); } }
    }

    public class VsComString
    {
        public string Value { get; set; }
    }

    public class VsComSetting
    {
        public int ID { get; internal set; }
        public int TypeID { get; internal set; }
        public int GroupID { get; internal set; }
        public string Name { get; internal set; }
        public string DescriptionShort { get { return Name; } }
        public string DescriptionLong { get { return Name; } }
        public int Enable { get { return 1; } }
        public VsComScalar ScalarObj { get; internal set; }
        public VsComEnum EnumObj { get; internal set; }
        public VsComString StringObj { get; internal set; }
    }
}
