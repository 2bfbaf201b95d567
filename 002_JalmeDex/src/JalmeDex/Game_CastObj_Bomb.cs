using System;
using UnityEngine;
using DG.Tweening;
using CommonCode;
using FMODUnity;

namespace JalmeDex
{
    /// <summary>
    /// Projectile that arcs from its spawn point to a chosen landing point, then plays a randomly
    /// picked explosion animation, grows to a random scale, shakes the camera and deals area damage
    /// before destroying itself.
    /// </summary>
    public class Game_CastObj_Bomb : Game_CastObj
    {
        [SerializeField]
        private eFlyFallType _flyType;
        //re: the radius for the random fall offset
        [SerializeField]
        private float _randOffRadius = 0;
        //re: flying speed
        [SerializeField]
        private float _flySpeed = 100;
        //re:the skeleton object transform
        [SerializeField]
        private Transform _objTransform;
        //re: check opponent range
        [SerializeField]
        private float _checkSize = 0.2f;
        //re: fly height
        [SerializeField]
        private float _flyHeight = 3;
        //re: the change time of scale of changing
        [SerializeField]
        private float _time = 0.1f;
        //re:the max scale
        [SerializeField]
        private float _maxFinalScale =8;
        //re:the min scale
        [SerializeField]
        private float _minFinalScale = 5;
        //re: the scale over value curve on time value
        [SerializeField]
        private AnimationCurve _scaleCurve;
        //re: the animation over curve on the time value
        [SerializeField]
        private AnimationCurve _animCurve;
        //re: the explosive particle effect
        [SerializeField]
        private RefGameObject _fxPfb;
        //re: the secondary particle effect
        [SerializeField]
        private RefGameObject _smokePfb;
        //re：the hit camera shake curve
        [SerializeField]
        private Game_RoleSkillEvt_CamShakeCfg _shakeCfg;

        //re: the random final scale of the explosion
        private float _finalScale;

        /// <summary>
        /// Picks the landing point by fly type, offsets it, fits it to terrain, clips it at scene
        /// geometry and starts the arc tween that ends in bomb().
        /// </summary>
        public override void onInit()
        {
            //re: find the skill generation direction
            Vector3 dir = _exData.getVal<Vector3>(0, Vector3.up);
            //re: set the transform euler angle on Y axis
            rTrans.right = dir;

            //re: the skill size property
            float size = _skill.rRunData.getProp(eRoleSkillPropType.size);
            //re: the skill speed x property
            float speed_x = _skill.rRunData.getProp(eRoleSkillPropType.speed_x);
            //re: the distance of fly
            float flyDis = _skill.getFlyDis();
            //re: the start postion
            Vector3 startPos = _trans.position;
            //re: the end postion
            Vector3 endPos = startPos + dir * flyDis;
            //re: the opponent target is valid, fly to the target
            if (_flyType == eFlyFallType.toTarget && _target != null)
            {
                // toTarget falls back to the straight-line landing point when there is no target.
                endPos = _target.rTrans.position;
            }
            else if (_flyType == eFlyFallType.randFall)
            {
                //re: fall at a random position around the caster
                endPos = _caster.rTrans.position + (Vector3.right.rotateY(UnityEngine.Random.Range(
                    -180f, 180f)) * UnityEngine.Random.Range(flyDis * 0.2f, flyDis));
            }
            // Radii at or below 0.01 are treated as no random offset.
            if (_randOffRadius > 0.01f)
            {
                //re: set the random generate position of offset target
                endPos = endPos + Vector3.right.rotateY(UnityEngine.Random.Range(-180f, 180f))
                    * UnityEngine.Random.Range(0, _randOffRadius);
            }
            //re: set the terrain height of endPos
            endPos = endPos.fitOnTerrain(-4f);

            //re: find the fly direction
            Vector3 disVec = endPos - startPos;
            // The direction is recomputed after the landing point moves, so the raycast below
            // follows the real flight line and not the spawn direction.
            dir = disVec.normalized;
            //re: raycast hit occlusion detection Fixed through walls
            RaycastHit hit;
            // Only the scene layer is tested; a wall between the start and the landing point
            // moves the landing point onto the wall. disVec is recomputed, so the arc ends at the
            // clipped landing point.
            if (Physics.Raycast(startPos, dir, out hit, disVec.magnitude, eLayer.scene.toFlag()))
            {
                endPos = hit.point;
                disVec = endPos - startPos;
            }
            //re: confirm the flight time
            float time = flyDis / (_flySpeed * (1 + speed_x));

            //set the castObj scale
            Vector3 originScale = _trans.localScale;
            // A size of 0.5 gives 1.5 times the prefab scale.
            float scaleSize = 1 + size;
            _trans.localScale = originScale * scaleSize;

            int otherLayer = 0;
            if (_caster.gameObject.layer != eLayer.team_0.toInt())
            {
                otherLayer = eLayer.team_0.toFlag();
            }
            else
            {
                otherLayer = eLayer.team_1.toFlag();
            }
            int layerCheck = otherLayer | eLayer.scene.toBit();

            //re: the current target postion
            Vector3 rtPos = _trans.position;
            Vals vals = Vals.Inst;
            Tweener t = null;
            // val runs linearly from 0 to 1; the ground position is lerped and the default curve
            // adds height, so the arc peaks at _flyHeight times the curve's maximum.
            t = DOTween.To(() => 0, val =>
            {
                //每帧位置渲染
                Vector3 newPos = startPos + disVec * val;
                newPos.y += _flyHeight * vals._curves._defCurve.Evaluate(val);
                rtPos = startPos + disVec * val;
                _trans.position = newPos;
            }, 1, time).SetEase(Ease.Linear).OnComplete(() =>
            {
                // Reached only when the tween finishes, so killing the tween through
                // rLifeTweenList also stops the explosion.
                bomb();
            });
            //setting the tween animation
            rLifeTweenList.Add(t);
        }

