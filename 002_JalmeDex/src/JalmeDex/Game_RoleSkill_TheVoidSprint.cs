/*
 * A dash skill aimed at the level's player. It records the player's position at cast time and
 * moves toward an offset point during the start clip, while an arrow fx points at the recorded
 * spot. It then dashes to that spot and hits each opposing role swept along the path once.
 * coAction runs start, dash and end phases in order. _targetSet is shared between the cast and the
 * dash tween's per-step callback, and _hintArrow is shared with stopAction, which ends it if still
 * present.
 */
using System.Collections;
using System.Collections.Generic;
using JalmeDex;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalmeDex
{
    public class Game_RoleSkill_TheVoidSprint : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] private string _clipStart;
        [SerializeField] private string _clipName;
        [SerializeField] private string _clipEnd;
       
        /// <summary>
        /// Added to the role's collider size to give the sweep width, and also used as the sweep's
        /// forward offset from the start point.
        /// </summary>
        [SerializeField] private float _chargeRadius = 0.1f;
        /// <summary>
        /// Length of the dash tween and of the wait that follows it.
        /// </summary>
        [SerializeField] private float _spriteTime = 0.3f;
        /// <summary>
        /// The x offset is mirrored by FlipX, e.g. (-10,0,0) ends 10 units left of the target when
        /// flipped and 10 units right when not.
        /// </summary>
        [SerializeField] private Vector3 _offsetPos = new Vector3(-10f, 0f, 0f);

        [SerializeField] private CommonCode.RefGameObject _hintArrowFxPfb;
        [SerializeField] private CommonCode.RefGameObject _hitFxPfb;
        /// <summary>
        /// Roles hit by the current dash; cleared at the start of each cast so each is hit once per
        /// dash.
        /// </summary>
        HashSet<Game_Role> _targetSet = new HashSet<Game_Role>();

        //---audio
        [Header("-audio-")] 
        [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;
        
        Game_Fx _hintArrow;
        
        
        protected void Update()
        {
            updateCd();
        }
        
        public override bool isActionSkill()
        {
            return true;
        }
        
        public override bool canUse()
        {
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }
            if (!isCdOK())
            {
                return false;
            }

            if (!isManaOk())
                return false;

            return true;
        }
        
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                {
                    return false;
                }
                return true;
            }
           
            // The target is always the level's player rather than an AI target; a missing or dead
            // player refuses use.
            Game_Role target = Game_Level.rwInst.rPlayer;
            if (target == null || !target.rIsAlive)
                return false;

            if (!checkUseCondition(target))
                return false;

            if (!_role.action(this, target))
            {
                return false;
            }

            return true;
        }
    
        public override IEnumerator coAction(Game_Role target)
        {
            // The cooldown starts when the cast begins, not when it ends.
            cdReset(true);
            _targetSet.Clear();
            
            // Captured once, so the dash goes to where the target stood at cast start even if it
            // moves afterward.
            Vector3 resPos = target.rTrans.position;
            _role.faceTo(target);
            
            // The ready events and the approach move happen only when a start clip is set.
            if (!_clipStart.Equals(""))
            {
                fireEvts("ready", _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, "ready");
                
                float useWaitTime = playAniWithEvts(_role, _clipStart);
                Vector3 dstPos = target.rTrans.position + _offsetPos * (_role.rAni.Skeleton.FlipX ? 1 : -1);
                _role.rTrans.DOMove(dstPos, useWaitTime);
                
                if (_hintArrowFxPfb.loaded)
                {
                    var fx = GameObject.Instantiate(_hintArrowFxPfb.loaded, _role.rTrans.position, Quaternion.identity);
                    this._hintArrow = fx.GetComponent<Game_Fx>();
                    Tweener tween = null;
                    // The tween's value is unused and only drives a per-frame callback for
                    // useWaitTime. It keeps the arrow on the role and points it horizontally at
                    // resPos, and it kills itself once the arrow or target is gone.
                    tween = DOTween.To(() => 0f, (val) =>
                    {
                        if (_hintArrow == null || target == null)
                        {
                            tween.Kill();
                            return;
                        }
                        _hintArrow.rTrans.position = _role.rTrans.position;
                        var arrowPos = resPos - _role.rTrans.position;
                        arrowPos.y = 0f;
                        arrowPos.Normalize();
                        _hintArrow.setDir(arrowPos);
                    }, 1f, useWaitTime);
                }
                yield return new WaitForSeconds(useWaitTime);
                _role.rTrans.DOKill();
            }

            var sprAni = _role.changeAni(_clipName, true, true);
            Ex.fmod_play(_sndShout, _role);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            if (_hintArrow != null)
            {
                // The arrow stays for about a third of a second after the dash clip starts; this
                // wait also delays the dash movement below.
                yield return new WaitForSeconds(0.3333f);
                _hintArrow.end();
                _hintArrow = null;
            }
            // Forwards the dash clip's Spine events as skill events under their own names.
            sprAni.Event += (trackEntry, e) =>
            {
                fireEvts(e.Data.Name, _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };
            float checkSize = _chargeRadius + _role.rMisc._colSize;
            Vector3 startPos = _role.rTrans.position;
            // On each tween step, it sweeps forward from startPos along the current facing for the
            // distance travelled so far. Roles are found again each step, and _targetSet makes
            // each role hit, sounded and given an fx only once. onHit receives 0 as its damage
            // argument.
            _role.rTrans.DOMove(resPos, _spriteTime).SetEase(Ease.OutBounce).OnUpdate(() =>
            {
                Vector3 curDir = _role.rwDir; 
                float distance = Vector3.Distance(startPos, _role.rTrans.position);
                Game_Role[] hits = getTargetListByForward(_role.getOppositeLayerE(), startPos + curDir * _chargeRadius, checkSize,
                      curDir, distance);
                if (hits.Length != 0)
                {
                    foreach (var x in hits)
                    {
                        if(x == null || !x.rIsAlive)
                            continue;
                        if (!_targetSet.Contains(x))
                        {
                            onHit(_role, x, this, 0f, x.rHitPos);
                            if (_hitFxPfb.loaded)
                            {
                                Game_ExFunc.instFxHit(_hitFxPfb.loaded, x, null);
                            }

                            _targetSet.Add(x);
                            Ex.fmod_play(_sndHit, _role);
                        }
                    }
                }
            });
            yield return new WaitForSeconds(_spriteTime);
            _role.rTrans.DOKill(); 
            
            fireEvts("done", _role, target, this);
            // "done" is fired to events and notified as "done".
            _role.notify("msg_on_skillEvt", _role, target, this, "done");
            
            
            // The end clip plays only when set; stopAction follows either way.
            if (!_clipEnd.Equals(""))
            {
                float endTime = playAniWithEvts(_role, _clipEnd);
                yield return new WaitForSeconds(endTime);
            }
            stopAction(false);
        }
        
        /// <summary>
        /// Runs on both normal end and cancel. It ends the arrow if still present, resets the
        /// animation and kills movement tweens; the cooldown is not touched because coAction
        /// already reset it.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            if (_hintArrow != null)
            {
                _hintArrow.end();
                _hintArrow = null;
            }
            
            _role.changeAni("", true, true);
            _role.rTrans.DOKill();
            
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
