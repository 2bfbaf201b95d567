/*
 * Decides whether the game talks to a test gateway and which gateway URLs it uses. A config
 * supplies the test URLs, the whitelists and the click count. It comes from the serialized asset
 * and is then overridden by a hot-fix text file. The test-mode choice itself persists in
 * PlayerPrefs. isTestUser matches the current login against the whitelists, OpenTestServer stores
 * the choice, and getNetGateUrls and getNetGateHotUrl read it back.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

public class NetGateWhiteList : MonoBehaviour
{
    static NetGateWhiteList _buf;
    
    /// <summary>
    /// Loaded lazily from resources on first access, and the hot-fix config is applied once at that
    /// point.
    /// </summary>
    public static NetGateWhiteList Inst {
        get
        {
            if (_buf == null)
            {
                _buf = ResLoader.Load<NetGateWhiteList>("NetGateWhiteList");
                _buf.HotFixUpdateCfg();
            }
            return _buf;
        }
    }


    [SerializeField] TestCfg _testCfg;
    const string isInTestMode = "isInTestMode";
    const string isTestDevice = "isTestDevice";

    public void HotFixUpdateCfg()
    {
        var cfgStr = SG_HotFix.Instance.SynRead("whiteListCfg.txt");
        if (cfgStr.isNotNull())
        {
            _testCfg = JsonRW.loadStr<TestCfg>(cfgStr);
        }
        // Accounts are lowercased because isTestUser lowercases the login account before matching,
        // which makes the comparison case-insensitive.
        for (int i = 0; i < _testCfg._whiteList_Accounts.Length; i++)
        {
            _testCfg._whiteList_Accounts[i] = _testCfg._whiteList_Accounts[i].ToLower();
        }
    }

    [System.Serializable]
    class TestCfg
    {
        public string _testNetGateUrl;
        public string _testNetGateHotUrl;
        public bool _testOpen = false;
        public string[] _whiteList_Users;
        public string[] _whiteList_Accounts;
        public int _clickCount = 5;        
    }

    public bool isTestUser()
    {
        if (!_testCfg._testOpen) return false;
        if (JalmeDex.Ex_DataNetOp._rIsEmailLogin || Vals.Inst._versionType._curVersion == versionType.ladnuo || Vals.Inst._versionType._curVersion == versionType.appStore)
        {
            // This inner check can pass only on the email-login path, because it excludes the
            // ladnuo and appStore versions that the outer condition also admits.
            if (Vals.Inst._versionType._curVersion != versionType.ladnuo && Vals.Inst._versionType._curVersion != versionType.appStore && JalmeDex.Ex_DataNetOp._rwSystemAccount != null && _testCfg._whiteList_Accounts.contains(JalmeDex.Ex_DataNetOp._rwSystemAccount[0].ToLower()))
            {
                return true;
            }
            var sn = JalmeDex.Ex_DataNetOp.getServerName();
            string t = "";
            // Subtracting 32 turns a lowercase ASCII first letter into uppercase. For example,
            // server name "abc" with role id 77 gives "Ac77".
            t = string.Format("{0}{1}{2}", (char)(sn[0]-32), sn[sn.Length-1], JalmeDex.Game_SaveLoad.rwRoleId_real);
            if (_testCfg._whiteList_Users.contains(t))
            {
                return true;
            }
        }
        return false;
    }
    
    public bool isInTestServer()
    {
        if(!_testCfg._testOpen)
            return false;
        // Both the config switch and the persisted flag must be on, so turning _testOpen off in
        // the hot-fix file disables test mode even while the flag is still stored.
        return PlayerPrefs.GetInt(isInTestMode, 0) == 1;
    }

    public bool rwIsTestDevice
    {
        get
        {
            return PlayerPrefs.GetInt(isTestDevice, 0) == 1; ;
        }
        set { PlayerPrefs.SetInt(isTestDevice, value ? 1 : 0); }
    }


    public void OpenTestServer(bool isOpen)
    {
        // Enabling succeeds only for whitelisted users. Any other call, including a refused
        // enable, clears the persisted flag.
        if (isOpen && isTestUser())
        {
            JalmeDex.Ex_DataNetOp.SendGameLog(DataNet.LogTag.Process, "测试模式", "激活测试模式："+ _testCfg._testNetGateUrl, DataNet.LogScene.testMod);
            setTestServer();
        }
        else
        {
            PlayerPrefs.SetInt(isInTestMode, 0);
        }
    }

    public void setTestServer()
    {
        PlayerPrefs.SetInt(isInTestMode, 1);
        rwIsTestDevice = true;
    }

    public List<string> getNetGateUrls()
    {
        if (isInTestServer())
        {
            if(_serverList != null && _serverList.Count > 0)
                return _serverList;
            // The configured list is cloned so that replacing its first entry with the test URL
            // leaves the shared config untouched. The clone is cached and returned on later calls.
            _serverList = DataNet.DataNetConfig.Instance.rServerZoneInfo.netGateUrls.deepClone();
            if (_serverList != null && _serverList.Count > 0 && _testCfg._testNetGateUrl.isNotNull())
            {
                _serverList[0] = _testCfg._testNetGateUrl;
                JalmeDex.Ex_DataNetOp.SendGameLog(DataNet.LogTag.Process, "测试模式", "获取测试服地址：" + _testCfg._testNetGateUrl, DataNet.LogScene.testMod);
                return _serverList;
            }
        }
        return DataNet.DataNetConfig.Instance.rServerZoneInfo.netGateUrls;
    }

    List<string> _serverList;

    public string getNetGateHotUrl()
    {
        if (isInTestServer())
        {
            return _testCfg._testNetGateHotUrl;
        }
        return "";
    }

    public int rClickCount { get { return _testCfg._clickCount; } }
}
