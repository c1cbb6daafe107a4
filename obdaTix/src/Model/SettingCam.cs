/*
 * A camera setting for sources with no device behind them. Identifiers and texts describe it, and
 * three value holders keep the scalar value with its unit list, the enumeration value with its
 * list of choices, and the string. Set writes only the scalar holder.
 */
using System.Collections.Generic;

namespace obdaTix.Model
{
    /// <summary>
    /// Параметр камеры без устройства за ним: эмулятора или файла изображения.
    /// </summary>
    public class SettingCam
    {
        public enIdentificator ID;
        public enIdentificator TypeID;
        public enIdentificator GroupID;
        public string Name;
        public string DescriptionShort;
        public string DescriptionLong;
        public bool IsReadOnly;
        public int Enable;

        /// <summary>
        /// All three holders are created with the object, whatever TypeID says, so a reader can use
        /// any of them without a null check.
        /// </summary>
        public ScalarValue ScalarObj = new ScalarValue();
        public EnumValue EnumObj = new EnumValue();
        public StringValue StringObj = new StringValue();

        /// <summary>
        /// Задаёт величину; -1 оставляет прежнюю.
        /// </summary>
        public void Set(int value)
        {
            if (value != -1) ScalarObj.Value = value;
        }

        /// <summary>
        /// The unit is written even when value is -1, so Set(-1, u) changes only the unit.
        /// </summary>
        public void Set(int value, int unit)
        {
            Set(value);
            ScalarObj.Unit = unit;
        }

        public class ScalarValue
        {
            public int Value;
            public int Unit;
            public List<Pair> Units = new List<Pair>();
        }

        public class EnumValue
        {
            public enIdentificator ValueID;
            public List<Pair> Values = new List<Pair>();
        }

        public class StringValue
        {
            public string ValueStr;
        }
    }

    /// <summary>
    /// Ties an identifier to a display name; ScalarValue keeps its units and EnumValue its choices
    /// as lists of these.
    /// </summary>
    public class Pair
    {
        public enIdentificator ID;
        public string Name;

        public Pair(enIdentificator id, string name)
        {
            ID = id;
            Name = name;
        }
    }
}
