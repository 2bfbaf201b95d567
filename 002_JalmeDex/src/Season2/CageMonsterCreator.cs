/*
 * Spawns repeated monster waves for the ghost cage group on the same GameObject, for as long as
 * the player is alive and the group reports its totems alive. CreateMonsters starts a coroutine
 * that waits the configured ready time, then runs waves in a loop. Each wave shows the battle
 * light, sound and birth effects, then removes dead entries from _monsters. It then spawns enough
 * monsters to bring the count back up to maxMonster, one per frame, and waits the wave interval.
 * Stop and killAllMon kill every tracked monster; killAllMon also kills living summons on team 1.
 * Awake must run first, since every method goes through _cageGroup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;

namespace Season2
{
    public class CageMonsterCreator : MonoBehaviour
    {
        /// <summary>
        /// Fetched in Awake; supplies the map, effect templates, battle light and per-wave timing.
        /// </summary>
        GhostCageGroup _cageGroup;
        /// <summary>
        /// Monsters spawned by this component; dead entries are pruned each wave, so its count caps
        /// the next spawn.
        /// </summary>
        List<Game_Role> _monsters = new List<Game_Role>();
        void Awake()
        {
            this._cageGroup = GetComponent<GhostCageGroup>();
        }

        public void CreateMonsters()
        {
            // Each call starts another independent loop; Stop halts all of them together.
            StartCoroutine(DoCreateMonsters());
        }

        public void Stop()
        {
            // Halting coroutines first means no wave can add monsters while the list is being
            // killed and cleared; pending entrance coroutines end too.
            StopAllCoroutines();
            JalmeDex.Ex.fmod_stop("s2_battleLight");
            // Any exception while killing is discarded, so the battle light below is still hidden.
            try
            {
                foreach (var item in _monsters)
                {
                    if (item != null && item.rIsAlive)
                    {
                        item.kill(Vector3.up, eKillType.normal);
                    }
                }
                _monsters.Clear();
            }
            catch
            {

            }
            _cageGroup.battleLight.gameObject.SetActive(false);
        }

        bool IsTotemsAlive()
        {
            return _cageGroup.IsTotemsAlive();
        }

        /// <summary>
        /// Each birth effect is cloned beside its template after its own delay, leaving the
        /// template itself unchanged.
        /// </summary>
        IEnumerator DoShowLight()
        {
            this.delayCall(_cageGroup.monBirthEffectDelay, () =>
            {
                GameObject.Instantiate(_cageGroup.monBirthEffect, _cageGroup.monBirthEffect.transform.parent).SetActive(true);
            });
            this.delayCall(_cageGroup.monBirthLightEffectDelay, () =>
            {
                GameObject.Instantiate(_cageGroup.monBirthLightEffect, _cageGroup.monBirthLightEffect.transform.parent).SetActive(true);
            });
            yield return null;
        }

        IEnumerator DoCreateMonsters()
        {
            yield return new WaitForSeconds(Season2BattleConfig.instance.data.battleReadyTime);
            while (true)
            {
                // Checked only at the start of a wave, so a wave already under way finishes before
                // the loop ends.
                if (Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive || !IsTotemsAlive())
                {
                    break;
                }

                JalmeDex.Ex.fmod_play("s2_battleLight", "event:/ghost/sum_enemy_hint_loop", default, null);
                _cageGroup.battleLight.gameObject.SetActive(true);
                StartCoroutine(DoShowLight());
                var timeOffSet = 0.5f;
                // With battleReadyTime 3 this waits 2.5s, plays the start cue, then waits 0.5s, so
                // the cue sounds half a second before the light goes off.
                var diff = _cageGroup.battleReadyTime - timeOffSet;
                yield return new WaitForSeconds(diff);
                JalmeDex.Ex.fmod_play("", "event:/ghost/sum_enemy_hint_start", default, null);
                yield return new WaitForSeconds(timeOffSet);
                _cageGroup.battleLight.gameObject.SetActive(false);
                JalmeDex.Ex.fmod_stop("s2_battleLight");

                // Walking backwards keeps RemoveAt from shifting entries that have not been
                // checked yet.
                for (int i = _monsters.Count - 1; i >= 0; i--)
                {
                    var mon = _monsters[i];
                    if ((mon == null || !mon.rIsAlive))
                    {
                        _monsters.RemoveAt(i);
                    }
                }
                int count = _monsters.Count;
                // With maxMonster 5 and 2 survivors, create is 3; if survivors reach the cap,
                // create is zero or less and nothing spawns. A null spawn is not retried, so a
                // wave can fall short.
                for (int i = 0, create = Season2BattleConfig.instance.data.maxMonster - count;
                    i < create; i++)
                {
                    var newMon = this.CreateOneMonster();
                    if (newMon != null)
                    {
                        _monsters.Add(newMon);
                    }
                    // Spreads instantiation over frames, one monster per frame.
                    yield return null;
                }

                yield return new WaitForSeconds(Season2BattleConfig.instance.data.monsterWaveInterval);
            }
        }

        /// <summary>
        /// Stats come from a random config in a random pack of the level's monster list, and the
        /// prefab is picked separately from the season config; returns null when no prefab or valid
        /// grid is found.
        /// </summary>
        Game_Role CreateOneMonster()
        {
            var ls = Game_Level.rwInst.rData._rLevelMonList;
            var monPack = ls.randGet();
            var map = _cageGroup.map;
            var monCfg = monPack.randChoose();
            GameObject pre = Season2BattleConfig.instance.RandomMonsterPre();
            if (pre == null)
            {
                return null;
            }
            // Up to 100 rerolls look for a grid that is empty or holds a role; after that the last
            // grid is kept.
            int tryCount = 0;
            var grid = map.randGetGroundGrid();
            while (grid.rwObj != null && !(grid.rwObj is Game_Role))
            {
                tryCount++;
                if (tryCount > 100)
                {
                    break;
                }
                grid = map.randGetGroundGrid();
            }

            tryCount = 0;
            // Grids tagged as map blocks are rerolled; after 300 tries the spawn is abandoned.
            while (true)
            {
                tryCount++;
                if (tryCount > 300)
                {
                    return null;
                }
                if (grid.rwMisc == null) break;
                if (grid.rwMisc.tag != eTag.map_block.ToString()) break;

                grid = map.randGetGroundGrid();
            }


            var go = GameObject.Instantiate(pre, Const._objInitPos, Quaternion.identity);
            go.name = pre.name;
            var role = go.GetComponent<Game_Role>();
            // Kills of these monsters don't count, and they drop nothing.
            role.notAddKillCount = true;
            role.rwDropTpye = eRoleDropType.none;
            role.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
            role.initSkills(true);
            Game_Role createRole = null;

            // Snapped to the terrain at the grid centre, and lifted 1000 units while the map's
            // rIsMoveEnd is still false.
            role.rTrans.position = Game_ExFunc.fitOnTerrain(grid.rCenterPos, float.MinValue) + (!map.rIsMoveEnd ? new Vector3(0, 1000, 0) : Vector3.zero);
            Game_Level.rwInst.addLevelBuff(role, true);
            Game_Level.rwInst.addLevelSkill(role, true);
            createRole = role;
            StartCoroutine(DoRoleRc(role));
            Game_ExFunc.instFxMonEnter(role.rTrans.position);

            return createRole;
        }

        /// <summary>
        /// Waits a frame, then disables AI while the "rc" clip plays once; its callback resets the
        /// animation and re-enables AI. If that never happens within 2 seconds, AI is re-enabled
        /// anyway.
        /// </summary>
        IEnumerator DoRoleRc(Game_Role mon)
        {
            yield return null;
            bool wait = true;
            var beginTime = Time.time;
            try
            {
                mon.rAi.to(false);
                mon.rAni.PlayAnimation("rc", false, () =>
                {
                    mon.changeAni("", true, true);
                    mon.rAi.to(true);
                    wait = false;
                });
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            while (wait)
            {
                if (beginTime + 2 < Time.time)
                {
                    // The monster may have been destroyed during the wait.
                    if (mon != null)
                    {
                        mon.rAi.to(true);
                    }
                    break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Unlike Stop, this leaves the wave loop running.
        /// </summary>
        public void killAllMon()
        {
            foreach (var mon in _monsters)
            {
                if (mon == null) continue;
                if (mon.rIsAlive)
                {
                    mon.kill(Vector3.up, eKillType.normal);
                }
            }
            _monsters.Clear();

            // Iterating a copy means a change to rTeam_1 during kill cannot break the enumeration.
            HashSet<Game_Role> set = new(GameRolesManager.rTeam_1);
            foreach (var role in set)
            {
                if (role == null) continue;
                if (role.rMisc._roleType != eRoleType.summon) continue;
                if (!role.rIsAlive) continue;

                role.kill(Vector3.up, eKillType.normal);
            }
        }
    }
}
