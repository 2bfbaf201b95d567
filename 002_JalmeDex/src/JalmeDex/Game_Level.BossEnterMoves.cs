/*
 * Four coroutines stage a boss entrance (falling, jumping, flying or walking) and follow one
 * shared sequence. Each picks an effect config by tag and switches to the entrance camera. It
 * places the boss and tweens it to enterPos, waiting frame by frame, then plays the arrival sounds
 * and effects and the rc_luodi animation. It then switches to the fight camera, whose callback
 * turns CG lighting off, sends msg_on_bossEnter, and plays rc_houjiao while forwarding its Spine
 * events to fireEvts. When Game_SaveLoad.isSkipBossEnter is set, only the fight-camera switch and
 * the message run. Two clearing methods release level state through exUnInit, and clearAll first
 * unloads every loaded tile map.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using CommonCode;
using Spine.Unity;
using Spine;
using DG.Tweening;
using Object = UnityEngine.Object;
using System.Collections;

namespace JalmeDex
{
    public abstract partial class Game_Level : Game_Cell, IProduct
    {
        /// <summary>
        /// Fall entrance: the boss starts 90 units straight above enterPos and moves down to it in
        /// 2 seconds at constant speed, so it descends at 45 units per second.
        /// </summary>
        protected IEnumerator coBoss_enter_fall(Game_Role boss, Vector3 enterPos)
        {
            // When the entrance is skipped, the boss is never moved or animated here; it stays
            // wherever it already is.
            if ( !Game_SaveLoad.isSkipBossEnter )
            {
                // The "fall" config supplies the prefab spawned on arrival and is passed to
                // fireEvts for the rc_houjiao events.
                var fxCfg = Vals.Inst._bossEnterCfg.find(val => val._tag == "fall");
                string camTag = "boss";
                float crossTime = 2;

                // A non-null per-boss tag replaces both the default "boss" tag and the 2 second
                // cross time together, so a boss cannot override only one of them.
                if ( boss.bossEnterCamSet.tag.isNotNull() )
                {
                    camTag = boss.bossEnterCamSet.tag;
                    crossTime = boss.bossEnterCamSet.crossTime;
                }

                // Unlike the later fight-camera switch, no callback is passed here, so lighting is
                // left as it is during the entrance.
                Glb<Game_CamMgr>.Inst.changeCamState(camTag, crossTime, false);

                // Vector3 is a struct, so raising the copy leaves enterPos at ground level for the
                // tween target and the spawn points. For example, enterPos (0,0,0) gives a start
                // of (0,90,0).
                var enterTopPos = enterPos;
                enterTopPos.y += 90;
                boss.rTrans.position = enterTopPos;
                boss.changeAni("rc_xh", true, true);
                // The facing direction is measured from the raised start point, not from enterPos,
                // so it includes the downward slope toward _gogogoPos.
                var dir = _gogogoPos - enterTopPos;
                boss.rwDir = dir.normalized;

                // coStop is shared by every wait in this coroutine. Each async step sets it to
                // true, and a callback clears it. If it were not reset before a wait, the loop
                // would exit at once.
                bool coStop = true;

                // OnStart fires when the tween begins playing, so the show sound starts together
                // with the movement.
                boss.rTrans.DOMove(enterPos, 2).SetEase(Ease.Linear).OnStart(() =>
                {
                    Ex.fmod_play("onBossShow", Vals_Audio.Inst["onBossShow"]);
                }).OnComplete(() =>
                {
                    coStop = false;
                });

                while ( coStop )
                    yield return null;

                // The arrival audio runs only after the tween's OnComplete. The coming sound is
                // stopped, the enter sound is played under an empty key, and the show sound
                // started in OnStart is stopped.
                Ex.fmod_stop("onBossComing");

                Ex.fmod_play("", Vals_Audio.Inst["onBossEnter"]);
                Ex.fmod_stop("onBossShow");

                Glb<Game_CamMgr>.Inst.hitShake(1, 1, 18);

                // The arrival effect is spawned at ground level (enterPos), not where the boss
                // started.
                Instantiate(fxCfg._bossEnter_end.loaded, enterPos, Quaternion.identity);

                coStop = true;
                // The Complete handler is attached to the track returned by changeAni. The
                // coroutine therefore resumes only after rc_luodi finishes.
                boss.changeAni("rc_luodi", false, true).Complete += (e) =>
                {
                    coStop = false;
                };

                while ( coStop )
                    yield return null;


                // The fight camera defaults to "high" with a 2 second cross time, and the same
                // override rule as the entrance camera applies. Its callback turns off CG mode on
                // the light manager.
                camTag = "high";
                crossTime = 2;
                if ( boss.bossFightCamSet.tag.isNotNull() )
                {
                    camTag = boss.bossFightCamSet.tag;
                    crossTime = boss.bossFightCamSet.crossTime;
                }

                Glb<Game_CamMgr>.Inst.changeCamState(camTag, crossTime, false, () =>
                {
                    Glb<Game_LightMgr>.Inst.setCgMode(false);
                });

                // The message is sent as soon as the camera switch is requested, without waiting
                // for it. The camera blend therefore overlaps rc_houjiao.
                boss.notify("msg_on_bossEnter", enterPos);


                coStop = true;
                var track = boss.changeAni("rc_houjiao", false, true);

                // Both handlers are attached after changeAni returns, which works because the
                // track's events and completion only fire on later animation updates.
                track.Complete += (e) =>
                {
                    coStop = false;
                };

                // Each Spine event raised by rc_houjiao is forwarded by name, together with fxCfg
                // and the boss, to fireEvts.
                track.Event += (t, e) =>
                {
                    fireEvts(fxCfg, boss, e.Data.Name);
                };

                while ( coStop )
                    yield return null;
            }
            else
            {
                // The skip path uses a shorter 1 second default cross time, but any per-boss fight
                // cross time still wins.
                string camTag = "high";
                float crossTime = 1;

                if ( boss.bossFightCamSet.tag.isNotNull() )
                {
                    camTag = boss.bossFightCamSet.tag;
                    crossTime = boss.bossFightCamSet.crossTime;
                }

                Glb<Game_CamMgr>.Inst.changeCamState(camTag, crossTime, false, () =>
                {
                    Glb<Game_LightMgr>.Inst.setCgMode(false);
                });

                boss.notify("msg_on_bossEnter", enterPos);
            }
        }

        /// <summary>
        /// Jump entrance: the boss starts 48 units along the player's rwDir from enterPos and 7.5
        /// below it. It then arcs to enterPos over 1.5 seconds after a 1.5 second delay.
        /// </summary>
        protected IEnumerator coBoss_enter_jump(Game_Role boss, Vector3 enterPos)
        {
            if ( !Game_SaveLoad.isSkipBossEnter )
            {
                var fxCfg = Vals.Inst._bossEnterCfg.find(val => val._tag == "jump");
                string camTag = "boss";
                float crossTime = 2;

                if ( boss.bossEnterCamSet.tag.isNotNull() )
                {
                    camTag = boss.bossEnterCamSet.tag;
                    crossTime = boss.bossEnterCamSet.crossTime;
                }

                Glb<Game_CamMgr>.Inst.changeCamState(camTag, crossTime, false);

                var bossStartPos = enterPos;
                // For example, with rwDir (1,0,0) and enterPos (0,0,0), the start is (48,-7.5,0).
                bossStartPos += _player.rwDir * 48;
                bossStartPos.y -= 7.5f;

                boss.rTrans.position = bossStartPos;

                // Facing is set here, unlike in the fall entrance, which writes rwDir directly.
                boss.faceTo(_gogogoPos);
                boss.changeAni("rc_xh", true, true);

                bool coStop = true;
                // Vals.Inst is cached so the tween setter does not look it up on every update.
                var vals = Vals.Inst;

                // The tween drives a float from 0 to 1, and the setter rebuilds the position from
                // it on each update. The position is a straight lerp plus _bossJumpCurve scaled by
                // 18 as extra height. At val 0.5 with a curve value of 1, y is -3.75 + 18 = 14.25.
                DOTween.To(() => 0f, val =>
                {
                    var lerpPos = Vector3.Lerp(bossStartPos, enterPos, val);
                    lerpPos.y += vals._curves._bossJumpCurve.Evaluate(val) * 18;
                    boss.rTrans.position = lerpPos;
                }, 1f, 1.5f).SetDelay(1.5f).SetEase(Ease.Linear).OnStart(() =>
                {
                    // Because OnStart fires after the 1.5 second delay, this effect appears 3
                    // units above the start point just as the jump begins. The same prefab is
                    // spawned again at enterPos on arrival.
                    Instantiate(fxCfg._bossEnter_end.loaded, bossStartPos + Vector3.up * 3, Quaternion.identity);
                    Ex.fmod_play("onBossShow", Vals_Audio.Inst["onBossShow"]);
                }).OnComplete(() =>
                {
                    coStop = false;
                });
                while ( coStop )
                    yield return null;

                Ex.fmod_stop("onBossComing");

                Ex.fmod_play("", Vals_Audio.Inst["onBossEnter"]);
                Ex.fmod_stop("onBossShow");

                Glb<Game_CamMgr>.Inst.hitShake(1, 1, 18);

                Instantiate(fxCfg._bossEnter_end.loaded, enterPos, Quaternion.identity);

                coStop = true;
                boss.changeAni("rc_luodi", false, true).Complete += (e) =>
                {
                    coStop = false;
                };

                while ( coStop )
                    yield return null;


                camTag = "high";
                crossTime = 2;
                if ( boss.bossFightCamSet.tag.isNotNull() )
                {
                    camTag = boss.bossFightCamSet.tag;
                    crossTime = boss.bossFightCamSet.crossTime;
                }

                Glb<Game_CamMgr>.Inst.changeCamState(camTag, crossTime, false, () =>
                {
                    Glb<Game_LightMgr>.Inst.setCgMode(false);
                });

                boss.notify("msg_on_bossEnter", enterPos);


                coStop = true;
                var track = boss.changeAni("rc_houjiao", false, true);

                track.Complete += (e) =>
                {
                    coStop = false;
                };

                track.Event += (t, e) =>
                {
                    fireEvts(fxCfg, boss, e.Data.Name);
                };

                while ( coStop )
                    yield return null;
            }
            else
            {
                string camTag = "high";
                float crossTime = 1;
                if ( boss.bossFightCamSet.tag.isNotNull() )
                {
                    camTag = boss.bossFightCamSet.tag;
                    crossTime = boss.bossFightCamSet.crossTime;
                }

                Glb<Game_CamMgr>.Inst.changeCamState(camTag, crossTime, false, () =>
                {
                    Glb<Game_LightMgr>.Inst.setCgMode(false);
                });

                boss.notify("msg_on_bossEnter", enterPos);
            }
        }

        /// <summary>
        /// Fly entrance: the boss starts 48 units along the player's rwDir and 16 above enterPos.
        /// It moves to enterPos in a straight line over 3 seconds.
        /// </summary>
        protected IEnumerator coBoss_enter_fly(Game_Role boss, Vector3 enterPos)
        {
            if ( !Game_SaveLoad.isSkipBossEnter )
            {
                var fxCfg = Vals.Inst._bossEnterCfg.find(val => val._tag == "fly");
                string camTag = "boss";
                float crossTime = 2;

                if ( boss.bossEnterCamSet.tag.isNotNull() )
                {
                    camTag = boss.bossEnterCamSet.tag;
                    crossTime = boss.bossEnterCamSet.crossTime;
                }

                Glb<Game_CamMgr>.Inst.changeCamState(camTag, crossTime, false);

                var bossStartPos = enterPos;
                bossStartPos += _player.rwDir * 48;
                bossStartPos.y += 16;

                boss.rTrans.position = bossStartPos;

                boss.faceTo(_gogogoPos);
                boss.changeAni("rc_xh", true, true);

                bool coStop = true;

                boss.rTrans.DOMove(enterPos, 3).SetEase(Ease.Linear).OnStart(() =>
                {
                    // The long show clip is played under the key "onBossShow", which is the key
                    // the stop after arrival uses.
                    Ex.fmod_play("onBossShow", Vals_Audio.Inst["onBossShowLong"]);
                }).OnComplete(() =>
                {
                    coStop = false;
                });

                while ( coStop )
                    yield return null;

                Ex.fmod_stop("onBossComing");

                Ex.fmod_play("", Vals_Audio.Inst["onBossEnter"]);
                Ex.fmod_stop("onBossShow");

                // Unlike the fall and jump entrances, no hitShake is triggered on arrival.
                Instantiate(fxCfg._bossEnter_end.loaded, enterPos, Quaternion.identity);

                coStop = true;
                boss.changeAni("rc_luodi", false, true).Complete += (e) =>
                {
                    coStop = false;
                };

                while ( coStop )
                    yield return null;


                camTag = "high";
                crossTime = 2;
                if ( boss.bossFightCamSet.tag.isNotNull() )
                {
                    camTag = boss.bossFightCamSet.tag;
                    crossTime = boss.bossFightCamSet.crossTime;
                }

                Glb<Game_CamMgr>.Inst.changeCamState(camTag, crossTime, false, () =>
                {
                    Glb<Game_LightMgr>.Inst.setCgMode(false);
                });

                boss.notify("msg_on_bossEnter", enterPos);


                coStop = true;
                var track = boss.changeAni("rc_houjiao", false, true);

                track.Complete += (e) =>
                {
                    coStop = false;
                };

                track.Event += (t, e) =>
                {
                    fireEvts(fxCfg, boss, e.Data.Name);
                };

                while ( coStop )
                    yield return null;
            }
            else
            {
                string camTag = "high";
                float crossTime = 1;
                if ( boss.bossFightCamSet.tag.isNotNull() )
                {
                    camTag = boss.bossFightCamSet.tag;
                    crossTime = boss.bossFightCamSet.crossTime;
                }

                Glb<Game_CamMgr>.Inst.changeCamState(camTag, crossTime, false, () =>
                {
                    Glb<Game_LightMgr>.Inst.setCgMode(false);
                });

                boss.notify("msg_on_bossEnter", enterPos);
            }
        }

        /// <summary>
        /// Move entrance: the boss starts 15 units along the player's rwDir at ground height. After
        /// a 1 second delay it moves to enterPos over 3 seconds, about 5 units per second.
        /// </summary>
        protected IEnumerator coBoss_enter_move(Game_Role boss, Vector3 enterPos)
        {
            if ( !Game_SaveLoad.isSkipBossEnter )
            {
                var fxCfg = Vals.Inst._bossEnterCfg.find(val => val._tag == "move");
                string camTag = "boss";
                float crossTime = 2;

                if ( boss.bossEnterCamSet.tag.isNotNull() )
                {
                    camTag = boss.bossEnterCamSet.tag;
                    crossTime = boss.bossEnterCamSet.crossTime;
                }

                Glb<Game_CamMgr>.Inst.changeCamState(camTag, crossTime, false);

                var bossStartPos = enterPos;
                bossStartPos += _player.rwDir * 15;

                boss.rTrans.position = bossStartPos;

                boss.faceTo(_gogogoPos);
                boss.changeAni("rc_xh", true, true);

                bool coStop = true;

                // OnStart comes after the delay, so the long show sound begins only when movement
                // starts.
                boss.rTrans.DOMove(enterPos, 3).SetEase(Ease.Linear).SetDelay(1).OnStart(() =>
                {
                    Ex.fmod_play("onBossShowLong", Vals_Audio.Inst["onBossShowLong"]);
                }).OnComplete(() =>
                {
                    coStop = false;
                });

                while ( coStop )
                    yield return null;

                Ex.fmod_stop("onBossComing");

                Ex.fmod_play("", Vals_Audio.Inst["onBossEnter"]);
                // Here the sound was played under the key "onBossShowLong", so it must be stopped
                // with that same key.
                Ex.fmod_stop("onBossShowLong");

                // This entrance spawns no arrival effect and no shake; fxCfg is used only by
                // fireEvts.
                coStop = true;
                boss.changeAni("rc_luodi", false, true).Complete += (e) =>
                {
                    coStop = false;
                };

                while ( coStop )
                    yield return null;

                camTag = "high";
                crossTime = 2;
                if ( boss.bossFightCamSet.tag.isNotNull() )
                {
                    camTag = boss.bossFightCamSet.tag;
                    crossTime = boss.bossFightCamSet.crossTime;
                }

                Glb<Game_CamMgr>.Inst.changeCamState(camTag, crossTime, false, () =>
                {
                    Glb<Game_LightMgr>.Inst.setCgMode(false);
                });

                boss.notify("msg_on_bossEnter", enterPos);


                coStop = true;
                var track = boss.changeAni("rc_houjiao", false, true);

                track.Complete += (e) =>
                {
                    coStop = false;
                };

                track.Event += (t, e) =>
                {
                    fireEvts(fxCfg, boss, e.Data.Name);
                };

                while ( coStop )
                    yield return null;
            }
            else
            {
                string camTag = "high";
                float crossTime = 1;
                if ( boss.bossFightCamSet.tag.isNotNull() )
                {
                    camTag = boss.bossFightCamSet.tag;
                    crossTime = boss.bossFightCamSet.crossTime;
                }

                Glb<Game_CamMgr>.Inst.changeCamState(camTag, crossTime, false, () =>
                {
                    Glb<Game_LightMgr>.Inst.setCgMode(false);
                });

                boss.notify("msg_on_bossEnter", enterPos);
            }
        }
        
        /// <summary>
        /// Only exUnInit runs here; _loadedMap and its tile maps are left loaded.
        /// </summary>
        public void ClearExcludeMap()
        {
            exUnInit();
        }

        /// <summary>
        /// Every non-null entry is unloaded by name before the list is emptied, because the names
        /// come from the entries themselves. Null entries are skipped, and exUnInit runs last.
        /// </summary>
        public void clearAll()
        {
            foreach ( var tileMap in _loadedMap )
            {
                if ( tileMap != null )
                    Game_TileMap.unload(tileMap.name);
            }

            _loadedMap.Clear();

            exUnInit();
        }
    }
}
