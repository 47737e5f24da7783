/*
 * Keeps settings in memory as a map from section name to a map from key to string value, and
 * converts int, decimal and bool values to and from that text. Setters store or overwrite one
 * value, creating the section on first use. Getters return the supplied default when the section
 * or key is missing. Subclasses fill and persist the map through the protected SettingData
 * property.
 */
using System;
using System.Collections.Generic;

namespace Lib.App.Setting
{
    /// <summary>
    /// アプリケーションの構成を保持します。
    /// </summary>
    public abstract class AppSetting : ISetting
    {
        /// <summary>
        /// The outer key is the section and the inner key is the setting name; Dictionary's default
        /// comparer makes both case-sensitive.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>>
                            settingData = new Dictionary<string, Dictionary<string, string>>();
        protected Dictionary<string, Dictionary<string, string>> SettingData
        {
            get { return this.settingData; }
        }

        public void SetString(string section, string key, string value)
        {
            if (settingData.ContainsKey(section))
            {
                // An existing key in the section is overwritten; a new key is added.
                settingData[section][key] = value;
            }
            else
            {
                var dicKeyValue = new Dictionary<string, string>();
                dicKeyValue.Add(key, value);
                settingData.Add(section, dicKeyValue);
            }
        }
        public string GetString(string section, string key, string defaultValue)
        {
            string result = defaultValue;
            if (settingData.ContainsKey(section))
            {
                var dicKeyValue = settingData[section];
                if (dicKeyValue.ContainsKey(key))
                {
                    result = dicKeyValue[key];
                }
            }
            return result;
        }
        public void SetInt(string section, string key, int value)
        {
            SetString(section, key, value.ToString());
        }
        public int GetInt(string section, string key, int defaultValue)
        {
            var value = 0;
            // The default is passed in as text, so a missing key parses back to the default value.
            int.TryParse(GetString(section, key, defaultValue.ToString()), out value);
            return value;
        }
        public int GetInt(string section, string key, int defaultValue, int min, int max)
        {
            // Reversed bounds throw before any lookup. Equal bounds are allowed and always yield
            // that one value.
            if (max < min)
            {
                throw new ArgumentException();
            }
            var value = this.GetInt(section, key, defaultValue);
            // Clamping example: with min 1 and max 10, a stored "15" gives 10 and a stored "-3"
            // gives 1.
            if (value < min)
            {
                value = min;
            }
            if (value > max)
            {
                value = max;
            }
            return value;
        }
        public void SetDecimal(string section, string key, decimal value)
        {
            // value.ToString() and decimal.TryParse both use the current culture, so the text is
            // read back the way it was written as long as the culture is unchanged.
            SetString(section, key, value.ToString());
        }
        public decimal GetDecimal(string section, string key, decimal defaultValue)
        {
            decimal value = 0m;
            decimal.TryParse(GetString(section, key, defaultValue.ToString()), out value);
            return value;
        }
        public decimal GetDecimal(string section, string key, decimal defaultValue, decimal min, decimal max)
        {
            if (max < min)
            {
                throw new ArgumentException();
            }
            var value = this.GetDecimal(section, key, defaultValue);
            if (value < min)
            {
                value = min;
            }
            if (value > max)
            {
                value = max;
            }
            return value;
        }
        public void SetBool(string section, string key, bool value)
        {
            // The value is written as lowercase "true" or "false" to match GetBool's comparison.
            SetString(section, key, value ? "true" : "false");
        }
        public bool GetBool(string section, string key, bool defaultValue)
        {
            bool result = defaultValue;
            if (settingData.ContainsKey(section))
            {
                var dicKeyValue = settingData[section];
                if (dicKeyValue.ContainsKey(key))
                {
                    // The comparison ignores case, so "True" reads as true. Any other text,
                    // including "1" or "yes", reads as false.
                    result = dicKeyValue[key].ToLower() == "true";
                }
            }
            return result;
        }
        public void DeleteSection(string section)
        {
            // Deleting an absent section or key does nothing.
            if (settingData.ContainsKey(section))
            {
                settingData.Remove(section);
            }
        }
        public void DeleteValue(string section, string key)
        {
            if (settingData.ContainsKey(section))
            {
                // Removing the last key of a section leaves the empty section in place.
                var dicKeyValue = settingData[section];
                if (dicKeyValue.ContainsKey(key))
                {
                    dicKeyValue.Remove(key);
                }
            }
        }
    }
}
