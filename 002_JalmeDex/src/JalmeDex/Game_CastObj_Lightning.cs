/*
 * Chains a lightning strike from role to role, drawing one beam per jump and hitting each new
 * role. Each beam lives for _lightningStay seconds. onInit takes the jump count from the reflect
 * prop and the jump radius from the skill's fly distance, then runs coRun through Glb.startCo.
 * coRun keeps a queue of live beams, each paired with the role it ends on, and performs one jump
 * every _jumpDelay seconds while jumps remain. Every frame it re-anchors all live beams to their
 * roles, and it destroys this object once jumps are spent and no beam remains.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using DG.Tweening;

using CommonCode;

namespace JalmeDex
{
    public class Game_CastObj_Lightning : Game_CastObj
    {
        /// <summary>
        /// pick_caster starts the chain at the caster with a beam to the target; pick_target starts
        /// at the target itself.
        /// </summary>
        [SerializeField] private eChooseTarget _startFrom = eChooseTarget.pick_target;
        [SerializeField] private RefGameObject _fxLightning = null;
        [SerializeField] private float _lightningStay = 0.3f;
        [SerializeField] private float _jumpDelay = 0.1f;

        public override void onInit()
        {
            var dir = _exData.getVal(0, Vector3.up);
            float flyDis = _skill.getFlyDis();
            // Allows one jump plus one per reflect point; with reflect 2, three beams are drawn in
            // either start mode.
            int jumpTimes = 1 + _skill.rRunData.getPropInt(eRoleSkillPropType.reflect);
            var checkLayer = _caster.getOppositeLayerE();

            Glb.startCo(coRun(dir, flyDis, jumpTimes, checkLayer));
        }

        private IEnumerator coRun(Vector3 dir,
            float jumpDis,
            int jumpTimes, eLayer checkLayer
        )
        {
            // Waits one frame before reading caster, target and skill; if any of them is null, the
            // chain never starts.
            yield return null;
            if (_caster == null
                || _target == null
                || _skill == null
            )
                yield break;
            var lightningRep = _skill.getRepFx(_fxLightning);

            // Holds beams in creation order. Each expiry removes the first node, which matches the
            // oldest beam because all beams share the same stay time.
            LinkedList<KeyValuePair<Game_Fx_Beam, Game_Role>> lightningList = new LinkedList<KeyValuePair<Game_Fx_Beam, Game_Role>>();
            Vector3 nextFlyPos = (_startFrom == eChooseTarget.pick_caster ? _caster : _target).rHitPos;
            // Instance IDs of roles already struck, so the chain never returns to one of them.
            HashSet<int> skipList = new HashSet<int>();
            // Pre-adding the target makes pick_target skip the caster-to-target beam and go
            // straight to jumping from the target.
            if (_startFrom == eChooseTarget.pick_target)
                skipList.Add(_target.GetInstanceID());

            float jumpTimeStamp = 0;
            while (true)
            {
                if (jumpTimes > 0)
                {
                    // The delay countdown uses Time.smoothDeltaTime rather than game time.
                    if (jumpTimeStamp > 0)
                        jumpTimeStamp -= Time.smoothDeltaTime;
                    else
                    {
                        // This set is empty on the first jump only in pick_caster mode: the branch
                        // draws the caster-to-target beam and hits the target unless the target is
                        // the caster.
                        if (skipList.Count == 0)
                        {
                            var lightning = Instantiate(lightningRep.loaded).GetComponent<Game_Fx_Beam>();
                            lightning.rPosList.Add(_caster.rAtkPos);
                            lightning.rPosList.Add(_target.rHitPos);
                            lightning.beamPos();
                            lightningList.AddLast(Vals.pair(lightning, _target));
                            Ex.delayCallLite(_lightningStay, () =>
                            {
                                lightningList.RemoveFirst();
                                Ex_GameObject.safeDestory(lightning.gameObject);
                            });
                            if (_target != _caster)
                                onHit(this, _target.rHitPos, _target);

                            skipList.Add(_target.GetInstanceID());
                        }
                        else
                        {
                            // Before any beam exists, the jump starts from the picked target; once
                            // every beam has expired, there is no point left to jump from.
                            if (lightningList.Last == null)
                            {
                                if (_startFrom != eChooseTarget.pick_target || skipList.Count > 1) break;
                            }
                            else
                                nextFlyPos = lightningList.Last.Value.Key.rPosList[1];
                            // Gathers candidates within jumpDis of the jump point; the first
                            // candidate that is alive and not yet visited takes the jump.
                            var targets = _skill.getTargetListByArea(checkLayer, jumpDis, nextFlyPos);
                            if (targets.Length > 0)
                            {
                                bool jumped = false;
                                foreach (var target in targets)
                                {
                                    if (target == null) continue;
                                    if (!target.rIsAlive) continue;
                                    if (skipList.Contains(target.GetInstanceID())) continue;

                                    // On the first jump in pick_target mode the starting target
                                    // has not been hit yet, so it is hit here along with the new
                                    // role.
                                    if (_startFrom == eChooseTarget.pick_target && skipList.Count == 1)
                                    {
                                        onHit(this, _target.rHitPos, _target);
                                    }
                                    skipList.Add(target.GetInstanceID());
                                    var lightning = Instantiate(lightningRep.loaded).GetComponent<Game_Fx_Beam>();
                                    lightning.rPosList.Add(nextFlyPos);
                                    lightning.rPosList.Add(target.rHitPos);
                                    lightning.beamPos();
                                    lightningList.AddLast(Vals.pair(lightning, target));
                                    Ex.delayCallLite(_lightningStay, () =>
                                    {
                                        lightningList.RemoveFirst();
                                        Ex_GameObject.safeDestory(lightning.gameObject);
                                    });

                                    onHit(this, target.rHitPos, target);
                                    jumped = true;
                                    break;
                                }
                                // If no role is eligible, jumping ends: jumpTimes becomes 0 and
                                // then -1 below. An empty candidate list only uses up one jump.
                                if (!jumped)
                                    jumpTimes = 0;
                            }
                        }
                        // Every jump attempt, successful or not, uses up one jump and restarts the
                        // delay.
                        jumpTimes--;
                        jumpTimeStamp = _jumpDelay;
                    }
                }

                if (lightningList.Count > 0)
                {
                    // Each beam's start follows the role the previous beam ended on, unless that
                    // role is the caster, and its end follows its own role. The oldest beam has no
                    // predecessor, so its start stays fixed.
                    for (var node = lightningList.First; node != null; node = node.Next)
                    {
                        var pair = node.Value;
                        var prevTarget = node.Previous != null ? node.Previous.Value.Value : null;
                        var target = pair.Value;
                        var lightning = pair.Key;
                        if (prevTarget != null)
                        {
                            if (prevTarget != _caster)
                                lightning.rPosList[0] = prevTarget.rHitPos;
                        }
                        if (target != null)
                        {
                            lightning.rPosList[1] = target.rHitPos;
                        }
                        if (prevTarget != null || target != null)
                            lightning.beamPos();
                    }
                }

                // Stops once no jumps remain and every beam has expired.
                if (jumpTimes < 1 && lightningList.Count < 1)
                    break;

                yield return null;
            }

            Ex_GameObject.safeDestory(gameObject);
        }
    }
}
