/*
 * Creates mirror copies of the caster. The caster's properties are copied onto each copy, and
 * health is scaled by _hpRate. The caster can first vanish for a while. Then one more slot than
 * there are copies is laid out evenly in a circle around the caster's starting point. The caster
 * either moves to a random slot or the last slot is dropped, and each remaining slot gets a copy.
 * Each copy is chosen from a variant list by the skill's summon type, and may instead be given to
 * an existing merge summon. It enters invulnerable and stealthed until its entry animation
 * finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using JsonFx.Json;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Summon_MirrorBody : Game_RoleSkillEvt_Summon
    {
        [SerializeField] private float _hpRate = 1.0f;
        [SerializeField] private bool _selfNeedMove = false;
        [SerializeField] private RefGameObject _skillPfb;
        [SerializeField] private float _invisibleTime;

        private Vector3 _startPos;

        protected override IEnumerator coSummon(string key, Game_Role caster, Game_Role target,
            Game_RoleSkill skill)
        {
            // The starting point is captured before any wait, so every slot is measured from where
            // the cast began, even if the caster moves while invisible.
            _startPos = caster.rTrans.position;
            if (_invisibleTime > 0)
            {
                //必须要消失，不然AI会一直在控制角色，导致更改ROLE失效
                caster.disappear(true);
                // Nothing is spawned until _invisibleTime seconds have passed.
                yield return new WaitForSeconds(_invisibleTime);
            }

            reListSummons();
            var maxSummon = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.summon).max(1);
            var summonPerCast = _summonPerCast.max(1) + Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.summon_num);
            if (_summonAllCast)
            {
                summonPerCast = maxSummon;
            }

            // The per-cast count is the configured count plus the skill's summon_num bonus, or the
            // full cap when _summonAllCast is set, and is never more than maxSummon.
            summonPerCast = Mathf.Min(summonPerCast, maxSummon);

            #region Position

            _summonPerTotal = summonPerCast;
            var summonDisToCaster = _summonDisToCaster;
            // One extra slot is reserved for the caster. With 3 copies there are 4 slots 90°
            // apart: the first lies along the facing direction and each later one is rotated by
            // -90°.
            float frontAngle = 360f / (summonPerCast + 1);
            var frontDir = caster.rwDir;
            var bornPositions = new List<Vector3>();
            for (int i = 0; i < (summonPerCast + 1); i++)
            {
                if (i > 0)
                {
                    frontDir = CommonCode.Ex.rotateY(frontDir, -frontAngle);
                }

                Vector3 position = _startPos + frontDir * summonDisToCaster;
                if (!this._summonIsFly)
                {
                    // Walking copies are clamped to the first blocked point on the line and fitted
                    // to the terrain. Unlike the other summon types, there is no further check for
                    // a blocked grid.
                    position = Game_ExFunc.findLineBlockedPos(_startPos, position);
                    position = Game_ExFunc.fitOnTerrain(position);
                }

                bornPositions.Add(position);
            }

            if (this._selfNeedMove)
            {
                // The caster takes a random slot and reappears there, and that slot is removed, so
                // the copies fill the rest.
                var selfPosIdx = UnityEngine.Random.Range(0, bornPositions.Count);
                caster.rTrans.position = bornPositions[selfPosIdx];
                caster.disappear(false);
                bornPositions.RemoveAt(selfPosIdx);
            }
            else
            {
                caster.disappear(false);
                // Without self-movement, the caster stays where it is, and the last slot, the one
                // just before the facing direction, is left empty.
                bornPositions.RemoveAt(bornPositions.Count - 1);
            }

            if (this._fxSummon.loaded != null)
            {
                Game_ExFunc.instFx(this._fxSummon.loaded, caster.rTrans.position,
                    Game_ExFunc.getFxScale(caster.rMisc._mass));
            }

            #endregion

            #region Cell

            for (int i = 0; i < bornPositions.Count; i++)
            {
                // At the cap, the oldest summon in the list is removed and deleted before each new
                // one is made.
                if (this._summonList.First != null && this._summonList.Count >= maxSummon)
                {
                    var summon = this._summonList.First.Value;
                    this._summonList.RemoveFirst();
                    if (summon != null)
                    {
                        summon.del();
                    }
                }

                if (caster == null || !caster.rIsAlive)
                {
                    // Spawning stops as soon as the caster is dead.
                    break;
                }

                createNewSummon(bornPositions[i], caster, this._skill);
            }

            #endregion
        }
        protected override Game_Role createNewSummon(Vector3 position, Game_Role role, Game_RoleSkill skill)
        {
            // 分身1
            var rand = fhu.randChoose();
            GameObject loadedSummon = null;
            var summonType = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summonType);
            // summonType is a 1-based index into typeList; 0, negative or out-of-range values keep
            // the base entry.
            if (_runeSummonList.Length > 0 && summonType > 0 && summonType <= typeList.Length)
            {
                var resNameInMergeSsum = rand.rResName + typeList[summonType - 1];
                foreach (var runeSum in _runeSummonList)
                {
                    if (runeSum.rResName == resNameInMergeSsum)
                    {
                        loadedSummon = runeSum.loaded;
                        break;
                    }
                }
            }

            if (loadedSummon == null)
            {
                loadedSummon = rand.loaded;
            }

            var summon = Game_ExFunc.generateSummon(loadedSummon, position, role, skill);

            summon.addCell(this);
            // Properties are copied before any other setup, so the sacrifice check and the later
            // buffs see the copied values.
            SetSumProp(summon, role);

            #region 同类共生

            var sumSameSacrificial = Game_GlbRtData.rGlbRoleConditionData(role, "sumSameSacrificial");
            if (sumSameSacrificial > 0)
            {
                var roleTeam = Game_ExFunc.getRoleTeam(role, eRoleType.summon);
                Game_Role mergeTarget = null;
                foreach (Game_Role item in roleTeam)
                {
                    // The first merge role in the summoner's summon team takes the new copy.
                    if (item.isMergeRole)
                    {
                        mergeTarget = item;
                        break;
                    }
                }
                if (mergeTarget)
                {
                    role.rEvtManager.onSummonSameSacrificial(mergeTarget, summon);
                    // A sacrificed copy is handed to the merge target and null is returned. It is
                    // never added to _summonList and gets no entry sequence.
                    return null;
                }
            }

            #endregion

            role.rEvtManager.onSummonTogether(summon, skill, _summonPerTotal);
            // onSummonTogether runs before this check. If the summon no longer exists afterwards,
            // null is returned.
            if (summon)
            {
                if (!_summonList.Contains(summon))
                {
                    _summonList.AddLast(summon);
                }
            }
            else
            {
                _summonList.Remove(summon);
                return null;
            }

            if (_skill.rSkillType == eRoleSkillType.cast)
            {
                // Cast-type skills also record the summon on the skill's own list.
                _skill.rSummonRoleList.AddLast(summon);
            }

            if (_existTime > .001f)
            {
                doExistTime(role, summon);
            }
        
            summonEnter(summon, position, role, skill);

            Game_ExFunc.calculateBuff(summon, role, skill);
            Game_Level.rwInst.addLevelBuff(summon, true);
            if (_skillPfb.loaded)
            {
                // Gives the copy _skillPfb as a special skill whenever that prefab is loaded.
                summon.setSpSkill(_skillPfb.rResName,_skillPfb.rResName);
            }
            return summon;
        }
        private void SetSumProp(Game_Role sum, Game_Role role)
        {
            // Starts from a clone of the caster's property array, then writes each type's value as
            // computed for the caster, which gives the base values.
            var cloneData = role.getFData(false).Clone() as Game_Role_Property[];
            //初始化基准属性
            foreach (var pty in role.getFData(false))
            {
                Ex.setProp(cloneData, pty._type, Ex.getProp(role.getFData(false), pty._type, role));
            }

            // The level is set to zero before the data is written, and isLockLvData is set
            // afterwards.
            sum.setLv(0, 0, 0);

            foreach (var pty in cloneData)
            {
                if (pty._type == eRolePropType.hp)
                {
                    Ex.setProp(sum.rwInitData, pty._type,
                        Ex.getProp(cloneData, pty._type, role) * this._hpRate);
                    Ex.setProp(sum.rLvData, pty._type,
                        Ex.getProp(cloneData, pty._type, role) * this._hpRate);
                }
                else
                {
                    Ex.setProp(sum.rwInitData, pty._type, Ex.getProp(cloneData, pty._type, role));
                    Ex.setProp(sum.rLvData, pty._type, Ex.getProp(cloneData, pty._type, role));
                }
            }

            sum.isLockLvData = true;
            sum.reCalRoleData();
        }

        protected void summonEnter(Game_Role summon, Vector3 position, Game_Role role, Game_RoleSkill skill)
        {
            if (summon == null)
            {
                return;
            }
            Ex.fmod_play("", _sndSummon);
            if (this._fxSummon.loaded != null)
            {
                Game_ExFunc.instFx(this._fxSummon.loaded, position, Game_ExFunc.getFxScale(summon.rMisc._mass));
            }

            //进场时无敌
            summon.rwIgnoreDamage = true;
            //进场时隐身
            summon.rwStealth = true;

            //进场动画
            Action playEnter = () =>
            {
                if (summon == null)
                {
                    return;
                }

                if (summon.rAi != null)
                {
                    // The AI is switched off for the length of the entry animation and back on in
                    // the delayed callback.
                    summon.rAi.to(false);
                }

                float lockTimer = 0;
                if (this._summonStartClip.isNotNull())
                {
                    var trackEntry = summon.changeAni(this._summonStartClip, false, true);
                    if (trackEntry != null)
                    {
                        // The wait is the clip length divided by its time scale; a 1.2 s clip at
                        // scale 2 waits 0.6 s. Without a clip, the stand animation loops and the
                        // wait is zero.
                        lockTimer = trackEntry.Animation.Duration / trackEntry.TimeScale;
                    }
                }
                else
                {
                    summon.changeAni(summon.getBaseAni(eAniTypeBase.stand), true, true);
                }

                summon.delayCall(lockTimer, () =>
                {
                    if (summon != null && role != null)
                    {
                        summon.sumGenTime = Time.realtimeSinceStartup;
                        // The generate-summon message is sent only after the entry finishes, and
                        // only if both the summon and the summoner still exist.
                        role.notify("msg_on_generateSummon", role, summon, skill);
                        if (summon.rAi != null)
                        {
                            summon.rAi.to(true);
                        }
                        summon.rwIgnoreDamage = summon.rInitIgnoreDamage;
                        summon.rwStealth = summon.rInitStealth;
                    }
                });
            };

            // The placement runs on the summon's init event, not immediately.
            summon._evtInit += () =>
            {
                if (this._fadeTime > .01f)
                {
                    summon.fade(0, 1, this._fadeTime);
                    // With a fade, the copy slides from the owner's current position to its slot
                    // over _fadeTime while fading in, and the entry plays when the tween
                    // completes.
                    Vector3 startPos = _role.rTrans.position;
                    DOTween.To(() => { return 0f; }, (val) =>
                    {
                        Vector3 pos = Vector3.Lerp(startPos, position, val);
                        if (summon)
                        {
                            summon.rTrans.position = pos;
                        }
                    }, 1f, _fadeTime).OnComplete(() => { playEnter(); });
                }
                else
                {
                    if (summon)
                    {
                        // Without a fade, the copy snaps to its slot and the entry starts at once.
                        summon.rTrans.position = position;
                    }
                    playEnter();
                }
            };
        }
    }
}
