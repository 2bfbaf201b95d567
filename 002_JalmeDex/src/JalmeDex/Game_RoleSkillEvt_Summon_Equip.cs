/*
 * Summons the creature of the player's equipment skill whose equipment type is listed in _equips.
 * coSummon scans the player's runtime skills for the first skill whose summon prefab and item data
 * match, and stores the results in _summon and _summonSkill. It drops the pick if the resource
 * name is banned, then runs the base summon coroutine. createNewSummon relies on those two fields
 * being set by coSummon, and may swap in a rune variant chosen by the source skill's summonType.
 */
using System.Collections;
using CommonCode;
using UnityEngine;
using static JalmeDex.Ex;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Summon_Equip : Game_RoleSkillEvt_Summon
    {
        [SerializeField]
        private eItemEquipType[] _equips;
        /// <summary>
        /// When true, summons are generated with this event's skill; otherwise they use the
        /// equipment skill they came from.
        /// </summary>
        [SerializeField]
        private bool _useSelfSkill;
        [SerializeField]
        private RefGameObject[] _banSummon;
        protected RefGameObject _summon;
        protected Game_RoleSkill _summonSkill;

        private void Awake()
        {
            _onKey += " portal";
        }

        protected override IEnumerator coSummon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            // The cast ends at once if _player is missing or dead.
            if (_player == null || !_player.rIsAlive)
                yield break;
            // Reset on each cast, so an earlier pick does not carry over when nothing matches now.
            _summon = null;
            _summonSkill = null;
            foreach (var item in _player.rRtSkills)
            {
                if (item == null) continue;
                var pfb = item.rwSummonPfb;
                if (pfb == null || item.rwFromItemData == null)
                    continue;
                // Only the first item data entry is checked, and only equipment prefabs count.
                var upfb = Game_Item.getPfb(item.rwFromItemData[0]);
                var equip = upfb as Game_ItemEquip;
                if (equip == null)
                    continue;
                if (_equips.findIndex((val) =>
                    {
                        return val == equip.rEquipType;
                    }) > -1)
                {
                    // A matching skill with an empty reference list is passed over and the scan
                    // continues.
                    if (pfb._refList.Length > 0)
                    {
                        _summon = pfb._refList[0]._objType;
                        _summonSkill = item;
                        break;
                    }
                }
            }
            if (_summon == null || _summonSkill == null)
                yield break;
            var p = _summon.loaded.GetComponent<Game_Role>();
            // A pick whose resource name equals any _banSummon entry cancels the cast.
            if (_banSummon.find((val) =>
            {
                return val.rResName == _summon.rResName;
            }) != null)
                yield break;
            // Yielding the base coroutine runs its spawn loop as a nested routine within this
            // cast.
            yield return base.coSummon(key, role, target, skill);
        }

        protected override Game_Role createNewSummon(Vector3 position, Game_Role role, Game_RoleSkill skill)
        {
            GameObject pfb = null;

            // Rune variant lookup: with summonType 2, the name searched is the base resource name
            // plus typeList[1]. Values outside 1 to typeList.Length keep the plain prefab.
            int skillType = JalmeDex.Ex.getPropInt(_summonSkill.rRunData, eRoleSkillPropType.summonType, true);
            RefGameObject[] runeSummonList = null;
            var summonEvt = _summonSkill.GetComponent<Game_RoleSkillEvt_Summon>();
            if (summonEvt != null)
                runeSummonList = summonEvt.rRuneSummonList;
            if (runeSummonList != null && runeSummonList.Length > 0 && skillType > 0 && skillType <= typeList.Length)
            {
                //召唤物路径
                string sumPath = _summon.rResName + typeList[skillType - 1];
                foreach (var i in runeSummonList)
                {
                    if (i.rResName == sumPath)
                    {
                        pfb = i.loaded;
                        break;
                    }
                }
            }
            // Falls back to the plain prefab when no rune variant matched.
            if (pfb == null)
                pfb = _summon.loaded;

            if (pfb == null)
                return null;
            skill = _useSelfSkill ? skill : _summonSkill;
            var summon = Game_ExFunc.generateSummon(pfb, position, role, skill);
            //召唤队列
            _summonList.AddLast(summon);
            //召唤物添加召唤生命周期管理
            summon.addCell(this);
            //伤害异常清空召唤物
            if (_skill.rSkillType == eRoleSkillType.cast)
                _skill.rSummonRoleList.AddLast(summon);
            //存在时间
            if (_existTime > 0.001f)
                doExistTime(role, summon, null);
            //角色召唤物进场准备
            summonEnter(summon, position, role, skill);
            //计算角色数值
            Game_ExFunc.calculateBuff(summon, role, skill);
            //添加关卡buff
            Game_Level.rwInst.addLevelBuff(summon, true);
            //添加关卡技能
            Game_Level.rwInst.addLevelSkill(summon, true);

            return summon;
        }
    }
}
