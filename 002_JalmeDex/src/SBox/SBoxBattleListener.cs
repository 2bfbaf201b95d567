/*
 * Runs one treasure-box battle as a coroutine. BeginBattle spawns an elite and the floor's count
 * of normal monsters through the tower's monster creator, one per frame, and tracks them in a
 * shared list that each monster's death event prunes. Every frame the loop reports a loss to the
 * tower when the player is gone or neither alive nor reviving. While the battle UI is active, it
 * reports a win once no tracked monster is alive. Stop cancels the coroutine and empties the list,
 * and boxTower must be assigned before BeginBattle.
 */
using JalmeDex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SBox
{
    // 战斗监听器
    public class SBoxBattleListener : MonoBehaviour
    {
        /// <summary>
        /// Assigned from code rather than serialized; ListenBattle and both finish paths
        /// dereference it, so it must be set before the battle starts.
        /// </summary>
        [System.NonSerialized]
        public SBoxTower boxTower;
        /// <summary>
        /// Monsters still counted toward the win check, pruned both by death events and by the
        /// per-frame scan.
        /// </summary>
        private List<Game_Role> _monsters = new List<Game_Role>();
        private Game_Role _elite;

        public void BeginBattle()
        {
            StartCoroutine(ListenBattle());
        }

        public void Stop()
        {
            StopAllCoroutines();
            _monsters.Clear();
        }

        /// <summary>
        /// Besides removing the monster that died, sweeps out every entry that was destroyed or is
        /// no longer alive, so after each death only live monsters remain.
        /// </summary>
        void onMonDieEvent(Game_Role mon)
        {
            _monsters.Remove(mon);
            for (int i = _monsters.Count - 1; i >= 0; i--)
            {
                var item = _monsters[i];
                if (item == null || !item.rIsAlive)
                {
                    _monsters.RemoveAt(i);
                    continue;
                }
            }
        }

        IEnumerator ListenBattle()
        {
            // Cleared first so leftovers from an earlier run are not counted in this battle's win
            // check.
            _monsters.Clear();

            _elite = boxTower.monCeator.CreateElite();
            if (_elite != null)
            {
                _elite.rEvtManager._onDead += (Game_Role caster, Game_RoleSkill skill) => { onMonDieEvent(_elite); };
                _monsters.Add(_elite);
            }

            int monCount = boxTower.floorData.monCount;
            for (int i = 0; i < monCount; i++)
            {
                var mon = boxTower.monCeator.CreateOneMon(MonType.Normal);
                if (mon != null)
                {
                    mon.rEvtManager._onDead += (Game_Role caster, Game_RoleSkill skill) => { onMonDieEvent(mon); };
                    _monsters.Add(mon);
                }

                // Yields after each spawn so creation is spread across frames; with monCount 5 the
                // normal spawns take five frames.
                yield return null;
            }

            var uiBattle = CommonCode.Glb<Ui_Battle>.Inst;
            while (true)
            {
                // The player check runs before the UI check, so a loss is reported even while the
                // battle UI is hidden.
                if (Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAliveOrRevive)
                {
                    OnPlayerDie();
                    break;
                }

                // While the battle UI is missing or inactive the win check is skipped, and this
                // path waits two frames per pass: once here and once at the end of the loop.
                if (uiBattle == null || !uiBattle.gameObject.activeSelf)
                {
                    yield return null;
                }
                else
                {
                    bool hasAlive = false;
                    // The scan stops at the first live monster from the end, so dead entries in
                    // front of it are left for later scans or death events.
                    for (int i = _monsters.Count - 1; i >= 0; i--)
                    {
                        var mon = _monsters[i];
                        if (mon == null || !mon.rIsAlive)
                        {
                            _monsters.RemoveAt(i);
                            continue;
                        }

                        hasAlive = true;
                        break;
                    }

                    // With no live monsters left, including when none spawned at all, monster
                    // creation is stopped and the win is reported.
                    if (!hasAlive)
                    {
                        Debug.Log("获得宝箱成功");
                        boxTower.monCeator.Stop();
                        yield return OnSuccess();
                        break;
                    }
                }

                yield return null;
            }
        }

        void OnPlayerDie()
        {
            boxTower.OnFinishBattle(false);
        }

        IEnumerator OnSuccess()
        {
            // Waits one frame before reporting the win to the tower.
            yield return null;
            boxTower.OnFinishBattle(true);
        }
    }
}
