/*
 * Holds the list of settings shown on one tab. The constructor keeps a change callback and seeds
 * one read-only placeholder entry. SetSettings replaces the whole list with copies of the given
 * settings, skipping the info group, and wires each copy's PropertyChanged to that callback.
 */
using System;
using System.ComponentModel;

using obdaTix.Model;
using System.Collections.Generic;
using VSCOMSVRLib;

namespace obdaTix.ViewModel
{
    public class CSetsCam
    {
        public List<Setting> Settings
        {
            get { return _settings; }
            private set {
                _settings = value;
            }
        }
        private List<Setting> _settings;

        // сделать копию setting и подписать обработчик события для копии
        public delegate void SettingChangedDelegate(object o, PropertyChangedEventArgs prop);
        SettingChangedDelegate SettingChanged = null;

        public CSetsCam( CSetsCam.SettingChangedDelegate _SettingChanged)
        {
            SettingChanged = _SettingChanged;

            _settings = new List<Setting>();

            Setting setting = new Setting();
            setting.valueStr = "Proba";
            setting.id = enIdentificator.SID_INFO_CAMERA_NAME;
            setting.Name = "Имя файла";
            setting.Type = enIdentificator.STID_STRING;
            setting.IsReadOnly = true;
            _settings.Add(setting);   
        }

        public void SetSettings(List<Setting> sets)            // устанавливает новый список параметров на закладку
        {
            // Clear drops the earlier copies, including the placeholder, before the new ones are
            // added.
            _settings.Clear();

            foreach (Setting s in sets)
            {
                if (s.GroupID != enIdentificator.SGID_INFO)
                {
                    Setting setting = new Setting(s);
                    // The callback given to the constructor must be non-null here, since building
                    // a handler from Invoke on a null delegate throws.
                    setting.PropertyChanged += new PropertyChangedEventHandler(SettingChanged.Invoke);
                    _settings.Add(setting);
                }
            }

        }
    }
}
