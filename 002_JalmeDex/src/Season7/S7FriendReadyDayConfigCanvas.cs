/*
 * Shows one friend stronghold's defense slots and lets the player page between strongholds, place
 * or remove themselves, change the defense affix, open the full lineup editor, share the point to
 * chat, or start a training battle against it. Show saves the current fog animation and stores the
 * callbacks, DoShow sets the header and buttons, and Refresh rebuilds the slot items from S7Data.
 * Each server write goes through GangNetDao; on success it patches local S7Data and reloads the
 * point data, and on failure it shows a tip and rolls back local state. Member BD entities that
 * are not cached are fetched asynchronously and set _needRefresh, which Update consumes to rebuild
 * once on the main loop.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

namespace Season7
{
    /// <summary>
    /// s7好友据点配置页面
    /// </summary>
    [Season2.Path("Canvas_S7/S7FriendReadyDayConfigCanvas", true, true)]
    public class S7FriendReadyDayConfigCanvas : AS7ComCanvas<S7FriendReadyDayConfigCanvas>
    {
        /// <summary>
        /// Opened by the change-config button to replace this point's whole lineup; its
        /// onChangeEvent refreshes this canvas.
        /// </summary>
        public S7MasterBDSetPanel masterBDSetPanel;

        public S7MemberInfoPanel infoPanel;

        /// <summary>
        /// Template item hidden in Start; Refresh clones it under the same parent, once per slot.
        /// </summary>
        public S7BPMemberConfigItem memberPre;

        public GameObject changeConfigBtt;

        public GameObject trainBtt;

        public GameObject fullMask;

        public GameObject halfMask;

        public S7ChangeBPBtt preBtt;

        public S7ChangeBPBtt nextBtt;

        public Text nameTxt;

        public Transform guidePoint;

        public S7DADropList daDropList;

        /// <summary>
        /// Zero-based stronghold index; every server call receives it plus one.
        /// </summary>
        private int _pointIndex;

        /// <summary>
        /// Item clicked last; Refresh clears it because it destroys every item.
        /// </summary>
        private S7BPMemberConfigItem _nowSelectItem;

        private List<S7BPMemberConfigItem> _nowMembers = new List<S7BPMemberConfigItem>();

        /// <summary>
        /// Set from asynchronous load callbacks so the rebuild happens in Update rather than inside
        /// the callback.
        /// </summary>
        private bool _needRefresh;

        /// <summary>
        /// When set, Hide invokes it instead of replaying the saved fog animation.
        /// </summary>
        private System.Action _onHide;

        private System.Action<int> _onChangePoint;

        private System.Action _onSetChange;

        /// <summary>
        /// JSON text of the point's extra data, which carries the affix index.
        /// </summary>
        private string _otherData;

        private bool _showFullMask;
        /// <summary>
        /// Affix index shown in the drop list; -1 when the point has no extra data or it fails to
        /// parse.
        /// </summary>
        public int buffIndex = -1;
        protected override void Start()
        {
            base.Start();
            // Wired before any info panel save can happen, so the selected slot is redrawn after a
            // save.
            infoPanel.onSaveEvent = OnSaveInfo;
            memberPre.gameObject.SetActive(false);
        }

        /// <summary>
        /// Rereads the selected slot's BD entity and member so the name and AI type label match
        /// what was just saved; does nothing if nothing is selected or either lookup returns null.
        /// </summary>
        void OnSaveInfo()
        {
            if (_nowSelectItem != null)
            {
                int bdId = _nowSelectItem.gangMemberBDId;
                var bdEntity = S7Data.Data.GetUserBDById(bdId);
                if (bdEntity != null)
                {
                    var member = S7Data.Data.GetFriendMemberInfoByUserGId(bdEntity.globlId);
                    if (member != null)
                    {
                        SimulateAIType simulateAIType = (SimulateAIType)bdEntity.type;
                        _nowSelectItem.Show(member.gameUserName, simulateAIType.Local());
                        _nowSelectItem.Select(true);
                    }
                }
            }
        }

        /// <summary>
        /// Performs at most one rebuild per frame, however many loads finished since the last
        /// frame.
        /// </summary>
        void Update()
        {
            if (_needRefresh)
            {
                _needRefresh = false;
                Refresh();
            }
        }

        void ShowMemberInfo(string userGId)
        {
            infoPanel.Show(userGId,true);
        }

        public void UI_PreBttClick()
        {
            // Stops at index 0; the listener is told the new index before the page is redrawn.
            if (_pointIndex > 0)
            {
                _pointIndex--;
                _onChangePoint?.Invoke(_pointIndex);
                DoShow(_pointIndex);
            }
        }

        public void UI_NextBttClick()
        {
            // The last valid index is strongholdNum - 1, so with 3 strongholds paging stops at
            // index 2.
            if (_pointIndex < S7Data.Data.friendBPData.strongholdNum - 1)
            {
                _pointIndex++;
                _onChangePoint?.Invoke(_pointIndex);
                DoShow(_pointIndex);
            }
        }

        void RefreshChangeBPBtts()
        {
            preBtt.Show(_pointIndex > 0);
            // Both buttons reflect the same bounds the click handlers check.
            nextBtt.Show(_pointIndex < S7Data.Data.friendBPData.strongholdNum-1);
        }

        /// <summary>
        /// Animation state captured in Show and replayed by Hide when no onHide callback is given.
        /// </summary>
        string _oldAniStateName = null;

        /// <summary>
        /// The fog animation has to be read before PlayAni switches it, otherwise Hide would
        /// restore the wrong state.
        /// </summary>
        public void Show(int pointIndex,System.Action onHide, System.Action<int> onChangePoint = null, System.Action onSetChange = null,bool showFullMask = false)
        {
            //显示雷达
            _oldAniStateName = S7FogAndLight.instance.nowAniStateName;
            S7FogAndLight.instance.PlayAni("friend_spot");

            _showFullMask = showFullMask;
            fullMask.SetActive(showFullMask);
            halfMask.SetActive(!showFullMask);
            _onChangePoint = onChangePoint;
            _onHide = onHide;
            _onSetChange = onSetChange;
            base.Show();
            // Runs after base.Show so the first point is drawn on an already shown canvas.
            DoShow(pointIndex);
        }

        void DoShow(int pointIndex)
        {
            // Hides both subpanels so a panel opened for the previous point does not stay visible
            // on the new one.
            this.infoPanel.gameObject.SetActive(false);
            this.masterBDSetPanel.gameObject.SetActive(false);
            _pointIndex = pointIndex;
            RefreshChangeBPBtts();
            // Header is the localized label followed by the one-based number, e.g. index 0 gives
            // the label plus "1".
            string txtTmp = "s7_battlePoint".local();
            txtTmp += (pointIndex + 1).ToString();
            nameTxt.text = txtTmp;
            // Only an assistant or master, and only outside the battle day, gets the button that
            // opens the lineup editor.
            if (S7Data.Data.IsAssistantOrMaster() && !S7Data.Data.IsBattleDay())
            {
                //改变据点配置
                this.changeConfigBtt.SetActive(true);
            }
            else
            {
                this.changeConfigBtt.SetActive(false);
            }
           
            Refresh();
        }

        /// <summary>
        /// Destroys every slot item and rebuilds: first one empty item per limitNum, then the
        /// occupied positions are filled from defenseData.
        /// </summary>
        void Refresh()
        {
            _needRefresh = false;
            _nowSelectItem = null;
            //清空
            foreach(var item in this._nowMembers)
            {
                Destroy(item.gameObject);
            }
            this._nowMembers.Clear();

            //当前
            GangStrongholdData heroData = S7Data.Data.GetFriendBPData(_pointIndex);
            for (int i = 0; i < heroData.limitNum; ++i)
            {
                //新建
                S7BPMemberConfigItem newItem = GameObject.Instantiate<S7BPMemberConfigItem>(this.memberPre, this.memberPre.transform.parent);
                newItem.gameObject.SetActive(true);
                newItem.index = i;
                newItem.isNone = true;
                newItem.ShowAsNone();
                newItem.onClickEvent = OnClickItem;
                newItem.onDelBttClickEvent = OnDelBttClickItem;
                this._nowMembers.Add(newItem);
            }

            foreach (var heroHostData in heroData.defenseData)
            {
                // Position indexes the slot list directly, so it has to lie in 0 to limitNum - 1.
                S7BPMemberConfigItem item = this._nowMembers[heroHostData.position];
                
                GangFightBDEntity heroEntityBD =  S7Data.Data.GetUserBDById(heroHostData.gangMemberBDId);
                if (heroEntityBD != null)
                {
                    GangMemberEntity heroEntity = S7Data.Data.GetFriendMemberInfoByUserGId(heroEntityBD.globlId);
                    // A banned member or a missing member record leaves the slot shown as empty.
                    if (heroEntity != null && !heroEntity.isBan)
                    {
                        item.userGId = heroEntityBD.globlId;
                        item.isNone = false;
                        SimulateAIType simulateAIType = (SimulateAIType)heroEntityBD.type;
                        
                        item.isFriend = true;
                        item.gangMemberBDId = heroHostData.gangMemberBDId;

                        item.Show(heroEntity.gameUserName, simulateAIType.Local());
                    }
                    
                }
                else
                {
                
                    // BD not cached yet: the slot stays empty until the load sets _needRefresh and
                    // the next frame rebuilds.
                    LoadMemberDB(heroHostData.gangMemberBDId);
                }
            }

            //显示词缀
            var strongHoldData = S7Data.Data.GetFriendBPData(_pointIndex);
            _otherData = strongHoldData.otherData;
            buffIndex = -1;
            // Parse errors are swallowed and buffIndex keeps -1.
            if (!string.IsNullOrEmpty(_otherData))
            {
                try
                {
                    var otherData = JsonUtility.FromJson<S7DefenseOtherData>(_otherData);
                    buffIndex = otherData.buffIndex;
                }
                catch (System.Exception)
                {
                }
            }
            // The drop list is read-only on the battle day or for anyone who is neither assistant
            // nor master.
            if (S7Data.Data.IsBattleDay() || !S7Data.Data.IsAssistantOrMaster())
            {
                daDropList.canChangeValue = false;
            }
            else
            {
                daDropList.canChangeValue = true;
            }

            daDropList.Show(buffIndex);
            daDropList.onChangeValueEvent =  OnDeffenseAffixChange;
        }

        //防守词缀改变
        void OnDeffenseAffixChange(int newBuffIndex)
        {
            // Choosing the current value sends no request.
            if (this.buffIndex == newBuffIndex)
            {
                return;
            }
            // The point index and old value are captured because the reply can arrive after the
            // player has paged to another point.
            int nowPointIndex = this._pointIndex;
            int oldBuffIndex = this.buffIndex;
            // Updated before the request; the failure branch restores oldBuffIndex and redraws the
            // drop list.
            this.buffIndex = newBuffIndex;
            int gangFriendBD = S7Data.Data.friendBPData.id;
            int pointIndex = nowPointIndex + 1;
            S7DefenseOtherData otherDataDef = new S7DefenseOtherData();
            otherDataDef.buffIndex = this.buffIndex;
            this._otherData = JsonUtility.ToJson(otherDataDef);
       
            GangStrongholdData oldStrongHoldData = S7Data.Data.GetFriendBPData(nowPointIndex);
            //replaceDefense
            DataNet.GangNetDao.replaceDefense(gangFriendBD, pointIndex, oldStrongHoldData.defenseData, _otherData, (code) =>
            {
                if (code == 0)
                {
                    //写入服务器成功，也更新本地数据
                    var strongHoldData = S7Data.Data.GetFriendBPData(nowPointIndex);
                    // Local data is patched first so the page matches the server before the reload
                    // returns.
                    strongHoldData.otherData = this._otherData;
                    //刷新数据
                    S7Dao.ReloadFriendBattlePointDatas(null);
                    //埋点
                    JalmeDex.Game_ExFunc.sendGa("s7", "defenseAffix", newBuffIndex.ToString());

                }
                else
                {
                    this.buffIndex = oldBuffIndex;
                    daDropList.Show(this.buffIndex);
                    Ex.showTip("s7_optFailed".local());
                }
            });



        }

        void LoadMemberDB(int id)
        {
            // Only a success code schedules a rebuild; failures leave the slot empty without a
            // tip.
            S7Dao.LoadUserById(id, (result) =>
            {
                if (result == 0)
                {
                    _needRefresh = true;
                }
            });
        }

        /// <summary>
        /// True only when it is not the battle day and the ready period has not ended: with
        /// createTime at 10:00 and a 3600 second interval, 10:30 leaves 1800 seconds and gives
        /// true, while 11:00 or later gives false.
        /// </summary>
        bool IsReadyDay()
        {
            if (S7Data.Data.IsBattleDay())
            {
                return false;
            }

            System.DateTime createTime = Season2.DateUtil.ParseTimeStamp(S7Data.Data.battleInfo.createTime);
            // The timestamp is converted before the interval is added so it can be compared with
            // rDateNow.
            createTime = Season2.DateUtil.GetRealTimeFromGreen(createTime);
            long readyInterval = S7Data.Data.GetReadyInterval();
            System.DateTime endDataTime = createTime.AddSeconds(readyInterval);

            var nowTime = Game_SaveLoad.rDateNow;
            double secona = (endDataTime - nowTime).TotalSeconds;
            if (secona <= 0)
            {
                return false;
            }

            return true;
        }

        #region  删除自身据点
        void OnDelBttClickItem(S7BPMemberConfigItem memberItem)
        {
            // Empty slots have nothing to delete.
            if (memberItem.isNone)
            {
                return;
            }
            if (IsReadyDay())
            {
                //弹框确认一下
                DoDeleteSelfDefens(memberItem);
            }
            else
            {
                Ex.showTip("s7_optFailed".local());
            }
            
        }

        /// <summary>
        /// After confirmation, removes the player's own BD from this point by sending the remaining
        /// entries with replaceDefense.
        /// </summary>
        void DoDeleteSelfDefens(S7BPMemberConfigItem memberItem)
        {
            Game_ExFunc.popMsgBox("hint", "s7_delteSelfDefense_sure".local(), "ok", false, () =>
            {
                //本地数据
                var userBD = S7Data.Data.GetUserBD(S7Dao.myUserGID);
                // Without a cached BD the current build is saved as Attack and then loaded, but
                // this attempt still reports failure, so the player has to try again.
                if(userBD==null)
                {
                    UnityEngine.Debug.Log("未找到自身BD");
                     //请求自己未配置，存档一下
                    S7Dao.SaveNowBD(SimulateAIType.Attack, (code)=>{
                        //存档完毕之后拉取自身bd
                        if(code==0)
                        {
                            S7Dao.LoadUserBD(S7Dao.myUserGID, null);
                        }
                    });

                    Ex.showTip("s7_optFailed".local());
                    return;
                }
      
                //访问http
                int gangFriendBD = S7Data.Data.friendBPData.id;
                int pointIndex = _pointIndex + 1;
                // Stays -1 when the player is not on this point; then no position is shifted.
                int removeGangMemberBD = -1;

                // Copies every entry except the player's own and records the position it held.
                List<GangFightDefenseData> currentDefenseData = new List<GangFightDefenseData>();
                GangStrongholdData pointData = S7Data.Data.GetFriendBPData(_pointIndex);
                for (int i = 0; i < pointData.defenseData.Count; i++)
                {
                    if (pointData.defenseData[i].gangMemberBDId != userBD.id)
                    {
                        currentDefenseData.Add(pointData.defenseData[i]);
                    } else {
                        removeGangMemberBD = pointData.defenseData[i].position;
                    }
                }

                // Closes the gap: with positions 0, 1, 2 and the player at 1, the remaining
                // entries become 0 and 1.
                foreach(var item in currentDefenseData)
                {
                    if (removeGangMemberBD >= 0 && item.position > removeGangMemberBD)
                    {
                        item.position -= 1;
                    }
                }
                string otherData = pointData.otherData;
                // A null extra data is sent as an empty string, so the affix text is never null.
                if(otherData == null)
                {
                    otherData = "";
                }

                // The lock is released first thing in the reply, whatever the code.
                Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink);
                DataNet.GangNetDao.replaceDefense(gangFriendBD, pointIndex, currentDefenseData, otherData, (code) =>
                {
                    Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
                    if (code == 0)
                    {
                        //更新数据
                        pointData.defenseData.Clear();
                        pointData.defenseData.AddRange(currentDefenseData);
                        Refresh();
                        S7Dao.ReloadFriendBattlePointDatas((code2) =>
                        {
                            if (code2 == 0)
                            {
                                // The canvas may have been destroyed or hidden by the time the
                                // reload answers.
                                if (this != null && this.gameObject.activeInHierarchy)
                                {
                                    Refresh();
                                    _onSetChange?.Invoke();
                                }
                            }
                        });
                    }
                    else
                    {
                        // Undoes the shift: entries moved down now sit at or above the removed
                        // position, so 2 that became 1 returns to 2, while 0 stays 0.
                        foreach (var item in currentDefenseData)
                        {
                            if (removeGangMemberBD >= 0 && item.position >= removeGangMemberBD)
                            {
                                item.position += 1;
                            }
                        }
                        Ex.showTip("s7_optFailed".local());
                    }
                });
            });
        }
        #endregion



        #region 自身据点配置

        /// <summary>
        /// A filled slot is selected and its member info shown; an empty slot hides the info and,
        /// during the ready period, offers to place the player there.
        /// </summary>
        void OnClickItem(S7BPMemberConfigItem memberItem)
        {
            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
            }

            _nowSelectItem = memberItem;
            if (!memberItem.isNone)
            {
                    //显示对应信息
                    memberItem.Select(true);
                    ShowMemberInfo(memberItem.userGId);
            }
            else
            {
                //用于配置具体的防守阵容
                infoPanel.gameObject.SetActive(false);
                if (IsReadyDay())
                {
                    DoSetSelfToDefens(memberItem);
                }
                else
                {
                    Ex.showTip("s7_cantConfig_inBattleDay".local());
                }
            }
        }

        /// <summary>
        /// After confirmation, puts the player's own BD into this slot with configDefense, then
        /// reloads and redraws.
        /// </summary>
        void DoSetSelfToDefens(S7BPMemberConfigItem memberItem)
        {
            Game_ExFunc.popMsgBox("hint", "s7_selfDefense_sure".local(), "ok", false, () =>
            {
                //本地数据
                var userBD = S7Data.Data.GetUserBD(S7Dao.myUserGID);
                // Same missing-BD handling as deletion: save and load the build, report failure,
                // and leave the retry to the player.
                if(userBD==null)
                {
                    UnityEngine.Debug.Log("未找到自身BD");

                    //请求自己未配置，存档一下
                    S7Dao.SaveNowBD(SimulateAIType.Attack, (code)=>{
                        //存档完毕之后拉取自身bd
                        if(code==0)
                        {
                            S7Dao.LoadUserBD(S7Dao.myUserGID, null);
                        }
                    });

                    Ex.showTip("s7_optFailed".local());
                    return;
                }
      
                //访问http
                int gangFriendBD = S7Data.Data.friendBPData.id;
                int pointIndex = _pointIndex + 1;

                Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink);
                // The slot index is zero-based while the point index is one-based.
                DataNet.GangNetDao.configDefense(gangFriendBD, pointIndex, userBD.id, memberItem.index, (result) =>
                {
                    Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
                    if (result == 0)
                    {
                        S7Dao.ReloadFriendBattlePointDatas((code) =>
                        {
                            if (code == 0)
                            {
                                // Skipped when the canvas was destroyed or hidden while the
                                // request ran.
                                if (this != null && this.gameObject.activeInHierarchy)
                                {
                                    Refresh();
                                    _onSetChange?.Invoke();
                                }
                            }
                            else
                            {
                                Ex.showTip("s7_optFailed".local());
                            }
                        });
                    }
                    else
                    {
                        Debug.Log("设置失败:" + result.ToString());
                        Ex.showTip("s7_optFailed".local());
                    }
                });
            });
        }

        #endregion

        public void UI_ChangeConfigBtnClick()
        {
            // The lineup editor opens only during the ready period.
            if (IsReadyDay())
            {
                masterBDSetPanel.Show(_pointIndex);
                this.infoPanel.gameObject.SetActive(false);
                // Assigned on every open, so the editor keeps a single change handler.
                masterBDSetPanel.onChangeEvent = () =>
                  {
                      Refresh();
                      _onSetChange?.Invoke();
                  };
            }
            else
            {
                Ex.showTip("s7_cantConfig_inBattleDay".local());
            }
         
        }

        /// <summary>
        /// Hides the info panel together with the canvas, then hands the fog back to the caller or
        /// replays the saved animation.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            infoPanel.gameObject.SetActive(false);
            //隐藏雷达
            if (_onHide != null)
            {
                _onHide.Invoke();
            }
            else
            {
                S7FogAndLight.instance.PlayAni(_oldAniStateName);
            }
        }

        public void UI_ShareBttClick()
        {
            //发送聊天

            S7ChatDao.SendMsg(S7ChatUtil.CreateFirendPoint(_pointIndex));
            Ex.showTip("s7_shareToChat_success".local());
        }


        public void UI_TrainBtnClick()
        {
            EnterBattle();
        }

        /// <summary>
        /// Builds the training opponents from this point's defenders and switches to the season
        /// level.
        /// </summary>
        private void EnterBattle()
        {
            if (Game_Level.rwInst.rGuideMan)
            {
                Game_Level.rwInst.rGuideMan.del();
            }

            //加载当前据点数据
            GangStrongholdData taget = S7Data.Data.GetFriendBPData(this._pointIndex);

            //解第一个词缀
            S7DefenseOtherData oDef = null;
            if (!string.IsNullOrEmpty(taget.otherData))
            {
                try
                {
                    oDef = JsonUtility.FromJson<S7DefenseOtherData>(taget.otherData);
                }
                catch (System.Exception)
                {

                }
            }
            // eSize counts the positions that get a defender; the rest go to vsSpaceCount, so
            // limitNum 5 with 3 defenders gives 2.
            int eSize = 0;
            // Both arrays are sized by limitNum and filled by position, so skipped positions keep
            // the default element.
            var roles = new ArenaRoleInfo[taget.limitNum];
            var aiTypes = new SimulateAIType[taget.limitNum];

            for (int i = 0; i < taget.defenseData.Count; ++i)
            {
                var defenseData = taget.defenseData[i];
                DataNet.GangFightBDEntity gangFightBDEntity = S7Data.Data.GetUserBDById(defenseData.gangMemberBDId);
                //检查对应的Entity
                if (gangFightBDEntity != null)
                {
                    // Banned friends are left out of the battle just as Refresh shows their slots
                    // as empty.
                    if (S7Data.Data.IsFriendBanByBDID(defenseData.gangMemberBDId))
                    {
                        continue;
                    }

                    ArenaRoleInfo arenaRoleInfo = JsonRW.loadStr<ArenaRoleInfo>(gangFightBDEntity.data);
                    roles[defenseData.position] = arenaRoleInfo;
                    SimulateAIType simulateAIType = SimulateAIType.Attack;
                    try
                    {
                        simulateAIType = (SimulateAIType)(gangFightBDEntity.type);
                    }
                    catch { }
                    aiTypes[defenseData.position] = simulateAIType;
                    eSize++;
                }
            }
            // With no usable defender the level is not changed.
            if (eSize == 0)
            {
                Ex.showTip("s7_noDefenseRole".local());
                return;
            }

            List<ArenaRoleInfo> vsRole = new List<ArenaRoleInfo>(roles);

            Hashtable vsParams = new Hashtable(32);

            vsParams["vsRoles"] = vsRole;
            vsParams["aiTypes"] =new List<SimulateAIType>(aiTypes);
            vsParams["vsSpaceCount"] = taget.limitNum - eSize;
            vsParams["isTest"] = false;
            vsParams["isTrain"] = true;
            vsParams["pointIndex"] = _pointIndex;
            // affixIndex is passed only when the extra data parsed.
            if (oDef != null)
            {
                vsParams["affixIndex"] = oDef.buffIndex;
            }


            S7Canvas.instance.Hide();

            Game_Level.changeToLevel(Data_Level._null, true, eGame_Level_Change.blackScreenArena, "Game_Level_S7", vsParams, null);



            // Time scale, tween time scale and music volume are reset to 1 after the level change
            // is requested.
            UnityEngine.Time.timeScale = 1f;
            DG.Tweening.DOTween.timeScale = 1f;

            Ex.fmod_volume("bgm", 1f);

            Game_GlbRtData._gStopLootTimeCost = false;
            // The battle UI is hidden if it already exists.
            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.to(false);
            }
        }
    }
}
