/*
 * Spawns extra monsters while the caster lives; fire does nothing. Start chooses the mode once. If
 * _repMonList has entries, a single coGenMapMon_boss run spawns _perWaveNum monsters from that
 * pack on random ground grids, levelled to the caster. Otherwise coCreateBossWave waits
 * _delayCreate seconds, then asks S4BattleManager for a boss wave of _perWaveNum every _createInv
 * of game time. OnDestroy stops whichever coroutine is running.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using Season4;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_CreateBossWave : Game_RoleSkillEvt
    {
        [SerializeField] float _delayCreate = 5f;
        [SerializeField] float _createInv = 10f;
        [SerializeField] int _perWaveNum = 10;
        [SerializeField] Data_Level_MonPack _repMonList;//自定义配置的可随机生成
        Game_RoleSkill _skill = null;
        Game_Role _role = null;
        // Start is called before the first frame update
        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            if (_repMonList._refList.Length > 0)
            {
                StartCoroutine( coGenMapMon_boss( Game_Level.rwInst.rLastMap, _perWaveNum, _perWaveNum, 1 ) );
            }
            else
            {
                StartCoroutine( coCreateBossWave() );
            }
        }

        void OnDestroy()
        {
            StopAllCoroutines();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            
        }

        IEnumerator coCreateBossWave()
        {
            // WaitForSeconds follows Unity's scaled time, while the intervals below add up
            // Glb.rGameDTime.
            yield return new WaitForSeconds( _delayCreate );

            // The loop repeats each interval until the caster dies; the inner loop breaks early on
            // death, and the next check then skips the request.
            while (_role.rIsAlive)
            {
                float timeStamp = 0f;
                while (timeStamp < _createInv)
                {
                    if (!_role.rIsAlive)
                        break;

                    timeStamp += Glb.rGameDTime;
                    yield return null;
                }

                // When there is no S4BattleManager instance, no wave is requested, but the loop
                // keeps running.
                if (_role.rIsAlive && S4BattleManager.instance)
                {
                    S4BattleManager.instance.CreateBossWave(_perWaveNum);
                }
            }
        }

        public IEnumerator coGenMapMon_boss( Game_TileMap map, int totalGenNum, int waveGen, int waveNum )
        {
            Data_Level_MonPack randMonList = _repMonList;
            if( totalGenNum > 0 )
            {
                for( int waveI = 0; waveI < waveNum; ++waveI )
                {
                    for( int i = 0; i < waveGen; ++i )
                    {
                        // Each spawn draws a fresh random entry from the pack.
                        var monPfb = randMonList.randChoose()._monRef.loaded;

                        Game_TileMap_Grid gird = map.randGetGroundGrid();
                        // A grid holding something other than a role is rerolled; an empty grid or
                        // one holding a role is accepted.
                        while( gird.rwObj != null && !(gird.rwObj is Game_Role) )
                        {
                            gird = map.randGetGroundGrid();
                        }

                        // A grid whose misc object carries the map_block tag is rerolled as well.
                        while( gird.rwMisc != null && gird.rwMisc.tag == eTag.map_block.ToString() )
                            gird = map.randGetGroundGrid();

                        // Logs the prefab name and the caster's level, quality and power values in
                        // yellow.
                        CommonCode.Ex.log( $"生成{monPfb.name} 等级{_role.rLv} 品质{_role.rQuality} 额外调整{_role.rExPower} 装备品质加成{_role.rEquipPower}",Color.yellow );
                        GameObject gObj = GameObject.Instantiate( monPfb, Const._objInitPos, Quaternion.identity );
                        gObj.name = monPfb.name;

                        Game_Role role = gObj.GetComponent<Game_Role>();
                        // The monster copies the caster's level, quality and power values, then
                        // gets its skills before being moved onto the terrain-fitted grid centre.
                        role.setLv( _role.rLv, _role.rQuality, _role.rExPower, _role.rEquipPower );
                        role.initSkills();
                        role.rwDropTpye = eRoleDropType.normal;
                        role.rTrans.position = gird.rCenterPos.fitOnTerrain( float.MinValue );
                        role.changeAni( "" );

                        // Level buffs and skills are added after the monster is set up and placed.
                        Game_Level.rwInst.addLevelBuff( role );
                        Game_Level.rwInst.addLevelSkill( role );
                        Game_ExFunc.instFxMonEnter( role.rTrans.position );

                        // totalGenNum counts down across all waves. Example: a total of 10 with
                        // waveGen 10 and waveNum 1 stops after the tenth spawn, without that
                        // spawn's extra frame.
                        if( --totalGenNum < 1 ) break;

                        yield return null;
                    }

                    yield return null;
                    // Every wave, the last one included, waits until
                    // GameRolesManager.rTeam_1_Count drops to zero.
                    while( GameRolesManager.rTeam_1_Count > 0 )
                    {
                        yield return null;
                    }

                    if( totalGenNum < 1 ) break;
                }
            }
        }
    }
}
