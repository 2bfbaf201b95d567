/*
 * Runs a damage activity in endless levels: it stores a remaining award count (reset to
 * _awardMaxCount each refresh period), the highest score and whether the special monster event is
 * enabled. Before a level loads, OnBeforeLoadLevelInActivityEvent decides whether this level will
 * host the event; if so it hooks OnRoomLoadEndActiviyEvent to map creation and queues an event
 * entry in the battle UI. Each created room can then be tagged with the event, with
 * _isHaveActiviyEvent limiting it to one room per level. GetMapMonCount estimates a room's
 * monsters so the event is not skipped when the level's last monsters are in one room.
 */
using System;
using System.Collections.Generic;
using CommonCode;

namespace JalmeDex
{
    [Serializable]
    public class Game_ActivityDamage : Game_Activity
    {
        public CommonCode.RefGameObject _monPfb => Vals_GameActivity.Inst._monPfb;
        public CommonCode.RefGameObject _damageActivitiesSettlement => Vals_GameActivity.Inst._damageActivitiesSettlement;
        public CommonCode.RefGameObject _fxChristmas_win => Vals_GameActivity.Inst._fxChristmas_win;
        public CommonCode.RefGameObject _fxChristmas_S => Vals_GameActivity.Inst._fxChristmas_S;
        public CommonCode.RefGameObject _uiChristmasBox => Vals_GameActivity.Inst._uiChristmasBox;
        public DamageActivitiesDataCfg[] _damageCfg;
        [UnityEngine.HideInInspector] public string _keyAwardNum = "awardNum";
        [UnityEngine.HideInInspector] public string _keyHighestScore = "highestScore";
        [UnityEngine.HideInInspector] public string _keyIsGenChristmasMon = "isGenChristmasMon";

        public int _awardMaxCount = 2;
        public int _eventRate = 20;
        public int _refreshDay = 1;
        [UnityEngine.HideInInspector] public bool _isHaveActiviyEvent = false;
        [UnityEngine.HideInInspector] public bool _isExecuteActiviyEvent = false;

        public Game_ActivityDamage()
        {
            _saveKey = "_key_DamageActivities";
        }

        public string GetScoreStr(long score)
        {
            // Below 1000 the score is shown with two decimals, e.g. 532 gives "532.00".
            if (score < 1000)
                return score.ToString("f2");
            // Larger scores are shown in thousands with two truncated decimals. Example: 12399
            // gives S 12, K 399, digits "3" and "9", so "12.39K"; 1234567 gives "1234.56K".
            long S = score / 1000;
            long K = score % 1000;
            string str = (K / 100).ToString() + (K % 100 / 10).ToString();
            return $"{S}.{str}K";
        }
        public override void CheckRefreshData()
        {
            if (rIsStartingActivity)
                CheckActivityRefresh(_keyLastTime, _refreshDay,ClearActivityData);
        }
        public void ClearActivityData()
        {
            // Clearing the award count lets the getter fall back to _awardMaxCount.
            Game_SaveLoad.ClearActivityData(_saveKey, _keyAwardNum);
            SetActivityLastTime(_keyLastTime, Game_SaveLoad.rTimeOnServer);
        }
        public int rwDamageActivitiesAwardCount
        {
            get
            {
                // Defaults to _awardMaxCount, so a fresh or cleared save starts with the full
                // number of awards.
                return Game_SaveLoad.GetActivitiesData(_saveKey, _keyAwardNum, _awardMaxCount);
            }
            set
            {
                Game_SaveLoad.SetActivitiesData(_saveKey, _keyAwardNum, value);
            }
        }
        public long rwDamageActivitiesHighestScore
        {
            get
            {
                return Game_SaveLoad.GetActivitiesData(_saveKey, _keyHighestScore, 0L);
            }
            set
            {
                Game_SaveLoad.SetActivitiesData(_saveKey, _keyHighestScore, value);
            }
        }
        public bool rwIsGenChristmasMon
        {
            get
            {
                return Game_SaveLoad.GetActivitiesData(_saveKey, _keyIsGenChristmasMon, false);
            }
            set
            {
                Game_SaveLoad.SetActivitiesData(_saveKey, _keyIsGenChristmasMon, value);
            }
        }
        public void OnBeforeLoadLevelInActivityEvent(Data_Level lvData)
        {
            // Unsubscribing first keeps at most one subscription from this call, even when the
            // guards below return early.
            Game_TileMap.onCreateCallback -= OnRoomLoadEndActiviyEvent;
            if (!rIsStartingActivity) return;
            if (!Check.isEndlessLevel(lvData._id)) return;
            if (rwDamageActivitiesAwardCount <= 0) return;
            if (!rwIsGenChristmasMon) return;
            _isHaveActiviyEvent = false;
            bool isPlayEvent = false;
            bool isPlayBossInfo = false;

            if (!Check.isEndlessLevel(lvData._id))
            {
                isPlayBossInfo = false;
            }
            else if (Vals.Inst._levels_endLessBoss.isBossLevel(Game_SaveLoad.rwPlayLevel - 1))
            {
                isPlayBossInfo = true;
            }
            else if (lvData._isFlowLevel)
            {
                isPlayBossInfo = false;
            }
            else if (Game_SaveLoad.rwPlayLevel < Game_SaveLoad.rwEndlessRecordLevel)
            {
                isPlayBossInfo = true;
            }
            else 
            {
                isPlayBossInfo = false;
            }

            if (isPlayBossInfo)
            {
                isPlayEvent = true;
            }
            else
            {
                // Random.Range(0, 100) gives 0 to 99, and >= includes the equal value, so
                // _eventRate 20 succeeds on 21 of 100 values.
                int rate = UnityEngine.Random.Range(0, 100);
                isPlayEvent = _eventRate >= rate;
            }

            if (isPlayEvent)
            {
                // This subscribes the room handler for every map created until the next level load.
                Game_TileMap.onCreateCallback += OnRoomLoadEndActiviyEvent;
                Glb.startCo(coAddEventUi("event_damageActivities"));
            }
        }

