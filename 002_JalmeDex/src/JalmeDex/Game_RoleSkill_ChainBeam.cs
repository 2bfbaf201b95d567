/*
 * Runs a toggled, mana-draining channel skill, with helpers that trace a reflecting beam through
 * scene geometry. use either hands the skill to the role's action system when a form type is set
 * or, on key-down, starts or stops the coProcess coroutine. coProcess charges mana every game
 * frame until the role dies or mana runs short, then calls stopAction, which clears _coProcess and
 * removes the skill from the role's cells. _coProcess doubles as the running flag read by
 * isActived and canUse. shootBeam builds a beam's point list and collects hit roles, while the
 * hit-fx and delay helpers keep reusable effects and per-role timers.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_ChainBeam : Game_RoleSkill_Chain
    {
        [SerializeField] bool _dontSkipTarget;
        [Header("------")]
        [SerializeField] eChooseTarget _chainPosBase = eChooseTarget.pick_target;
        [SerializeField] float _heightToGround = 1.5f;
        [SerializeField] RefGameObject _fxBeam;
        [SerializeField] RefGameObject _fxBeamCast;
        [SerializeField] RefGameObject _fxBeamEnd;
        [SerializeField] RefGameObject _fxHit;
        [SerializeField] float _beamDisInv = 10f;
        [SerializeField] float _beamSize = 1f;
        [SerializeField] float _checkInv = 0.2f;
        [SerializeField] float _keepTime = 1f;
        [SerializeField] float _fanAngle = 60f;
        [SerializeField] float _timeInv = 1f;
        [SerializeField] float _yRotSpeed;

        [Header("-audio-")]
        [SerializeField] Game_RoleAudio _sndHit;

        /// <summary>
        /// Parking spot far above the scene, used to hide hit effects without destroying them.
        /// </summary>
        static readonly Vector3 _outScreenPos = new Vector3(0,1000f,0f);
        /// <summary>
        /// Per-role timers: a role with no entry reads as 0, BeamDelayUpdate counts entries down,
        /// and OnDisable empties the map.
        /// </summary>
        Dictionary<Game_Role, float> beamDelays = new Dictionary<Game_Role, float>();

        System.Collections.IEnumerator _coProcess;


        #region interface variables

        public override bool isActionSkill()
        {
            return false;
        }

        /// <summary>
        /// Form-type skills skip every check; otherwise the cooldown must always pass, but mana
        /// matters only before the channel starts.
        /// </summary>
        public override bool canUse()
        {            
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
            // Once _coProcess is set, a running channel stays usable without a mana check, so use
            // can still be called to toggle it off.
            if (_coProcess == null && !isManaOk(-1))
            {
                return false;
            }
            if (!isCdOK())
            {
                return false;
            }

            return true;
        }

        public override bool isActived()
        {
            return _coProcess != null;
        }

        /// <summary>
        /// Returns true for a toggle in either direction; a key release returns false and changes
        /// nothing.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                {
                    return false;
                }
            }
            else
            {
                if (!isKeyDown)
                {
                    return false;
                }

                if (_coProcess != null)
                {                                        
                    stopAction(false);
                }
                else
                {
                    fireEvts("ready", _role, null, this);

                    // The enumerator is stored before it starts, so isActived is already true
                    // during its first step and stopAction can stop this exact instance.
                    StartCoroutine(_coProcess = coProcess());
                }
            }

            return true;
        }

        /// <summary>
        /// Each pass yields first, so nothing is charged on the start frame, then checks life and
        /// mana for this frame's delta, charges it, and recomputes skill speed every _timeInv /
        /// getAniScale() seconds; e.g. _timeInv 1 with an animation scale of 2 recomputes every 0.5
        /// s of game time.
        /// </summary>
        System.Collections.IEnumerator coProcess()
        {
            fireEvts("run", _role, null, this);

            _role.addCell(this);

            // Starting below zero makes the first pass recompute skill speed at once.
            float timeStamp = -1;

            while (true)
            {
                yield return null;

                if (!_role.rIsAlive || !isManaOk(Glb.rGameDTime))
                {
                    break;
                }
                
                costMana(Glb.rGameDTime);

                if (timeStamp > 0)
                {
                    timeStamp -= Glb.rGameDTime;
                    continue;
                }

                calculateSkillSpd();
                timeStamp = _timeInv / getAniScale();
            }


            stopAction(false);
        }

        /// <summary>
        /// Can run while idle: "end" still fires and removeCell still runs, only StopCoroutine is
        /// skipped.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            fireEvts("end", _role, null, this);

            if (_coProcess != null)
            {
                StopCoroutine(_coProcess);
            }

            _coProcess = null;

            _role.removeCell(this);
        }

        #endregion

        /// <summary>
        /// A negative index marks a re-shot: its absolute value picks the slot, but the cast effect
        /// comes from slot 0. The three arrays are slot caches owned by the caller and filled on
        /// first use. Up to reflect + 1 segments are traced; each raycasts against the scene layer,
        /// gathers enemy roles along it, and either stops at the role that uses up pierce or
        /// bounces off the surface normal. Every hit role is appended to totalHitList, paired with
        /// its segment's direction.
        /// </summary>
        void shootBeam(List<KeyValuePair<Game_Role,Vector3> > totalHitList, int index,Vector3 shootPos,Vector3 dir,int checkLayer,int pierce,int reflect,float totalLen,Game_Fx_Beam [] rtBeamList,Transform[] rtBeamCastList,Transform [] rtBeamEndList,Game_Role skipRole)
        {
            bool reShoot = index<0;
            index=CommonCode.Ex.abs(index);

            var beam = rtBeamList[index];

            if (beam==null)
            {
                beam = Instantiate(getRepFx(_fxBeam).loaded).GetComponent<Game_Fx_Beam>();
                rtBeamList[index] = beam;
            }

            Transform fxBeamCast;

            fxBeamCast = reShoot ? rtBeamCastList[0] : rtBeamCastList[index];
            if (fxBeamCast==null)
            {
                fxBeamCast = Instantiate(getRepFx(_fxBeamCast).loaded).transform;
                rtBeamCastList[index] = fxBeamCast;
                fxBeamCast.position = shootPos;
            }
            else
            {
                fxBeamCast.position = shootPos;
            }

            Transform fxBeamEnd = rtBeamEndList[index];

            if (fxBeamEnd==null)
            {
                fxBeamEnd = Instantiate(getRepFx(_fxBeamEnd).loaded).transform;
                rtBeamEndList[index] = fxBeamEnd;
            }

            beam.rPosList.Clear();
            
            beam.rPosList.Add(shootPos);
            
            var lastBlockPos = shootPos;
            var lastBlockDir = dir;

            bool isStopped = false;
            
            // i starts at -1, so reflect 0 still traces one segment and reflect 2 up to three.
            for(int i=-1;i<reflect;i++)
            {
                RaycastHit blockHit; 

                bool isRayHitted = false;

                if (Physics.Raycast(lastBlockPos,lastBlockDir,out blockHit,totalLen,CommonCode.Ex.toBit(eLayer.scene)))
                {
                    fxBeamEnd.position = blockHit.point;
                    isRayHitted = true;
                }

                // Stepping 0.1 back from the wall keeps the next ray from starting inside the
                // surface; without a hit the segment uses all remaining length.
                var endPos = isRayHitted ? 
                blockHit.point-lastBlockDir*0.1f : 
                lastBlockPos+lastBlockDir*totalLen;

                var extDis = (endPos-lastBlockPos).magnitude;
                
                // Sweep radius for the target query, never below 0.1.
                var begClip = CommonCode.Ex.max(_beamSize,0.1f);

                var hitTargets = getTargetListByForward(Game_ExFunc.getOppositeLayerE(_role),lastBlockPos,begClip,lastBlockDir,extDis,true);

                if (isRayHitted)
                {
                    // Only blocked segments use up length; an unblocked one ends the loop below.
                    totalLen -= extDis;
                }
                
                for (int j=0;j<hitTargets.Length;++j)
                {                    
                    var hitTarget = hitTargets[j];

                    if (hitTarget==skipRole || hitTarget == null || !hitTarget.rIsAlive)
                    {
                        continue;
                    }

                    totalHitList.Add(Vals.pair(hitTarget,lastBlockDir));
                        

                    // With pierce 1, the first role takes it to 0 and passes, and the second takes
                    // it to -1 and stops the beam there; both are still added to totalHitList.
                    pierce--;
                    if (pierce<0)
                    {
                        // Projecting the role's hit position as a distance along the segment keeps
                        // the end point on the beam line.
                        float extDis2 = (hitTarget.rHitPos-lastBlockPos).magnitude;

                        var stopPos3 = lastBlockPos+lastBlockDir*extDis2;

                        beam.rPosList.Add(stopPos3);

                        fxBeamEnd.position = stopPos3;

                        isStopped = true;
                        break;
                    }
                }

                if (isStopped)
                {
                    break;
                }
                
                lastBlockPos = endPos;

                // On a miss blockHit holds its default, but the reflected direction is never used
                // because the loop breaks just below.
                var blockNormal = blockHit.normal;

                blockNormal.Normalize();

                lastBlockDir = Vector3.Reflect(lastBlockDir,blockNormal);

                var stopPos2 = endPos;

                beam.rPosList.Add(stopPos2);

                if (!isRayHitted)
                {
                    fxBeamEnd.position = endPos;
                    break;
                }
            }

            // The point list must hold the start plus one point per traced segment before beamPos
            // is called.
            beam.beamPos();

            beam.wBeamWidth = 1;
        }

        /// <summary>
        /// Returns the cached effect at index, otherwise creates one and appends it; the new effect
        /// lands at index only when index equals Count, so indices must be asked for in order
        /// without gaps.
        /// </summary>
        Game_Fx getHitFx(int index,List<Game_Fx> rtHitFxList)
        {
            if (index < rtHitFxList.Count)
            {
                return rtHitFxList[index];
            }

            var hitFx = Instantiate(getRepFx(_fxHit).loaded).GetComponent<Game_Fx>();

            rtHitFxList.Add(hitFx);

            return hitFx;
        }

        /// <summary>
        /// Parks cached hit effects off screen instead of destroying them so getHitFx can reuse
        /// them; destroyed entries are skipped.
        /// </summary>
        void hideAllHitFx(List<Game_Fx> rtHitFxList)
        {
            foreach (var hitFx in rtHitFxList)
            {
                if (hitFx!=null)
                {
                    hitFx.transform.position = _outScreenPos;
                }
            }
        }

        float getBeamDelay(Game_Role role)
        {
            float ret = 0;

            if (beamDelays.ContainsKey(role))
            {
                ret = beamDelays[role];
            }

            return ret;
        }

        /// <summary>
        /// Counts down with Time.smoothDeltaTime rather than game time, only for roles that already
        /// have an entry, and can go below zero.
        /// </summary>
        void BeamDelayUpdate(Game_Role role)
        {
            if (beamDelays.ContainsKey(role))
            {
                beamDelays[role] -=Time.smoothDeltaTime;
            }
        }

        /// <summary>
        /// After re-enabling, every role starts again at delay 0.
        /// </summary>
        void OnDisable()
        {
            beamDelays.Clear();
        }
    }
}
