/*
 * Scatters summons at random points around an anchor, then drops or flies each one in from the
 * caster's height. The anchor is the caster, the portal position for the portal key, or the
 * target, depending on _pick. Each point has a random angle and a random distance of up to
 * _summonDisToCaster. Points that stay blocked are skipped. Each summon is created at the caster's
 * height above its point, and a summon with a start clip is then moved to the point over a random
 * fly time. After each cast, the per-cast count can grow by _summonPerCastAdd up to the cap.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Summon_RandomFall : Game_RoleSkillEvt_Summon
    {
        /// <summary>
        /// Each summon's flight time is drawn from this range through RandVal.
        /// </summary>
        [SerializeField] private ValMinMax _flyTime;

        protected override IEnumerator coSummon(string key, Game_Role role, Game_Role target,
            Game_RoleSkill skill)
        {
            var summoner = role;
            var summonMax = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.summon).max(1);
            Vector3 targetPos = target != null ? target.rTrans.position : role.rTrans.position;
            // With _pick 0, the anchor is the portal position for the portal key and the caster
            // otherwise. Any other _pick uses the target, or the caster when there is no target.
            Vector3 rolePos = _pick == 0 ? key == _key_portal ? _portalPos : role.rTrans.position : targetPos;

            Vector3 dir = summoner.rwDir;
            // For the portal key, the radius is zero, so every summon lands on the portal point.
            var summonDisToCaster = key == _key_portal ? 0 : _summonDisToCaster;
            var summonPerCast = _summonPerCast.max(1) + Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.summon_num);
            if (_summonAllCast)
            {
                summonPerCast = summonMax;
            }

            summonPerCast = UnityEngine.Mathf.Min(summonPerCast, summonMax);
            _summonPerTotal = summonPerCast;
            Vector3 realDir = dir;
            reListSummons();
            for (int i = 0; i < summonPerCast; i++)
            {
                realDir = CommonCode.Ex.rotateY(dir, CommonCode.Ex.rand(0, 360));
                // A random angle from Ex.rand(0, 360) turns the facing direction, and a random
                // distance of up to the radius gives the point.
                Vector3 position = rolePos + realDir * CommonCode.Ex.rand(0, summonDisToCaster);
                if (!this._summonIsFly)
                {
                    position = Game_ExFunc.findLineBlockedPos(rolePos, position);
                    position = Game_ExFunc.fitOnTerrain(position);
                    if (Ex.isBlocked(Game_TileMap.getStandGrid(position)))
                    {
                        position = Game_ExFunc.findMovePos(rolePos, position);
                        position = Game_ExFunc.fitOnTerrain(position);
                        if (Ex.isBlocked(Game_TileMap.getStandGrid(position)))
                        {
                            // A point that is still blocked after the fallback is skipped without
                            // a retry, so a cast can make fewer summons than planned.
                            continue;
                        }
                    }
                }

                // The oldest summon is evicted at the cap only for points that passed the block
                // check.
                if (this._summonList.First != null && this._summonList.Count >= summonMax)
                {
                    var summon = this._summonList.First.Value;
                    this._summonList.RemoveFirst();
                    if (summon != null)
                    {
                        summon.del();
                    }
                }

                if (summoner == null || !summoner.rIsAlive)
                {
                    break;
                }

                createNewSummon(position, summoner, this._skill);
                if (this.rEnterInv > 0)
                {
                    yield return new WaitForSeconds(this.rEnterInv);
                }
            }

            if (_summonPerCastAdd != 0)
            {
                // The count grows after each cast and never exceeds the cap. With a count of 2, an
                // add of 1 and a cap of 4, casts make 2, then 3, then 4, then 4 summons.
                _summonPerCast += _summonPerCastAdd;
                _summonPerCast = Mathf.Min(_summonPerCast, summonMax);
            }
        }

        protected override Game_Role createNewSummon(Vector3 position, Game_Role role, Game_RoleSkill skill)
        {
            // 分身1
            var rand = fhu.randChoose();
            GameObject loadedSummon = null;
            var summonType = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summonType);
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

            var summonPos = position;
            // The summon is created at the caster's height above its point; summonEnter moves it
            // down to the real point.
            summonPos.y = role.rTrans.position.y;
            var summon = Game_ExFunc.generateSummon(loadedSummon, summonPos, role, skill);

            // The summon is added to the list at once, so it counts towards the cap even if it is
            // later sacrificed. The Contains check below keeps it from being added twice.
            _summonList.AddLast(summon);
            summon.addCell(this);

            #region 同类共生

            var sumSameSacrificial = Game_GlbRtData.rGlbRoleConditionData(role, "sumSameSacrificial");
            if (sumSameSacrificial > 0)
            {
                var roleTeam = Game_ExFunc.getRoleTeam(role, eRoleType.summon);
                Game_Role mergeTarget = null;
                foreach (Game_Role item in roleTeam)
                {
                    if (item.isMergeRole)
                    {
                        mergeTarget = item;
                        break;
                    }
                }

                if (mergeTarget)
                {
                    role.rEvtManager.onSummonSameSacrificial(mergeTarget, summon);
                    // A sacrificed summon goes to the first merge role in the team, and null is
                    // returned.
                    return null;
                }
            }

            #endregion

            role.rEvtManager.onSummonTogether(summon, skill, _summonPerTotal);
            if (summon)
            {
                if (!_summonList.Contains(summon))
                {
                    _summonList.AddLast(summon);
                }
            }
            else
            {
                return null;
            }

            Ex.fmod_play("", _sndSummon);
            if (_skill.rSkillType == eRoleSkillType.cast)
            {
                _skill.rSummonRoleList.AddLast(summon);
            }

            if (_existTime > .001f)
            {
                doExistTime(role, summon);
            }

            summonEnter(summon, position, role, skill);

            Game_ExFunc.calculateBuff(summon, role, skill);
            Game_Level.rwInst.addLevelBuff(summon, true);
            // Besides the level buffs, this variant also applies the level skills.
            Game_Level.rwInst.addLevelSkill(summon, true);
            return summon;
        }

        public override void summonEnter(Game_Role summon, Vector3 position, Game_Role role, Game_RoleSkill skill)
        {
            if (summon == null)
                return;

            //透明
            if (_fadeTime > .01f)
            {
                summon.fade(0, 1, _fadeTime);
            }

            Ex.fmod_play("", _sndSummon);


            //召唤时机
            if (this._summonStartClip.isNotNull())
            {
                // The flight is set up on the summon's init event. Until it lands, the summon is
                // invulnerable and stealthed, and its AI is off.
                summon._evtInit += () =>
                {
                    if (summon == null)
                    {
                        return;
                    }

                    if (summon.rAi != null)
                    {
                        summon.rAi.to(false);
                    }

                    summon.rwIgnoreDamage = true;
                    summon.rwStealth = true;
                    summon.sumGenTime = Time.realtimeSinceStartup;
                    summon.changeAni(this._summonStartClip, false, false);
                    // The summon moves linearly to its point. On arrival, the message is sent, the
                    // AI is turned back on, the initial flags are restored and the summon effect
                    // is spawned at the landing point, scaled by mass.
                    summon.rTrans.DOMove(position, _flyTime.RandVal).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        role.notify("msg_on_generateSummon", role, summon, skill);
                        if (summon.rAi != null)
                        {
                            summon.rAi.to(true);
                        }

                        summon.rwIgnoreDamage = summon.rInitIgnoreDamage;
                        summon.rwStealth = summon.rInitStealth;
                        if (this._fxSummon.loaded != null)
                        {
                            var fx = GameObject.Instantiate(this._fxSummon.loaded, position, Quaternion.identity);
                            fx.transform.localScale = Vector3.one * Game_ExFunc.getFxScale(summon.rMisc._mass);
                        }
                    });
                };
            }
            else
            {
                // Without a start clip, the summon plays its stand animation and stays at the
                // position where it was created.
                summon.changeAni(summon.getBaseAni(eAniTypeBase.stand), true, true);
            }
        }
    }
}
