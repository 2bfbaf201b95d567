/*
 * Keeps season settings and Season 1 data on a singleton loaded by name through ResLoader. These
 * cover the lock flag, team version, rank colours and top-three icons, UI prefab references,
 * per-id challenge costs and the Season 1 item, formula and buff tables. Accessors return the
 * serialized arrays, list and entries directly, by index or by matching an ID, buff function name
 * or whole recipe. getChallengeCfg gives a fresh default for ids outside the array.
 * getExactFormula compares an entered recipe with stored formulas regardless of material order.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using CommonCode;
using JalmeDex;
using System.Collections.Generic;
using Ex = JalmeDex.Ex;

//赛季数据
public class Vals_Season : MonoBehaviour
{
    //取得实体
    private static Vals_Season _buf;
    public static Vals_Season Inst
    {
        get
        {
            if (_buf == null)
                _buf = ResLoader.Load<Vals_Season>("Vals_Season");
            return _buf;
        }
    }

    public static Hashtable RtRef = new Hashtable(32);

    [Header("———赛季———")]
    public bool _isSeasonLock = true;
    [Header("当前使用的队伍版本号，目前只用于s4")]
    public int _teamVersion = 401;
    public UnityEngine.Color[] _seasonRankColor;
    public UnityEngine.Sprite[] _seasonRankTop3Icon;

    public int _seasonID = 1;
    public int _seasonRankID = 1;
    public int _seasonRankTimeID = -1;

    public RefGameObject _seasonCGs;

    /// <summary>
    /// Defaults are _ratePower 1 and zero gold and gem cost, which is what out-of-range ids
    /// receive.
    /// </summary>
    [Serializable]
    public class challengeCfg
    {
        public ObscuredInt _ratePower = 1;
        public ObscuredInt _costGold = 0;
        public ObscuredInt _costGem = 0;
    }
    public ObscuredFloat _blessRate = 0.05f;

    [Header("赛季界面")]
    public RefGameObject _uiSeasonView = null;
    public RefGameObject _uiSeasonRank = null;

    [SerializeField]
    private challengeCfg[] _challengeCfgs;

    [Header("-无尽楼层事件配置-")]
    public Vals_EndlessEventModeSetting endlessModSet = new Vals_EndlessEventModeSetting();

    #region 赛季1
    [Header("———赛季1———")]
    public RefGameObject _uiSeason = null;
    public RefGameObject _uiMsgBox_S1UseItem = null;

    public RefGameObject[] _uiSeasonArray;
    public RefGameObject _uiUncleGift;

    public RefGameObject _dropS1Item;

    public challengeCfg getChallengeCfg(int id)
    {
        // Negative ids and ids at or past the array length each get a new default instance.
        // In-range ids get the shared serialized instance, so changing it affects later callers.
        if (id < 0)
        {
            return new challengeCfg();
        }
        if (id < _challengeCfgs.Length)
        {
            return _challengeCfgs[id];
        }
        return new challengeCfg();
    }

    //配置根目录
    private static string rCfgRootDir
    {
        get
        {
            // Maps the Assets path to a sibling cfg folder: /Proj/Assets becomes /Proj/cfg. Every
            // "/Assets" occurrence in the path is replaced.
            return Application.dataPath.Replace("/Assets", "/cfg");
        }
    }

    //赛季1数据
    [SerializeField]
    private Season1.S1Data _s1Data;
    [SerializeField]
    private Season1.ItemData[] _s1Item;
    [SerializeField]
    private Season1.FormulaData[] _s1Formula;
    [SerializeField]
    private List<Season1.ItemData> _s1BuffItems;

    public Season1.S1Data getS1Data()
    {
        return _s1Data;
    }

    public Season1.ItemData[] getAllS1ItemData()
    {
        return _s1Item;
    }

    public Season1.ItemData getS1ItemData(int nIndex)
    {
        // Direct indexing, so an index outside 0 to getMaxS1ItemCnt()-1 throws
        // IndexOutOfRangeException.
        return _s1Item[nIndex];
    }

    public Season1.ItemData getS1ItemData(string strID)
    {
        // Matches on ID by ordinal equality, while the buff lookup matches on Func.
        return Ex.find(_s1Item, (Season1.ItemData x) => x.ID.Equals(strID));
    }

    public Season1.ItemData getS1ItemDataInBuff(string agentiaBuffName)
    {
        return Ex.find(_s1Item, (Season1.ItemData x) => x.Func.Equals(agentiaBuffName));
    }

    public int getMaxS1ItemCnt()
    {
        return _s1Item.Length;
    }

    public Season1.FormulaData getExactFormula(Season1.FormulaData tempData)
    {
        return Ex.find(_s1Formula,
            (Season1.FormulaData x) => {
                // Pot IDs must match first, then materials are compared as a multiset. Entered
                // [a,a,b] against stored [a,b,b] removes a, then b, leaving [a], then fails on the
                // second b. Against [b,a,a], every material is removed and the check passes.
                if (tempData.PotID != x.PotID) {
                    return false;
                }

                if (tempData.Mats.Length != x.Mats.Length) {
                    return false;
                }
                List<string> tempMats = new List<string>();
                foreach (var mat in tempData.Mats) {
                    tempMats.Add(mat);
                }
                for (int i = 0; i < x.Mats.Length; i++) {
                    if (!tempMats.Contains(x.Mats[i])) {
                        return false;
                    }

                    tempMats.Remove(x.Mats[i]);
                }

                if (tempMats.Count > 0) {
                    return false;
                }

                // After the materials match, the special material, fire type and stir type must
                // each be equal as well.
                if (!x.SpecMat.Equals(tempData.SpecMat)) {
                    return false;
                }

                if (x.FireType != tempData.FireType) {
                    return false;
                }
                if (x.StirType != tempData.StirType) {
                    return false;
                }

                return true;
            }
        );
    }
    public Season1.FormulaData getExactFormula(string _strID)
    {
        return Ex.find(_s1Formula, (Season1.FormulaData x) =>
        {
            if (_strID == x.ID)
            {
                return true;
            }
            return false;
        });
    }
    public int getMaxS1FormulaCnt()
    {
        return _s1Formula.Length;
    }

    public List<Season1.ItemData> getAllS1BuffItems()
    {
        // Returns the serialized list itself, not a copy, so caller changes alter the stored list.
        return _s1BuffItems;
    }

    public Game_RoleBuff getS1Buff(int index)
    {
        // Resolves the buff prefab from the Func name of the buff item at that index; an
        // out-of-range index throws.
        return Game_RoleBuff.getPfb(_s1BuffItems[index].Func);
    }

    public Season1.ItemData getS1BuffItem(int index)
    {
        return _s1BuffItems[index];
    }

    public int getS1BuffItemsCount()
    {
        return _s1BuffItems.Count;
    }

    public RefGameObject _uiUncle;
    #endregion
}
