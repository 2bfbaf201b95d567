/*
 * Runs a coroutine that works out the player's total rank and season rank for each configured past
 * season, then shows a reward window for each rank that qualifies. Each rank comes from one of
 * three places: local save data, a server call whose callback writes into a per-season array slot
 * that the coroutine polls every frame, or inspector test data. All total-rank rewards are shown
 * before any season-rank reward. Each window must close before the next one opens, and the window
 * is destroyed at the end. Configuration is read through the lazily loaded Inst prefab.
 */
using System;
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using JalmeDex;
using DataNet;
using CommonCode;

/// <summary>
/// 赛季上一赛季奖励配置
/// </summary> 
public class Vals_SeasonAward : MonoBehaviour
{
    //外部请求实例,试炼界面调用
    public IEnumerator CheckShowUI()
    {
        //未赋值注入测试数据
        if (_isTestMode)
        {
            // In test mode, the saved season rank of every test season is first reset to -2, so
            // the lookups below treat it as not loaded and take the test values instead of cached
            // ones.
            for (int i = 0; i < _testData.Length; i++)
            {
                if (Game_SaveLoad.GetSeasonNewPlayRank(_testData[i].seasonID) > -2)
                {
                    Game_SaveLoad.SetSeasonNewPlayRank(_testData[i].seasonID, -2);
                }
            }
        }

        // These arrays have one slot per config entry, in the same order as Inst.GetIndexData. The
        // value -2 marks a rank that isn't known yet, and the wait loops below poll for it; later,
        // only values above 0 open a reward window.
        int[] seasonAllRankList = new int[Inst.GetDataLeng()];
        int[] seasonNewRank = new int[Inst.GetDataLeng()];
        bool[] isShowSeasonRank = new bool[Inst.GetDataLeng()];
        bool[] isShowAllRank = new bool[Inst.GetDataLeng()];
        for (int i = 0; i < Inst.GetDataLeng(); i++)
        {
            seasonAwardData curCfg = Inst.GetIndexData(i);
            //重置排名
            seasonAllRankList[i] = Game_SaveLoad.NEWPLAY_RANK_ORI;//-2
            seasonNewRank[i] = Game_SaveLoad.NEWPLAY_RANK_ORI;   //-2
            isShowSeasonRank[i] = true;
            isShowAllRank[i] = true;
            // Example: with a current _seasonRankID of 305 and a config season of 302, 305 > 302
            // passes, and then 302 / 100 = 3 must be at least rwCreateRoleSeasonNumber. A season
            // that fails either test keeps -2 in both arrays and shows nothing.
            if (Vals_Season.Inst._seasonRankID > curCfg._seasonID && curCfg._seasonID / 100 >= Game_SaveLoad.rwCreateRoleSeasonNumber)//提示的赛季必须是已经开始过的赛季
            {
                //向服务器拉取排名数据
                //先找一下本地有没有数据
                int query = Game_SaveLoad.GetSeasonNewPlayRank(curCfg._seasonID);
                //本地没有这个数据
                //接口返回-2时代表没加载到玩家赛季数据。不代表玩家赛季没有排行
                if (query == -2 && curCfg._isNewRank)
                {
                    if (_isTestMode)
                    {
                        Ui_SeasonAwardTestModeData testData = _testData.find(val => val.seasonID == curCfg._seasonID);
                        if (testData == null)
                        {
                            // When no test entry matches this season, the rest of the iteration is
                            // skipped, including the total-rank lookup, so both slots stay at -2.
                            continue;
                        }
                        if (testData.seasonNewRank > 0)
                        {
                            seasonNewRank[i] = testData.seasonNewRank;
                        }
                    }
                    else
                    {
                        // The callback writes into slot i. This gives the right slot because the
                        // loop below holds the coroutine until the callback fires, so i can't
                        // advance in the meantime.
                        GlobalRankDao.GetMySeasonRank(Game_SaveLoad.rwNetSaveSlot, curCfg._seasonID, curCfg._seasonRankTimeId, (result, msg) =>
                        {
                            if (result == 0)
                            {
                                seasonNewRank[i] = msg;
                            }
                            else
                            if (result == 2) //后端报错，这轮赛季没有数据，但是有结算过，设置为-3
                            {
                                // Result 2 maps to NEWPLAY_RANK_RESULT, and any other non-zero
                                // result maps to NEWPLAY_RANK_FAIL. Any value the callback stores
                                // other than -2 ends the wait below.
                                seasonNewRank[i] = Game_SaveLoad.NEWPLAY_RANK_RESULT;
                            }
                            else  //-1
                            {
                                seasonNewRank[i] = Game_SaveLoad.NEWPLAY_RANK_FAIL;
                            }

                        });

                        // Yields one frame at a time until the callback overwrites the -2 marker.
                        while (seasonNewRank[i] == Game_SaveLoad.NEWPLAY_RANK_ORI)//等待返回
                        {
                            yield return null;
                        }
                    }
                }
                else
                {
                    //不是新手榜的用本地数据，实际数据为-2，这里设置成-1
                    if (!curCfg._isNewRank)
                    {
                        // Saves the not-needed marker for seasons that have no season board, so
                        // later queries stop returning -2 for them.
                        Game_SaveLoad.SetSeasonNewPlayRank(curCfg._seasonID, Game_SaveLoad.NEWPLAY_RANK_NOT_NEED_CHECK);
                    }

                    // This branch is reached either when the season board is off or when a value
                    // is already saved. In both cases the saved value goes unused: the slot gets
                    // the not-needed marker and the season rank is hidden.
                    seasonNewRank[i] = Game_SaveLoad.NEWPLAY_RANK_NOT_NEED_CHECK;//玩家赛季没有排行
                    isShowSeasonRank[i] = false;
                }
                //先找一下本地有没有数据
                query = Game_SaveLoad.GetSeasonAllRank(curCfg._seasonID);
                //本地没有这个数据
                //接口返回-2时代表没加载到玩家赛季数据。不代表玩家赛季没有排行
                if (query == -2 && curCfg._isAllRank)
                {
                    if (_isTestMode)
                    {
                        // Unlike the season-board branch above, a missing test entry here just
                        // leaves the slot at -2 and moves on.
                        Ui_SeasonAwardTestModeData testData = _testData.find(val => val.seasonID == curCfg._seasonID);
                        if (testData != null && testData.seasonRank > 0)
                        {
                            seasonAllRankList[i] = testData.seasonRank;
                        }
                    }
                    else
                    {
                        SeasonNetDao.GetMyRankInTotal(Game_SaveLoad.rwNetSaveSlot, curCfg._seasonID, (result, msg) =>
                        {
                            if (result == 0)
                            {
                                seasonAllRankList[i] = msg;
                            }
                            else
                            if (result == 2)  //后端报错，这轮赛季没有数据，但是有结算过，设置为-3
                            {
                                seasonAllRankList[i] = -3;
                            }
                            else  //-1
                            {
                                seasonAllRankList[i] = Game_SaveLoad.ALLRANK_FAIL;
                            }

                        });
                        
                        // Holds this coroutine frame by frame until the total-rank callback
                        // overwrites -2.
                        while (seasonAllRankList[i] == -2)//等待返回
                        {
                            yield return null;
                        }
                    }

                }
                else
                {
                    //不是总排行的用本地数据，实际数据为-2，这里设置成-1
                    if (!curCfg._isAllRank)
                    {
                        Game_SaveLoad.SetSeasonAllRank(curCfg._seasonID, Game_SaveLoad.NEWPLAY_RANK_NOT_NEED_CHECK);
                    }
                    // This is the same not-needed marker used for the season board, and it is
                    // non-positive, so no total-rank window opens for this season.
                    seasonAllRankList[i] = Game_SaveLoad.NEWPLAY_RANK_NOT_NEED_CHECK;
                    isShowAllRank[i] = false;
                }

            }
        }

        //两个全局排名优先显示
        for (int i = 0; i < seasonAllRankList.Length; i++)
        {
            // Only positive ranks qualify, so every non-positive marker set above is skipped.
            if (seasonAllRankList[i] > 0)
            {
                seasonAwardData data = Inst.GetIndexData(i);
                for (int j = 0; j < data._allRank.Length; j++)
                {
                    // Thresholds are checked in array order, and the first one the rank fits under
                    // wins; break then stops any further window for this season. Example: with
                    // _allRank {1, 10, 100}, rank 7 fails 1, matches 10 and shows one window,
                    // while rank 150 matches nothing and shows nothing.
                    if (seasonAllRankList[i] <= data._allRank[j] && seasonAllRankList[i] > 0)
                    {
                        if (Glb<Ui_SeasonAward>.hasInst)
                        {
                            Glb<Ui_SeasonAward>.Inst.Show(seasonAllRankList[i], -1, data, true);
                        }
                        else
                        {
                            // When no window exists yet, the loaded prefab is instantiated through
                            // Glb.glbInst and Show is called on its Ui_SeasonAward component.
                            Glb.glbInst(Vals.Inst._ui_refs._uiSeasonAward.loaded).GetComponent<Ui_SeasonAward>().Show(seasonAllRankList[i], -1, data, true);
                        }

                        // Waits for the window to close, so rewards appear one at a time, in
                        // config order.
                        while (Glb<Ui_SeasonAward>.Inst._isShowed)
                        {
                            yield return null;
                        }
                        break;
                    }
                }
            }
        }

        // Season-board rewards run only after every total-rank reward. They use the _seasonRank
        // thresholds the same way, pass the rank as Show's second argument and set the last flag
        // to false.
        for (int i = 0; i < seasonNewRank.Length; i++)
        {
            if (seasonNewRank[i] > 0)
            {
                seasonAwardData data = Inst.GetIndexData(i);
                for (int j = 0; j < data._seasonRank.Length; j++)
                {
                    if (seasonNewRank[i] <= data._seasonRank[j] && seasonNewRank[i] > 0)
                    {
                        if (Glb<Ui_SeasonAward>.hasInst)
                        {
                            Glb<Ui_SeasonAward>.Inst.Show(-1, seasonNewRank[i], data, false);
                        }
                        else
                        {
                            Glb.glbInst(Vals.Inst._ui_refs._uiSeasonAward.loaded).GetComponent<Ui_SeasonAward>().Show(-1, seasonNewRank[i], data, false);
                        }

                        while (Glb<Ui_SeasonAward>.Inst._isShowed)
                        {
                            yield return null;
                        }
                        break;
                    }
                }
            }
        }

        //ui补刀
        if (Glb<Ui_SeasonAward>.hasInst)
        {
            // Destroys the shared window after the last reward, so a later call instantiates a new
            // one.
            Glb<Ui_SeasonAward>.Inst.ui_destroy();
        }
    }

