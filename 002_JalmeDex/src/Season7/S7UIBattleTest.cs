/*
 * Launches a test battle in the Season 7 level against arena opponents. EnterBattle restarts the
 * LoadAndEnter coroutine. When config lists opponent user ids, that coroutine loads each uncached
 * one from the server, one at a time, and then hands the list to DoEnter. When no ids are
 * configured, DoEnter picks up to three random opponents from the saved arena map. It pairs each
 * opponent with the configured test AI type, switches level with a parameter table, and resets
 * time scale, audio and cameras.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using JalmeDex;
using UnityEngine;

namespace Season7 {
    public class S7UIBattleTest : MonoBehaviour
    {
        

        /// <summary>
        /// Cache of loaded opponents by user id. It survives across EnterBattle calls, so once an
        /// id has loaded successfully it is not fetched again for this component.
        /// </summary>
        private Dictionary<int, ArenaRoleInfo> _roleDatas=new Dictionary<int, ArenaRoleInfo>();

        private void Start()
        {
            // The object starts hidden. It must be active again before EnterBattle is called,
            // because Unity cannot start a coroutine on an inactive object.
            gameObject.SetActive(false);
        }

        void Update()
        {
            
        }

        public void EnterBattle()
        {
            // Stopping first prevents two overlapping loads from both switching the level.
            StopAllCoroutines();
            StartCoroutine(LoadAndEnter());
        }

        /// <summary>
        /// Turns the callback-based request into a coroutine step: the loop yields one frame at a
        /// time until the callback clears wait. Only result 0 adds a cache entry, so after a
        /// failure the id is still absent and LoadAndEnter treats it as missing.
        /// </summary>
        private IEnumerator LoadUser(int userId)
        {
            bool wait = true;
            DataNet.ArenaNetDao.GetDataByUserId(userId, delegate(int result, DataNet.ArenaEntity resData)
            {
                if (result == 0)
                {
                    ArenaRoleInfo spRoleInfo = new ArenaRoleInfo();
                    spRoleInfo._id = resData.id;
                    spRoleInfo._userId = resData.userId;
                    // The user id doubles as the display name.
                    spRoleInfo._roleName = resData.userId+"";
                    spRoleInfo._arenaLv = resData.lv;
                    spRoleInfo._arenaScore = resData.score;
                    spRoleInfo._arenaTag = resData.tag;
                    spRoleInfo._roleLv = resData.roleLv;
                    // The stored data is decompressed when it is GZIP data, and passed through
                    // CheckArenaData either way.
                    spRoleInfo._roleData= (JalmeDex.Check.CheckArenaData(SG_GZIP.isGZIPData(resData.data) ? SG_GZIP.Decompress(resData.data) : resData.data));
                    _roleDatas[userId] = spRoleInfo;
                    print(spRoleInfo._roleData);
                    print(userId+"加载成功!");

                }
                else
                {
                    print(userId + "加载失败!");
                }
                wait = false;
            });
            while (wait)
            {
                yield return null;
            }
        }
        
        private IEnumerator LoadAndEnter()
        {
            yield return null;
            List<ArenaRoleInfo> spRoleList = new List<ArenaRoleInfo>();
            if (SingletonConfig<S7Config>.instance.vsUserIds.Count > 0)
            {
                // The screen stays locked during loading and is unlocked on both the normal path
                // and the missing-data exit.
                Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
                for (int i = 0; i < SingletonConfig<S7Config>.instance.vsUserIds.Count; i++)
                {
                    int userId = SingletonConfig<S7Config>.instance.vsUserIds[i];
                    if (!_roleDatas.ContainsKey(userId))
                    {
                        yield return LoadUser(userId);
                    }

                    // Checked again after loading because a failed load leaves no entry. A single
                    // missing opponent aborts the whole entry with a tip.
                    if (_roleDatas.ContainsKey(userId))
                    {
                        spRoleList.Add(_roleDatas[userId]);
                    }
                    else
                    {
                        JalmeDex.Ex.showTip(userId + "未找到数据");
                        Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                        yield break;
                    }
                }
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
            }
            // When no ids are configured, this runs with an empty list, which makes DoEnter pick
            // random opponents.
            DoEnter(spRoleList);
        }

        private void DoEnter(List<ArenaRoleInfo> spRoleList)
        {
            //获取矿点数据
            var spMapInfo = JsonRW.loadStr<ArenaMapSave>(Game_SaveLoad.rwArenaMapData);
            //随机几个玩家数据作为对手数据
            //如果是指定玩家
            List<ArenaRoleInfo> vsRoles = new List<ArenaRoleInfo>();
            if (spRoleList != null && spRoleList.Count > 0)
            {
                vsRoles.AddRange(spRoleList);
            }
            else
            {
                // The candidates are the role infos of every saved map node; some may be null or
                // lack role data.
                List<ArenaRoleInfo> spRoleInfoList = new List<ArenaRoleInfo>();
                foreach (var nodeSaveStr in spMapInfo._saveNodesStr)
                {
                    var spNodeInfo = JsonRW.loadStr<Ui_Arena_MapNodeSave>(nodeSaveStr);
                    spRoleInfoList.Add(spNodeInfo._roleInfo);
                }

                // Picks up to three opponents. Each pass draws random candidates, removing each
                // draw so none repeats, until it finds one with role data or the pool runs out.
                // With five nodes, two of which lack data, the result is the three usable ones in
                // random order.
                for (int j = 0; j < 3; j++)
                {
                    if (spRoleInfoList.Count == 0)
                    {
                        break;
                    }
                    do
                    {
                        int count = UnityEngine.Random.Range(0, spRoleInfoList.Count);
                        var poRoleInfo = spRoleInfoList[count];
                        spRoleInfoList.RemoveAt(count);
                        if (poRoleInfo != null && !string.IsNullOrEmpty(poRoleInfo._roleData))
                        {
                            vsRoles.Add(poRoleInfo);
                            break;
                        }
                    } while (spRoleInfoList.Count > 0);
                }
            }

            // One AI type per opponent, all set to the configured test type, so both lists have
            // the same length.
            List<SimulateAIType> spAITypes = new List<SimulateAIType>();
            for (int i = 0; i < vsRoles.Count; i++)
            {
                spAITypes.Add(SingletonConfig<S7Config>.instance.testAIType);
            }


            Hashtable vpEnterInfo = new Hashtable(32);
            vpEnterInfo["vsRoles"] = vsRoles;
            vpEnterInfo["vsSpaceCount"] = 0;
            vpEnterInfo["aiTypes"] = spAITypes;
            vpEnterInfo["isTest"] = true;
            vpEnterInfo["isTrain"] = true;
            vpEnterInfo["pointIndex"] = 0;
            vpEnterInfo["affixIndex"] = SingletonConfig<S7Config>.instance.testAffixIndex;
            Data_Level spInfo = new Data_Level();
            if (Game_Level.rwInst.rGuideMan)
            {
                Game_Level.rwInst.rGuideMan.del();
            }
            Game_Level.changeToLevel(spInfo, true, eGame_Level_Change.blackScreenArena, "Game_Level_S7", vpEnterInfo);
            Glb<Ui_Arena>.Inst.gameObject.to(false);
            // After the switch, time scale, tween time scale and music volume are reset to normal
            // and the loot time cost flag is cleared, so a paused or muted state from the previous
            // screen does not carry over.
            Time.timeScale = 1f;
            DOTween.timeScale = 1f;
            JalmeDex.Ex.fmod_volume("bgm", 1f);
            Game_GlbRtData._gStopLootTimeCost = false;
            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.to(false);
            }
            Game_CamMgr spCam = Glb<Game_CamMgr>.Inst;
            if (spCam != null)
            {
                spCam.setCull(false);
                spCam.enabled = true;
            }
            Ui_GameMode.onDestroy();
        }
        
        
        
    }
}
