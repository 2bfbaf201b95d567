/*
 * Runs a toggled channel skill. A key press starts coProcess, which drains mana every frame and
 * refreshes skill speed on a timer. A second press, the role's death or running out of mana ends
 * it through stopAction. coBeam keeps up to the mul count of beams from a shooting role, each
 * aimed at one enemy returned by getRoles_closest; it redraws them every frame and deals damage on
 * a slower tick. shootBeam and hideBeam manage the beam, cast and end effects for each slot and
 * record every created object in the total lists, so endBeam can destroy them when stopAction
 * runs. Outside the manual form, key use hands the skill to the role's action system instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// 光束按以下策略电攻击尾随你的角色，贯穿伤害
    /// 在范围内找到最近的目标，
    /// 技能可以贯穿
    /// </summary>
    public class Game_RoleSkill_BeamChainSpellDust : Game_RoleSkill
    {
        /// <summary>
        /// Width of the forward hit check in shootBeam; the drawn beam width is set to 1
        /// regardless.
        /// </summary>
        [HeaderAttribute("------")]
        [SerializeField]
        private float _beamSize = 1;
        /// <summary>
        /// Seconds between damage ticks in coBeam, divided by getAniScale and clamped to at least
        /// 0.1.
        /// </summary>
        [SerializeField]
        private float _checkInv = 0.2f;
        /// <summary>
        /// Seconds between calculateSkillSpd refreshes in coProcess, divided by getAniScale.
        /// </summary>
        [SerializeField]
        private float _timeInv = 1;
        [SerializeField]
        private RefGameObject _fxBeam;
        /// <summary>
        /// Optional: shootBeam creates cast and end effects only when these references are loaded,
        /// so their slots may stay null.
        /// </summary>
        [SerializeField]
        private RefGameObject _fxBeamCast;
        [SerializeField]
        private RefGameObject _fxBeamEnd;
        [SerializeField]
        private RefGameObject _fxHit;
        [HeaderAttribute("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndHit;

        /// <summary>
        /// Beam coroutines that endBeam stops before it destroys the effects.
        /// </summary>
        Dictionary<Game_Role, Coroutine> _beamDict = new Dictionary<Game_Role, Coroutine>();
        /// <summary>
        /// The per-slot effect arrays live only inside coBeam, so every instance shootBeam creates
        /// is also added here; endBeam destroys these and then clears the lists.
        /// </summary>
        List<Game_Fx_Beam> _totalBeamList = new List<Game_Fx_Beam>();
        List<Transform> _totalBeamCastList = new List<Transform>();
        List<Transform> _totalBeamEndList = new List<Transform>();

        IEnumerator _coProcess;
        Game_Role[] _spellDusts;
        /// <summary>
        /// coBeam keeps drawing and damaging only while this is true.
        /// </summary>
        bool _keepBeam;

        public override bool isActionSkill()
        {
            // Not an action skill: it runs as a toggled channel beside the role's other actions
            // rather than through _role.action in manual form.
            return false;
        }

        /// <summary>
        /// In a non-manual form this always reports usable, because use then defers to the role's
        /// action system.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
            if (_coProcess == null && !isManaOk())   // 已经的释放状态按键好使
            {
                return false;
            }
            // The cooldown is checked on every press, including the press that turns the channel
            // off.
            if (!isCdOK())
            {
                return false;
            }
            return true;
        }

        public override bool isActived()
        {
            // The skill counts as active exactly while the channel coroutine handle is held.
            return _coProcess != null;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            // 非手动技能模式用按键使用仍然使用AI释放
            if (getFormType() != eRoleSkill_FormType.none)
            {
                // AI-driven forms route even key presses through the role's action queue, so the
                // toggle below is skipped.
                if (!_role.action(this))
                {
                    return false;
                }
                return true;
            }

            // Key releases are ignored, so only presses toggle the channel.
            if (!isKeyDown)
            {
                return false;
            }

            if (_coProcess != null)
            {
                // A second press while channelling ends it; stopAction clears _coProcess, so the
                // next press starts again.
                stopAction(false);
            }
            else
            {
                fireEvts("ready", _role, null, this);
                // The handle is stored before StartCoroutine runs the first step, so isActived and
                // canUse already see it as running.
                StartCoroutine(_coProcess = coProcess());
            }
            return true;
        }

        IEnumerator coProcess()
        {
            fireEvts("run", _role, null, this);
            // addCell here is paired with removeCell in stopAction, which every exit path reaches.
            _role.addCell(this);
            float timeStamp = -1;

            while (true)
            {
                // 持续射击
                yield return null;
                // The yield comes first, so the first mana check uses a real frame delta. The
                // channel ends when this frame's share of mana is unaffordable, before any of it
                // is charged.
                if (!_role.rIsAlive || !isManaOk(Glb.rGameDTime))
                {
                    break;
                }
                costMana(Glb.rGameDTime);
                // timeStamp starts at -1, so speed is computed on the first frame. After that it
                // refreshes every _timeInv / getAniScale seconds; for example, 1 / 2 gives every
                // 0.5 s.
                if (timeStamp > 0)
                {
                    timeStamp -= Glb.rGameDTime;
                }
                else
                {
                    calculateSkillSpd();
                    timeStamp = _timeInv / getAniScale();
                }
            }

            // Reached only after death or mana exhaustion; a key press stops the coroutine
            // directly through stopAction instead.
            stopAction(false);
        }

        public override void stopAction(bool isCancel)
        {
            // Effects are torn down before "end" fires, so listeners see no leftover beams.
            endBeam();
            fireEvts("end", _role, null, this);
            if (_coProcess != null)
            {
                // This is also called from inside coProcess itself when its loop ends;
                // StopCoroutine on the finishing routine is harmless there.
                StopCoroutine(_coProcess);
            }
            _coProcess = null;
            _role.removeCell(this);
        }

        void OnDestroy()
        {
            // Makes sure beam effects are destroyed and the cell is removed if the component goes
            // away mid-channel.
            stopAction(true);
        }

        IEnumerator coBeam(Game_Role shootRole)
        {
            calculateSkillSpd();
            // Number of beam slots: slot i aims at the i-th entry of the closest-target list, and
            // slots without a target are hidden.
            int beamNum = Ex.getPropInt(rRunData, eRoleSkillPropType.mul, true);
            Game_Fx_Beam[] rtBeamList = new Game_Fx_Beam[beamNum];
            Transform[] rtBeamCastList = new Transform[beamNum];
            Transform[] rtBeamEndList = new Transform[beamNum];
            // One entry per role per frame; shootBeam skips roles already present, so a role
            // crossed by several beams is damaged once per tick and does not use up the pierce of
            // later beams.
            Dictionary<Game_Role, Vector3> rtBeamHitList = new Dictionary<Game_Role, Vector3>(32);
            int pierce = Ex.getPropInt(rRunData, eRoleSkillPropType.pierce, true);
            float beamDis = Ex.getProp(rRunData, eRoleSkillPropType.beamDis, true);
            eLayer checkLayer = _role.getOppositeLayerE();
            float checkStamp = 0;

            while (_keepBeam)
            {
                // Unity reports a destroyed component as equal to null, so the loop exits once
                // this skill is destroyed.
                if (this == null)
                {
                    break;
                }
                Vector3 shootPos = shootRole.rCenterPos;

                List<Game_Role> targetList = getRoles_closest(shootPos, checkLayer, beamDis);
                // Hits are rebuilt every frame from the current beam geometry, so only roles on a
                // beam at the damage tick are hit.
                rtBeamHitList.Clear();

                for (int i = 0; i < beamNum; ++i)
                {
                    if (i < targetList.Count)
                    {
                        Vector3 targetPos = targetList[i % targetList.Count].rCenterPos;
                        Vector3 dir = (targetPos - shootPos).normalized;

                        shootBeam(i, shootPos, dir, beamDis, pierce, rtBeamList, rtBeamCastList, rtBeamEndList, rtBeamHitList);
                    }
                    else
                    {
                        hideBeam(i, rtBeamList, rtBeamCastList, rtBeamEndList);
                    }
                }

                // Beams move every frame, but damage only lands when checkStamp runs out. It
                // starts at 0, so the first frame deals damage at once.
                if (checkStamp > 0)
                {
                    checkStamp -= Glb.rGameDTime;
                    yield return null;
                    continue;
                }
                else
                {
                    // For example, _checkInv 0.2 with getAniScale 4 gives 0.05, which the clamp
                    // raises to 0.1 s between ticks.
                    checkStamp = _checkInv / getAniScale();
                    checkStamp = CommonCode.Ex.max(checkStamp, 0.1f);
                }

                if (rtBeamHitList.Count > 0)
                {
                    // The damage per role depends on how many distinct roles were hit this tick.
                    float overlapDamage = getOverlapDamage(rtBeamHitList.Count);

                    foreach (var item in rtBeamHitList)
                    {
                        Game_Role targetRole = item.Key;
                        // The role may have died or been destroyed between collection and damage,
                        // for example by an earlier hit in this same loop.
                        if (targetRole == null || !targetRole.rIsAlive)
                        {
                            continue;
                        }
                        Vector3 dir = item.Value;

                        _sndHit.fmod_play(_role);
                        Game_RoleSkill.onHit(_role, targetRole, this, overlapDamage, dir, _fxHit);
                    }
                }
                yield return null;
            }
        }

        void endBeam()
        {
            // Stops every beam coroutine first, so none can recreate effects while they are
            // destroyed below.
            foreach (var item in _beamDict)
            {
                if (item.Value != null)
                {
                    StopCoroutine(item.Value);
                }
            }

            if (_totalBeamList != null)
            {
                foreach (var beam in _totalBeamList)
                {
                    if (beam)
                    {
                        beam.gameObject.safeDestory();
                    }
                }
            }

            if (_totalBeamCastList != null)
            {
                foreach (var cast in _totalBeamCastList)
                {
                    if (cast)
                    {
                        cast.gameObject.safeDestory();
                    }
                }
            }

            if (_totalBeamEndList != null)
            {
                foreach (var end in _totalBeamEndList)
                {
                    if (end)
                    {
                        end.gameObject.safeDestory();
                    }
                }
            }
            // Clearing leaves the lists empty for the next channel; entries already destroyed by
            // other means are skipped above by the Unity null check.
            _totalBeamList.Clear();
            _totalBeamCastList.Clear();
            _totalBeamEndList.Clear();
            _beamDict.Clear();
            _spellDusts = null;
        }

        void shootBeam(int index, Vector3 shootPos, Vector3 dir, float totalLen, int pierce,
            Game_Fx_Beam[] rtBeamList, Transform[] rtBeamCastList, Transform[] rtBeamEndList,
            Dictionary<Game_Role, Vector3> rtBeamHitList)
        {
            // Default end point is the full beam length; the pierce loop may pull it back.
            Vector3 beamEndPos = shootPos + dir.normalized * totalLen;

            Game_Fx_Beam beam = rtBeamList[index];
            // Slots are created on first use and reused afterwards; hideBeam only deactivates
            // them, so this reactivates a hidden beam.
            if (beam == null)
            {
                GameObject beamObj = GameObject.Instantiate(getRepFx(_fxBeam).loaded);
                beam = beamObj.GetComponent<Game_Fx_Beam>();
                rtBeamList[index] = beam;
                _totalBeamList.Add(beam);
            }
            else if (!beam.gameObject.activeSelf)
            {
                beam.gameObject.SetActive(true);
            }

            // The cast effect follows the shooter every frame, while a newly created end effect is
            // placed only at the end of this method.
            if (_fxBeamCast.loaded)
            {
                Transform beamCast = rtBeamCastList[index];
                if (beamCast == null)
                {
                    GameObject beamCastObj = GameObject.Instantiate(getRepFx(_fxBeamCast).loaded);
                    beamCast = beamCastObj.transform;
                    rtBeamCastList[index] = beamCast;
                    beamCast.position = shootPos;
                    _totalBeamCastList.Add(beamCast);
                }
                else
                {
                    beamCast.position = shootPos;
                }
            }

            if (_fxBeamEnd.loaded)
            {
                Transform beamEnd = rtBeamEndList[index];
                if (beamEnd == null)
                {
                    GameObject beamEndObj = GameObject.Instantiate(getRepFx(_fxBeamEnd).loaded);
                    beamEnd = beamEndObj.transform;
                    rtBeamEndList[index] = beamEnd;
                    _totalBeamEndList.Add(beamEnd);
                }
            }

            // The beam is drawn as a two-point line from shootPos to beamEndPos.
            beam.rPosList.Clear();
            beam.rPosList.Add(shootPos);

            // Candidates come from a forward check of width _beamSize along dir for totalLen,
            // excluding dead or null entries.
            foreach (var target in getTargetListByForward(_role.getOppositeLayerE(), shootPos, _beamSize, dir, totalLen, true))
            {
                if (target == null || !target.rIsAlive)
                {
                    continue;
                }
                // pierce counts down once for each new role. After it goes below zero, the visible
                // end is pulled back to that role's distance and the beam stops there. With
                // pierce 1, the end snaps to the second new role.
                if (!rtBeamHitList.ContainsKey(target))
                {
                    rtBeamHitList.Add(target, dir);
                    pierce--;
                    if (pierce < 0)
                    {
                        float distance = (target.rHitPos - shootPos).magnitude;
                        beamEndPos = shootPos + dir * distance;
                        break;
                    }
                }
            }
            if (_fxBeamEnd.loaded)
            {
                // The end effect exists here only when _fxBeamEnd is loaded, matching the creation
                // check above.
                rtBeamEndList[index].position = beamEndPos;
            }
            beam.rPosList.Add(beamEndPos);
            beam.beamPos();
            beam.wBeamWidth = 1;
        }

        void hideBeam(int index, Game_Fx_Beam[] rtBeamList, Transform[] rtBeamCastList, Transform[] rtBeamEndList)
        {
            // Each array is checked separately, and an early return on a null array also skips the
            // arrays after it.
            if (rtBeamList == null)
            {
                return;
            }
            Game_Fx_Beam beam = rtBeamList[index];
            if (beam != null)
            {
                beam.gameObject.to(false);
            }

            if (rtBeamCastList == null)
            {
                return;
            }
            Transform beamCast = rtBeamCastList[index];
            if (beamCast != null)
            {
                beamCast.gameObject.to(false);
            }

            if (rtBeamEndList == null)
            {
                return;
            }
            Transform beamEnd = rtBeamEndList[index];
            if (beamEnd != null)
            {
                beamEnd.gameObject.to(false);
            }
        }
    }
}