        //re: the bomb logic
        private void bomb()
        {
            // The smoke spawns at the moment of impact, before the explosion scale tween starts.
            if (_smokePfb.loaded != null)
            {
                Instantiate(_skill.getRepFx(_smokePfb).loaded, transform.position, Quaternion.identity);
            }
            //re: find the object skeleton animation
            Spine.Unity.SkeletonAnimation skeletonAnimation = _objTransform.GetComponent<Spine.Unity.SkeletonAnimation>();
            //re: the random explosive to three diffrent animation
            string index = UnityEngine.Random.Range(2, 5).ToString();
            // Random.Range with ints excludes the upper bound, so the index is 2, 3 or 4.
            Spine.TrackEntry entry = skeletonAnimation.state.SetAnimation(0, "baozha" + index, true);

            //re: the special effect object scale
            Vector3 originScale = _objTransform.localScale;
            //re: find the special effect object random final scale
            _finalScale = UnityEngine.Random.Range(_minFinalScale, _maxFinalScale);
            // Over _time seconds the scale moves from the original x scale toward _finalScale
            // along _scaleCurve, and the animation plays at 0.5 plus the curve value.
            Tweener t = DOTween.To(() => 0, val =>
            {
                float newScale = originScale.x +
                                (_finalScale - originScale.x) * _scaleCurve.Evaluate(val);
                _objTransform.localScale = Vector3.one * newScale;
                entry.TimeScale = 0.5f + _animCurve.Evaluate(val);
            }, 1, _time).OnComplete(() =>
            {
                // re:晃动镜头
                Glb<Game_CamMgr>.Inst.hitShake(_shakeCfg._time, _shakeCfg._power,
                    _shakeCfg._shakeRate, null, true);
                //re:hit the check
                hitCheck();
                //re: the end time
                onEnd(this, _trans.position);
                //re: delete the gameObject
                this.gameObject.safeDestory();
            });
            //re: save the tween
            rLifeTweenList.Add(t);
        }
        //re: hit the check
        private void hitCheck()
        {
            // Caster gone means no damage is dealt; the effect spawn below is skipped as well.
            if (_caster == null) return;
            //re: find the attack range
            float radius = _skill.rRunData.getProp(eRoleSkillPropType.radius);
            //re: find the opponent layer
            eLayer checkLayer = _caster.getOppositeLayerE();
            //re: find the attacked target
            Game_Role[] targetList = _skill.getTargetListByArea(checkLayer, radius, _trans.position);
            if (targetList.Length != 0)
            {
                foreach (var role in targetList)
                {
                    onHit(this, role.rHitPos, role);
                }
            }
            //re: explosive special effect
            if (_fxPfb.loaded != null)
            {
                GameObject fx = Instantiate(_skill.getRepFx(_fxPfb).loaded, transform.position, Quaternion.identity);
                //re: the special effect after generating， Explosion radius is affected by size.
                float scale = fx.transform.localScale.x;
                // The effect grows by the amount the random scale exceeds the minimum: with min 5
                // and final 7 a base scale of 1 becomes 3.
                scale = scale + (_finalScale - _minFinalScale);
                fx.transform.localScale = Vector3.one * scale;
            }
        }
    }
}
