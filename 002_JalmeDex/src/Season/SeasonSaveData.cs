using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace Season
{
    /// <summary>
    /// The season save table: Hashtables of values (or of sub-tables of values) kept in memory and
    /// written as one JSON string per save slot to PlayerPrefs, apart from the main save.
    /// </summary>
    public class SeasonSaveData : MonoBehaviour
    {
        public const string _playerPrefs_saveKey = "seasonData";
        [SerializeField] bool _isEncode = false;

        Hashtable _data = Ex.sync(new Hashtable(256));

        public static string rSaveKey
        {
            get { return _playerPrefs_saveKey + SaveLoad.rwNetSaveSlot; }
        }

        /// <summary>
        /// Writes the table for the current slot and returns the string; an empty string is not
        /// written.
        /// </summary>
        public string save()
        {
            string saveStr = GetJsonData();
            if (Ex.isNull(saveStr))
            {
                return saveStr;
            }
            PlayerPrefs.SetString(rSaveKey, saveStr);
            PlayerPrefs.Save();
            return saveStr;
        }

        public string GetJsonData()
        {
            return JsonRW.saveStr(_data, _isEncode, -1);
        }

        public void loadLocalData()
        {
            loadFromStr(PlayerPrefs.GetString(rSaveKey, ""));
        }

        /// <summary>
        /// Replaces the table with the one in the string; an empty or unreadable string leaves an
        /// empty table and returns false.
        /// </summary>
        public bool loadFromStr(string saveStr)
        {
            Dictionary<string, object> d = null;
            if (Ex.isNotNull(saveStr))
            {
                try
                {
                    d = JsonRW.loadStr<Dictionary<string, object>>(saveStr, _isEncode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    d = null;
                }
            }

            if (d == null)
            {
                _data = Ex.sync(new Hashtable(256));
                return false;
            }

            _data = Ex.sync(new Hashtable(d));
            foreach (KeyValuePair<string, object> pair in d)
            {
                if (pair.Value is Dictionary<string, object>)
                {
                    _data[pair.Key] = Ex.sync(new Hashtable(pair.Value as Dictionary<string, object>));
                }
            }
            return true;
        }

        public object getData(string key)
        {
            return _data[key];
        }

        public T getData<T>(string key) where T : class
        {
            return _data[key] as T;
        }

        public void setData(string key, object val)
        {
            _data[key] = val;
        }

        /// <summary>
        /// A missing value gives defVal; a value of another type is converted, so a stored long 5
        /// read as int gives 5.
        /// </summary>
        public T getData<T>(string key, string subKey, T defVal)
        {
            Hashtable table = _data[key] as Hashtable;
            if (table == null)
            {
                return defVal;
            }
            object val = table[subKey];
            if (val == null)
            {
                return defVal;
            }
            if (val is T)
            {
                return (T)val;
            }
            try
            {
                return (T)Convert.ChangeType(val, typeof(T));
            }
            catch
            {
                return defVal;
            }
        }

        public void setData(string key, string subKey, object val)
        {
            Hashtable table = _data[key] as Hashtable;
            if (table == null)
            {
                table = Ex.sync(new Hashtable(128));
                _data[key] = table;
            }
            table[subKey] = val;
        }

        /// <summary>
        /// An empty key clears the whole table.
        /// </summary>
        public void delData(string key = "")
        {
            if (key.Length == 0)
            {
                _data.Clear();
                return;
            }
            _data.Remove(key);
        }

        public void delData(string key, string subKey)
        {
            Hashtable table = _data[key] as Hashtable;
            if (table != null)
            {
                table.Remove(subKey);
            }
        }

        /// <summary>
        /// Deletes the slot's stored table; the table in memory is cleared too when it is the
        /// current slot.
        /// </summary>
        public void clearData(int slotIndex)
        {
            if (slotIndex == SaveLoad.rwNetSaveSlot)
            {
                _data.Clear();
            }
            PlayerPrefs.DeleteKey(_playerPrefs_saveKey + slotIndex);
            PlayerPrefs.Save();
        }
    }
}
