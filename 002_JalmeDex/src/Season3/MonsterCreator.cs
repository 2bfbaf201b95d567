/*
 * Spawns monsters for a level and tracks the ones it creates. BeginNaviFootMonsters spawns timed
 * waves near a moving navigator until it reports it is over, and calls onFail once the tracked
 * count reaches the configured cap. CreateOneWaveMonsters spawns a level's whole count at random
 * walkable grids. Both paths go through CreateOneMonsterAt, which rolls the type, adds the monster
 * to _monsters and hooks its death to OnMonDie. Starting either mode, or calling Stop, cancels the
 * running coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Ex = CommonCode.Ex;

namespace Season3
{
    public class MonsterCreator : MonoBehaviour
    {
        /// <summary>
        /// Monsters created here. A death removes its entry, and ClearInValidMonsters prunes null
        /// or dead entries before spawning.
        /// </summary>
        List<Game_Role> _monsters = new List<Game_Role>();
        public List<Game_Role> monsters { get { return _monsters;}}
        public Action<Game_Role> onMonDieEvent;
        S3SpaceManager _spaceManager;

        float _rEliteMonRate = 0; // 精英怪出现几率

        float _rStrengthenRate = 0; // 强化怪出现几率
        JalmeDex.Data_Level _data;
        S3MapDataLevel _s3LvData;
        NavigateFootPrint _naviFoot;

        void Awake()
        {
            _spaceManager = GetComponent<S3SpaceManager>();
        }

        /// <summary>
        /// Checks the global team list rather than _monsters, so living non-friendly roles not
        /// spawned here also count.
        /// </summary>
        public bool HasMonster()
        {
            foreach(var mon in GameRolesManager.rTeam_1)
            {
                if (mon != null && mon.rIsAlive && !mon.rIsFriendly)
                {
                    return true;
                }
            }

            return false;
        }

        public void BeginNaviFootMonsters(NavigateFootPrint naviFoot, JalmeDex.Data_Level data, S3MapDataLevel s3LvData, Action onFail, Action<Game_Role> onCreateMon)
        {
            _data = data;
            _s3LvData = s3LvData;
            _naviFoot = naviFoot;
            _rEliteMonRate = _data._eliteRate;
            _rStrengthenRate = _data._strengthenRate;
            StopAllCoroutines();
            StartCoroutine(DoNaviFootMonsters(onFail, onCreateMon));
        }

        private IEnumerator DoNaviFootMonsters(Action onFail, Action<Game_Role> onCreateMon)
        {
            _monsters.Clear();
            yield return null;
            int waveIndex = 0;
            // The player is read once. While it is null or dead, the loop only idles a frame at a
            // time until the navigator ends.
            Game_Role player = Game_Level.rwInst.rPlayer;
            while(true)
            {
                if (_naviFoot == null || _naviFoot.IsOver())
                {
                    break;
                }
                if (player == null || !player.rIsAlive)
                {
                    yield return null;
                    continue;
                }
                Vector3 naviFootPos = _naviFoot.transform.position;
                // With no grid under the navigator, the wave is skipped and retried next frame
                // without advancing waveIndex.
                Game_TileMap_Grid node = Game_TileMap.getStandGrid(naviFootPos);
                if (node != null && node.rMap != null)
                {
                    ClearInValidMonsters();
                    for (int i = 0; i < _s3LvData._monNumPerWave; ++i)
                    {
                        Vector3 pos = naviFootPos;
                        // Each monster goes to a random walkable node within 5 units of the
                        // navigator. If none is found, it goes to the navigator's own position.
                        var gGrid = ComBattleUtil.RandWalkableNodeNearPos(node.rMap, naviFootPos, 5.0f);
                        if (gGrid != null)
                        {
                            pos = gGrid.rCenterPos.fitOnTerrain();
                        }

                        var mon = CreateOneMonsterAt(pos);
                        if (mon != null)
                        {
                            onCreateMon?.Invoke(mon);
                        }
                        // Spawns one monster per frame and ends the wave early at the cap.
                        // Reaching the cap then ends the whole routine through onFail.
                        if (_monsters.Count >= SingletonConfig<Season3BattleConfig>.instance.data.maxMonNum)
                        {
                            break;
                        }
                        yield return null;
                    }

                    if (_monsters.Count >= SingletonConfig<Season3BattleConfig>.instance.data.maxMonNum)
                    {
                        onFail?.Invoke();
                        break;
                    }

                    float time;
                    // Delays past the end of the array reuse the last entry. With [10, 8, 5],
                    // waves 0, 1 and 2 wait 10, 8 and 5 seconds, and every later wave waits 5.
                    if (waveIndex < _s3LvData._monWaveIntervals.Length)
                    {
                        time = _s3LvData._monWaveIntervals[waveIndex];
                    }
                    else
                    {
                        time = _s3LvData._monWaveIntervals[_s3LvData._monWaveIntervals.Length-1];
                    }
                    float t = 0;
                    while(t < time)
                    {
                        // The delay only counts time while the player is alive, so it pauses
                        // during death.
                        if (player == null || !player.rIsAlive)
                        {
                            yield return null;
                            continue;
                        }
                        t += Time.deltaTime;
                        yield return null;
                    }
                    waveIndex++;
                }
                yield return null;
            }
        }

        public void CreateOneWaveMonsters(Game_TileMap map, JalmeDex.Data_Level data, Action<Game_Role> onCreateMon = null)
        {
            if (map == null)
                return;
            _data = data;
            int num = map.rData.getMonNum();
            // The extra count from the monNum_x global value is truncated: num 10 with monNum_x
            // 0.25 gives 10 + 2 = 12. Three waves make 36, all spawned one per frame with no pause
            // between waves.
            int count = num + (int)(num * Game_GlbRtData.rGlbRtData("monNum_x", 0));

            // 波数
            int wave = Ex.max(map.rData._customProps.monWaves, 1);
            int totalCount = count * wave;

            _rEliteMonRate = _data._eliteRate;
            _rStrengthenRate = _data._strengthenRate;
            StopAllCoroutines();
            StartCoroutine(DoCreateMonsters(map, totalCount, onCreateMon));
        }

        public void Stop()
        {
            // Stopping the coroutine ends spawning. If the loop over tracked monsters throws, the
            // exception is caught and ignored, and the list is left uncleared.
            StopAllCoroutines();
            try
            {
                foreach(var mon in _monsters)
                {
                    if (mon != null && mon.rAi != null)
                    {
                        mon.to(true);
                    }
                }
                _monsters.Clear();
            }
            catch (Exception e)
            {

            }
        }

        private void ClearInValidMonsters()
        {
            // Walks backwards so RemoveAt never shifts an entry not yet visited.
            for (int i = _monsters.Count-1;i >= 0; --i)
            {
                var val = _monsters[i];
                if (val == null || !val.rIsAlive)
                {
                    _monsters.RemoveAt(i);
                }
            }
        }

        private IEnumerator DoCreateMonsters(Game_TileMap map, int count, Action<Game_Role> onCreateMon)
        {
            yield return null;
            ClearInValidMonsters();
            for (int i = 0; i < count; ++i)
            {
                var mon = CreateOneMonster(map);
                if (mon != null)
                {
                    onCreateMon?.Invoke(mon);
                }
                if (_monsters.Count >= SingletonConfig<Season3BattleConfig>.instance.data.maxMonNum)
                {
                    break;
                }
                yield return null;
            }
        }

        private Game_Role CreateOneMonsterAt(Vector3 pos)
        {
            var pack = _data._monList.randGet();
            var cfg = pack.randChoose();
            var prie = cfg._monRef.loaded;
            if (prie == null)
                return null;

            MonType monType = MonType.Normal;
            // Elite is rolled first, and strengthen gets its own roll only if elite failed. With
            // rates 0.1 and 0.2, the strengthen chance is 0.9 × 0.2 = 0.18.
            if (UnityEngine.Random.Range(0.0f, 1.0f) < _rEliteMonRate)
            {
                monType = MonType.Elite;
            }
            else if (UnityEngine.Random.Range(0.0f, 1.0f) < _rStrengthenRate)
            {
                monType = MonType.Strengthen;
            }

            // Created at Const._objInitPos and moved to pos only after its level and skills are
            // set. The rename drops the "(Clone)" suffix that Unity adds.
            var monObj = UnityEngine.Object.Instantiate(prie, Const._objInitPos, Quaternion.identity);
            monObj.name = prie.name;
            var mon = monObj.GetComponent<Game_Role>();
            mon.notAddKillCount = true;
            // Only elites get the elite drop type; strengthened monsters drop as normal.
            mon.rwDropTpye = monType == MonType.Elite ? eRoleDropType.elite : eRoleDropType.normal;
            mon.rwMonType = monType;
            mon.setLv(cfg._lv, cfg._quality, cfg._exPower, cfg._equipPower);
            mon.initSkills();
            mon.rTrans.position = pos;

            mon.changeAni("");
            Game_Level.rwInst.addLevelBuff(mon);
            Game_Level.rwInst.addLevelSkill(mon);
            Game_Role outM = mon;

            Game_ExFunc.instFxMonEnter(mon.rTrans.position);
            _monsters.Add(mon);
            // The lambda captures mon, so the handler removes the right entry whatever arguments
            // the event passes.
            mon.rEvtManager._onDead += (Game_Role role, Game_RoleSkill skill)=>
            {
                OnMonDie(mon);
            };
            return outM;
        }

        private Game_Role CreateOneMonster(Game_TileMap map)
        {
            var pack = _data._monList.randGet();
            // This prefab only gates the call. CreateOneMonsterAt draws its own pack and config,
            // which may differ.
            var prie = pack.randChoose()._monRef.loaded;
            if (prie == null)
                return null;

            Game_TileMap_Grid gGrid = ComBattleUtil.RandWalkableGridPos(map);

            return CreateOneMonsterAt(gGrid.rCenterPos.fitOnTerrain());
        }

        private void OnMonDie(Game_Role mon)
        {
            _monsters.Remove(mon);
            onMonDieEvent?.Invoke(mon);
        }
    }
}
