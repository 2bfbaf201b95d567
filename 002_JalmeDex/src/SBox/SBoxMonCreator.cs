/*
 * Spawns monsters for a box tower's battle, placing each one on a random usable ground grid of the
 * tower's map. Each monster is drawn from the current level's monster list, gives no kill count or
 * drops, receives the level's buffs and skills, and then gets the floor's normal or elite buff
 * set.
 */
using CommonCode;
using JalmeDex;
using System;
using UnityEngine;

namespace SBox
{
    public class SBoxMonCreator : MonoBehaviour
    {
        /// <summary>
        /// Assigned in SBoxTower.Start; CreateElite and CreateOneMon read its map and floorData, so
        /// they must run after that.
        /// </summary>
        [NonSerialized]
        public SBoxTower boxTower;

        public void Stop()
        {
        }

        /// <summary>
        /// 要保证位置对炮塔不会被卡死
        /// </summary>
        Game_TileMap_Grid RandGetPos(Game_TileMap map, bool checkRole = false)
        {
            Game_TileMap_Grid grid = null;
            int count = 0;
            while (true)
            {
                count += 1;
                // Gives up after 150 tries; grid then holds the last candidate even if that
                // candidate failed the checks, and only a null grid is retried once more below.
                if (count > 150)
                {
                    break;
                }
                grid = map.randGetGroundGrid();
                if (grid == null)
                {
                    continue;
                }
                if (grid.isBlocked())
                {
                    continue;
                }
                // 有对象了
                if (checkRole && grid.rwObj != null)
                {
                    // Occupied grids are rejected only when checkRole is set, and both callers in
                    // this class use the default false.
                    if (grid.rwObj is Game_Role)
                    {
                        continue;
                    }
                }
                // Grids whose misc object is tagged map_block are rejected.
                if (grid.rwMisc != null)
                {
                    if (grid.rwMisc.tag == eTag.map_block.ToString())
                    {
                        continue;
                    }
                }
                break;
            }

            if (grid == null)
            {
                grid = map.randGetGroundGrid();
            }
            return grid;
        }



        /// 创建精英怪
        public Game_Role CreateElite()
        {
            var grid = RandGetPos(this.boxTower.map);
            return this.CreateMon(Game_ExFunc.fitOnTerrain(grid.rCenterPos), MonType.Elite);
        }

        /// 创建一个怪物
        public Game_Role CreateOneMon(MonType monType)
        {
            var grid = RandGetPos(this.boxTower.map);
            return this.CreateMon(Game_ExFunc.fitOnTerrain(grid.rCenterPos), monType);
        }

        Game_Role CreateMon(Vector3 pos, MonType monType)
        {
            if (Game_Level.rwInst == null)
            {
                return null;
            }
            // Picks a random pack and config from the current level's monster list; the config
            // gives both the prefab and the level stats.
            Data_Level_MonPack _data_level_monpack = Game_Level.rwInst.rData._monList.randGet(null);
            Data_Level_MonCfg _data_level_monCfg = _data_level_monpack.randChoose(null);
            GameObject prefab = _data_level_monCfg._monRef.loaded;

            // Instantiated at a fixed initial position, then moved to pos.
            GameObject clone = UnityEngine.Object.Instantiate(prefab, Const._objInitPos, Quaternion.identity);
            clone.name = prefab.name;
            Game_Role role = clone.GetComponent<Game_Role>();
            role.transform.position = pos;
            // The spawned monster adds nothing to the kill count and drops nothing.
            role.notAddKillCount = true;
            role.rwDropTpye = eRoleDropType.none;
            role.rwMonType = monType;
            role.notAddKillCount = true;
            role.setLv(_data_level_monCfg._lv, _data_level_monCfg._quality, _data_level_monCfg._exPower, _data_level_monCfg._equipPower);
            role.initSkills(true);
            // 设置顶层ani
            role.changeAni(string.Empty, true, true);
            // 关卡BUFF
            Game_Level.rwInst.addLevelBuff(role, true);
            Game_Level.rwInst.addLevelSkill(role, true);

            // Normal monsters get the floor's normalMonBuffs and elites get its eliteBuffs, each
            // at stack 1.
            var buffs = this.boxTower.floorData.normalMonBuffs;
            if (monType == MonType.Elite)
            {
                buffs = this.boxTower.floorData.eliteBuffs;
            }
            foreach (var buff in buffs)
            {
                if (buff.loaded != null)
                {
                    AddSkillOrBuff(role, buff.loaded, 1);
                }
            }
            Game_ExFunc.instFxMonEnter(role.rTrans.position);
            return role;
        }


        private MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj, int buffMul)
        {
            // Buffs are deleted before they are added, so reapplying a buff resets it rather than
            // stacking it; skills are cleared and then set at level buffMul - 1, which is 0 for
            // the multiplier 1 used above. The method returns the added buff or skill component.
            if (buffObj.GetComponent<Game_RoleBuff>() != null)
            {
                role.delBuff(buffObj.name);
                return role.addBuff(buffObj, role, null, 0, 0, true, false, buffMul, false, null, Array.Empty<object>());
            }
            else
            {
                string keyPre = buffObj.name;
                string key = keyPre;
                role.SetPassiveOrSPSkill(key, null, null, 0, null);
                return role.SetPassiveOrSPSkill(key, keyPre, null, buffMul - 1, null);
            }
        }
    }
}
