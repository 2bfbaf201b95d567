/*
 * Resolves analytics event keys to event id strings for the build version currently running. The
 * asset holds one key table per version. The first read of instance loads the asset and runs Init,
 * which fills a base table from the matching version and then rebuilds an override table from the
 * hot-fix text file. getEventId consults the override table before the base one, so calling
 * HotFixKeys again changes later lookups without reloading the asset.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/adjustKeys")]
public class ExFun_Adjust_Data : ScriptableObject
{
    static ExFun_Adjust_Data _instance;
    public static ExFun_Adjust_Data instance
    {
        get
        {
            // Loaded once per process. Init runs on the result right away, so the asset named
            // adjustKeys has to load for instance to work.
            if (_instance == null)
            {
                _instance = ResLoader.Load<ExFun_Adjust_Data>("adjustKeys");
                _instance.Init();
            }
            return _instance;
        }
    }

    private adjustEventKeyID[] keyIds
    {
        get
        {
            // The getter rescans allVersionCfgs on every read. It yields an empty array when the
            // list is absent or has no entry for the current version, and loadKeys then builds an
            // empty base table.
            if (allVersionCfgs == null)
            {
                return new adjustEventKeyID[0];
            }
            else
            {
                versionType version = Vals.Inst._versionType._curVersion;
                for (int i = 0; i < allVersionCfgs.Length; i++)
                {
                    var cfg = allVersionCfgs[i];
                    if (cfg._version == version)
                    {
                        return cfg._keyIds;
                    }
                }
                Ex.logError($"没有找到当前版本的adjust事件配置：{version}");
                return new adjustEventKeyID[0];
            }
        }
    }

    [SerializeField]
    adjustKeyCfg[] allVersionCfgs;

    Hashtable _adjustKeys;
    Hashtable _fixAdjustKeys;

    void Init()
    {
        loadKeys();
    }

    public string getEventId(adjustKey key)
    {
        string value = "";
        if (_fixAdjustKeys != null)
        {
            // An override entry wins even when the base table has the same key. A key missing from
            // both tables yields an empty string, never null.
            value = _fixAdjustKeys[key] as string;
            if (value != null)
            {
                return value;
            }
        }
        if (_adjustKeys == null)
            return "";
        value = _adjustKeys[key] as string;
        if (value == null)
            return "";
        return value;

    }

    public void loadKeys()
    {
        _adjustKeys = new Hashtable(20);
        for (int i = 0; i < keyIds.Length; i++)
        {
            adjustEventKeyID keyID = keyIds[i];
            adjustKey key = keyID._key;
            // Duplicate keys in the asset do not throw: a later entry replaces an earlier one.
            if (_adjustKeys.ContainsKey(key))
            {
                _adjustKeys[key] = keyID._id;
            }
            else
            {
                _adjustKeys.Add(key, keyID._id);
            }
        }
        HotFixKeys();
    }

    public void HotFixKeys()
    {
        // Cleared first, so a missing file, or a file without the current version, leaves no stale
        // overrides from an earlier call.
        _fixAdjustKeys = null;
        var assetsData = SingletonUnity<SG_HotFix>.Instance.SynRead("adjustKeys.txt");
        if(Ex.isNotNull(assetsData))
        {
            adjustKeyCfg[] ary_cfg = JsonRW.loadStr<adjustKeyCfg[]>(assetsData);

            for (int i = 0; i < ary_cfg.Length; i++)
            {
                var cfg = ary_cfg[i];
                if (cfg._version == Vals.Inst._versionType._curVersion)
                {
                    _fixAdjustKeys = new Hashtable(cfg._keyIds.Length);
                    for (int j = 0; j < cfg._keyIds.Length; j++)
                    {
                        var kId = cfg._keyIds[j];
                        // Hashtable.Add throws on a repeated key, so each key may appear only once
                        // per version in the hot-fix file.
                        _fixAdjustKeys.Add(kId._key, kId._id);
                    }

                    // Only the first entry for the current version is used; any later entries for
                    // the same version are skipped.
                    break;
                }
            }
        }
    }

    [System.Serializable]
    public class adjustKeyCfg
    {
        public versionType _version;
        public adjustEventKeyID[] _keyIds;
    }

}

[System.Serializable]
public class adjustEventKeyID
{
    public adjustKey _key;
    public string _id;

    public adjustEventKeyID clone()
    {
        adjustEventKeyID cfg = new adjustEventKeyID();
        cfg._key = _key;
        cfg._id = _id;
        return cfg;
    }
}
