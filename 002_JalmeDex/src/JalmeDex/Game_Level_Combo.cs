/*
 * Runs a timed score-chase level. Each kill reported through onMsg adds points scaled by a combo
 * multiplier, and reaching the target score before the countdown ends wins. init reads the combo
 * rules from the dungeon shard in exData, loads the first rooms, sets up the player and the
 * "combo" UI panel, then starts coTimeCount. Monsters come room by room from coGenMapMon_infinite:
 * it spawns waves in one map and, once all team-1 roles are gone, opens the next loaded map and
 * starts that map's generation. ComboWait resets the chain after an idle gap, and victory stops
 * every coroutine before handing over to coVictory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Rewired;
using JalmeDex;
using UnityEngine;
using UnityEngine.Rendering;
using static CommonCode.Ex;
using static JalmeDex.Game_ExFunc;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    public class Game_Level_Combo : Game_Level
    {
        /// <summary>
        /// Current score. onMsg caps it so it never goes above the combo data's needScore.
        /// </summary>
        private int _nowScore;
        /// <summary>
        /// Multiplier applied to the next kill's points. It starts at 1 and goes back to 1 when
        /// ComboWait expires.
        /// </summary>
        private int _nowScoreMul;
        /// <summary>
        /// Number of kills in the current chain. ComboWait resets it to 0.
        /// </summary>
        private int _nowComboCount;
        
        private Ui_dunComboBattle _battleUI;
        private DunComboData _comboData;
        
        /// <summary>
        /// Set once the target score is reached, so onMsg ignores every later message.
        /// </summary>
        private bool _isOver;
        /// <summary>
        /// Key shared by the countdown warning sound's play, is-playing check and stop calls.
        /// </summary>
        private const string tagTimeCount = "tagTimeCount";
        /// <summary>
        /// OnPlayerReviveCallBack reads this to decide whether a revive restarts the clock.
        /// </summary>
        private bool isTimeOver = false;            //计时结束
        
        /// <summary>
        /// Factory hook. It adds the level component to the GameObject passed as the first
        /// argument, or returns null when none is given.
        /// </summary>
        private static IProduct create(params object[] msg)
        {
            var obj = msg.getVal(0, null as GameObject);
            if (obj == null)
            {
                return null;
            }

            return obj.AddComponent<Game_Level_Combo>();
        }

        public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null,
            Hashtable exData = null)
        {
            _data = data;
            _isInfinite = isInfinite;
            _mode = mode;
            _exData = exData;
            // The dungeon shard in exData holds the combo rules as a JSON string in _data, which
            // is parsed into DunComboData. init therefore needs exData and that entry to be
            // present.
            var shardData = _exData.getVal<Data_DungeonShard>(_exData_dungeon, null);   
            _comboData = CommonCode.JsonRW.loadStr<DunComboData>(shardData._data);

            // Score state is reset before the rest of setup, so the panel built in initUiAndOthers
            // shows a score of 0 and a multiplier of 1.
            _nowScore = 0;
            _nowScoreMul = 1;
            _nowComboCount = 0;
            _isOver = false;
            exInit();
            loadPresetAndRandom();
            initLoadMap();
            initPlayer(player);
            initTouchPlane();
            initUiAndOthers();

            // The countdown runs in seconds, taken from the shard's totalTime.
            StartCoroutine(coTimeCount(_comboData.totalTime));
        }

        private void initLoadMap()
        {
            CommonCode.Ex.timeMark("init load");
            // Uses the replacement start room when one is set, otherwise the level's own. The
            // start room is loaded with a false second argument and its reference is released
            // after reading. Two more maps are then loaded after it.
            RefGameObject map = _repStartRoom ?? _data._startRoom;
            loadMap(map.loaded != null ? map.loaded.GetComponent<Data_Map>() : null, false);
            map.ReleaseAfterRead();
            loadMap();
            loadMap();
            StartCoroutine(firstEnemyLoad());
            // The first map is opened and its exit door removed, so the player can walk on into
            // the next room.
            _loadedMap[0].rwIsOpen = true;
            _loadedMap[0].rwExitBridge.destroyDoor();
            StartCoroutine(coUpdateMap());
            CommonCode.Ex.timeCost("init load");
        }

        /// <summary>
        /// Reuses a passed-in player only when it is alive. Otherwise it instantiates the player
        /// prefab and rebuilds skills, skins, equipment, cooldowns and perks from saved data. After
        /// wPlayer is assigned, the rest of the method works through _player.
        /// </summary>
        private void initPlayer(Game_Role player = null)
        {
            if (player != null && player.rIsAlive)
            {
                wPlayer = player;
            }
            else
            {
                var play = Instantiate(Vals.Inst._pfbPlayer.loaded);
                wPlayer = play.GetComponent<Game_Role>();
                
                _player.initSkills(false);
                _player.initPlayerSkillsSlot();
                _player.setSkins(Game_SaveLoad.rSkins);
                _player.setEquips(Game_SaveLoad.rEquips);
                _player.instCdAllSkills();
                _player.setPerks(Game_SaveLoad.getPerks());
                
                refreshEquipNeedExp();
            }
            //prepare events
            Game_Event.onPlayerReviveCallBack += OnPlayerReviveCallBack;    //复活事件
            
            // The camera and the light follow the chosen player's transform, so these calls come
            // after the player is set.
            Game_CamMgr.Inst.rwLookTrans = _player.rTrans;
            Game_CamMgr.Inst.changeCamState("normal", .5f);
            Game_CamMgr.Inst.battleCamEnd();

            Game_LightMgr camMgr = Game_LightMgr.Inst;
            Game_Level.changeLightFogWeather(_data);
            camMgr.rwChaseTrans = _player.rTrans;
            Game_CamMgr.Inst.clearTween();
            Game_SaveLoad.btRec_start(_data._id);
            addLevelBuff(_player);
        }

        private void initUiAndOthers()
        {
            // Shows the "combo" level-info panel and hides the boss, next-level and record
            // buttons. The score is shown as "score/needScore", for example "0/500", and the combo
            // counter starts hidden.
            Ui_Battle uiBt = Ui_Battle.Inst;
            uiBt.setLevelName(_data._id);
            uiBt.showBtnBoss(false);
            uiBt.showBtnNextLevel(false);
            uiBt.showBtRec(false);

            uiBt.showLevelInfo("combo");
            uiBt.setLevelBar(0);
            var uiLvInfo = uiBt.getLevelInfo("combo");
            _battleUI = uiLvInfo.GetComponent<Ui_dunComboBattle>();
            _battleUI.SetScore($"{_nowScore}/{_comboData.needScore}");
            _battleUI.SetScoreMul(_nowScoreMul);
            _battleUI.HideCombo();
        }

        /// <summary>
        /// Scales the map's monster count by the global monNum_x factor, then multiplies by its
        /// wave count. For example, 4 monsters with a factor of 0.5 give (int)(4 × 1.5) = 6 per
        /// wave, and 3 waves give 18 in total. The coroutine handle is kept in _coGenMapMon so
        /// coVictory can stop it.
        /// </summary>
        protected override void genMapMon(Game_TileMap map)
        {
            int monNum = map.rData.getMonNum();
            monNum = (int)(monNum * (1.0f + _exData_monNum_x.rGlbRtData()));

            int wavesNum = map.rData._customProps.monWaves.max(1);
            var totalGenNum = monNum * wavesNum;
            StartCoroutine(_coGenMapMon = coGenMapMon_infinite(map, totalGenNum, monNum, wavesNum));
        }

        /// <summary>
        /// First waits until the player stands on a grid that belongs to a map. With monWavesDelay
        /// set, it waits until that map is this one; otherwise it only waits until this map has
        /// finished loading.
        /// </summary>
        private IEnumerator coGenMapMon_infinite(Game_TileMap map, int totalGenNum, 
            int waveGen, int waveNum)
        {
            while (true)
            {
                var play = rwInst.rPlayer;
                if (play == null)
                {
                    yield return null;
                    continue;
                }

                var grid = Game_TileMap.getStandGrid(play.rTrans.position);
                if (grid == null || grid.rMap == null)
                {
                    yield return null;
                }
                else if (map.rData._customProps.monWavesDelay)
                {
                    if (grid.rMap == map)
                    {
                        break;
                    }
                    yield return null;
                }
                else
                {
                    if (map.rIsLoaded)
                    {
                        break;
                    }
                    yield return null;
                }
            }

            // A replacement monster list, when set, is used instead of a random pick from the
            // level's lists.
            var randMonList = _repMonList == null ? _data._rLevelMonList.randGet() : _repMonList;
            _lastActiveMap = map;
            
            if (totalGenNum > 0)
            {
                // Spawns one monster per frame, waveGen per wave, and stops early once totalGenNum
                // reaches 0. Between waves it waits until no team-1 role is left.
                for (int waveI = 0; waveI < waveNum; waveI++)
                {
                    for (int i = 0; i < waveGen; i++)
                    {
                        var monType = MonType.Normal;
                        var sel = randMonList.randChoose();
                        // Elite is rolled first, and only if that roll fails is a second,
                        // independent roll made for Strengthen. With an elite rate of 0.2 and a
                        // strengthen rate of 0.5, the Strengthen chance is 0.8 × 0.5 = 0.4.
                        if (Random.Range(0f, 1.0f) < _rEliteMonRate)
                        {
                            monType = MonType.Elite;
                        }
                        else if (Random.Range(0f, 1.0f) < _rStrengthenRate)
                        {
                            monType = MonType.Strengthen;
                        }
                        var go = sel._monRef.loaded;
                        //gen pos
                        var grid = map.randGetGroundGrid();
                        while (grid.rwObj != null && grid.rwObj is not Game_Role)
                        {
                            grid = map.randGetGroundGrid();
                        }

                        while (grid.rwMisc != null)
                        {
                            if (grid.rwMisc.tag != eTag.map_block.ToString())
                            {
                                break;
                            }

                            grid = map.randGetGroundGrid();
                        }
                        
                        var mon = Instantiate(go, Const._objInitPos, Quaternion.identity);
                        mon.name = go.name;
                        var role = mon.GetComponent<Game_Role>();
                        role.rwDropTpye = monType == MonType.Elite ? eRoleDropType.elite : eRoleDropType.normal;
                        role.rwMonType = monType;
                        role.setLv(sel._lv, sel._quality, sel._exPower, sel._equipPower);
                        role.initSkills(true);
                        // While the map is still moving in, monsters are placed 1000 units above
                        // their grid and the entry effect is skipped.
                        role.rTrans.position = grid.rCenterPos.fitOnTerrain()
                            + (map.rIsMoveEnd ? Vector3.zero : new Vector3(0, 1000, 0));
                        role.changeAni("");
                        addLevelBuff(role);
                        addLevelSkill(role);
                        if (map.rIsMoveEnd)
                        {
                            JalmeDex.Game_ExFunc.instFxMonEnter(role.rTrans.position);
                        }

                        if (--totalGenNum < 1)
                        {
                            break;
                        }
                        yield return null;
                    }
                    yield return null;
                    //wait for this wave dead
                    while (GameRolesManager.rTeam_1_Count > 0)
                    {
                        yield return null;
                    }

                    if (totalGenNum < 1)
                    {
                        break;
                    }
                }
            }

            //damn auto target
            if (_player.rAi != null)
            {
                _player.rAi.reTarget();
            }

            while (GameRolesManager.rTeam_1_Count > 0)
            {
                yield return null;
            }

            // After the last monster dies, the next loaded map (if any) has its entry door removed
            // and its own generation started, which chains the rooms one after another.
            var nowMapI = _loadedMap.IndexOf(map) + 1;
            if (nowMapI < _loadedMap.Count)
            {
                var nextMap = _loadedMap[nowMapI];
                nextMap.rwEnterBridge.destroyDoor();
                genMapMon(nextMap);
            }
        }
        /// <summary>
        /// Counts totalTime down in seconds and pauses while the player is missing or dead. The
        /// level bar shows the spent fraction: with 60 s in total and 45 s left, it shows 0.25.
        /// </summary>
        private IEnumerator coTimeCount(float totalTime)
        {
            isTimeOver = false; 
            AnimationCurve vals = Vals.Inst._curves._buffIconEndCurve;
            var ui_bt = Ui_Battle.Inst;
            ui_bt.setLevelBar(0);
            float leftTime = totalTime;
            // A one-second pause before the clock starts counting.
            yield return new WaitForSeconds(1);

            while (leftTime > 0)
            {
                if (_player == null || !_player.rIsAlive)
                {
                    yield return null;
                    continue;
                }
                
                leftTime -= Time.smoothDeltaTime;

                // Below 10 seconds, the warning sound starts if it is not already playing. The
                // callback passed to coFunc stops the sound and returns true only once this level
                // object has been destroyed.
                if (leftTime < 10f)
                {
                    vals.Evaluate(1f - leftTime.frac());
                    if (!Ex.fmod_isPlaying(tagTimeCount))
                    {
                        Ex.fmod_play(tagTimeCount, Vals_Audio.Inst["onLevelTimeOutHint"]);
                        CommonCode.Ex.coFunc(tagTimeCount, () =>
                        {
                            if (this != null)
                            {
                                return false;
                            }
                            Ex.fmod_stop(tagTimeCount);
                            return true;
                        }, 1f);

                    }
                }
                ui_bt.setLevelBar(1f - leftTime / totalTime);
                yield return null;
            }
            // When time runs out and the player is still alive, a time-up hint is shown. The
            // player is then killed by zeroing HP and calling kill, and the role-killed event is
            // raised.
            isTimeOver = true;
            if (_player != null && _player.rIsAlive)
            {
                JalmeDex.Game_ExFunc.popHintMsg("tip_timeUp", _player.rHitPos, default(Color), default(Vector3));
                _player.getFData().setProp(eRolePropType.rtHp, 0);
                _player.kill(Vector3.up);
                Game_Event.onRoleKilled(null, _player);
            }
            Ex.fmod_stop(tagTimeCount);
        }

        /// <summary>
        /// Subscribed in initPlayer. A destroyed level unsubscribes itself here. A revive that
        /// comes after the clock has run out grants a fresh 10-second countdown.
        /// </summary>
        protected override void OnPlayerReviveCallBack(bool isRevive)
        {
            if (this == null)
            {
                Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
                return;
            }
            //if the player revive, the level will go on
            if (isRevive && isTimeOver)
            {
                StartCoroutine(coTimeCount(10));
            }
        }

        /// <summary>
        /// Turns off damage and mana cost globally and stops monster generation. One frame later it
        /// kills all remaining monsters, plays the boss-kill effects, hides the battle UI and drops
        /// the level award. After 1.5 s it drops the treasure at the player and runs the
        /// level-clear sequence.
        /// </summary>
        private IEnumerator coVictory()
        {
            Game_GlbRtData._gStopCalDamage = true;
            Game_GlbRtData._gStopManaCost = true;

            if (_coGenMapMon != null)
            {
                StopCoroutine(_coGenMapMon);
            }
            yield return null;

            GameRolesManager.killAllMon();

            Ex.fmod_play("", Vals_Audio.Inst["onBossDie"]);
            Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);
            timeCtrl(0, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
            Ui_Battle.Inst.gameObject.to(false);
            
            dropLevelAward();

            yield return new WaitForSeconds(1.5f);
            
            //dropTreasue
            dropBossTreasue(_player.rTrans.position);
            
            Ex.fmod_play("", Vals_Audio.Inst["onLevelVictory"]);
            yield return coOnLevelClear();
        }

        /// <summary>
        /// Only "msg_on_kill" is handled. Points use the multiplier left by the previous kill: with
        /// scorePerMon 10 and a multiplier of 2, the kill adds 20, and the total is capped at
        /// needScore.
        /// </summary>
        public override object onMsg(params object[] rawData)
        {
            if (_isOver)
            {
                return null;
            }
            
            if (rawData.getVal(0, "") == "msg_on_kill")
            {
                int mulScore = _comboData.scorePerMon * _nowScoreMul;
                _nowScore += mulScore;
                _nowScore = Mathf.Min(_nowScore, _comboData.needScore);
                _battleUI.SetScore($"{_nowScore}/{_comboData.needScore}");

                _nowComboCount++;
                // The combo counter shows from the second chained kill onward. Every kill restarts
                // the expiry wait, which is started by its string name so StopCoroutine can find
                // it.
                if (_nowComboCount >= 2)
                {
                    _battleUI.ShowCombo(_nowComboCount);
                }
                StopCoroutine("ComboWait");
                StartCoroutine("ComboWait");

                // The multiplier for the next kill comes from GetMul on the updated chain count.
                _nowScoreMul = _comboData.GetMul(_nowComboCount);
                _battleUI.SetScoreMul(_nowScoreMul);

                // Reaching the target stops the warning sound and every coroutine on this
                // component before coVictory starts. That includes the countdown, monster
                // generation and ComboWait.
                if (_nowScore >= _comboData.needScore)
                {
                    _isOver = true;
                    Ex.fmod_stop(tagTimeCount);
                    StopAllCoroutines();
                    StartCoroutine(coVictory());                   //胜利
                }
            }
            
            
            return null;
        }

        /// <summary>
        /// Runs expiredTime seconds after the latest kill. If no new kill restarts it, the chain
        /// and the multiplier reset and the combo display is hidden.
        /// </summary>
        private IEnumerator ComboWait()
        {
            yield return new WaitForSeconds(_comboData.expiredTime);
            _nowComboCount = 0;
            _nowScoreMul = 1;
            if (_battleUI != null)
            {
                _battleUI.SetScoreMul(_nowScoreMul);
                _battleUI.HideCombo();
            }
        }
    }
}
