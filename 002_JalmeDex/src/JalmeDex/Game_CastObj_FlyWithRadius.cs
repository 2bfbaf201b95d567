/*
 * Launches a projectile in a fixed direction. It explodes on the first enemy it touches and hits
 * everything within a radius; if its flight time runs out first, it plays a miss effect instead.
 * onInit reads the direction and a role to ignore from _exData, then scales the body and sweep
 * width from the skill's size prop. Movement is driven frame by frame from a DOTween whose value
 * is ignored. Each frame sweeps ahead before moving; on contact, makeAOEHit gives the struck role
 * a full hit and every other role in the area a reduced one.
 */
using UnityEngine;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
    public class Game_CastObj_FlyWithRadius : Game_CastObj
    {
        [SerializeField] private float _flySpeed = 100f;
        [SerializeField] private float _checkSize = 0.2f;
        [SerializeField] private float _checkTime = 1f;

        [SerializeField] private float randomDirOffset;
        [SerializeField] private RefGameObject _aoeFxPfb = null;
        [SerializeField] private RefGameObject _stackPfb = null;
        [SerializeField] private RefGameObject _trailFxPfb = null;

        [SerializeField] private RefGameObject _noHitFx = null;
        [SerializeField] private float _hitReduceRate = 0.7f;

        public override void onInit()
        {
            var dir = _exData.getVal(0, Vector3.up);
            // Rotates the direction by a random yaw around the Y axis within [-randomDirOffset,
            // randomDirOffset] degrees; an offset at or below 0.0001 leaves the direction
            // untouched.
            if (this.randomDirOffset > 0.0001f)
            {
                float randomAngle = Random.Range(-this.randomDirOffset, this.randomDirOffset);
                dir = Quaternion.Euler(0f, randomAngle, 0f) * dir;
            }

            // Points the object's local X axis along the flight direction.
            rTrans.right = dir;
            var skipRole = _exData.getVal<Game_Role>(1);
            // Divide mode needs both a positive divide prop and a role to skip, so a cast with no
            // skip role keeps full size and sweep width even when divide is set.
            bool muliModel = false;
            if (_skill.rRunData.getPropInt(eRoleSkillPropType.divide) > 0 && skipRole != null)
                muliModel = true;

            var size = _skill.rRunData.getProp(eRoleSkillPropType.size);
            var speed = _skill.rRunData.getProp(eRoleSkillPropType.speed_x);
            var reflection = _skill.rRunData.getPropInt(eRoleSkillPropType.reflect);

            float flyDis = _skill.getFlyDis();

            // With size 0.5, checkSize becomes 0.2 * 1.5 = 0.3 and scale becomes 1.5; divide mode
            // then multiplies each by its shared divide factor.
            var checkSize = _checkSize * (1 + size);
            if (muliModel)
                checkSize = checkSize * Vals.Inst._exVals._divideCheckSize;
            var speedFactor = 1 + speed;
            var scale = 1 + size;
            if (muliModel)
                scale = scale * Vals.Inst._exVals._divideScale;
            _trans.localScale *= scale;

            var radius = _skill.rRunData.getProp(eRoleSkillPropType.radius);

            // Flight time is distance over effective speed, e.g. flyDis 10, _flySpeed 100 and
            // speed_x 0.25 give 10 / 125 = 0.08 seconds.
            var flyTime = flyDis / (_flySpeed * (1 + speed));
            var checkLayer = _caster.getOppositeLayerE();
            var moveTime = 0f;
            Tweener lifeTween = null;
            Game_Fx trailFx = null;
            if (_trailFxPfb.loaded)
            {
                trailFx = Game_ExFunc.instFx(_trailFxPfb.loaded, _trans.position, 1f, null).GetComponent<Game_Fx>();
                trailFx.setDir(dir);
            }
            var startPos = _trans.position;
            // The tween only supplies the lifetime and the OnComplete; its value is never read,
            // and the setter moves the object by _flySpeed * speedFactor * Glb.rGameDTime on each
            // call.
            lifeTween = DOTween.To(() =>
            {
                return 0f;
            }, val =>
            {
                moveTime += Glb.rGameDTime;
                var moveVect = _flySpeed * speedFactor * Glb.rGameDTime;
                Vector3 endUnitPos = _trans.position + dir * moveVect;
                // The sweep starts at the current position and covers the whole step about to be
                // taken, so a target is caught before the position advances.
                var targetArray = _skill.getTargetListByForward(checkLayer, _trans.position, checkSize, dir, moveVect);
                foreach (Game_Role target in targetArray)
                {
                    if (target == skipRole) continue;
                    if (target == null) continue;
                    if (!target.rIsAlive) continue;

                    makeAOEHit(target, radius);
                    // lifeTween is read through the closure and holds the tween once DOTween.To
                    // has returned; killing it stops further movement and skips OnComplete and its
                    // miss effect.
                    lifeTween?.Kill();
                    var aoeEft = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(_aoeFxPfb, transform.position)
                        ?.GetComponent<Game_Fx>();
                    if (aoeEft != null)
                    {
                        aoeEft.setScale(null, null, radius);
                    }

                    trailFx?.end();
                    endFxAndDestroy();
                    return;
                }

                if (trailFx)
                {
                    // The trail's X scale is the ground distance from the launch point to the next
                    // position, so it stretches as the flight goes on.
                    trailFx.rTrans.localScale = new Vector3(Vector3.Distance(startPos.fitOnTerrain(), endUnitPos.fitOnTerrain()), 1, 1);
                }

                _trans.position = endUnitPos;
            }, 1f, flyTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                _caster.notify("msg_on_flyEnd", _caster, _target, _skill, this);
                trailFx?.end();

                endFxAndDestroy();
                // The miss effect is placed after endFxAndDestroy and copies this transform's
                // position, rotation, scale and parent.
                if (_noHitFx.loaded != null)
                {
                    var go = Instantiate(_skill.getRepFx(_noHitFx).loaded, transform.position, transform.rotation);
                    go.transform.localScale = transform.localScale;
                    go.transform.parent = transform.parent;
                }
            });

            rLifeTweenList.Add(lifeTween);
        }

        /// <summary>
        /// The area check is centred on the terrain-fitted position. The role that triggered the
        /// explosion gets onHit with 0 as its last argument; every other role in range gets the
        /// negated _hitReduceRate, e.g. -0.7.
        /// </summary>
        private void makeAOEHit(Game_Role target, float radius)
        {
            var aoePos = rTrans.position.fitOnTerrain();
            this._skill.checkArea(this._caster, radius, aoePos, null, (hitOne, hitList) =>
            { //被击中
                if (target == hitOne)
                {
                    onHit(this, rTrans.position, hitOne, this._stackPfb, 0);
                }
                else
                {
                    onHit(this, rTrans.position, hitOne, this._stackPfb, -(this._hitReduceRate));
                }
            });
        }
    }
}
