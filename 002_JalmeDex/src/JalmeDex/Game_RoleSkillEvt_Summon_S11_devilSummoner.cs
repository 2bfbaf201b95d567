/*
 * Summons one creature per entry of fhu._refList in a ring around the caster, a portal or the
 * target, and tracks those summons so it can react when they die or are fake-killed. canUse allows
 * or blocks the skill depending on whether the caster has live summons. coSummon places each slot
 * and hands it to createNewSummon, which picks a rune variant prefab, records the summon in
 * _summonList and plays its effects. onMsg scans that list on each kill or delete message. It
 * fires the configured skill events once every tracked summon is fake-killed or none is alive.
 */
using CommonCode;

using Sirenix.OdinInspector;

using Spine;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 恶魔召唤师召唤技能 -- 第11赛季 --
    /// 区别,可以控制召唤物数量
    /// </summary>
    public class Game_RoleSkillEvt_Summon_S11_devilSummoner : Game_RoleSkillEvt_Summon, IGame_RoleSkill_UseCondition
    {
        [Header("------"), SerializeField, Tooltip("是否召唤_summon下所有的召唤物")]
        private bool _isSummonAll = true;

        /// <summary>
        /// When true, the skill can be used only while the caster has no live summon of its own;
        /// when false, only while it has at least one.
        /// </summary>
        [SerializeField, Tooltip("技能使用条件 召唤者没有召唤物时召唤")]
        private bool _useNotHasSummon = true;

        /// <summary>
        /// Collects the live entries of rSummonList whose rwSummoner is this skill's role, then
        /// checks whether that list is empty and compares the result with _useNotHasSummon. A
        /// missing or dead role always yields false, and rawData is not read.
        /// </summary>
        public bool canUse(params object[] rawData)
        {
            if (!_role || !_role.rIsAlive)
                return false;

            List<Game_Role> temp = new List<Game_Role>();

            foreach (var item in rSummonList)
            {
                if (item != null && item.rIsAlive)
                {
                    if (item.rwSummoner == _role)
                    {
                        temp.Add(item);
                    }
                }
            }

            // Example: with _useNotHasSummon true and two live summons, the check is true ==
            // false, so the skill cannot be used.
            if (_useNotHasSummon == (temp.Count == 0))
            {
                return true;
            }
            return false;
        }

        [SerializeField] private CommonCode.RefGameObject _addSummonPassiveSkill;

        [SerializeField]
        protected string _summonFakeKillMsgKey; //可以调用假死的消息，如果全部调用了假死 会触发技能下的事件 赛季11 地狱召唤师2技能弱点分析 里面会检测假死的召唤物数量

        [SerializeField]
        protected string _summonAllFakeKillMsgKey; //可以触发假死的消息

        [SerializeField]
        protected string _summonAllDieFireKey; //假死数量等于召唤物数量触发的事件

        protected override IEnumerator coSummon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            Game_Role summoner = role;
            Vector3 targetPos = (target != null) ? target.rTrans.position : role.rTrans.position;
            // For caster picks, portal summons use the portal position and other summons use the
            // caster's position. Any other pick uses the target's position, or the caster's
            // position when there is no target.
            Vector3 rolePos = (_pick == eChooseTarget.pick_caster) ? (key == _key_portal ? _portalPos : role.rTrans.position) : targetPos;
            Vector3 initDir = summoner.rwDir;
            float summonDisToCaster = (key == _key_portal) ? 0f : _summonDisToCaster; //召唤门位置明确，不需要附近

            float angle = 360f;

            // There is one ring slot per entry in fhu._refList; with 4 entries the slots are 90
            // degrees apart, and the first follows the summoner's facing.
            float angleInv = angle / fhu._refList.Length;
            reListSummons();

            for (int i = 0; i < fhu._refList.Length; i++)
            {
                if (i != 0)
                {
                    // The direction rotates before the placement checks, so a slot skipped below
                    // stays empty instead of shifting later summons.
                    initDir = CommonCode.Ex.rotateY(initDir, -angleInv);
                }
                Vector3 summonPos = rolePos + (initDir * summonDisToCaster);
                if (!_summonIsFly)
                {
                    // A ground summon is pulled back to the first obstruction on the line from the
                    // origin and snapped to terrain. If its stand grid is blocked, findMovePos is
                    // tried once, and the slot is dropped if that position is also blocked.
                    summonPos = Game_ExFunc.findLineBlockedPos(rolePos, summonPos, 1f);
                    summonPos = Game_ExFunc.fitOnTerrain(summonPos);
                    if (Ex.isBlocked(Game_TileMap.getStandGrid(summonPos)))
                    {
                        summonPos = Game_ExFunc.findMovePos(rolePos, summonPos, 1f);
                        summonPos = Game_ExFunc.fitOnTerrain(summonPos);
                        if (Ex.isBlocked(Game_TileMap.getStandGrid(summonPos)))
                        {
                            continue;
                        }
                    }
                }

                // Stops the rest of the ring if the summoner died during an earlier wait.
                if (summoner == null || !summoner.rIsAlive)
                {
                    break;
                }
                // Entry i of fhu._refList supplies the prefab for slot i, so the ring order
                // follows the list order.
                Game_Role summon = createNewSummon(summonPos, summoner, _skill, fhu._refList[i]._objType);
                if (rEnterInv > 0f)
                {
                    yield return new WaitForSeconds(rEnterInv);
                }
            }
        }

        /// <summary>
        /// Creates one summon and wires it into this skill: it uses a matching rune variant prefab
        /// if there is one, spawns the summon and records it in _summonList for onMsg. It then
        /// applies the existence timer, spawn effect, extra passive skill, enter sequence and
        /// buffs.
        /// </summary>
        protected Game_Role createNewSummon(Vector3 position, Game_Role role, Game_RoleSkill skill, RefGameObject summonRef)
        {
            GameObject loaded = null;
            int summonType = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summonType, true);
            // summonType is a 1-based index into typeList and is only used for values 1 to
            // typeList.Length. For example, summonType 2 searches _runeSummonList for summonRef's
            // resource name with typeList[1] appended.
            if (_runeSummonList.Length > 0 && summonType > 0 && summonType <= typeList.Length)
            {
                string key = summonRef.rResName + typeList[summonType - 1];
                foreach (var item in _runeSummonList)
                {
                    if (item.rResName == key)
                    {
                        loaded = item.loaded;
                        break;
                    }
                }
            }
            // A zero, out-of-range or unmatched summon type falls back to the plain prefab of
            // summonRef.
            if (loaded == null)
            {
                loaded = summonRef.loaded;
            }

            Game_Role summon = Game_ExFunc.generateSummon(loaded, position, role, skill);
            summon.addCell(this);
            if (summon)
                _summonList.AddLast(summon);
            else
                return null;
            // Only cast-type skills also record the summon on the skill's own rSummonRoleList.
            if (_skill.rSkillType == eRoleSkillType.cast)
                _skill.rSummonRoleList.AddLast(summon);
            if ((_existTime > 0.001f))
                doExistTime(role, summon, skill);

            if (_fxSummon.loaded != null)
            {
                // The same summonType picks a replacement effect from _fxSummonReps when that
                // array is not empty; otherwise the default effect is used. Either effect is
                // scaled by the summon's mass.
                if (_fxSummonReps.Length > 0 && summonType > 0 && summonType <= typeList.Length)
                {
                    Game_ExFunc.instFx(_fxSummonReps[summonType - 1].loaded, summon.getBonePos(_fxSummonBone), Game_ExFunc.getFxScale(summon.rMisc._mass));
                }
                else
                {
                    Game_ExFunc.instFx(_fxSummon.loaded, summon.getBonePos(_fxSummonBone), Game_ExFunc.getFxScale(summon.rMisc._mass));
                }
            }

            AddSummonPassiveSkill(summon);


            summonEnter(summon, position, role, skill);
            Game_ExFunc.calculateBuff(summon, role, skill);
            Game_Level.rwInst.addLevelBuff(summon);
            Game_Level.rwInst.addLevelSkill(summon);

            return summon;
        }

        /// <summary>
        /// Gives the summon the passive skill referenced by _addSummonPassiveSkill, passing its
        /// resource name for both name arguments; nothing happens when the reference has not
        /// loaded.
        /// </summary>
        protected void AddSummonPassiveSkill(Game_Role summon)
        {

            if (_addSummonPassiveSkill.loaded != null)
            {
                summon.setPassiveSkill(_addSummonPassiveSkill.rResName, _addSummonPassiveSkill.rResName, null);
            }

        }

        /// <summary>
        /// Reacts only to _summonFakeKillMsgKey or msg_on_del. The first argument is the message
        /// name; when it is absent the name defaults to msg_generic, which is then ignored.
        /// </summary>
        public override object onMsg(params object[] rawData)
        {
            string msg = rawData.getVal(0, "msg_generic");
            //当召唤物死亡时
            if (!(msg.Equals(_summonFakeKillMsgKey) || msg.Equals("msg_on_del")))
            {
                return null;
            }

            int fakeKill = 0;
            int unFakeKill = 0;
            // The fake-kill message is sent again through the caster on every handled message,
            // before the counts are taken.
            _role.notify(_summonFakeKillMsgKey, _role, null, _skill);
            foreach (var item in _summonList)
            {
                if (item == null) continue;
                // fakeKill counts tracked summons that are not in the fake-kill state, and
                // unFakeKill counts those still alive; both skip null entries.
                if (!item.rwFakeKill)
                {
                    fakeKill++;
                }
                if (item.rIsAlive)
                {
                    unFakeKill++;
                }
            }
            // Zero means every non-null tracked summon is fake-killed; an empty list also gives
            // zero and takes this branch.
            if (fakeKill <= 0)
            {
                _role.notify(_summonAllFakeKillMsgKey, _role, null, _skill);
            }
            // Example: with three summons, two fake-killed and one still up, fakeKill is 1 and
            // nothing fires. Once the third is fake-killed, fakeKill becomes 0, the skill events
            // fire and the list is cleared.
            if (fakeKill <= 0 || unFakeKill == 0)
            {
                _skill.fireEvts(_summonAllDieFireKey, _role, null, _skill);
                _summonList.Clear();
            }
            return null;
        }
    }
}