    /// <summary>
    /// Inspector-side shape that also carries medal asset paths as strings; the seasonAwardData
    /// constructor copies none of those paths.
    /// </summary>
    [Serializable]
    public class seasonAwardDataCfg
    {
        public int _seasonID = 1;//赛季ID
        public int _seasonNum = 1;//赛季几
        public int _seasonRankTimeId = 1;//服务器赛季Id

        public bool _isAllRank = true;//是否显示总排行
        public bool _isNewRank = true;//是否显示赛季榜

        public string[] _allRankMedalPath;//总排行奖牌
        public string[] _seasonRankMedalPath;//赛季排行奖牌
        public int[] _allRank;          //总排行名次
        public int[] _seasonRank;          //赛季排行名次
        public string[] _seasonRankItem;            //赛季排名词条描述       
    }
    [Serializable]
    public class seasonAwardData
    {
        public int _seasonID = 1;//赛季ID
        public int _seasonNum = 1;//赛季几
        public int _seasonRankTimeId = 1;//服务器赛季Id

        public bool _isAllRank = true;//是否显示总排行
        public bool _isNewRank = true;//是否显示赛季榜
        public int[] _allRank;          //总排行名次
        public int[] _seasonRank;          //赛季排行名次
        public Sprite[] _allRankMedalSP;//总排行奖牌
        public Sprite[] _seasonRankMedalSP;//赛季排行奖牌
        public string[] _seasonRankItem;            //赛季排名词条描述