        System.Collections.IEnumerator coAddEventUi(string eventStr)
        {
            // Waits one frame at a time until the battle event UI exists, since the level may not
            // have built it yet.
            while (!Glb<Ui_Battle_evtState>.hasInst)
                yield return null;

            var instUi = Glb<Ui_Battle_evtState>.Inst;
            if (instUi != null)
            {
                var str = eventStr;
                instUi.addEvt(str);
                // The event is added in its not-yet-done state before the UI is refreshed.
                instUi.SetEventStatus(str, false);
                instUi.refreshState();
            }
        }
        public void OnRoomLoadEndActiviyEvent(Game_TileMap map)
        {
            if(!Check.isEndlessLevel(Game_Level.rwInst.rData._id))
            {
                return;
            }
            // Rooms already holding another event are left alone.
            if (CommonCode.Ex.isNotNull(map.isHaveRoomEvent))
            {
                return;
            }
            if (_isHaveActiviyEvent) return;

            // The first map and any map loaded while the level has no loaded maps are skipped.
            if (Game_Level.rwInst == null || Game_Level.rwInst.rLoadedMap == null || Game_Level.rwInst.rLoadedMap.Count <= 0 || Game_Level.rwInst.rFirstMap == map) return;
            if (map.isBossRoom) return;
            bool isGenEventInLastRoom = false;

            // If this room holds at least as many monsters as the level has left, later rooms may
            // not be reached, so the event is forced here unless this is the last map.
            if (Game_Level.rwInst.rLastMap!=map&&GetMapMonCount(map) >= Game_Level.rwInst.levelMonLeft)
            {
                isGenEventInLastRoom = true;
            }

            if (isGenEventInLastRoom)
                _isHaveActiviyEvent = true;
            else
                _isHaveActiviyEvent = UnityEngine.Random.Range(0, 10) < 8;
            if (_isHaveActiviyEvent)
            {
                map.isHaveRoomEvent = "christmasEvent";
                _isExecuteActiviyEvent = true;
            }
        }
        private int GetMapMonCount(Game_TileMap map)
        {
            var monNum = map.rData.getMonNum();

            // Extra monsters from the global multiplier are truncated, then multiplied by the wave
            // count (at least 1). Example: 10 monsters, multiplier 0.25 gives 2 extra, 12 times 3
            // waves is 36.
            var mWave = (int)(monNum * Game_GlbRtData.rGlbRtData("monNum_x", 0f));
            var num = monNum + mWave;
            var wave = map.rData._customProps.monWaves.max(1);
            var allNum = num * wave;

            // In non-infinite levels the estimate is capped at the monsters left, e.g. 36 becomes
            // 20 when 20 remain.
            if (!Game_Level.rwInst.rIsInfinite && allNum > Game_Level.rwInst.levelMonLeft)
            {
                allNum = Game_Level.rwInst.levelMonLeft;
            }
            return allNum;
        }
    }

    [Serializable]
    public class DamageActivitiesDataCfg
    {
        public long _damageCondition;
        public string _languageID;
        public DamageActivitiesAwardCfg[] _awardCfg;
        public bool _isShow = true;
    }

    [Serializable]
    public class DamageActivitiesAwardCfg
    {
        public string _item;
        public int _count;
    }
}
