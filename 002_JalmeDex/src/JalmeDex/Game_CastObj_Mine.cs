/*
 * Places a mine on the terrain that grows in, then blinks out to invisibility. Once cloaking
 * begins, it checks for enemies within the skill's radius at a fixed interval and hits all of them
 * at once before destroying itself. Start, not onInit, does the setup: it snaps the mine to the
 * terrain, spawns the star effect and runs the scale tween, whose completion calls cloaking.
 * cloaking sets the flag that lets Update run hitCheck, then fades the sprite.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 地雷
    /// </summary>
    public class Game_CastObj_Mine : Game_CastObj
    {
        [SerializeField] private AnimationCurve _lengthCurver = null;
        [SerializeField] private AnimationCurve _wideCurver = null;
        [SerializeField] private float _checkInv = 0.1f;
        [SerializeField] private float _startCloakingTime = 1.0f;
        [SerializeField] private float _cloakingTime = 0.2f;
        [SerializeField] private RefGameObject _smokePfb = null;
        [SerializeField] private RefGameObject _starPfb = null;
        [SerializeField] private RefGameObject _hitPfb = null;

        /// <summary>
        /// Time accumulated since the last hit check.
        /// </summary>
        float _timeStamp;
        bool _hitSucc;

        /// <summary>
        /// Set when cloaking begins; until then Update runs no hit checks.
        /// </summary>
        bool _cloakingSucc;

        tk2dSprite _mine;
        Game_Fx _fx;

        public override void onInit()
        {
        }

        void Start()
        {
            transform.position = transform.position.fitOnTerrain();
            _mine = GetComponent<tk2dSprite>();
            var originScale = _mine.scale;
            var starRes = _skill.getRepFx(_starPfb);
            if (starRes.loaded != null)
            {
                _fx = Instantiate(starRes.loaded
                    , transform.position
                    , Quaternion.identity).GetComponent<Game_Fx>();
            }

            // The tweened value runs from 0 to _startCloakingTime over a fixed 1 second, so the
            // curves are sampled on that range, and their output is added to the sprite's original
            // X and Y scale.
            var scaleAnimTw = DOTween.To(() =>
            {
                return 0f;
            }, val =>
            {
                var newScaleX = originScale.x + _wideCurver.Evaluate(val);
                var newScaleY = originScale.y + _lengthCurver.Evaluate(val);
                _mine.scale = new Vector3(newScaleX, newScaleY, originScale.z);
            }, _startCloakingTime, 1.0f).OnComplete(() =>
            {
                cloaking();
            });

            rLifeTweenList.Add(scaleAnimTw);
        }

        void Update()
        {
            if (_cloakingSucc)
            {
                // The accumulator grows by Time.fixedDeltaTime on each Update call, not by real
                // frame time, and resets to zero after a check once it exceeds _checkInv.
                if (_timeStamp > _checkInv)
                {
                    hitCheck();
                    _timeStamp = 0f;
                }
                else
                {
                    _timeStamp += Time.fixedDeltaTime;
                }
            }

            // Destroys the mine once its skill reference is null.
            if (_skill == null)
            {
                Ex_GameObject.safeDestory(gameObject);
            }
        }

        //隐形
        void cloaking()
        {
            _cloakingSucc = true;
            Color originalColor = _mine.color;
            Tweener tween = null;
            // Alpha tweens from 1 to 0 and back. 11 yoyo loops is an odd count, so the sprite ends
            // fully transparent, after 11 * 0.2 = 2.2 seconds with the default _cloakingTime.
            tween = DOTween.To(() =>
            {
                return 1f;
            }, val =>
            {
                // Kills the tween if the mine was destroyed while it was running.
                if (this == null)
                {
                    tween.Kill();
                    return;
                }
                originalColor.a = val;
                _mine.color = originalColor;
            }, 0.0f, _cloakingTime).SetLoops(11, LoopType.Yoyo)
            .OnComplete(() =>
            {
                // When the blinking ends, the star effect is removed and smoke is spawned at the
                // mine; the mine stays armed.
                endFx();
                var smokeRes = _skill.getRepFx(_smokePfb);
                if (smokeRes.loaded != null)
                {
                    if (this != null)
                        Instantiate(smokeRes.loaded
                            , this.transform.position
                            , Quaternion.identity);
                }
            });

            rLifeTweenList.Add(tween);
        }

        //碰撞检测
        void hitCheck()
        {
            if (_caster == null)
                return;
            var radius = _skill.rRunData.getProp(eRoleSkillPropType.radius);
            // Every enemy inside the radius is hit, each with its own hit effect; an empty result
            // leaves the mine waiting for the next check.
            var heroList = _skill.getTargetListByArea(_caster.getOppositeLayerE()
                        , radius, _trans.position);
            if (heroList.Length > 0)
            {
                _hitSucc = true;

                foreach (var target in heroList)
                {
                    onHit(this, target.rHitPos, target);

                    var hitRes = _skill.getRepFx(_hitPfb);
                    if (hitRes.loaded != null)
                        Instantiate(hitRes.loaded
                            , this.transform.position
                            , Quaternion.identity);
                }

                if (this != null)
                {
                    endFx();
                    Ex_GameObject.safeDestory(gameObject);
                }
            }
        }

        /// <summary>
        /// Ends the star effect and clears the field, so later calls from cloaking or hitCheck do
        /// nothing.
        /// </summary>
        void endFx()
        {
            if (_fx != null)
            {
                _fx.end();
                _fx = null;
            }
        }
    }
}
