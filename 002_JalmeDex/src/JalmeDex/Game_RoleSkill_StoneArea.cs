/*
 * An action skill run by coAction. The role drops to the ground, plays a ready clip, opens a skill
 * UI, then flies up and hides. For _skillTime it calls down strikes at random points around a
 * fixed centre every _castInv. Each strike shows a hint effect first and deals area damage after
 * _hintTime. Then the role flies back. Hint effects are tracked in _fxList so that stopAction and
 * OnDestroy can end them and destroy the UI. stopAction also resets the cooldown and only makes
 * the role visible again on cancel.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using DG.Tweening;
using System;
using Spine;
using FMODUnity;

namespace JalmeDex
{
    public class Game_RoleSkill_StoneArea : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private string _clipReady;
        [SerializeField]
        private string _clipFly;
        [SerializeField]
        private string _clipFall;

        [SerializeField]
        private float _fallSpeed;
        [SerializeField]
        private float _flyTime;
        [SerializeField]
        private float _hintTime;
        [SerializeField]
        private float _waitTime;
        [SerializeField]
        private float _backTime;
        [SerializeField]
        private float _castInv;

        [SerializeField]
        private RefGameObject _hintPfb;
        [SerializeField]
        private RefGameObject _castPfb;
        [SerializeField]
        private RefGameObject _lightPfb;
        [SerializeField]
        private float _skillTime;
        [SerializeField]
        private GameObject _skillUI;
        [SerializeField]
        private AnimationCurve _flyCurve;

        [Header("-audio-")] // 声音
        [SerializeField]
        private Game_RoleAudio _sndHit;

        Ui_Skill_ThrowStone _ui;
        /// <summary>
        /// Holds only the hint effects. Cast and light effects are not added here.
        /// </summary>
        HashSet<Game_Fx> _fxList = new HashSet<Game_Fx>();

        public override bool isActionSkill() { return true; }

        protected void Update()
        {
            updateCd();
        }

        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
                return true;

            // Any disableActionSkill value above 0.5 on the role blocks the skill.
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;

            if (!isCdOK())         // 玩家的CD判定
                return false;

            if (!isManaOk())
                return false;

            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                    return false;

                return true;
            }

            if (isKeyDown)
            {
                // A target comes only from the role's AI. With no AI or no AI target, use fails.
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null)
                    return false;

                return _role.action(this, target);
            }

            return false;
        }

        void OnDestroy()
        {
            foreach (Game_Fx one in _fxList)
            {
                one.end();
            }
            _fxList.Clear();

            if (_ui != null)
            {
                Ex_GameObject.safeDestory(_ui.gameObject);
                _ui = null;
            }
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // Mana is spent at the start, before any step can be cancelled.
            costMana();

            float roleY = _role.rTrans.position.y;
            float groundY = Game_ExFunc.fitOnTerrain(_role.rTrans.position).y;

            // The role is lowered only if it is more than 0.2 above the terrain. Fall time is
            // height over speed: 3 units at speed 6 takes 0.5 s. A speed of 0 or less snaps the
            // role down in 0 s.
            if (roleY - 0.2f > groundY)
            {
                float fallHeight = (roleY - groundY);
                float fallTime = _fallSpeed > 0f ? fallHeight / _fallSpeed : 0f;

                _role.rTrans.DOMoveY(groundY, fallTime);
                yield return new WaitForSeconds(fallTime);
            }

            if (CommonCode.Ex.isNotNull(_clipReady))
            {
                var skillTS = _role.changeAni(_clipReady, false);

                yield return new WaitForSeconds(skillTS.Animation.Duration);
            }
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            _ui = GameObject.Instantiate(_skillUI).GetComponent<Ui_Skill_ThrowStone>();
            _ui.entrance();

            if (CommonCode.Ex.isNotNull(_clipFly))
            {
                _role.changeAni(_clipFly);
                // The role rises 20 units over _flyTime along _flyCurve, and is hidden once the
                // rise is done.
                _role.rTrans.DOMoveY(_role.rTrans.position.y + 20, _flyTime).SetEase(_flyCurve);
                yield return new WaitForSeconds(_flyTime);
                _role.disappear(true);
            }

            yield return new WaitForSeconds(_waitTime);
            // The interval is clamped to at least 0.1 s, and the clamp is written back to the
            // field, so later casts use it too.
            _castInv = CommonCode.Ex.max(_castInv, 0.1f);

            float flyDis = Ex.getProp(rRunData, eRoleSkillPropType.atkDis, true);
            // The strike centre is fixed once here: the target's position if it is alive, else the
            // role's own.
            Vector3 originalPos = target != null && target.rIsAlive ? target.rTrans.position : _role.rTrans.position;
            float castStamp = 0f;
            float skillTimeStamp = 0f;

            int checkLayer = Game_ExFunc.getOppositeLayer(_role);

            _ui.playRoleAni(0.7f, () => {
                fireEvts("rain", _role, target, this);
            });

            float radius = Ex.getProp(rRunData, eRoleSkillPropType.radius, true);
            // The cast timer only accumulates until it reaches _castInv. The strike then fires on
            // the next frame instead of adding time, so the real spacing is _castInv plus about
            // one frame.
            while (skillTimeStamp < _skillTime)
            {
                if (castStamp < _castInv)
                {
                    castStamp += Glb.rGameDTime;
                }
                else
                {
                    _role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);

                    Vector3 castPos = originalPos;
                    // A random direction around Y, scaled to between 20% and 100% of atkDis. With
                    // atkDis 10, strikes land 2 to 10 units from the centre.
                    Vector3 jutter = CommonCode.Ex.rotateY(Vector3.right, UnityEngine.Random.Range(-180f, 180f));
                    jutter *= UnityEngine.Random.Range(flyDis * 0.2f, flyDis);
                    castPos += jutter;
                    castPos = Game_ExFunc.fitOnTerrain(castPos);

                    castToPos(castPos, checkLayer, radius);

                    castStamp = 0;
                }
                skillTimeStamp += Glb.rGameDTime;
                yield return null;
            }
            yield return new WaitForSeconds(_waitTime);

            // The coroutine waits for the UI's own exit sequence before flying back.
            yield return _ui.workOff();

            if (CommonCode.Ex.isNotNull(_clipFly))
            {
                _role.disappear(false);
                _role.changeAni(_clipFly, true, true);
                Vector3 destPos = originalPos;
                // The role returns to the fixed centre at a height of 1.5, not to its start
                // position.
                destPos.y = 1.5f;
                _role.transform.DOMove(destPos, _backTime);
                yield return new WaitForSeconds(_backTime);
            }

            stopAction(false);
        }

        void castToPos(Vector3 targetPos, int checkLayer, float radius)
        {
            Game_Fx hintFx = null;
            if (_hintPfb.loaded != null)
            {
                hintFx = Game_ExFunc.instFxAOE(_hintPfb.loaded, radius, targetPos);
                _fxList.Add(hintFx);
            }

            // When _hintTime has passed, the hint is taken out of _fxList before it is ended. The
            // strike then plays cast and light effects, the hit sound and "hitGround", and applies
            // area damage.
            CommonCode.Ex.delayCallLite(_hintTime, () =>
            {
                if (hintFx != null) {
                    _fxList.Remove(hintFx);
                    hintFx.end();
                }

                if (_castPfb.loaded != null)
                {
                    Game_ExFunc.instFxAOE(_castPfb.loaded, radius, targetPos);
                }
                // light
                if (_lightPfb.loaded != null)
                {
                    Game_Fx lightUpFx = GameObject.Instantiate(_lightPfb.loaded, targetPos, Quaternion.identity).GetComponent<Game_Fx>();
                }
                Ex.fmod_play(_sndHit, _role);
                fireEvts("hitGround", _role, null, this);

                var onHitOne = new Action<Game_Role, Game_Role[]>((hitOne, hitList) =>
                {
                    // hit
                    float damage = getOverlapDamage(hitList.Length);

                    // Knockback points away from the strike centre, not from the role.
                    Vector3 dir = hitOne.rTrans.position - targetPos;
                    onHit(_role, hitOne, this, damage, dir);
                });

                // The radius is read again here rather than reusing the radius parameter.
                checkArea(_role, Ex.getProp(rRunData, eRoleSkillPropType.radius, true), targetPos, null, onHitOne, true);
            });
        }

        public override void stopAction(bool isCancel)
        {
            // The cooldown restarts on both normal finish and cancel.
            cdReset(true);

            foreach (Game_Fx one in _fxList)
            {
                one.end();
            }
            _fxList.Clear();

            if (_ui != null)
            {
                Ex_GameObject.safeDestory(_ui.gameObject);
                _ui = null;
            }

            // Only cancel needs this, since the normal path has already shown the role again in
            // coAction.
            if (isCancel)
            {
                _role.disappear(false);
            }

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");

        }
    }

}
