/*
 * Runs a channelled lightning-storm skill. After an optional start animation, a loop drains mana
 * every frame and, every _castInv seconds, drops _castNum strikes at random points around where
 * the role stood. Each strike first shows a warning effect; after _hintTime it spawns impact and
 * lightning effects and damages everything in its radius. The loop ends when mana runs short, when
 * use(false) clears _keepAction on key release, or when an AI timeout set through onMsg calls
 * use(false). Pending warning effects are kept in _fxList so that the end of the loop and
 * stopAction can remove them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using DG.Tweening.Core;
using FLOAT = System.Single;
using BOOL = System.Boolean;
using INT = System.Int32;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    //--------------------------------------------
    //雷暴，鼠小偷-覆盖雷区
    public class Game_RoleSkill_ThunderArea : Game_RoleSkill
    {
        //------
        [Header("------")]
        [SerializeField]
        private string _clipStart;

        [SerializeField]
        private string _clipName;

        [SerializeField]
        private string _clipStop;

        /// <summary>
        /// Seconds between a strike's warning effect and its impact.
        /// </summary>
        [SerializeField]
        private float _hintTime;
        /// <summary>
        /// Seconds between strike waves; coAction raises it to at least 0.1.
        /// </summary>
        [SerializeField]
        private float _castInv;

        /// <summary>
        /// Strikes per wave, each at its own random point.
        /// </summary>
        [SerializeField]
        private int _castNum = 1;
        
        [SerializeField]
        private RefGameObject _hintPfb;//预警prefab

        [SerializeField]
        private RefGameObject _castPfb;//命中prefab

        [SerializeField]
        private RefGameObject _lightPfb;//闪电prefab

        /// <summary>
        /// When set, the AI picks a new target after the skill finishes.
        /// </summary>
        [SerializeField]
        protected Boolean _reTargetOnEnd;

        //-audio-
        [Header("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndHit; //释放特效音效
        
        [SerializeField]
        private Game_RoleAudio _sndHint; //提示音效
        
        //--------
        private HashSet<Game_Fx> _fxList = new HashSet<Game_Fx>();

        /// <summary>
        /// Seconds before an AI cast is stopped automatically; zero or below means no timeout. Only
        /// onMsg sets it, and the value is kept for later casts.
        /// </summary>
        private float _aiTimeOut = -1f;
        private Tweener _aiTween = null;
        /// <summary>
        /// Keeps the cast loop running; coAction sets it when it starts and use(false) clears it.
        /// </summary>
        private bool _keepAction = false;

        //--------------------------------------------
        public override Boolean isActionSkill()
        {
            return true;
        }

        //--------------------------------------------
        protected void Update()
        {
            updateCd();
        }

        //--------------------------------------------
        public override Boolean canUse()
        {
            // Any form other than none skips the disable, cooldown and mana checks.
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
            //
            if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }

            if (!isCdOK())
            {
                return false;
            }

            if (!isManaOk())
            {
                return false;
            }
            //
            return true;
        }

        //--------------------------------------------
        public override Boolean use(Boolean isKeyDown = true, params System.Object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return _role.action(this, null) ? true : false;
            }
            //
            if (isKeyDown)
            {
                // A press starts the action only when the AI has a target. A release clears
                // _keepAction, so the loop in coAction exits on its next frame.
                Game_Role tTarget = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (tTarget == null)
                {
                    return false;
                }
                return _role.action(this, tTarget) ? true : false;
            }
            else
            {
                _keepAction = false;
            }
            //
            return false;
        }

        //--------------------------------------------
        public override object onMsg(params object[] rawData)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // messages that arrive after destruction are ignored.
            if (this == null)
            {
                return null;
            }
            
            // Only a message whose first value matches this component's name sets the timeout; the
            // second value defaults to -1 when absent.
            if (rawData.getVal(0, "").Equals(name))
            {
                _aiTimeOut = rawData.getVal(1, -1f);
            }

            return null;
        }

        /// <summary>
        /// Ends an AI-driven cast the same way a key release does.
        /// </summary>
        private void aiTimeOutStop()
        {
            use(false);
        }
        
        //--------------------------------------------
        private void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipStart);
            addAniDurInSkillDur(_role, _clipStop);
            calculateSkillSpd();
        }


        //--------------------------------------------
        private void OnDestroy()
        {
            if (_aiTween != null)
            {
                // Killing the timeout tween keeps its callback from running on a destroyed skill.
                _aiTween.Kill(false);
                _aiTween = null;
            }
        }
        //--------------------------------------------
        public override IEnumerator coAction(Game_Role target)
        {
            _keepAction = true;
            //
            if (_clipStart.isNotNull())
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStart));
            }
            //
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            //
            if (_aiTimeOut > 0)
            {
                // The timeout counts from the start of the looping phase, after the start
                // animation has finished.
                _aiTween = _aiTimeOut.delayCall(() =>
                {
                    // Once stopAction has cleared _aiTween, the timeout no longer stops the skill.
                    if (_aiTween == null)
                    {
                        return ;
                    }
                    aiTimeOutStop();
                });
            }
            _role.changeAni(_clipName, true, true);
            //
            yield return null;
            // Clamping keeps the wave interval from dropping under 0.1 seconds.
            _castInv = _castInv.max(0.1f);
            //
            FLOAT flyDis = rRunData.getProp(eRoleSkillPropType.atkDis, true);
            // The centre is captured once, so strikes stay around the starting point even if the
            // role moves.
            Vector3 selfPos = _role.rTrans.position;
            Int32 checkLayer = _role.getOppositeLayer();
            FLOAT castStamp = 0f;
            // Mana is charged on every frame, waiting frames included, so the cost grows with how
            // long the skill is held rather than with the number of strikes. The first pass finds
            // castStamp at 0 and fires at once; after that it counts down by frame time. For
            // example, with _castInv 0.5 and 0.1-second frames, a wave fires, then about five
            // frames wait before the next one.
            while (_keepAction == true)
            {
                if (!isManaOk(Glb.rGameDTime))
                {
                    break;
                }
                costMana(Glb.rGameDTime);

                //
                if (castStamp > 0f)
                {
                    castStamp -= Glb.rGameDTime;
                    yield return null;
                    continue;
                }
                else
                {
                    castStamp = _castInv;
                }
                _role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);
                //
                FLOAT radius = rRunData.getProp(eRoleSkillPropType.radius, true);
                for (INT i = 0; i < _castNum; i++)
                {
                    Vector3 tPosPos = selfPos; 
                    // Picks a random direction over the full circle, then a distance between 20%
                    // and 100% of atkDis. With atkDis 10, each strike centre lies 2 to 10 units
                    // from selfPos.
                    Vector3 flyDir = Vector3.right.rotateY(Random.Range(-180f, 180f));
                    flyDir *= Random.Range(flyDis * 0.2f, flyDis);
                    tPosPos += flyDir;

                    tPosPos = tPosPos.fitOnTerrain();
                    castToPos(tPosPos, checkLayer, radius);
                }
                yield return null;
            }
            //
            foreach (Game_Fx fx in _fxList)
            {
                // Ends the warnings still showing when the loop stops.
                fx.end();
            }
            _fxList.Clear();
            //
            if (_clipStop.isNotNull())
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStop));
            }
            //
            stopAction(true);
            if (_reTargetOnEnd && _role.rAi != null)
            {
                _role.rAi.reTarget();
            }
        }

        //--------------------------------------------
        private void castToPos(Vector3 targetPos, Int32 checkLayer, Single radius)
        {
            // Shows an optional warning at the point, then after _hintTime replaces it with the
            // impact and lightning effects and applies area damage.
            Game_Fx hintFx = null;
            if (_hintPfb.loaded != null)
            {
                //预警pfb根据返回控制
                GameObject go = Instantiate(_hintPfb.loaded, targetPos, Quaternion.identity);
                hintFx = go.GetComponent<Game_Fx>();
                // The warning is scaled to the strike radius, so it marks the area that will be
                // hit.
                hintFx.setScale(_role, null, radius);
                _fxList.Add(hintFx);
                _sndHint.fmod_play(_role);
            }

            _hintTime.delayCallLite(() =>
            {
                // Strikes whose delay ends after the role's action skill has changed do nothing.
                if (_role.rActionSkill != this)
                {
                    return ;
                }
                
                if (hintFx != null)
                {
                    // Removing the warning from the list before ending it keeps the end-of-loop
                    // sweep from ending the same effect twice.
                    _fxList.Remove(hintFx);
                    hintFx.end();
                }

                {
                    GameObject go = Instantiate(_castPfb.loaded, targetPos, Quaternion.identity);
                    Game_Fx castFx = go.GetComponent<Game_Fx>();
                    castFx.setScale(_role, null, radius);
                }
                if (_lightPfb.loaded != null)
                {
                    //闪电pfb根据返回控制
                    GameObject go = Instantiate(_lightPfb.loaded, targetPos, Quaternion.identity);
                    Game_Fx castFx = go.GetComponent<Game_Fx>();
                }

                _sndHit.fmod_play(_role);
                fireEvts("hitGround", _role, null, this);
                
                // Each victim's damage comes from getOverlapDamage with the number of roles caught
                // in this strike. Its knock direction runs from the strike centre to the victim.
                System.Action<Game_Role, Game_Role[]> hitFunc = (hitOne, hitList) =>
                {
                    FLOAT hitDamage = getOverlapDamage(hitList.Length);
                    //
                    Vector3 hitDir = hitOne.rTrans.position - targetPos;
                    //targetPos改为实际打在地上的位置
                    Game_RoleSkill.onHit(_role, hitOne, this, hitDamage, hitDir);
                };
                
                //
                checkArea(_role, radius, targetPos, null, hitFunc);
            });
        }

        //--------------------------------------------
        public override void stopAction(Boolean isCancel)
        {
            foreach (Game_Fx fx in _fxList)
            {
                fx.end();
            }
            _fxList.Clear();
            //
            cdReset(true);
            //
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
            if (_aiTween != null)
            {
                _aiTween.Kill(false);
                _aiTween = null;
            }
        }
    }
}