        /// <summary>
        /// Copies the scalars and assigns the rank and text arrays by reference, so those arrays
        /// stay shared with cfg. The two sprite arrays are not set here.
        /// </summary>
        public seasonAwardData(seasonAwardDataCfg cfg)
        {
            _seasonID = cfg._seasonID;
            _seasonNum = cfg._seasonNum;
            _seasonRankTimeId = cfg._seasonRankTimeId;
            _allRank = cfg._allRank;
            _seasonRank = cfg._seasonRank;
            _isAllRank = cfg._isAllRank;
            _isNewRank = cfg._isNewRank;
            _seasonRankItem = cfg._seasonRankItem;
        }
    }
    /// <summary>
    /// Read by GetData, GetDataLeng and GetIndexData; its order decides the order of reward
    /// windows.
    /// </summary>
    [SerializeField] seasonAwardData[] _data;


    [Header("——测试模式数据——")]
    [SerializeField] bool _isTestMode;
    /// <summary>
    /// CheckShowUI looks entries up here by seasonID. A test rank of 0 or below leaves the slot
    /// unset, so no window opens.
    /// </summary>
    [SerializeField] Ui_SeasonAwardTestModeData[] _testData;

    public static Vals_SeasonAward Inst
    {
        get
        {
            // Loaded once from the resource named Vals_SeasonAward and cached in the static _buf
            // for every later access.
            if (_buf == null)
            {
                _buf = ResLoader.Load<Vals_SeasonAward>("Vals_SeasonAward");
            }
            return _buf;
        }
    }
    [Header("——————————")]
    static Vals_SeasonAward _buf;

    public seasonAwardData GetData(int season)
    {
        // Returns the first entry whose _seasonID matches; CheckShowUI doesn't use this and walks
        // the list by index instead.
        return _data.find(val => val._seasonID == season);
    }

    public int GetDataLeng()
    {
        return _data.Length;
    }
    public seasonAwardData GetIndexData(int index)
    {
        // An index at or past the end gives null; a negative index has no guard and throws on the
        // array access.
        if(_data.Length <= index)
        {
            return null;
        }
        return _data[index];
    }

  
}
