/*
 * Wraps one camera setting for the UI, taking its type, names, value, units or enum choices either
 * from a VsComSetting of a hardware camera or from a SettingCam of a camera emulator, as marked by
 * CamType. Property setters raise PropertyChanged and, once parent is set, push changes to the
 * CameraViewModel through SetSetting, while UpdateSetting pulls the camera's current value back
 * in. Scalars carry a list of units picked by CurPairIndex, enums a list of shExpos choices picked
 * by ValueComboSelected, and strings a text that temperature readings refresh on a timer. UnitPair
 * and shExpos hold those list entries in XML-serializable form.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Xml.Serialization;
using obdaTix.Model;
using VSCOMSVRLib;

#endregion

namespace obdaTix.ViewModel
{
    /// <summary>
    /// Serialized with XmlSerializer under the root element Setting; the members marked XmlIgnore
    /// hold live camera objects and the parent, which are not written.
    /// </summary>
    [Serializable]
    [XmlRoot("Setting", Namespace = "", IsNullable = false)]
    [XmlType()]
    public class Setting : INotifyPropertyChanged
    {
        #region Identificator
        /// <summary>
        /// Setting the type also picks the view templates: enums show a combo box with no unit,
        /// scalars a text box with a unit combo, and strings a label. Any other type leaves
        /// DisplayAs and DisplayUnitsAs as they were.
        /// </summary>
        public enIdentificator Type
        {
            get { return _type; }
            set
            {
                _type = value;
                if (_type == enIdentificator.STID_ENUM)
                {
                    DisplayAs = "ComboBox";
                    DisplayUnitsAs = "EmptyLabel";
                }
                else if (_type == enIdentificator.STID_SCALAR)
                {
                    DisplayAs = "TextBox";
                    DisplayUnitsAs = "ComboBoxUnits";
                }
                if (_type == enIdentificator.STID_STRING)
                {
                    DisplayAs = "Label";
                    DisplayUnitsAs = "EmptyLabel";
                }
            }
        }
        private enIdentificator _type;

        public enIdentificator GroupID
        {
            get {return _groupID;}
            set {_groupID = value; }
        }
        private enIdentificator _groupID;

        public enIdentificator id;
        #endregion




        /// <summary>
        /// Public and written directly by the constructors and by ValueComboSelected, which
        /// bypasses the Value setter and so neither notifies nor calls the parent.
        /// </summary>
        public int _value;

        public string valueStr;

        private List<shExpos> _enumValues;
        public List<shExpos> EnumValues
        {
            get { return _enumValues; }
            set { _enumValues = value; OnPropertyChanged("ValueCombo"); }
        }


        private int _indexComboSelected;

        private List<UnitPair> _unitPairs;
        public List<UnitPair> UnitPairs
        {
            get { return _unitPairs; }
            set { _unitPairs = value; }
        }

        private List<string> _unitsOrEnumsName;
        public List<string> UnitsOrEnumsName
        {
            get { return _unitsOrEnumsName; }
            set { _unitsOrEnumsName = value; }
        }

        private int _curPairIndex;
        public int CurPairIndex
        {
            get { return _curPairIndex; }
            // A changed unit index notifies CurPair and calls parent.SetSetting with true, where
            // value changes pass false; setting the same index does nothing.
            set
            {
                if (_curPairIndex != value)
                {
                    _curPairIndex = value;
                    OnPropertyChanged("CurPair");
                    if (parent != null) parent.SetSetting(this, true);
                }
            }
        }


        [XmlIgnore]
        private VsComPairIterator emunPair = null;

        [XmlIgnore]
        public CameraViewModel parent;

        [XmlIgnore]
        public VsComSetting comSetting = null;

        [XmlIgnore]
        public SettingCam dCamSetting = null;

        [XmlIgnore]
        public object settingCam = null;

        public enCameraType CamType;

        private string _nameCamera;
        private string _DescriptionShort;
        private string _DescriptionLong;
        private string _displayAs;
        private string _displayUnitsAs;
        private int _enableInt;
        private bool _enable;
        private bool _IsReadOnly = false;

        #region public properties
        public string Name { get { return _nameCamera; } set { _nameCamera = value; } }
        public string DescriptionShort { get { return _DescriptionShort; } set { _DescriptionShort = value; } }
        public string DescriptionLong { get { return _DescriptionLong; } set { _DescriptionLong = value; } }
        public string DisplayAs { get { return _displayAs; } set { _displayAs = value; } }
        public string DisplayUnitsAs { get { return _displayUnitsAs; } set { _displayUnitsAs = value; } }
        public int EnableInt
        {
            get { return _enableInt; }
            // Only a change is applied: any positive number enables, and zero or below disables.
            // Since both fields start as 0 and false, assigning 0 first leaves Enable false.
            set
            {
                if (this._enableInt != value)
                {
                    _enableInt = value;
                    if (_enableInt > 0)
                        Enable = true;
                    else
                        Enable = false;
                }
            }
        }
        public bool Enable { get { return _enable; } set { _enable = value; } }
        public enIdentificator Id { get { return id; } set { id = value; } }

        // Значение с комбобокса
		public int ValueComboSelected
        {
            get { return _indexComboSelected; }
            set
            {
                if (this._indexComboSelected != value)
                {
                    int lastValue = _indexComboSelected;

                    _indexComboSelected = value;
                    OnPropertyChanged("ValueComboSelected");
					System.Diagnostics.Debug.WriteLine(this.Name + ": _indexComboSelected changed to " + _indexComboSelected.ToString() + " from " + lastValue.ToString());
                    if (parent != null) parent.SetSetting(this, false);
                    // The ValueID is read from the COM setting only after parent.SetSetting has
                    // run, so _value takes whatever the COM setting holds after that call. With no
                    // comSetting, as for emulator settings, _value is left alone.
                    if (comSetting != null)
                        _value = comSetting.EnumObj.ValueID;
                }
            }
        }

        [DisplayName("Номер версии")]
        public int Value
        {
            get { return _value; }
            set
            {
                if (this._value != value)
                {
                    int lastValue = _value;
                    _value = value;
                    OnPropertyChanged("Value");
					System.Diagnostics.Debug.WriteLine(this.Name + ": value changed to " + _value.ToString() + " from " + lastValue.ToString());
                    // A read-only setting is not written back through SetSetting, but the parent
                    // still gets UpdateSettings; with no parent, the change only raises
                    // PropertyChanged.
                    if (parent != null)
                    {
                        if (!IsReadOnly)
                            parent.SetSetting(this, false);
                        parent.UpdateSettings();
                    }
                }
            }
        }

        public string ValueStr
        {
            get { return valueStr; }
            set
            {
                if (valueStr != value)
                {
                    // A read-only setting keeps its old text, yet the notification and SetSetting
                    // still follow.
                    if (!IsReadOnly)
                        valueStr = value;
                    OnPropertyChanged("ValueStr");
                    if (parent != null) parent.SetSetting(this, false);	
                }
            }
        }


        [XmlIgnore]
        public VsComPairIterator EmunPair
        {
            get { return emunPair; }
            set
            {
                if (emunPair != value)
                {
                    emunPair = value;
                    OnPropertyChanged("EmunPair");
                }
            }
        }
        public bool IsReadOnly { get { return _IsReadOnly; } set { _IsReadOnly = value; } }
        #endregion

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Setting()
        {
        }
        public Setting(Setting _setting)
        {
            SetFromOtherSetting(_setting);
        }

        /// <summary>
        /// Copies another setting field by field. Most fields are assigned directly; Type, Value,
        /// EnableInt, EnumValues, EmunPair and CurPairIndex go through their setters, so a changed
        /// Value on an instance with a parent is pushed to it. The lists are shared with the source
        /// rather than duplicated.
        /// </summary>
        public void SetFromOtherSetting(Setting _setting)
        {
            this.CamType = _setting.CamType;
            Type = _setting.Type;
            Name = _setting.Name;
            DescriptionShort = _setting.DescriptionShort;
            DescriptionLong = _setting.DescriptionLong;
            Id = _setting.Id;
            IsReadOnly = _setting.IsReadOnly;
            Value = _setting.Value;
            this.valueStr = _setting.valueStr;
            this._enumValues = _setting._enumValues;
            this._indexComboSelected = _setting._indexComboSelected;
            this._unitPairs = _setting._unitPairs;
            this._unitsOrEnumsName = _setting._unitsOrEnumsName;
            this._curPairIndex = _setting._curPairIndex;
            // Overrides the templates the Type setter picked above with the source's own.
            this.DisplayAs = _setting.DisplayAs;
            this.DisplayUnitsAs = _setting.DisplayUnitsAs;
            this.EnableInt = _setting.EnableInt;
            this.EnumValues = _setting.EnumValues;
            this.EmunPair = _setting.EmunPair;
            _comboIndex2update = _setting._comboIndex2update;
            _val2update = _setting._val2update;
            GroupID = _setting.GroupID;
            if (Type == enIdentificator.STID_SCALAR)
            {
                _indexComboSelected = _setting._indexComboSelected;
                _unitPairs = _setting._unitPairs;
                // _curPairIndex was copied directly above, so this setter sees no change and
                // neither notifies nor calls the parent.
                CurPairIndex = _setting.CurPairIndex;
            }
            else if (Type == enIdentificator.STID_ENUM)
            {
            }
            else if (Type == enIdentificator.STID_STRING)
            {

            }
        }


        /// <summary>
        /// Builds a setting from a camera emulator's SettingCam. Scalars get their value, but
        /// GetUnitPairs fills nothing for emulator settings, so the unit search finds no entry and
        /// CurPairIndex stays 0. Enums take the ValueID straight into _value and build their
        /// choices from the emulator's pair list.
        /// </summary>
        public Setting(SettingCam _comSetting)
        {
            dCamSetting = _comSetting;
            CamType = enCameraType.enDummy;
            _groupID = _comSetting.GroupID;

            if (_comSetting == null)
                return;

            this.Type = dCamSetting.TypeID;
            this.Name = dCamSetting.Name;
            this.DescriptionShort = dCamSetting.DescriptionShort;
            this.DescriptionLong = dCamSetting.DescriptionLong;
            this.Id = dCamSetting.ID;
            EnableInt = dCamSetting.Enable;

            if (Type == enIdentificator.STID_SCALAR)
            {
                this.Value = dCamSetting.ScalarObj.Value;
                GetUnitPairs();

                for (int i = 0; i < _unitPairs.Count; ++i)
                    if (_unitPairs[i].id == dCamSetting.ScalarObj.Unit)
                        CurPairIndex = i;
            }
            else if (Type == enIdentificator.STID_ENUM)
            {
                _value = (int) dCamSetting.EnumObj.ValueID;

                GetEnumValues();
            }
            else if (Type == enIdentificator.STID_STRING)
            {
                this.ValueStr = dCamSetting.StringObj.ValueStr;
                if(id == enIdentificator.SID_INFO_CAMERA_TEMP || id == enIdentificator.SID_INFO_SENSOR_TEMP)
                    RunUpdateTemp();
            }
        }

        /// <summary>
        /// For a hardware camera, walks the COM unit iterator from Reset until End is nonzero,
        /// storing each unit's text and ID, and its name a second time in _unitsOrEnumsName for the
        /// view. Emulator settings get empty lists. Needs comSetting set for hardware and always
        /// returns true.
        /// </summary>
        private bool GetUnitPairs()
        {
            _unitPairs = new List<UnitPair>(2);
            _unitsOrEnumsName = new List<string>(2);
            if (CamType == enCameraType.enHardware)
            {
                VsComPairIterator unit = comSetting.ScalarObj.Units;
                unit.Reset();

                while (unit.End == 0)
                {
                    VsComPair curr = unit.Current;
                    _unitPairs.Add(new UnitPair(curr.AsString, curr.ID));
                    _unitsOrEnumsName.Add(new string(curr.AsString.ToCharArray()));
                    unit.Next();
                }
            }
            else if (CamType == enCameraType.enDummy)
            {
            }
            return true;
        }




        /// <summary>
        /// Builds a setting from a hardware camera's VsComSetting, casting its numeric type, group
        /// and ID codes to enIdentificator. Scalars select the unit whose ID matches the current
        /// one; enums keep the COM value iterator in EmunPair and list their choices; the two
        /// temperature readings start a refresh timer.
        /// </summary>
        public Setting(VsComSetting _comSetting)
        {
            comSetting = _comSetting;
            CamType = enCameraType.enHardware;
            _groupID = (enIdentificator)_comSetting.GroupID;

            if (comSetting == null)
                return;

            Type = (enIdentificator)comSetting.TypeID;
            Name = comSetting.Name;
            DescriptionShort = comSetting.DescriptionShort;
            DescriptionLong = comSetting.DescriptionLong;
            Id = (enIdentificator)comSetting.ID;
            EnableInt = _comSetting.Enable;
            if (Type == enIdentificator.STID_SCALAR)
            {
                this.Value = comSetting.ScalarObj.Value;
                GetUnitPairs();
                // There is no break, so if several units share the ID the last one wins; if none
                // matches, CurPairIndex stays 0.
                for (int i = 0; i < _unitPairs.Count; ++i)
                    if (_unitPairs[i].id == comSetting.ScalarObj.Unit)
                        CurPairIndex = i;

            }
            else if (Type == enIdentificator.STID_ENUM)
            {
                EmunPair = comSetting.EnumObj.Values;
                _value = comSetting.EnumObj.ValueID;
                GetEnumValues();
            }
            else if (Type == enIdentificator.STID_STRING)
            {
                this.ValueStr = comSetting.StringObj.Value;
                if (id == enIdentificator.SID_TERMO_CAMERA_VALUE || id == enIdentificator.SID_TERMO_SENSOR_VALUE)
                    RunUpdateTemp();
            }
        }

        /// <summary>
        /// Builds the enum choices as shExpos entries holding the value ID, the list position and
        /// the display text, plus the texts alone in _unitsOrEnumsName. Without a source object the
        /// list is left empty.
        /// </summary>
        private void GetEnumValues()
        {
            if (CamType == enCameraType.enHardware)
            {
                if (comSetting == null)
                {
                    _enumValues = new List<shExpos>();
                    return;
                }

                VsComPairIterator emunPairs = comSetting.EnumObj.Values;

                // The first pass only counts the entries to size the list, and an empty enum still
                // gets capacity 1. The iterator is reset again before the second pass reads them.
                int count = 0;
                emunPairs.Reset();
                while (emunPairs.End == 0)
                {
                    count++;
                    emunPairs.Next();
                }
                if (count == 0) count++;
                
                _enumValues = new List<shExpos>(count);
                int i = 0;
                _unitsOrEnumsName = new List<string>(2);

                emunPairs.Reset();
                while (emunPairs.End == 0)
                {
                    VsComPair p = emunPairs.Current;
                    _enumValues.Add(new shExpos((int)p.ID, i, p.AsString));
                    _unitsOrEnumsName.Add(new string(p.AsString.ToCharArray()));
                    emunPairs.Next();
                    i++;
                }

            }
            else if (CamType == enCameraType.enDummy)
            {
                if (dCamSetting == null)
                {
                    _enumValues = new List<shExpos>();
                    return;
                }

                List<Pair> emunPairs = dCamSetting.EnumObj.Values;

                int count = emunPairs.Count;
                if (count == 0) count++;

                _enumValues = new List<shExpos>(count);
                _unitsOrEnumsName = new List<string>(2);

                for(int i = 0; i < emunPairs.Count; i++ )
                {
                    Pair p = emunPairs[i];
                    _enumValues.Add(new shExpos((int)p.ID, i, p.Name));
                    _unitsOrEnumsName.Add(new string(p.Name.ToCharArray()));
                }
            }
        }



        /// <summary>
        /// Selects the first unit with the given ID; an unknown ID leaves CurPairIndex unchanged.
        /// </summary>
        public void Unit2CurPairIndex(int unit)
        {
            for (int i = 0; i < _unitPairs.Count; ++i)
            {
                if (_unitPairs[i].id == unit)
                {
                    CurPairIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Maps a value ID to its position among the choices. Example: choices with IDs 3, 7 and 9
        /// map ID 7 to 1, and an ID not in the list maps to 0, the first choice.
        /// </summary>
        public int ValueId2ComboValueSelected(int id)
        {
            for (int i = 0; i < _enumValues.Count; ++i)
                if (id == _enumValues[i].exposOrID)
                    return i;
            return 0;
        }

        /// <summary>
        /// Pulls the camera's current state into this view model. For scalars the unit index is set
        /// before the value; both go through their setters, so any difference from the stored state
        /// notifies the view and calls the parent. Image cameras and string settings are left as
        /// they are.
        /// </summary>
        public void UpdateSetting()
        {
            if (this.CamType == enCameraType.enHardware)
            {
                if (Type == enIdentificator.STID_SCALAR)
                {
                    Unit2CurPairIndex(comSetting.ScalarObj.Unit);
                    Value = comSetting.ScalarObj.Value;
                }
                else if (Type == enIdentificator.STID_ENUM)
                    ValueComboSelected = ValueId2ComboValueSelected(comSetting.EnumObj.ValueID);
            }
            else if (CamType == enCameraType.enImage)
            {
            }
            else if (CamType == enCameraType.enDummy)
            {
                if (Type == enIdentificator.STID_SCALAR)
                {
                    Unit2CurPairIndex(dCamSetting.ScalarObj.Unit);
                    Value = dCamSetting.ScalarObj.Value;
                }
                else if (Type == enIdentificator.STID_ENUM)
                    ValueComboSelected = ValueId2ComboValueSelected((int)dCamSetting.EnumObj.ValueID);
            }
        }

        private int _val2update = int.MaxValue;
        private int _comboIndex2update = int.MaxValue;


        /// <summary>
        /// Reads the current text once, then starts a DispatcherTimer that rereads it every 15
        /// seconds on the thread that created the timer.
        /// </summary>
        private void RunUpdateTemp()
        {
            // A setting of a camera emulator has no camera to read and keeps the value it has.
            if (comSetting == null)
                return;
            ValueStr = comSetting.StringObj.Value;

            System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(UpdateTemp);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 15);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Goes through the ValueStr setter, so each new reading notifies the view and calls
        /// parent.SetSetting.
        /// </summary>
        private void UpdateTemp(object sender, EventArgs e)
        {
            ValueStr = comSetting.StringObj.Value;
        }
    }

    /// <summary>
    /// One unit choice of a scalar setting: its display text and the camera's unit ID. The
    /// constructor stores a copy of the text.
    /// </summary>
    [Serializable]
    public class UnitPair
    {
        public string name;
        public int id;
        public UnitPair()
        {
        }
        public UnitPair(string _name, int _id)
        {
            name = String.Copy(_name);
            id = _id;
        }
    }

    /// <summary>
    /// One choice of an enum setting as built by GetEnumValues: exposOrID holds the value ID that
    /// ValueId2ComboValueSelected matches, unitOrIndex the position in the list, and parName the
    /// text.
    /// </summary>
    [Serializable]
    public class shExpos
    {
        /// <summary>
        /// The parameterless form, which XML serialization needs, marks an empty entry with
        /// int.MinValue and int.MaxValue.
        /// </summary>
        public shExpos()
        {
            Init(Int32.MinValue, Int32.MaxValue, string.Empty);
        }

        public shExpos( int expos, int unit )
        {
            Init(expos, unit, string.Empty);
        }

        public shExpos(int expos, int unit, string name)
        {
            Init(expos, unit, name);
        }

        public void Init( int expos, int unit, string name)
        {
            exposOrID = expos;
            unitOrIndex = unit;
            parName = name;
        }

        public int exposOrID;
        public int unitOrIndex;
        public string parName;
    }
}
