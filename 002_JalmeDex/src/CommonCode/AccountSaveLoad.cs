/*
 * Keeps per-account settings in an in-memory Hashtable and persists them as a string built by
 * JsonRW. Depending on _useUnitySave, that string lives either in PlayerPrefs under rSaveKey or in
 * a file named rSaveKey under persistentDataPath/Saves/<_curSaveName>. Awake creates _data, so it
 * must run before any instance accessor is used. Top-level keys hold plain values or nested
 * Hashtables addressed by a sub-key, and load and loadFromStr turn nested dictionaries back into
 * Hashtables. The static overloads apply the same get, set and delete rules to any caller-supplied
 * Hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CommonCode
{
/// <summary>
/// 帐号级存储(参考：GameSaveLoad)
/// </summary>
public class AccountSaveLoad : MonoBehaviour
{
	public static bool _allowAutoSave = false;
	
	[SerializeField]
	private bool _isEncode;
	
	/// <summary>
	/// Each value is either a plain value or a nested Hashtable written through the sub-key
	/// overloads. Every load replaces the whole table, so references to the old table held
	/// elsewhere stop reflecting the account data.
	/// </summary>
	private Hashtable _data;
	
	public bool isUrlLinkLock;
	
	public const string RootKey = "AccountsaveData";
	
	[SerializeField]
	private string _curSaveName = "Account";
	
	[SerializeField]
	private bool _useUnitySave = true;
	
	public event Action _evtSaveOnPause = null;
	
	void Awake()
	{
		_data = Ex.sync(new Hashtable(256));		
	}

	/// <summary>
	/// 保存目录
	/// </summary>
	public string getSaveDir()
	{
		// Example: with _curSaveName "Account" this gives <persistentDataPath>/Saves/Account, and
		// getSavePath appends a file name to that same directory.
		return string.Format("{0}/Saves/{1}",getRootDir(),_curSaveName);
	}
	/// <summary>
	/// 获取保存文件路径
	/// </summary>
	public string getSavePath(string fileName)
	{
		return string.Format("{0}/Saves/{1}/{2}",getRootDir(),_curSaveName,fileName);
	}
	static string getRootDir()
	{
		return Application.persistentDataPath;
	}
	
	void OnApplicationPause(bool pauseStatus)
    {
    }
	
	/// <summary>
	/// 获取保存用key
	/// </summary>
	public static string rSaveKey
	{
		// The local account id is appended to RootKey, so each account gets its own PlayerPrefs
		// key or file name; for example, id 42 gives AccountsaveData42.
		get{ return (RootKey + JalmeDex.Game_SaveLoad.rLocalAccountId); }
	}


    /// <summary>
    /// 获取已保存字符串(使用unity保存api时，仅用于查看，不会有RootKey，不要对这个串Load)
    /// </summary>
    public string getSaveString()
    {
        // In PlayerPrefs mode the string is only built and nothing is stored. In file mode the
        // directory is created if needed and the path is handed to JsonRW.account_save as save
        // does, but _evtSaveOnPause is not raised.
        if (_useUnitySave)
        {
            return JsonRW.account_saveStr(_data, true);
        }
        else
        {
            string dir = getSaveDir();
            if (!System.IO.Directory.Exists(dir))
                System.IO.Directory.CreateDirectory(dir);//创建目录
            string path = dir + "/" + rSaveKey;
            return JsonRW.account_save(_data, path, true);
        }
    }

    /// <summary>
    /// 保存(保存过程中如果没有这个帐号的数据，会创建空白数据)(比如设置发生变化后调用)
    /// </summary>
    public string save()
    {
        // Subscribers run before serialization, so any values they put into _data are included in
        // the string built below.
        _evtSaveOnPause?.Invoke();
        if (_useUnitySave)
        {
            string outStr = JsonRW.account_saveStr(_data, true);
            // When serialization yields nothing, PlayerPrefs is left untouched and the previously
            // stored save is kept.
            if (Ex.isNull(outStr))
                return outStr;
            PlayerPrefs.SetString(rSaveKey, outStr);
            PlayerPrefs.Save();
            return outStr;
        }
        else
        {
            string dir = getSaveDir();
            if (!System.IO.Directory.Exists(dir))
                System.IO.Directory.CreateDirectory(dir);//创建目录
            string path = dir + "/" + rSaveKey;
            return JsonRW.account_save(_data, path, true);
        }
    }

    public bool loadFromStr(string saveStr)
    {
        Dictionary<string, System.Object> revert = null;
        // A parse exception is logged and then handled like a null result: the table is reset to
        // empty and false is returned.
        try
        {
            revert = JsonRW.account_loadStr<Dictionary<string, System.Object>>(saveStr,true);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            revert = null;
        }
        if (revert == null)
        {
            _data = Ex.sync(new Hashtable(256));
            return false;
        }
        else
        {
            _data = Ex.sync(new Hashtable(revert));
            // Only the first level is converted to Hashtables; dictionaries nested deeper stay
            // Dictionary objects, which the sub-key accessors do not reach.
            foreach (KeyValuePair<string, System.Object> kvp in revert)
            {
                if (kvp.Value is Dictionary<string, System.Object>)
                    _data[kvp.Key] = Ex.sync(new Hashtable(kvp.Value as Dictionary<string, System.Object>));
            }
            return true;
        }
    }

    /// <summary>
    /// 进行加载(原数据被释放)
    /// </summary>
    public void load()
    {
        Ex.log("加载本地数据", Color.red, "");
        
        // Unlike loadFromStr, this method does not catch exceptions thrown while parsing, so they
        // reach the caller.
        if (_useUnitySave)
        {
            Dictionary<string, System.Object> revert =
                JsonRW.account_loadStr<Dictionary<string, System.Object>>(PlayerPrefs.GetString(rSaveKey, ""), true);
            if (revert == null)
            {
                _data = Ex.sync(new Hashtable(256));
            }
            else
            {
                _data = Ex.sync(new Hashtable(revert));
                foreach (KeyValuePair<string, System.Object> kvp in revert)
                {
                    if (kvp.Value is Dictionary<string, System.Object>)
                        _data[kvp.Key] = Ex.sync(new Hashtable(kvp.Value as Dictionary<string, System.Object>));
                }
            }
        }
        else
        {
            string path = getSaveDir() + "/" + rSaveKey;
            // A missing file is read as an empty string, and whenever the loader returns null the
            // table is reset to an empty one.
            Dictionary<string, System.Object> revert =
                JsonRW.account_loadStr<Dictionary<string, System.Object>>
                (System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : "", true);
            if (revert == null)
            {
                _data = Ex.sync(new Hashtable(256));
            }
            else
            {
                _data = Ex.sync(new Hashtable(revert));
                foreach(KeyValuePair<string,System.Object> kvp in revert)
                {
                    if(kvp.Value is Dictionary<string,System.Object>)
                        _data[kvp.Key] = Ex.sync(new Hashtable(kvp.Value as Dictionary<string,System.Object>));
                }
            }
        }
    }

	
	public string getLocalSaveStr()
	{
		// Reads PlayerPrefs even when _useUnitySave is false, so in file mode it returns only what
		// an earlier PlayerPrefs save left, or an empty string.
		return PlayerPrefs.GetString(rSaveKey,"");
	}
	
	/// <summary>
	/// Returns true only when the stored text parses to a non-null dictionary; the parsed result is
	/// thrown away and _data is not changed.
	/// </summary>
	public bool hasLocalSave()
	{
		if (_useUnitySave)
		{
			Dictionary<string,System.Object> revert = 
				JsonRW.account_loadStr<Dictionary<string,System.Object>>(PlayerPrefs.GetString(rSaveKey,""),true);
			return (revert != null);
		}
		else
		{
			string path = getSaveDir() + "/" + rSaveKey;
			Dictionary<string,System.Object> revert = 
				JsonRW.account_loadStr<Dictionary<string,System.Object>>(System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : "",true);
			return (revert != null);
		}
	}
	
	/// <summary>
	/// A missing or null value returns defVal, and a value already of type T is cast. A value with
	/// a primitive TypeCode is converted to the runtime type of defVal; other objects are cast
	/// directly. Any exception, including one from a null defVal, returns defVal. Example: a stored
	/// long 5 read with getData&lt;int&gt;(key, 0) gives 5, while a stored long 3000000000
	/// overflows int and gives 0.
	/// </summary>
	public T getData<T>(string key,T defVal)
	{
		System.Object tmp = _data[key];
		if(tmp == null)
			return defVal;
		else
		{
			if(tmp is T)
				return (T)tmp;
			else
			{
				try
				{
					TypeCode typeCode = System.Convert.GetTypeCode(tmp);
					if (typeCode == TypeCode.Empty || typeCode == TypeCode.Object)
					{
						return (T)tmp;
					}
					else
						return (T)System.Convert.ChangeType(tmp, defVal.GetType());
				}
				catch
				{
					return defVal;
				}
			}
		}
	}
	
	public bool hasData(string key)
	{
		return _data.ContainsKey(key);
	}
	
	public void setData(string key,System.Object val)
	{
		_data[key] = val;
	}
	
	/// <summary>
	/// Applies the same conversion rules to subKey inside the Hashtable stored at key, and returns
	/// defVal when the value at key is not a Hashtable.
	/// </summary>
	public T getData<T>(string key,string subKey,T defVal)
	{
		System.Object tmp = _data[key];
		if(tmp == null)
			return defVal;
		Hashtable subTable = tmp as Hashtable;
		if(subTable == null)
			return defVal;
		object sub = subTable[subKey];
		if(sub == null)
			return defVal;
		if (sub is T)
			return (T)sub;
		else
		{
			try
			{
				TypeCode typeCode = System.Convert.GetTypeCode(sub);
				if (typeCode == TypeCode.Empty || typeCode == TypeCode.Object)
				{
					return (T)sub;
				}
				else
					return (T)System.Convert.ChangeType(sub, defVal.GetType());
			}
			catch
			{
				return defVal;
			}
		}
	}
	
	public bool hasData(string key,string subKey)
	{
		System.Object subObj = _data[key];
		if(subObj == null)
			return false;
		Hashtable subTable = subObj as Hashtable;
		if(subTable == null)
			return false;
		return subTable.ContainsKey(subKey);
	}
	
	public void setData(string key,string subKey,System.Object val)
	{
		System.Object subObj = _data[key];
		// A missing value, or any non-Hashtable value, at key is replaced by a new sub-table, so
		// the old value at key is lost.
		if(subObj == null || (subObj is Hashtable) == false)
		{
			subObj = Ex.sync(new Hashtable(128));
			_data[key] = subObj;
		}
		(subObj as Hashtable)[subKey] = val;
	}
	
	/// <summary>
	/// 根据key删除一个数据，key为空时，删除所有数据
	/// </summary>
	/// <param name="key">Key.</param>
	public void delData(string key = "")
	{
		// An empty key clears the whole table, including every sub-table.
		if(key.Length == 0)
		{
			_data.Clear();
			return;
		}
		_data.Remove(key);
	}
	
	public void delData(string key,string subKey)
	{
		System.Object subObj = _data[key];
		if(subObj == null || (subObj is Hashtable) == false)
			return;
		(subObj as Hashtable).Remove(subKey);
	}

    /// <summary>
    /// 删除帐号全部本地数据
    /// </summary>
    public void ClearAccountAllData()
    {
        // Clears memory and, in PlayerPrefs mode, the stored key; in file mode the save file on
        // disk is left in place.
        _data.Clear();
        if (_useUnitySave)
        {
            PlayerPrefs.DeleteKey(rSaveKey);
        }
    }
	    
	/// <summary>
	/// The static counterparts below repeat the instance rules on a caller-supplied table, so other
	/// Hashtables can be read and written with the same conversions.
	/// </summary>
	public static T getData<T>(Hashtable _data,string key,T defVal)
	{
		System.Object tmp = _data[key];
		if(tmp == null)
			return defVal;
		else
		{
			if(tmp is T)
				return (T)tmp;
			else
			{
				try
				{
					TypeCode typeCode = System.Convert.GetTypeCode(tmp);
					if (typeCode == TypeCode.Empty || typeCode == TypeCode.Object)
					{
						return (T)tmp;
					}
					else
						return (T)System.Convert.ChangeType(tmp, defVal.GetType());
				}
				catch
				{
					return defVal;
				}
			}
		}
	}
	
	public static bool hasData(Hashtable _data,string key)
	{
		return _data.ContainsKey(key);
	}
	
	public static void setData(Hashtable _data,string key,System.Object val)
	{
		_data[key] = val;
	}
	
	public static T getData<T>(Hashtable _data,string key,string subKey,T defVal)
	{
		System.Object tmp = _data[key];
		if(tmp == null)
			return defVal;
		Hashtable subTable = tmp as Hashtable;
		if(subTable == null)
			return defVal;
		object sub = subTable[subKey];
		if(sub == null)
			return defVal;
		if (sub is T)
			return (T)sub;
		else
		{
			try
			{
				TypeCode typeCode = System.Convert.GetTypeCode(sub);
				if (typeCode == TypeCode.Empty || typeCode == TypeCode.Object)
				{
					return (T)sub;
				}
				else
					return (T)System.Convert.ChangeType(sub, defVal.GetType());
			}
			catch
			{
				return defVal;
			}
		}
	}
	
	public static bool hasData(Hashtable _data,string key,string subKey)
	{
		System.Object subObj = _data[key];
		if(subObj == null)
			return false;
		Hashtable subTable = subObj as Hashtable;
		if(subTable == null)
			return false;
		return subTable.ContainsKey(subKey);
	}
	
	public static void setData(Hashtable _data,string key,string subKey,System.Object val)
	{
		System.Object subObj = _data[key];
		if(subObj == null || (subObj is Hashtable) == false)
		{
			subObj = Ex.sync(new Hashtable(128));
			_data[key] = subObj;
		}
		(subObj as Hashtable)[subKey] = val;
	}
	
	/// <summary>
	/// 根据key删除一个数据，key为空时，删除所有数据
	/// </summary>
	public static void delData(Hashtable _data,string key = "")
	{
		if(key.Length == 0)
		{
			_data.Clear();
			return;
		}
		_data.Remove(key);
	}
	
	public static void delData(Hashtable _data,string key,string subKey)
	{
		System.Object subObj = _data[key];
		if(subObj == null || (subObj is Hashtable) == false)
			return;
		(subObj as Hashtable).Remove(subKey);
	}

}
}
