/*
 * Runs a scripted season boss fight as a level subclass: init copies the season boss loot settings
 * into the level data, loads one arena map, prepares the player and UI, then starts coBossBattle.
 * That coroutine drives the fight in order: coOnReady clears extra maps and stages the team,
 * initBoss spawns the boss, coBoss_enter plays its entrance, and the fight loop runs
 * coBoss_secondState once when HP drops below a threshold. When the boss is fake-killed,
 * coBoss_FinalTest plays a last skill against the player and, if the player survives, drops
 * rewards and hands over to coOnEnd. The global mana and damage stop flags are set true during
 * every cutscene and cleared when control returns.
 */
using CommonCode;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace JalmeDex
{
    public class Game_Level_Season1Boss : Game_Level
    {
        #region 初始化
        /// <summary>
        /// Factory entry hiding the base create: msg[0] must be a GameObject; a missing or null
        /// entry returns null, otherwise the object is renamed and gets this component added.
        /// </summary>
        private new static CommonCode.IProduct create(params object[] msg)
        {
            GameObject pfb = CommonCode.Ex.getVal<GameObject>(msg, 0, null);
            if (pfb == null)
                return null;
            pfb.name = "SeasonBossBattle";
            return pfb.AddComponent<Game_Level_Season1Boss>();
        }

        //初始化
        public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
        {
            _data = data;

            // Boss loot settings always come from the season boss config singleton and overwrite
            // whatever the passed level data held, so dropLevelAward reads these values.
            _data._bossItemNum = Vals_SeasonBoss.Inst._bossItemNum;
            _data._bossLoot = Vals_SeasonBoss.Inst._bossLoot;

            _data._bossLootEx = Vals_SeasonBoss.Inst._bossLootEx;
            _data._bossItemCfgs = Vals_SeasonBoss.Inst._bossItemCfgs;

            _isInfinite = isInfinite;
            _mode = mode;
            _exData = exData;

            // Map loading must come first because coBossBattle and its helpers read _endMap; the
            // coroutine starts last, after player and UI are ready.
            initLoadMap();
            initPlayer(player);
            initTouchPlane();
            initUiAndOthers();

            StartCoroutine(coBossBattle());
        }

        #region 加载地图
        void initLoadMap()
        {
            Data_Map mapData = ResLoader.Load<Data_Map>("pfb/map/map_saiji_2");

            loadMap(mapData, true);

            // Only the first loaded map is opened here; coOnReady later opens every loaded map.
            _loadedMap[0].rwIsOpen = true;

            _lastGenMap.delayLoadOrGen(null, null, false);

            _endMap = _lastGenMap;

            // The stored start grid is used for _gogogoPos unless it is missing or blocked, in
            // which case a random ground grid of the same map is taken.
            Vector2I startPos = _endMap.rData._startGridPos;
            Game_TileMap_Grid grid = _endMap.getGrid(startPos.x, startPos.y);
            if (grid == null || grid.isBlocked())
            {
                grid = _endMap.randGetGroundGrid();
            }
            _gogogoPos = grid.rCenterPos;
        }
        #endregion

        #region 英雄初始化

        void initPlayer(Game_Role player = null)
        {
            // A living player passed in is reused as is; otherwise a new one is instantiated from
            // the player prefab.
            if (player != null && player.rIsAlive)
            {
                //使用之前已存在的
                wPlayer = player;
            }
            else
            {
                GameObject rolePfb = GameObject.Instantiate(Vals.Inst._pfbPlayer.loaded);
                wPlayer = rolePfb.GetComponent<Game_Role>();

                // Skills, skill slots, saved equips, skill cooldowns and saved perks are set up
                // only for a freshly created player; a reused player keeps its current state.
                _player.initSkills();
                _player.initPlayerSkillsSlot();
                _player.setEquips(Game_SaveLoad.rEquips, true);
                _player.instCdAllSkills();
                //执行perk
                _player.setPerks(Game_SaveLoad.getPerks(false), true);
                Game_ExFunc.refreshEquipNeedExp();
            }
            //灯光氛围
            Game_LightMgr lm = Glb<Game_LightMgr>.Inst;
            // Lighting and fog switch to the season boss preset, and the light follows the
            // player's transform.
            lm.changeLightState("season_boss", true);
            lm.changeFog("season_boss");
            lm.rwChaseTrans = _player.rTrans;

            Glb<Game_CamMgr>.Inst.clearTween();
            Game_SaveLoad.btRec_start(_data._id);
        }
        #endregion


        #region 召唤BOSS
        Game_Role initBoss()
        {           
            // Falls back to a random ground grid when the stored boss grid is missing or holds a
            // misc object tagged map_block; coBoss_enter repeats the same lookup to get the
            // entrance point.
            Game_TileMap_Grid grid = _endMap.getGrid(_endMap.rData._bossGridPos.x, _endMap.rData._bossGridPos.y);
            if (grid == null || (grid.rwMisc != null && grid.rwMisc.tag == eTag.map_block.ToString()))
            {
                Ex.log("no boss enter pos", Color.red);
                grid = _endMap.randGetGroundGrid();
            }
            Vector3 bossPos = grid.rCenterPos.fitOnTerrain();


            Data_Level_MonCfg bossCfg = Vals_SeasonBoss.Inst._seasonBossCfg;

            // The boss is spawned at the shared initial object position; coBoss_enter moves it to
            // its entrance point afterwards.
            GameObject rolePfb = GameObject.Instantiate(bossCfg._monRef.loaded, Const._objInitPos, Quaternion.identity);
            rolePfb.name = "finalBoss";
            Game_Role boss = rolePfb.GetComponent<Game_Role>();

            boss.setLv(bossCfg._lv, bossCfg._quality, bossCfg._exPower, bossCfg._equipPower);

            boss.initSkills(true);
            boss.rwDropTpye = eRoleDropType.boss;
            // Registered with false in the boss kill dictionary when spawned.
            _bossKillDic.Add(boss, false);

            // Level buffs and skills are applied after initSkills so they are added to the boss's
            // initialised skill set.
            addLevelBuff(boss, true);
            addLevelSkill(boss, true);

            

            return boss;
        }



        #endregion

        #region others
        void initUiAndOthers()
        {
            Ui_Battle uiBattle = Glb<Ui_Battle>.Inst;
            // Boss, next-level and battle record buttons and the dungeon button are hidden and
            // level info is blanked, since this arena has no level progression of its own.
            uiBattle.showBtnBoss(false);
            uiBattle.showBtnNextLevel(false);
            uiBattle.showBtRec(false);
            uiBattle.hideDungeonBtn();
            uiBattle.showLevelInfo("");
            uiBattle.wCanTouch = true;
        }
        #endregion
        #endregion

        #region Boss战协程
        IEnumerator coBossBattle()
        {
            // Staging must finish before the boss exists: coOnReady trims loaded maps and moves
            // the team to the start position.
            yield return coOnReady();

            Game_Role boss = initBoss();

            // Both stop flags stay set through the whole entrance cutscene and are cleared only
            // once the fight starts below.
            Game_GlbRtData._gStopManaCost = true;
            Game_GlbRtData._gStopCalDamage = true;
            yield return coBoss_enter(boss);
            Ui_CgMode.showCgMask(false, 0.4f);

            Ui_Battle uiBattle = Glb<Ui_Battle>.Inst;
            uiBattle.gameObject.to(true);
            Ui_BossStatus uiBossStatus = Glb<Ui_BossStatus>.Inst;
            uiBossStatus.gameObject.to(true);
            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("season", 2f);

            if (_player.rAi != null)
                _player.rAi.to(true);

            // Gathers living summons of the player that have an AI; summons without one stay where
            // coOnReady left them.
            List<Game_Role> summonList = new List<Game_Role>(3);
            foreach (var summon in GameRolesManager.rTeam_0)
            {
                if (summon != null && summon.rIsAlive && _player.mySummon(summon, eRoleType.summon))
                {
                    if (summon.rAi != null)
                        summonList.Add(summon);
                }
            }
            // Places summons evenly on a circle of radius 3 around the player, starting from the
            // flat direction toward the boss. With 3 summons the step is 120 degrees, so they
            // stand at 0, 120 and 240 degrees from that direction. If the boss is straight above
            // the player the flattened direction is zero and every summon lands on the player.
            if (summonList.Count > 0)
            {
                var center = _player.transform.position;
                var dir = (boss.rTrans.position - _player.rTrans.position);
                dir.y = 0;
                dir = dir.normalized;
                var angle = 360f / summonList.Count;
                float curAngle = 0;
                foreach (var summon in summonList)
                {
                    summon.transform.position = Quaternion.Euler(0, curAngle, 0) * dir * 3 + center;
                    summon.disappear(false);
                    if (summon.rAi != null)
                        summon.rAi.to(true);
                    curAngle += angle;
                }
            }


            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;
            bool secondState = false;

            // Polls once per frame until the boss object is destroyed or flagged as fake-killed;
            // secondState makes the HP phase play at most once.
            while (boss && !boss.rwFakeKill)
            {
                if (checkHP(boss) && !secondState)
                {
                    yield return coBoss_secondState(boss);
                    secondState = true;
                }
                yield return null;
            }
            // Damage stays off from here on, and the map monster coroutine is stopped so nothing
            // else spawns during the ending.
            Game_GlbRtData._gStopCalDamage = true;

            if (_coGenMapMon != null)
                StopCoroutine(_coGenMapMon);

            yield return null;

            Ex.fmod_stop("bgm");

            yield return coBoss_FinalTest(boss);
        }

        /// <summary>
        /// True when current HP over max HP is below the configured rate; for example with a rate
        /// of 0.5, 4000 of 10000 HP gives 0.4 and triggers the second phase.
        /// </summary>
        bool checkHP(Game_Role boss)
        {
            float cur = Ex.getProp(boss.getFData(), eRolePropType.rtHp, boss);
            float max = Ex.getProp(boss.getFData(), eRolePropType.hp, boss);
            return cur / max < Vals_SeasonBoss.Inst._HPRate;
        }

        IEnumerator coOnReady()
        {
            // Loads or generates the end map with the true flag before staging anything on it.
            _endMap.delayLoadOrGen(null, null, true);

            _isInBossFight = true;
            Glb<Ui_Battle>.Inst.gameObject.to(false);
            Ui_CgMode.showCgMask(true, 0.5f);
            Ex.fmod_stop("bgm");
            Ex.fmod_play("onBossComing", Vals_Audio.Inst["onBossComing"]);
            foreach (var map in _loadedMap)
            {
                map.rwIsOpen = true;
            }
            // The player and every qualifying summon are moved to the start position with AI off
            // and animation reset, so nobody acts during the entrance.
            _player.rTrans.position = getPlayerStartPos();
            if (_player.rAi != null)
                _player.rAi.to(false);
            _player.changeAni("", true);
            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("low", -1);

            foreach (var summon in GameRolesManager.rTeam_0)
            {
                if (summon != null && summon.rIsAlive && _player.mySummon(summon, eRoleType.summon))
                {
                    if (summon.rAi != null)
                    {
                        summon.rAi.to(false);
                        summon.disappear();
                        summon.changeAni("", true);
                        summon.rTrans.position = getPlayerStartPos();
                    }
                }
            }

            // Unloads one map per frame until no more than two remain, then waits two seconds
            // before the boss is spawned.
            while (_loadedMap.Count > 2)
            {
                unloadMap();
                yield return null;
            }
            yield return new UnityEngine.WaitForSeconds(2);
        }

        IEnumerator coBoss_enter(Game_Role boss)
        {
            yield return null;
            // fallTime sets both the rise duration and the wait; the far camera move takes three
            // quarters of it, 3 seconds for 4.
            float fallTime = 4;

            if (boss.rAi != null)
                boss.rAi.to(false);

            Glb<Ui_BossStatus>.Inst.gameObject.to(false);
            Game_CamMgr camMgr = Glb<Game_CamMgr>.Inst;
            camMgr.changeCamState("season_far", fallTime * 0.75f);
            Glb<Game_LightMgr>.Inst.setCgMode(true);
            Ex.fmod_play("", Vals_Audio.Inst["onBossWoosh"]);


            Game_TileMap_Grid grid = _endMap.getGrid(_endMap.rData._bossGridPos.x, _endMap.rData._bossGridPos.y);
            if (grid == null || (grid.rwMisc != null && grid.rwMisc.tag == eTag.map_block.ToString()))
            {
                Ex.log("no boss enter pos", Color.red);
                grid = _endMap.randGetGroundGrid();
            }
            Vector3 enterPos = grid.rCenterPos.fitOnTerrain();


            // The entrance height is forced to -2.5 regardless of terrain, and the boss starts 22
            // units below that at -24.5, facing the player start.
            enterPos.y = -2.5f;
            Vector3 temp = enterPos;
            temp.y -= 22;
            boss.rTrans.position = temp;
            boss.faceTo(getPlayerStartPos());

            // Smoke effect rises from the entrance point to a height of 2 over fallTime and ends
            // itself when its tween completes.
            Game_Fx fx = GameObject.Instantiate(Vals_SeasonBoss.Inst._startSmokeFxPfb.loaded, enterPos, Quaternion.identity).GetComponent<Game_Fx>();
            fx.setDir(boss.rwDir);
            temp = enterPos;
            temp.y = 2;
            fx.rTrans.DOMove(temp, fallTime).OnComplete
                (
                () =>
                {
                    fx.end();
                }
                );

            boss.changeAni("rc_xh", true);
            // The boss rises to the entrance point linearly after a one-second delay; the show
            // sound and first camera shake fire when the rise actually starts.
            boss.rTrans.DOMove(enterPos, fallTime).SetDelay(1).SetEase(Ease.Linear).OnStart
                (
                () =>
                {
                    Ex.fmod_play("onBossShow", Vals_Audio.Inst["onBossShow"]);
                    Game_RoleSkillEvt_CamShakeCfg cfg = Vals_SeasonBoss.Inst._enterShake;
                    var curve = Vals_SeasonBoss.Inst._enterShakeCurve;
                    camMgr.hitShake(cfg._time, cfg._power, cfg._shakeRate, curve);
                }
                );
            yield return new WaitForSeconds(fallTime);

            Ex.fmod_stop("onBossComing");
            Ex.fmod_play("", Vals_Audio.Inst["onBossEnter"]);
            Ex.fmod_stop("onBossShow");
            // Waits the landing clip's full duration; the shake and eye-open sound fire only when
            // the clip emits an event whose name starts with zhendong.
            yield return new WaitForSeconds(playAnimation(boss, "rc_luodi", "zhendong", () =>
            {
                Game_RoleSkillEvt_CamShakeCfg cfg = Vals_SeasonBoss.Inst._enterShake2;
                camMgr.hitShake(cfg._time, cfg._power, cfg._shakeRate, null);
                Ex.fmod_play(Vals_SeasonBoss.Inst._sndOpenEye, boss);
            }
            ));

            Glb<Game_LightMgr>.Inst.setCgMode(false);
            if (boss.rAi != null)
                boss.rAi.to(true);
            // Boss AI is enabled only after the landing, and the boss is told the entrance
            // position through the bossEnter message.
            boss.notify("msg_on_bossEnter", enterPos);
            Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_boss"]);
        }

        /// <summary>
        /// Pauses the fight for the angry cutscene: flags on, touch off, boss and whole team
        /// stopped, camera on the boss, then plays clip 1_2 and waits its length before restoring
        /// everything in reverse.
        /// </summary>
        IEnumerator coBoss_secondState(Game_Role boss)
        {
            Ex.fmod_play(Vals_SeasonBoss.Inst._sndHalfHP, boss);
            Game_GlbRtData._gStopManaCost = true;
            Game_GlbRtData._gStopCalDamage = true;
            Glb<Ui_Battle>.Inst.wCanTouch = false;
            boss.actionStop();
            if (boss.rAi != null)
                boss.rAi.to(false);
            setPlayerTeamState(false);

            Glb<Game_LightMgr>.Inst.changeLightState("season_boss_2", true);
            Glb<Game_LightMgr>.Inst.changeFog("season_boss_2");
            Glb<Ui_Battle>.Inst.gameObject.to(false);
            Ui_BossStatus uiBossStatus = Glb<Ui_BossStatus>.Inst;
            uiBossStatus.gameObject.to(false);
            Ui_CgMode.showCgMask(true, 0.5f);
            Game_CamMgr camMgr = Glb<Game_CamMgr>.Inst;
            camMgr.rwLookTrans = boss.rTrans;
            camMgr.changeCamState("season_angry", 1f);

            yield return new WaitForSeconds(playAnimation(boss, "1_2", "zhendong", () =>
            {
                Game_RoleSkillEvt_CamShakeCfg cfg = Vals_SeasonBoss.Inst._enterShake3;
                camMgr.hitShake(cfg._time, cfg._power, cfg._shakeRate, null);
            }
            ));

            Glb<Ui_Battle>.Inst.gameObject.to(true);
            uiBossStatus.gameObject.to(true);
            Ui_CgMode.showCgMask(false, 0.5f);
            camMgr.rwLookTrans = _player.rTrans;
            camMgr.changeCamState("season", 2f);
            // Team AI and boss AI are reenabled before the stop flags clear, so both sides resume
            // together.
            setPlayerTeamState(true);
            if (boss.rAi != null)
                boss.rAi.to(true);

            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;
            Glb<Ui_Battle>.Inst.wCanTouch = true;
        }

        IEnumerator coBoss_FinalTest(Game_Role boss)
        {
            Ex.fmod_play(Vals_SeasonBoss.Inst._sndDead, boss);
            Glb<Game_LightMgr>.Inst.changeLightState("season_boss_3", true);
            Glb<Game_LightMgr>.Inst.changeFog("season_boss_3");
            Game_GlbRtData._gStopManaCost = true;
            Game_GlbRtData._gStopCalDamage = true;
            Glb<Ui_Battle>.Inst.wCanTouch = false;
            Glb<Ui_BossStatus>.Inst.gameObject.to(false);
            //伪死效果
            boss.rwIgnoreDamage = true;
            boss.rwStealth = true;
            boss.actionStop();
            if (boss.rAi != null)
                boss.rAi.to(false);
            setPlayerTeamState(false);

            var entry = boss.changeAni(Vals_SeasonBoss.Inst._deadClip, false, false);
            entry.Complete += (e) => boss.changeAni(Vals_SeasonBoss.Inst._deadLoopClip, true);
            yield return new WaitForSeconds(entry.Animation.Duration);

            // After the death clip the boss gets a temporary base skill from the config and uses
            // it on the player; the coroutine then waits until the boss can act again or the
            // player dies.
            boss.setTempBaseSkill(Vals_SeasonBoss.Inst._finalTestSkill.loaded, true);
            boss.rBaseSkill.use(_player);
            while (!boss.canAction() && _player != null && _player.rIsAlive)
                yield return null;
            Game_GlbRtData._gStopManaCost = true;
            Game_GlbRtData._gStopCalDamage = true;

            // Rewards and the end sequence run only if the player survives that skill; otherwise
            // the coroutine simply ends.
            if (_player != null && _player.rIsAlive)
            {
                Ex.fmod_play("", Vals_Audio.Inst["onBossDie"]);

                Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);

                Game_ExFunc.timeCtrl(0, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);

                // Level loot is dropped first, then after 1.5 seconds the boss treasure is dropped
                // at the player's position.
                dropLevelAward();
                yield return new WaitForSeconds(1.5f);
                dropBossTreasue(_player.rTrans.position);

                // Saves 3 under bossStatu in the season one data.
                Season.SeasonDataOp.saveS1Data("bossStatu", 3, true);

                Ex.fmod_play("", Vals_Audio.Inst["onLevelVictory"]);
                yield return coOnEnd();
            }
        }

        IEnumerator coOnEnd()
        {
            Data_Level data = rwInst.rData;
            Game_ExFunc.sendGa("level", data._id, "clear", Game_SaveLoad.rMainWpName);
            //fix:level可能被修改导致传值不对，需要重新获取
            changeLightFogWeather(data, "normal", "normal", "normal");
            Game_CamMgr camMgr = Glb<Game_CamMgr>.Inst;
            camMgr.changeCamState("normal", 0.5f);
            camMgr.battleCamEnd();
            if (_player.rAi != null)
                _player.rAi.to(false);

            Glb<Ui_Battle>.Inst.gameObject.to(false);
            Glb<Ui_Battle>.Inst.refreshDungeonBtn();

            yield return new WaitForSeconds(0.4f);
            _player.endFreezeBuffs();
            yield return null;
            _player.actionStop();
            // Re-applies the empty animation on every update of a 0 to 1 tween over 0.5 seconds,
            // keeping the player in its reset pose while ending.
            Ex.fromTo
                (
                0, 1,
                (float val) =>
                {
                    _player.changeAni("", true);
                },
                0.5f
                );

            // Waits until every pending boss treasure has been handled before locking the screen
            // and changing level.
            while (_bossTreasureBuf != null)
                yield return null;
            Game_GlbFunc.screenLock("ui_msg_S1_Boss_victory", true, eScreenLock.msgBlink, "uiFx_arenaLoading");
            CommonCode.SaveLoad._allowAutoSave = true;

            // Returns to the saved play level; the second argument is true only when the play
            // level is not above the clear level.
            int preLv = Game_SaveLoad.rwPlayLevel;
            int clearLv = Game_SaveLoad.rwClearLevel;

            changeToLevel(Vals.Inst.getLevelByIndex(Game_SaveLoad.rwPlayLevel), preLv <= clearLv, eGame_Level_Change.blackScreen, null, null, () =>
            {
                // Runs after the level change, so it works on the new instance's player and not
                // the one from this fight.
                Game_Role player = rwInst.rPlayer;
                //随从动作
                if (player.rAi != null)
                    player.rAi.to(true);
                Glb<Ui_Battle>.Inst.gameObject.to(true);
                Glb<Ui_Battle>.Inst.wCanTouch = true;
                Game_ExFunc.checkEquipUpgrade(true);
                Game_ExFunc.cancelTimeCtrl();
                // Time is nearly frozen and DOTween is stopped while the magic book is opened; bgm
                // is halved.
                Game_ExFunc.timeScaleSet(0.0001f);
                Ex.fmod_volume("bgm", 0.5f);

                DOTween.timeScale = 0;
                Game_GlbRtData._gStopLootTimeCost = true;

                //解锁抽卡奖励的新角色
                if (!Game_SaveLoad.isGuideComplete("_hint_unlockAgentia"))
                {
                    Game_SaveLoad.setGuideComplete("_hint_unlockAgentia");
                }

                Glb<Game_CamMgr>.Inst.setCull(false);
                // If the magic book UI is not yet instantiated, it is created and opened behind a
                // loading screen lock that is released afterwards; otherwise it is opened
                // directly.
                if (Glb.getGlbInst(Vals.Inst._ui_refs._uiMagicBook.loaded) == null)
                {
                    Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_arenaLoading", () =>
                    {
                        Glb.glbInst(Vals.Inst._ui_refs._uiMagicBook.loaded).GetComponent<Ui_MagicBook>().IsOpen(true, false);
                        Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink);
                    });
                }
                else
                    Glb.glbInst(Vals.Inst._ui_refs._uiMagicBook.loaded).GetComponent<Ui_MagicBook>().IsOpen(true, false);

                // Finally releases the screen lock using an empty key.
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
            }, true
            );
        }
        #endregion
        #region ex func
        /// <summary>
        /// Plays a non-looping clip and returns its duration so callers can wait on it. Each
        /// animation event name is split on '#' and evt runs when the first part equals key; with
        /// an empty key evt never runs.
        /// </summary>
        float playAnimation(Game_Role role, string clipName, string key = "", System.Action evt = null)
        {
            var t = role.changeAni(clipName, false);
            t.Event += (trackEntry, e) =>
            {
                var strArray = e.Data.Name.Split('#');
                if (key.isNotNull() && strArray[0] == key)
                {
                    evt();
                }
            };
            return t.Animation.Duration;
        }
        #endregion
        #region boss
        protected void dropLevelAward()
        {
            // The number of rolls is picked at random from the configured item counts, and each
            // roll draws one item from the boss loot table; empty results are skipped without
            // replacement.
            int count = _data._bossItemNum.randChoose();
            for (int i = 0; i < count; i++)
            {
                RefGameObject refObj = Vals.Inst.RandLootItem(_data._bossLoot);
                if (refObj == null || refObj.loaded == null)
                {
                    continue;
                }

                Ex.log("final loot : " + refObj.rResName, default(Color), "");
                GameObject obj = refObj.loaded;
                Game_Item item = obj.GetComponent<Game_Item>();
                if (item.rType == eItemType.equip)
                {
                    // Equips are generated at the configured drop level plus the global addDropLv
                    // value (0 when absent), with the configured quality and power config and the
                    // prefab's sub type.
                    string eqT = Game_ItemEquip.genNewEquip(obj.name, _data._rBossItemCfg._dropItemLv + (int)Game_GlbRtData.rGlbRtData(
                        "addDropLv", 0), _data._rBossItemCfg._dropItemQuality,
                        (item as Game_ItemEquip).rSubType, _data._rBossItemCfg._dropItemPowerCfg, null, true);

                    Game_Level.rwInst.addBossTreasure(eqT);
                }
                else if (item.rType == eItemType.rune)
                {
                    // Runes are always generated at level 1; other item types are added by prefab
                    // name.
                    string runeId = Game_ItemRune.genNewRune(obj.name, 1);
                    Game_Level.rwInst.addBossTreasure(runeId);
                }
                else
                {
                    Game_Level.rwInst.addBossTreasure(obj.name);
                }
            }

            // Each extra loot entry is rolled independently: it drops when a random value from 0
            // to 1 is at or below its rate, then one id is chosen from its drop list.
            Data_Loot_ExGroup extendLootGroup = Vals.Inst._lootEx.getLootGroup(_data._bossLootEx);
            if (extendLootGroup != null)
            {
                foreach (Data_Loot_Ex extendLootItem in extendLootGroup._loots)
                {
                    if (Ex.rand(0f, 1f) <= extendLootItem.GetRate())
                    {
                        string dropId = extendLootItem._dropList.randChoose();
                        if (!dropId.isNull())
                        {
                            switch (extendLootItem._type)
                            {
                                // Dungeon shards drop only for an unlocked dungeon and become the
                                // id dungeonShard_ plus a random shard's id; the continue skips to
                                // the next loot entry without adding anything.
                                case LootExType.DungeonShard:
                                    if (Vals.Inst.isDungeonUnlocked(dropId))
                                    {
                                        dropId = "dungeonShard_" + Vals.Inst.randDungeonShard(dropId)._id;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    break;
                                case LootExType.Rune:
                                    // A rune entry drops only when its id resolves to a rune
                                    // prefab; the id is then replaced by a newly generated level 1
                                    // rune.
                                    Game_Item item = Game_Item.getPfb(dropId);
                                    if (item != null && item.rType == eItemType.rune)
                                    {
                                        dropId = Game_ItemRune.genNewRune(dropId, 1);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            Game_Level.rwInst.addBossTreasure(dropId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the state to the player, then to a separate list of its living summons, walked
        /// in reverse with each condition checked again before the state is applied.
        /// </summary>
        void setPlayerTeamState(bool open)
        {
            setRoleState(_player, open);

            List<Game_Role> summonList = new List<Game_Role>();
            foreach (var summon in GameRolesManager.rTeam_0)
            {
                if (summon != null && summon.rIsAlive && _player.mySummon(summon, eRoleType.summon))
                    summonList.Add(summon);
            }

            for (int i = summonList.Count - 1; i >= 0; --i)
            {
                var summon = summonList[i];
                if (summon != null && summon.rIsAlive && _player.mySummon(summon, eRoleType.summon))
                    setRoleState(summon, open);
            }
        }

        /// <summary>
        /// Opening only turns AI back on; closing stops the current action, turns AI off and resets
        /// the animation.
        /// </summary>
        void setRoleState(Game_Role role, bool open)
        {
            if (open)
            {
                if (role.rAi != null)
                    role.rAi.to(true);
            }
            else
            {
                role.actionStop();
                if (role.rAi != null)
                    role.rAi.to(false);
                role.changeAni("", true);
            }
        }
        #endregion
    }

    /// <summary>
    /// Serializable pair of a count and a time for one wave.
    /// </summary>
    [Serializable]
    public class DunSumoMonWave
    {
        public int count;
        public float time;
    }
    //Version 6.0 相扑
    [Serializable]
    public class DunSumoData
    {
        /// <summary>
        /// Serializable wave setup: a type string, a start delay and a list of waves that starts
        /// empty rather than null.
        /// </summary>
        public string type;
        public float startDelay;
        public List<DunSumoMonWave> waves = new List<DunSumoMonWave>();

    }
}
