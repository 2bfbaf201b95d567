/*
 * Screen for one enemy battle point. It lays out one slot per allowed defender and fills the slots
 * from the point's defense list, using builds stored in S7Data. Missing builds are fetched from
 * the server, and the screen refreshes on the next Update once one arrives. Prev/next buttons step
 * through the points, and the affix comes from the point's extra JSON. The train and battle
 * buttons both require every defender build to be loaded before entering the season-7 level.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using System.Linq;
using UnityEngine;
using Season2;
using DataNet;
using JalmeDex;
using JsonFx.Json;
using Ex = JalmeDex.Ex;

namespace Season7
{
    [Path("Canvas_S7/S7EnemyBattleDayConfigCanvas", true, true)]
    public class S7EnemyBattleDayConfigCanvas : AS7ComCanvas<S7EnemyBattleDayConfigCanvas>
    {
        public S7MemberInfoPanel infoPanel;
        public S7BPMemberConfigItem memberPre;
        public GameObject fullMask;
        public GameObject halfMask;
        public S7ChangeBPBtt preBtt;
        public S7ChangeBPBtt nextBtt;
        public UnityEngine.UI.Text nameTxt;
        public UnityEngine.UI.Text battleCountTxt;
        public S7DADropList daDropList;

        public GameObject battleBtt;
        public GameObject bttRoot;
        public Transform guidPos;

        /// <summary>
        /// Zero-based index of the shown point, kept within 0..strongholdNum-1 by the prev/next
        /// buttons; the title shows it plus one.
        /// </summary>
        private int _pointIndex;
        private S7BPMemberConfigItem _nowSelectItem;
        List<S7BPMemberConfigItem> _nowMembers = new List<S7BPMemberConfigItem>();

        /// <summary>
        /// Set by load callbacks and consumed in Update, so several loads finishing together cause
        /// a single rebuild.
        /// </summary>
        private bool _needRefresh;


        System.Action _onHide;
        private System.Action<int> _onChangePoint;
        private bool _showFullMask;
        string _oldAniStateName;
        /// <summary>
        /// Blocks a second begin-battle request while one is pending; it is cleared when the reply
        /// arrives or when the object is enabled again.
        /// </summary>
        private bool _waitBegin;
        protected override void Start()
        {
            base.Start();
            memberPre.gameObject.SetActive(false);
        }
        void Update()
        {
            if (_needRefresh)
            {
                _needRefresh = false;
                Refresh();
            }
        }

        private void ShowMemberInfo(string userGId, string gameUserName)
        {
            infoPanel.Show(userGId, gameUserName, true, false);
        }

        public void UI_PreBttClick()
        {
            if (_pointIndex > 0)
            {
                _pointIndex--;
                _onChangePoint?.Invoke(_pointIndex);
                DoShow(_pointIndex);
            }
        }
        public void UI_NextBttClick()
        {
            if (_pointIndex < S7Data.Data.enemyBPData.strongholdNum - 1)
            {
                _pointIndex++;
                _onChangePoint?.Invoke(_pointIndex);
                DoShow(_pointIndex);
            }
        }
        private void RefreshChangeBPBtts()
        {
            preBtt.Show(_pointIndex > 0);
            nextBtt.Show(_pointIndex < S7Data.Data.enemyBPData.strongholdNum - 1);
        }
        /// <summary>
        /// When a hide callback was given, the fog/light state is left to the caller; otherwise the
        /// animation saved in Show is restored.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            if (infoPanel.gameObject.activeInHierarchy)
            {
                infoPanel.onHideEvent = null;
                infoPanel.Hide();
            }
            if(_onHide!=null)
            {
                _onHide();
            }
            else
            {
                S7FogAndLight.instance.PlayAni(_oldAniStateName, 0f);
            }
        }
        public void Show(int pointIndex, System.Action onHide = null, System.Action<int> onChangePoint = null, bool showFullMask = false)
        {
            // The current fog/light animation is saved before switching to the enemy-point one, so
            // Hide can restore it.
            _oldAniStateName = S7FogAndLight.instance.nowAniStateName;
            S7FogAndLight.instance.PlayAni("enemy_spot", 0f);
            _showFullMask = showFullMask;
            _onHide = onHide;
            _onChangePoint = onChangePoint;
            fullMask.SetActive(showFullMask);
            halfMask.SetActive(!showFullMask);
            base.Show();
            DoShow(pointIndex);
        }

        /// <summary>
        /// Shared by Show and the prev/next buttons: it hides the info panel, updates the buttons
        /// and the title, then rebuilds the slots.
        /// </summary>
        private void DoShow(int pointIndex)
        {
            infoPanel.gameObject.SetActive(false);
            _pointIndex = pointIndex;
            RefreshChangeBPBtts();
            string titleStr = Ex.local("s7_battlePoint");
            titleStr += (pointIndex + 1).ToString();
            nameTxt.text = titleStr;
            Refresh();
        }
        /// <summary>
        /// Rebuilds all slots from scratch: first limitNum empty slots, then each defender placed
        /// at its position. A defender whose build is unknown starts a load and stays empty until
        /// the refresh after it arrives. A banned defender stays empty.
        /// </summary>
        private void Refresh()
        {
            _needRefresh = false;
            _nowSelectItem = null;
            foreach (var membeItem in _nowMembers)
            {
                GameObject.Destroy(membeItem.gameObject);
            }
            _nowMembers.Clear();
            GangStrongholdData enemyBPData = S7Data.Data.GetEnemyBPData(_pointIndex);
            for (int i = 0; i < enemyBPData.limitNum; i++)
            {
                S7BPMemberConfigItem memberItem = GameObject.Instantiate(memberPre, memberPre.transform.parent);
                memberItem.gameObject.SetActive(true);
                memberItem.index = i;
                memberItem.isNone = true;
                memberItem.ShowAsNone();
                memberItem.onClickEvent = OnClickItem;
                _nowMembers.Add(memberItem);
            }
            bttRoot.gameObject.SetActive(true);
            for (int i = 0; i < enemyBPData.defenseData.Count; i++)
            {
                GangFightDefenseData defanseData = enemyBPData.defenseData[i];
                // position indexes the slots created above, so it must be below limitNum.
                S7BPMemberConfigItem memberItem = _nowMembers[defanseData.position];
                GangFightBDEntity gangFightBDEntity = S7Data.Data.GetUserBDById(defanseData.gangMemberBDId);
                if (gangFightBDEntity != null)
                {
                    if(S7Data.Data.IsEnemyBanByBDID(defanseData.gangMemberBDId))
                    {
                        continue;
                    }
                    ArenaRoleInfo bd = CommonCode.JsonRW.loadStr<ArenaRoleInfo>(gangFightBDEntity.data,false);
                    memberItem.userGId = gangFightBDEntity.globlId;
                    memberItem.isNone = false;
                    SimulateAIType type = (SimulateAIType)gangFightBDEntity.type;
                    memberItem.isFriend = false;
                    string userName = bd._roleName;
                    // The member info name, when present, replaces the role name stored in the
                    // build.
                    var memberData = S7Data.Data.GetEnemyMemberInfoByBdID(defanseData.gangMemberBDId);
                    if(memberData!=null)
                    {
                        userName = memberData.gameUserName;
                    }
                    memberItem.Show(userName, type.Local());
                }
                else
                {
                    LoadMemberDB(defanseData.gangMemberBDId);
                }

            }

            // Remaining battles are the configured maximum minus the battles used; for example, a
            // maximum of 3 with 1 used shows 2/3.
            int leveNum = SingletonConfig<S7Config>.instance.maxBattleCount - (int)S7Data.Data.self.battleCount;
            battleCountTxt.text = leveNum.ToString() + "/" + SingletonConfig<S7Config>.instance.maxBattleCount.ToString();
            string otherDataStr = enemyBPData.otherData;
            // -1 means no affix. It stays -1 when otherData is empty or fails to parse, because
            // the exception is swallowed.
            int buffIndex =  -1;
            if (!string.IsNullOrEmpty(otherDataStr))
            {
                try
                {
                    buffIndex = UnityEngine.JsonUtility.FromJson<S7DefenseOtherData>(otherDataStr).buffIndex;
                }
                catch { }
            }
            // The affix list is display-only on this screen.
            daDropList.canChangeValue = false;
            daDropList.Show(buffIndex);
        }
        /// <summary>
        /// Success only sets the refresh flag, and the slots are rebuilt on the next Update; a
        /// failure code changes nothing.
        /// </summary>
        void LoadMemberDB(int id)
        {
            S7Dao.LoadUserById(id, (int code) =>
            {
                if (code == 0)
                {
                    _needRefresh = true;
                }
            });
        }

        /// <summary>
        /// The previous slot is deselected. An empty slot becomes the selection without being
        /// highlighted, and it hides the info panel.
        /// </summary>
        private void OnClickItem(S7BPMemberConfigItem memberItem)
        {
            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
            }
            _nowSelectItem = memberItem;
            if (!memberItem.isNone)
            {
                memberItem.Select(true);
                ShowMemberInfo(memberItem.userGId, memberItem.gameUserName);
            }
            else
            {
                infoPanel.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Training needs every defender build loaded. At the first missing one it shows a failure
        /// tip, starts loading that build and stops, so a later tap can succeed. The battle count
        /// is not checked here.
        /// </summary>
        public void UI_TrainBtnClick()
        {
            GangStrongholdData enemyBPData = S7Data.Data.GetEnemyBPData(_pointIndex);
            for (int i = 0; i < enemyBPData.defenseData.Count; i++)
            {
                GangFightDefenseData defanseData = enemyBPData.defenseData[i];
                GangFightBDEntity bd = S7Data.Data.GetUserBDById(defanseData.gangMemberBDId);
                if (bd == null)
                {
                    UnityEngine.Debug.Log("防守数据拉取失败:" + defanseData.gangMemberBDId.ToString());
                    Ex.showTip(Ex.local("s7_optFailed"));
                    LoadMemberDB(defanseData.gangMemberBDId);
                    return;
                }
            }
            EnterBattle(true);
        }

        private void OnEnable()
        {
            _waitBegin = false;
        }

        /// <summary>
        /// Checks in order before asking the server. The battle count must be below the maximum,
        /// and every defender build must be loaded. The player must also have no record of
        /// attacking this point; records number points from 1. Finally, _waitBegin ignores taps
        /// while a request is pending.
        /// </summary>
        public void UI_BattleBtnClick()
        {
            if((int)S7Data.Data.self.battleCount >= (int)SingletonConfig<S7Config>.instance.maxBattleCount)
            {
                Ex.showTip(Ex.local("s7_battleCountFull"));
                return;
            }

            GangStrongholdData enemyBPData = S7Data.Data.GetEnemyBPData(_pointIndex);
            for (int i = 0; i < enemyBPData.defenseData.Count; i++)
            {
                GangFightDefenseData defanseData = enemyBPData.defenseData[i];
                GangFightBDEntity bd = S7Data.Data.GetUserBDById(defanseData.gangMemberBDId);
                if (bd == null)
                {
                    UnityEngine.Debug.Log("防守数据拉取失败:" + defanseData.gangMemberBDId.ToString());
                    Ex.showTip(Ex.local("s7_optFailed"));
                    LoadMemberDB(defanseData.gangMemberBDId);
                    return;
                }
            }
            foreach(GangFightRecordEntity eachRecord in S7Data.Data.friendRecords)
            {
                if(eachRecord.attackStrongNum==_pointIndex+1 && eachRecord.globalId==S7Dao.myUserGID)
                {
                    Ex.showTip(Ex.local("s7_tip_hasAttackedPoint"));
                    return;
                }
            }
            if (_waitBegin)
                return;
            // The lock is released in the callback whatever the result code.
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink);
            _waitBegin = true;
            S7Dao.BeginBattle(_pointIndex, (int code) => 
            {
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
                _waitBegin = false;
                if (code==0)
                {
                    UnityEngine.Debug.Log("开始战斗");
                    EnterBattle(false);
                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.s7challenge, 0, -1, 1);
                    S7Dao.Save(false);
                }
                else
                {
                    UnityEngine.Debug.Log("开始战斗失败:" + code.ToString());
                    Ex.showTip(Ex.local("s7_optFailed"));
                }
            });
        }
        /// <summary>
        /// Fills per-slot arrays of defender builds and AI types, indexed by position. Slots
        /// without a loaded, unbanned defender stay null, and realCount counts the filled slots.
        /// Outside training, two analytics events are sent first.
        /// </summary>
        void EnterBattle(bool train)
        {
            if (Game_Level.rwInst.rGuideMan)
            {
                Game_Level.rwInst.rGuideMan.del();
            }

            GangStrongholdData enemyBPData = S7Data.Data.GetEnemyBPData(_pointIndex);
            S7DefenseOtherData s7BPDataOtherData = null;
            if (!string.IsNullOrEmpty(enemyBPData.otherData))
            {
                try
                {
                    s7BPDataOtherData = UnityEngine.JsonUtility.FromJson<S7DefenseOtherData>(enemyBPData.otherData);
                }
                catch { }
            }
            int realCount = 0;
            ArenaRoleInfo[] vsRoles = new ArenaRoleInfo[enemyBPData.limitNum];
            SimulateAIType[] aiTypes = new SimulateAIType[enemyBPData.limitNum];
            for (int i = 0; i < enemyBPData.defenseData.Count; i++)
            {
                GangFightDefenseData defanseData = enemyBPData.defenseData[i];
                GangFightBDEntity gangFightBDEntity = S7Data.Data.GetUserBDById(defanseData.gangMemberBDId);
                if (gangFightBDEntity != null)
                {
                    if (S7Data.Data.IsEnemyBanByBDID(defanseData.gangMemberBDId))
                    {
                        continue;
                    }
                    ArenaRoleInfo bd = CommonCode.JsonRW.loadStr<ArenaRoleInfo>(gangFightBDEntity.data,false);
                    vsRoles[defanseData.position] = bd;
                    SimulateAIType type = SimulateAIType.Attack;
                    try
                    {
                        type = (SimulateAIType)gangFightBDEntity.type;
                    }
                    catch { }
                    aiTypes[defanseData.position] = type;
                    realCount++;
                }
            }
            if (!train)
            {
                string srvename = Ex_DataNetOp.getServerName() + "_" + Game_SaveLoad.rwRoleId;
                Game_ExFunc.sendGa("s7", new string[] { "personalBattle", srvename, realCount.ToString() });
                int buffIndex = -1;
                if (s7BPDataOtherData != null)
                {
                    buffIndex = s7BPDataOtherData.buffIndex;
                }
                string aitypeStr = "";
                // Each slot adds a dash and its type number, and empty slots give 0. Types 1, 0, 2
                // give "-1-0-2".
                for (int i = 0; i < aiTypes.Length; i++)
                {
                    aitypeStr += "-" + ((int)aiTypes[i]).ToString();
                }
                Game_ExFunc.sendGa("s7", new string[] { "daAndAI", buffIndex.ToString(), aitypeStr });
            }
            // With no defenders, training only shows a tip. A real battle shows a result at once,
            // with every slot counted as both a win and an empty slot, and the battle level is not
            // loaded.
            if (realCount == 0)
            {
                if (train)
                {
                    Ex.showTip(Ex.local("s7_noDefenseRole"));
                    return;
                }
                S7BattleResultData data = new S7BattleResultData();
                data.winCount = enemyBPData.limitNum;
                data.totalPosCount = enemyBPData.limitNum;
                data.isTrain = train;
                data.killCount = 0;
                data.spaceCount = enemyBPData.limitNum;
                data.pointIndex = _pointIndex;
                S7BattleResultCanvas.instance.Show(data, () =>
                {
                    // The callback can arrive after this canvas is destroyed or hidden, so it
                    // checks first. It then rebuilds the slots and reloads the records to refresh
                    // the battle-day map.
                    if (this != null && this.gameObject.activeInHierarchy)
                    {
                        UnityEngine.Debug.Log("已完成战斗");
                        Refresh();
                        S7Dao.LoadBattleRecord((c) => {
                            if (!S7BattleDayCanvas.IsNullInstance())
                            {
                                S7BattleDayCanvas.instance.enemyBattleMap.Refresh();
                                S7BattleDayCanvas.instance.RefreshCampBars();
                            }
                        });
                    }
                });
                return;
            }

            List<ArenaRoleInfo> vsRolesList = new List<ArenaRoleInfo>(vsRoles);

            // Parameters for the season-7 level. vsSpaceCount is the number of empty slots; 5
            // slots with 3 defenders gives 2. affixIndex is added only when the extra data parsed.
            Hashtable canshu = new Hashtable(32);
            canshu["vsRoles"] = vsRolesList;
            canshu["vsSpaceCount"] = enemyBPData.limitNum - realCount; ;
            canshu["aiTypes"] = new List<SimulateAIType>(aiTypes);
            canshu["isTest"] = false;
            canshu["isTrain"] = train;
            canshu["pointIndex"] = _pointIndex;
            if (s7BPDataOtherData != null)
            {
                canshu["affixIndex"] = s7BPDataOtherData.buffIndex;
            }
            S7Data.Data.lastLoadInfoTime = -1000;
            S7Canvas.instance.Hide();
            Game_Level.changeToLevel(Data_Level._null, true, eGame_Level_Change.blackScreenArena, "Game_Level_S7", canshu);


            // After the level change is requested, game time, tween time and music volume are
            // reset to normal, and the battle UI is hidden if it exists.
            Time.timeScale = 1;
            DG.Tweening.DOTween.timeScale = 1;
            Ex.fmod_volume("bgm", 1);
            Game_GlbRtData._gStopLootTimeCost = false;
            if (Ui_Battle.hasInst)
            {
                Ex_GameObject.to(Ui_Battle.Inst.gameObject, false);
            }
        }

        public void UI_ShareBttClick()
        {
            S7ChatDao.SendMsg(S7ChatUtil.CreateEnemyPoint(_pointIndex));
            Ex.showTip(Ex.local("s7_shareToChat_success"));
        }

    }

}
