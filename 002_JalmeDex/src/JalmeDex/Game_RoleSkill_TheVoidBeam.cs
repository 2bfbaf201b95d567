/*
 * Runs a beam attack in stages. First a start clip plays while the role's first child sinks to
 * local Y -7. Then comes a charge phase, in which a loop effect follows a bone and a flat hint
 * shows the beam's footprint. Next, the beam clip's "ji_fang" key deals damage in a rectangle
 * ahead of the caster. Finally an end clip raises the body back to 0. Each stage waits for its
 * time before the next starts, and both effects are kept in fields so stopAction can remove them
 * on a cancel. The target is always the level's player.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_TheVoidBeam : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        string _clipStart;

        [SerializeField]
        string _clipLoop;

        [SerializeField]
        string _clipBeam;

        [SerializeField]
        string _clipEnd;

        [SerializeField]
        float _loopTime;

        [SerializeField]
        float _beamRadius;

        [SerializeField, Range(0f, 1f)]
        float _widthLengthRatio;

        [SerializeField]
        string _castBone;

        [SerializeField]
        Vector3 _offsetPos;

        [SerializeField]
        RefGameObject _loopFxPfb;

        [SerializeField]
        RefGameObject _hintFxPfb;

        [SerializeField]
        RefGameObject _beamFxPfb;

        [SerializeField]
        RefGameObject _hitFxPfb;

        [Header("-audio-")]
        [SerializeField]
        Game_RoleAudio _sndHit;

        [SerializeField]
        Game_RoleAudio _sndShout;

        Game_Fx _loopFx;
        Game_Fx _hintFx;

        /// <summary>
        /// Origin of the beam effect and the damage zone; it is captured during the charge phase
        /// when the hint prefab is loaded, so later bone motion does not move it.
        /// </summary>
        Vector3 _castPos;
        public override bool isActionSkill()
        {
            return true;
        }

        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
                return true;
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;
            if (!isCdOK())
                return false;
            if (!isManaOk())
                return false;
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            // The form-type shortcut applies only on key-down; a key-up with a form type falls
            // through to the final false.
            if (isKeyDown && getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                    return false;
                return true;
            }

            if (isKeyDown)
            {
                var target = Game_Level.rwInst.rPlayer;
                if (target == null)
                    return false;

                return _role.action(this, target);
            }

            return false;
        }

        void setSkillSpd()
        {
            resetSkillDuration();
            // Skill speed comes from the fixed "huxi" clip, not from any of the four configured
            // clips.
            addAniDurInSkillDur(_role, "huxi");
            calculateSkillSpd();
        }
        protected void Update()
        {
            updateCd();

            if (_loopFx)
            {
                // Keeps the charge effect pinned to the cast bone every frame while the role
                // animates.
                _loopFx.rTrans.position = _role.getBonePos(_castBone) + _offsetPos;
            }
        }

        public override IEnumerator coAction(Game_Role target)
        {
            cdReset();

            costMana();

            setSkillSpd();

            var body = _role.rTrans.GetChild(0);
            int pullUpY = -7;
            var time = playAniWithEvts(_role, _clipStart);
            // The sink tween lasts as long as the start clip, so the body reaches -7 as the clip
            // ends.
            body.DOLocalMoveY(pullUpY, time);
            yield return new WaitForSeconds(time);
            // The role turns to the target only after sinking; the beam later fires along the
            // role's facing.
            _role.faceTo(target);

            fireEvts("ready", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "ready");

            if (_loopFxPfb.loaded)
            {
                _loopFx = Game_ExFunc.instFx(_loopFxPfb.loaded, _role.getBonePos(_castBone) + _offsetPos, Game_ExFunc.getFxScale(_role.rMisc._mass), null).GetComponent<Game_Fx>();
                _loopFx.setDir(_role.rwDir);
            }

            if (_hintFxPfb.loaded)
            {
                _castPos = _role.getBonePos(_castBone) + _offsetPos;
                var pos = _castPos;
                pos.y = 0;
                _hintFx = Game_ExFunc.instFx(_hintFxPfb.loaded, pos, 1.0f, null).GetComponent<Game_Fx>();
                // The footprint is _beamRadius long on X and _beamRadius * _widthLengthRatio wide
                // on Z, flat on Y: radius 10 and ratio 0.3 give (10, 0, 3).
                _hintFx.rTrans.localScale = new Vector3(_beamRadius, 0, _beamRadius * _widthLengthRatio);
                _hintFx.setDir(_role.rwDir);
            }

            var tk = _role.changeAni(_clipLoop, true, true);
            // Every animation event of the loop clip is passed on under its own name to skill
            // events and role listeners.
            tk.Event += (trackEntry, e) =>
            {
                fireEvts(e.Data.Name, _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };
            // The charge phase lasts _loopTime, whatever the loop clip's length.
            yield return new WaitForSeconds(_loopTime);
            if (_loopFx)
            {
                _loopFx.selfEnd();
                _loopFx = null;
            }
            if (_hintFx)
            {
                _hintFx.selfEnd();
                _hintFx = null;
            }

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            if (_beamFxPfb.loaded)
            {
                Game_ExFunc.instFxAOE(_beamFxPfb.loaded, _beamRadius, _castPos).setDir(_role.rwDir);
            }
            time = playAniWithEvts(_role, _clipBeam, null, key =>
            {
                if (key.Equals("ji_fang"))
                {
                    // Damage is dealt only at the "ji_fang" key, not when the beam effect spawns.
                    makeDamage(_role, target, this);
                }
            });
            yield return new WaitForSeconds(time);

            fireEvts("done", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "done");

            time = playAniWithEvts(_role, _clipEnd);
            // Mirrors the opening tween, so the body rises back to 0 during the end clip.
            body.DOLocalMoveY(0, time);
            yield return new WaitForSeconds(time);

            stopAction();
        }

        public override void stopAction(bool isCancel = false)
        {
            if (isCancel)
            {
                // A cancel sends an extra "end" event and a "done" notice before the shared ending
                // below.
                fireEvts("end", _role, null, this);
                _role.notify("msg_on_skillEvt", _role, null, this, "done");
            }

            // Stops the sink or rise tween so it does not keep moving the body after the skill
            // ends.
            _role.rTrans.GetChild(0).DOKill();
            if (_loopFx)
            {
                _loopFx.selfEnd();
                _loopFx = null;
            }
            if (_hintFx)
            {
                _hintFx.selfEnd();
                _hintFx = null;
            }
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        void makeDamage(Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            if (role == null)
                return;

            Ex.fmod_play(_sndShout, role);
            role.notify("msg_enchant_cast", role, target, skill, role.rwDir);
            var layerOpp = Game_ExFunc.getOppositeLayerE(role);

            var r = _beamRadius;
            var w = _widthLengthRatio * r;
            // The zone runs r forward from _castPos along the current facing, with w as the width
            // argument: radius 10 and ratio 0.3 give a width of 3.
            var list = skill.getTargetListByForward(layerOpp, _castPos, w, role.rwDir, r);
            if (list.Length > 0)
            {
                // The hit sound plays once per cast, and only when at least one role is in the
                // zone.
                Ex.fmod_play(_sndHit, role);
                foreach (var v in list)
                {
                    if (v == null || !v.rIsAlive)
                        continue;

                    if (_hitFxPfb.loaded)
                    {
                        Game_ExFunc.instFxHit(skill.getRepFx(_hitFxPfb).loaded, v);
                    }

                    var delta = v.rTrans.position - _castPos;
                    // A role exactly at _castPos is pushed along the facing, so onHit never gets a
                    // zero direction.
                    if (delta == Vector3.zero)
                        delta = role.rwDir;

                    onHit(role, v, skill, 0f, delta);
                }
            }
        }
    }
}
