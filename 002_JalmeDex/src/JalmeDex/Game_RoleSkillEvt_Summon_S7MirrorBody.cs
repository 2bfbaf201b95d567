/*
 * Spawns mirror-image summons in a ring around the S7 level's birth position, or around the caster
 * on other levels. It keeps at most the skill's summon count alive by deleting the oldest summon
 * first. coSummon works out all ring positions first, then calls createNewSummon for each one.
 * createNewSummon spawns a random prefab from fhu, registers the summon and hands it to
 * summonEnter. summonEnter hides and protects the summon, moves it from the caster to its slot
 * when the summon initializes, and restores its normal state after the start animation.
 */
using CommonCode;

using DG.Tweening;


using Sirenix.OdinInspector;


using Spine;

using System.Collections;

using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 镜像分身 S7
    /// </summary>
    public class Game_RoleSkillEvt_Summon_S7MirrorBody : Game_RoleSkillEvt_Summon
    {
        /// <summary>
        /// When loaded, each summon gets this as its special skill, keyed by its resource name.
        /// </summary>
        [SerializeField]
        private CommonCode.RefGameObject _skillPfb; //召唤物技能

        /// <summary>
        /// Ring centre for the current cast, set at the start of coSummon.
        /// </summary>
        private Vector3 _startPos;

        protected override IEnumerator coSummon(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill)
        {
            Game_Level level = Game_Level.rwInst;
            if (level == null)
                yield break;
            // S7 levels use the versus birth position as the centre; other levels use the caster's
            // position.
            _startPos = level is Season7.Game_Level_S7 ? (Game_Level.rwInst as Season7.Game_Level_S7).vsRoleBirthPos : caster.rTrans.position;

            reListSummons();

            // summonMax is at least 1. The per-cast count is the configured count (at least 1)
            // plus the summon_num property, or summonMax when _summonAllCast is set, and is never
            // above summonMax. For example, _summonPerCast 2, summon_num 3 and summonMax 4 give 4.
            int summonMax = Mathf.Max(Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.summon, true), 1);
            int summonPerCast = Mathf.Max(_summonPerCast, 1) + Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.summon_num, true);
            if (_summonAllCast)
            {
                summonPerCast = summonMax;
            }
            summonPerCast = Mathf.Min(summonPerCast, summonMax);
            _summonPerTotal = summonPerCast;

            float angle = 360f;
            // Dividing by the count plus one leaves a gap in the ring: with 3 summons the step is
            // 90 degrees, so slots sit at 0, -90 and -180 degrees from the caster's facing.
            float angleInv = angle / (summonPerCast + 1);

            System.Collections.Generic.List<Vector3> posList = new System.Collections.Generic.List<Vector3>();
            Vector3 initDir = caster.rwDir;
            for (int i = 0; i < summonPerCast; i++)
            {
                if (i != 0)
                {
                    initDir = CommonCode.Ex.rotateY(initDir, -angleInv);
                }
                Vector3 summonPos = _startPos + (initDir * _summonDisToCaster);
                // Ground positions are clamped to the first obstruction and snapped to terrain,
                // but a position on a blocked grid is still kept.
                if (!_summonIsFly)
                {
                    summonPos = Game_ExFunc.findLineBlockedPos(_startPos, summonPos, 1f);
                    summonPos = Game_ExFunc.fitOnTerrain(summonPos);
                }
                posList.Add(summonPos);
            }
            // The summon effect plays once at the caster here, and again at each slot inside
            // summonEnter.
            if (_fxSummon.loaded != null)
            {
                Game_ExFunc.instFx(_fxSummon.loaded, caster.rTrans.position, Game_ExFunc.getFxScale(caster.rMisc._mass));
            }
            for (int i = 0; i < posList.Count; i++)
            {
                // At the cap, the oldest summon at the front of _summonList is removed and deleted
                // before the next one is created.
                if (_summonList.First != null && _summonList.Count >= summonMax)
                {
                    Game_Role item = _summonList.First.Value;
                    _summonList.RemoveFirst();
                    if (item != null)
                        item.del();
                }

                // Stops spawning if the caster is gone or dead.
                if (caster == null || !caster.rIsAlive)
                {
                    break;
                }
                Game_Role summon = createNewSummon(posList[i], caster, _skill);
            }
        }

        /// <summary>
        /// Spawns a randomly chosen prefab from fhu, registers it and starts its enter sequence.
        /// The existence timer gets no skill, and the special skill from _skillPfb is attached
        /// last.
        /// </summary>
        protected override Game_Role createNewSummon(Vector3 position, Game_Role role, Game_RoleSkill skill)
        {
            Game_Role summon = Game_ExFunc.generateSummon(fhu.randChoose().loaded, position, role, skill);
            _summonList.AddLast(summon);
            summon.addCell(this);
            if (_skill.rSkillType == eRoleSkillType.cast)
                _skill.rSummonRoleList.AddLast(summon);
            if ((_existTime > 0.001f))
                doExistTime(role, summon, null);
            summonEnter(summon, position, role, skill);
            Game_ExFunc.calculateBuff(summon, role, skill);
            Game_Level.rwInst.addLevelBuff(summon);
            if (_skillPfb.loaded)
            {
                summon.setSpSkill(_skillPfb.rResName, _skillPfb.rResName);
            }
            return summon;
        }

        protected void summonEnter(Game_Role summon, Vector3 position, Game_Role role, Game_RoleSkill skill)
        {
            if (summon == null)
                return;
            Ex.fmod_play(string.Empty, _sndSummon, default(Vector3));
            if (_fxSummon.loaded != null)
            {
                Game_ExFunc.instFx(_fxSummon.loaded, position, Game_ExFunc.getFxScale(summon.rMisc._mass));
            }
            //进场无敌和隐身
            summon.rwIgnoreDamage = true;
            summon.rwStealth = true;

            // playEnter turns the AI off and plays the start clip once, waiting its length
            // (duration divided by time scale, so 1.2 s at scale 2 waits 0.6 s). Without a clip it
            // loops the stand animation and does not wait. It then stamps sumGenTime, sends
            // msg_on_generateSummon through the caster, and restores AI, damage immunity and
            // stealth to their initial values.
            System.Action playEnter = () =>
            {
                if (summon == null)
                    return;
                if (summon.rAi != null)
                    summon.rAi.to(false);
                float time = 0f;
                if (CommonCode.Ex.isNotNull(_summonStartClip))
                {
                    TrackEntry entry = summon.changeAni(_summonStartClip, false, true);
                    if (entry != null)
                        time = entry.Animation.Duration / entry.TimeScale;
                }
                else
                {
                    summon.changeAni(summon.getBaseAni(eAniTypeBase.stand), true, true);
                }
                CommonCode.Ex.delayCall(summon, time, () =>
                {
                    if (summon != null && role != null)
                    {
                        summon.sumGenTime = Time.realtimeSinceStartup;

                        role.notify("msg_on_generateSummon", role, summon, skill);
                        if (summon.rAi != null)
                            summon.rAi.to(true);
                        summon.rwIgnoreDamage = summon.rInitIgnoreDamage;
                        summon.rwStealth = summon.rInitStealth;
                    }
                });
            };

            // The move and the enter sequence run only when the summon raises its init event, not
            // when summonEnter is called.
            summon._evtInit += () =>
            {
                if (_fadeTime > 0.01f)
                {
                    summon.fade(0f, 1f, _fadeTime);
                    //设置召唤物的位置
                    Vector3 startPos = _role.rTrans.position;

                    // Tweens a value from 0 to 1 over _fadeTime and moves the summon from the
                    // caster's position at init time to its slot; playEnter runs only after the
                    // tween completes.
                    DOTween.To(() => 0f, val =>
                    {
                        Vector3 animPos = Vector3.Lerp(startPos, position, val);
                        if (summon)
                            summon.rTrans.position = animPos;
                    }, 1f, _fadeTime).OnComplete(() =>
                    {
                        playEnter();
                    });
                }
                else
                {
                    if (summon)
                        summon.rTrans.position = position;

                    playEnter();
                }
            };
        }
    }
}
