/*
 * Drops a series of strikes at random points within the skill radius around this object, then
 * deals one shared area hit and destroys itself. onInit reads the radius and starts coStorm.
 * coStorm spawns each strike through genFly (a projectile that falls from above) or genAppear (an
 * effect placed on the ground), chosen by _appearWay. Each strike sets _firstHit when it lands,
 * and coStorm waits for that flag before doing the single damage pass.
 */
using CommonCode;
using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    public class Game_CastObj_StormFall : Game_CastObj
    {
        [SerializeField] private RefGameObject _pfbFly;
        [SerializeField] private RefGameObject _pfbHit;
        [SerializeField] private RefGameObject _pfbHitGround;
        [SerializeField] private ValMinMax _flyInv;
        [SerializeField] private float _height;
        [SerializeField] private float _flyTime;
        [SerializeField] private bool _appearWay;
        [SerializeField] private int _waveNum = 6;
        [SerializeField] private float _shakeTime = 1.0f;
        [SerializeField] private float _shakePower = 1.0f;
        [SerializeField] private int _shakeRate = 18;
        
        [Header("-audio-")]
        [SerializeField, FMODUnity.EventRef]
        private string _sndHitGround;
        
        /// <summary>
        /// Set by the landing callback of any strike. coStorm polls it, so the damage pass waits
        /// for the first impact rather than the first spawn.
        /// </summary>
        private bool _firstHit;

        public override void onInit()
        {
            float radius = _skill.rRunData.getProp(eRoleSkillPropType.radius);
            StartCoroutine(coStorm(radius));
        }

        private IEnumerator coStorm(float radius)
        {
            eLayer checkLayer = _caster.getOppositeLayerE();

            int waveNum = _waveNum;
            // Rune "aoe" scales the strike count by the skill's radius scale, and the cast
            // truncates: with 6 waves, a scale of 1.5 gives 9 and a scale of 1.4 gives 8 (8.4
            // truncated).
            if (_skill.rRuneTypeAllowed.Contains("aoe"))
            {
                float skv = _skill.getScaleBaseRadius();
                waveNum = (int)(waveNum * skv);
            }

            for (int i = 0; i < waveNum; i++)
            {
                if (_appearWay)
                {
                    genAppear(radius);
                }
                else {
                    genFly(radius);
                }
                // The pause between strikes is a fresh random value from _flyInv each time, so the
                // spacing varies.
                yield return new WaitForSeconds(_flyInv.RandVal);
            }
            
            //等待第一次击中
            while (!_firstHit)
            {
                yield return null;
            }
            
            // The skill may have been removed while waiting for the first landing, so the damage
            // pass is abandoned.
            if (_skill == null)
            {
                Ex_GameObject.safeDestory(gameObject);
                yield break;
            }
            
            Vector3 pos = _trans.position;
            // The area check is centred radius * 4 above this object rather than at it.
            pos.y += radius * 4;
            var solos = _skill.getTargetListByArea(checkLayer, radius, pos);
            if (solos.Length > 0)
            {
                // Damage is computed once from the number of targets found, and every target in
                // the loop receives that same value.
                float hitDamage = _skill != null ? _skill.getOverlapDamage(solos.Length) : 0;

                foreach (Game_Role role in solos)
                {
                    Game_Role one = role;
                    if (one == null || one.rIsAlive == false || _caster == null || _skill == null)
                    {
                        continue;
                    }

                    // dir is the point the hit pushes away from. For a target in skill range it is
                    // the ground under the target, so hitDir is the target's height above the
                    // ground. Otherwise it is the ground 3 units ahead of the caster.
                    Vector3 dir = Vector3.zero;
                    if (one != null && _skill.isPosInRange(one))
                    {
                        dir = Game_ExFunc.fitOnTerrain(one.rTrans.position);
                    }
                    else
                    {
                        dir = Game_ExFunc.fitOnTerrain(_caster.rTrans.position + _caster.rwDir.normalized * 3);
                    }

                    Vector3 hitDir = one.rTrans.position - dir;
                    // A target standing exactly on the ground gives a zero hitDir, so the caster's
                    // facing is used instead.
                    if (hitDir == Vector3.zero)
                    {
                        hitDir = _caster.rwDir;
                    }

                    Game_RoleSkill.onHit(_caster, one, _skill, hitDamage, hitDir);
                    onHit(this, role.rHitPos, one);
                }
            }

            // The object lives another _flyTime after the damage pass before it is destroyed.
            yield return new WaitForSeconds(_flyTime);
            Ex_GameObject.safeDestory(gameObject);
        }

        /// <summary>
        /// Picks a uniform random angle and a uniform random distance in [0, radius], so points
        /// cluster toward the centre. The point is snapped to the terrain, and the projectile
        /// starts _height above it and tweens straight down at constant speed over _flyTime.
        /// </summary>
        private void genFly(float radius)
        {
            Vector3 selfPos = _trans.position;
            Vector3 dir = CommonCode.Ex.rotateY(Vector3.right, UnityEngine.Random.Range(0.0f, 360.0f));
            dir *= UnityEngine.Random.Range(0.0f, radius);
            Vector3 hitPos = Game_ExFunc.fitOnTerrain(selfPos + dir, -4f);
            Vector3 flyPos = hitPos;
            flyPos.y += _height;
            GameObject flyObj = Game_ExFunc.instFx(_pfbFly.loaded, flyPos);
            Glb.gcReg(flyObj);

            Transform flyTrans = flyObj.transform;
            flyTrans.right = (hitPos - flyPos).normalized;
            flyTrans.DOMove(hitPos, _flyTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                Ex.fmod_play("", _sndHitGround);
                _firstHit = true;
                Ex_GameObject.safeDestory(flyObj);
                if (_pfbHit.loaded != null)
                    Game_ExFunc.instFx(_pfbHit.loaded, hitPos);

                // The ground effect is placed near selfPos, not hitPos. The offset is (cos, 1,
                // sin) scaled by a random 0–1, so it lies up to about 1.4 units away and never
                // below selfPos.
                Vector3 hitFxDir = CommonCode.Ex.rotateY(Vector3.right, UnityEngine.Random.Range(0.0f, 360.0f));
                hitFxDir.y = 1;
                hitFxDir *= UnityEngine.Random.Range(0.0f, 1.0f);
                if (_pfbHitGround.loaded)
                {
                    Game_ExFunc.instFx(_pfbHitGround.loaded, selfPos + hitFxDir);
                }
                
                Glb<Game_CamMgr>.Inst.hitShake(_shakeTime, _shakePower, _shakeRate);
            });
        }

        /// <summary>
        /// Uses the same ground-point choice as genFly, but the effect is spawned on the ground
        /// with no motion. The landing work runs after a _flyTime delay, and no _pfbHit effect is
        /// created.
        /// </summary>
        private void genAppear(float radius)
        {
            Vector3 selfPos = _trans.position;
            Vector3 dir = CommonCode.Ex.rotateY(Vector3.right, UnityEngine.Random.Range(0.0f, 360.0f));
            dir *= UnityEngine.Random.Range(0.0f, radius);
            Vector3 hitPos = Game_ExFunc.fitOnTerrain(selfPos + dir, -4f);
            Vector3 flyPos = hitPos;
            Game_ExFunc.instFx(_pfbFly.loaded, flyPos);

            CommonCode.Ex.delayCall(this, _flyTime, () =>
            {
                Ex.fmod_play("", _sndHitGround);
                _firstHit = true;
                Vector3 hitFxDir = CommonCode.Ex.rotateY(Vector3.right, UnityEngine.Random.Range(0.0f, 360.0f));
                hitFxDir.y = 1;
                hitFxDir *= UnityEngine.Random.Range(0.0f, 1.0f);
                if (_pfbHitGround.loaded)
                {
                    Game_ExFunc.instFx(_pfbHitGround.loaded, selfPos + hitFxDir);
                }

                Glb<Game_CamMgr>.Inst.hitShake(_shakeTime, _shakePower, _shakeRate);
            });
        }
    }
}
