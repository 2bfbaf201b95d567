/*
 * Casts a hook along a direction and pulls struck roles on the opposite layer back toward the cast
 * point, drawing a two-point line from the start point (or a caster bone) to the hook. onInit
 * reads direction, range, duration, pause and bone name from _exData. It then runs a forward tween
 * over half of chainTime that extends the hook and collects hits into a set. That tween's
 * completion starts a return tween over the other half plus the pause and moves each collected
 * role back after the pause; selfEnd runs when the return tween finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
    //re: get rectangle damage rangle ability
    [RequireComponent(typeof(LineRenderer))]
    public class Game_CastObj_Chain : Game_CastObj
    {
        [SerializeField]
        private Transform _hookTrans;
        [SerializeField]
        private tk2dSprite _hookSpr;
        /// <summary>
        /// When true, hit roles are recorded and pulled without the freeze call and without the
        /// rForceAffector check.
        /// </summary>
        [SerializeField]
        private bool _isForceTraction = false;
        //re: trail effect for each attack element
        [SerializeField]
        private Transform[] _trailList;

        private LineRenderer _line;
        private Material _lineMat;

        private Transform _trail;
        public override void onInit()
        {
            _line = GetComponent<LineRenderer>();
            _lineMat = _line.material;
            _line.positionCount = 2;

            if (_trailList.Length != 0)
            {
                // Later element checks override earlier ones, so a skill with both fire and ice
                // above zero picks index 2, and a skill with none picks index 0.
                int attrIndex = 0;
                if (_skill.rRunData.getProp(eRoleSkillPropType.atkFire) > 0)
                {
                    attrIndex = 1;
                }
                if (_skill.rRunData.getProp(eRoleSkillPropType.atkIce) > 0)
                {
                    attrIndex = 2;
                }
                if (_skill.rRunData.getProp(eRoleSkillPropType.atkThunder) > 0)
                {
                    attrIndex = 3;
                }
                if (_skill.rRunData.getProp(eRoleSkillPropType.atkPoison) > 0)
                {
                    attrIndex = 4;
                }
                _trail = _trailList[attrIndex];
                _trail.gameObject.SetActive(true);
            }

            // Extra data slots are 0 direction (default up), 1 range, 2 total chain time, 3 pause
            // before pulling and 4 bone name; with no bone name the line start stays where the
            // forward tween set it.
            Vector3 dir = _exData.getVal<Vector3>(0, Vector3.up);

            float chainRange = _exData.getVal<float>(1, 9f);
            float chainTime = _exData.getVal<float>(2, 1f);
            float stopTime = _exData.getVal<float>(3, 0f);
            string boneName = _exData.getVal<string>(4, "");

            _hookTrans.right = dir;

            if (_hookSpr)
            {
                // The direction is multiplied into camera space, and the sprite is flipped on Y
                // when it points along the camera's positive x.
                if ((Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * dir).x > 0)
                {
                    _hookSpr.FlipY = true;
                }
                else
                {
                    _hookSpr.FlipY = false;
                }
            }


            // The caster's position is read once here, and the final placement of pulled roles
            // uses this value rather than where the caster is later.
            Vector3 casterPos = _caster.rTrans.position;
            //re: start position
            Vector3 startPos = _trans.position;
            //re: end position
            Vector3 endPos = startPos + dir * (chainRange);
            Vector3 disVec = endPos - startPos;

            // Index 0 is the line start and index 1 is the hook end; both begin at startPos, so
            // the line has no length until the tween moves the hook.
            _line.SetPosition(0, startPos);
            _line.SetPosition(1, startPos);
            _hookTrans.position = startPos;

            eLayer checkLayer = _caster.getOppositeLayerE();
            //re: hit object list
            HashSet<Game_Role> resList = new HashSet<Game_Role>();
            {
                Tweener lifeTween = null;
                lifeTween = DOTween.To(
                    () => 0, val =>
                    {
                        // The hook follows _trans.position plus the scaled offset, while the hit
                        // sweep below starts at the fixed startPos and grows as chainRange * val;
                        // with range 9, at val 0.5 it covers 4.5 units.
                        Vector3 newPos = _trans.position + disVec * val;
                        if (boneName != "" && _caster != null)
                        {
                            _line.SetPosition(0, _caster.getBonePos(boneName));
                        }
                        _line.SetPosition(1, newPos);
                        _hookTrans.position = newPos;
                        //re: detect obstacle range
                        Game_Role[] roles = _skill.getTargetListByForward(checkLayer, startPos, 0.5f, dir, chainRange * val);
                        if (roles.Length != 0)
                        {
                            for (int i = 0; i < roles.Length; i++)
                            {
                                Game_Role role = roles[i];
                                // The set limits each role to one hit and one pull per cast.
                                if (resList.Contains(role))
                                    continue;

                                if (!_isForceTraction)
                                {
                                    //re: do not handle small monsters
                                    role.freeze(_skill, eRoleFreezeType.forceEx, true, _skill, false);
                                    // A role whose force affector is some other skill after the
                                    // freeze call is skipped without being recorded, so it is
                                    // tested again on later frames.
                                    if (role.rForceAffector != _skill)
                                        continue;
                                    role.actionStop();
                                    role.changeAni(role.getBaseAni(eAniTypeBase.hitFly), true, true);
                                }

                                resList.Add(role);
                                onHit(this, role.rHitPos, role);
                            }
                        }
                    }, 1, chainTime * .5f).SetEase(Ease.Linear).OnComplete(
                    () =>
                    {
                        // The return tween runs val from 1 down to 0 over forwardTime + stopTime.
                        float forwardTime = chainTime * .5f;
                        float totalTime = forwardTime + stopTime;

                        lifeTween = DOTween.To(() => 1, val =>
                        {
                            if (boneName != "" && _caster != null)
                            {
                                _line.SetPosition(0, _caster.getBonePos(boneName));
                            }

                            // The hook moves only while val is above stopTime / totalTime. With
                            // chainTime 1 and stopTime 0.5 the threshold is 0.5, so the hook
                            // retracts from full to half extent in the first 0.5 s and holds there
                            // until the tween ends.
                            if (val > stopTime / totalTime)
                            {
                                Vector3 newPos = _trans.position + disVec * val;
                                _line.SetPosition(1, newPos);

                                _hookTrans.position = newPos;
                            }
                        }, 0, totalTime).SetEase(Ease.Linear).OnComplete(
                            () =>
                            {
                                selfEnd();
                            });
                        //re: the hooked list will move back
                        Game_RoleSkill skill = _skill;
                        // Each collected role that is still alive waits stopTime, then slides to
                        // startPos over forwardTime and is kept on the terrain at every update.
                        foreach (var hitOne in resList)
                        {
                            if (hitOne == null || !hitOne.rIsAlive)
                                continue;

                            //re: move the object back
                            hitOne.rTrans.DOMove(startPos, forwardTime)
                                .OnUpdate(() =>
                                {
                                    hitOne.rTrans.position = hitOne.rTrans.position.fitOnTerrainNear(1);
                                })
                                .SetDelay(stopTime).OnComplete(() =>
                                {
                                    // On arrival the role is placed at the blocked point along the
                                    // line from the caster's cast-time position to startPos,
                                    // fitted to terrain, and only then unfrozen.
                                    Vector3 targetPos = Game_ExFunc.findLineBlockedPos(casterPos, startPos, 1).fitOnTerrainNear(1);
                                    hitOne.rTrans.position = targetPos;
                                    hitOne.freeze(skill, eRoleFreezeType.forceEx, false, skill, false);
                                })
                                .SetEase(Ease.Linear);
                        }
                    });

                rLifeTweenList.Add(lifeTween);
            }
        }
    }
}
