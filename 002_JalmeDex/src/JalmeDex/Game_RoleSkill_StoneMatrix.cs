/*
 * An action skill that places stone cast objects near the AI target every _delayTime. It stops
 * when _skillTime is used up, when the target dies or is gone, or when any stone hits the player.
 * Every stone's hit event goes through one shared handler that plays the hit sound and applies
 * damage. When the player is hit, the handler sets a flag the loop reads on its next pass.
 * stopAction resets the cooldown and fires the end events.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using FMODUnity;
using System.Collections.Generic;
using System.Collections;

namespace JalmeDex
{
    public class Game_RoleSkill_StoneMatrix : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private float _skillTime;
        [SerializeField]
        private float _delayTime;
        [SerializeField]
        private string _clip;
        [SerializeField]
        private RefGameObject _stoneFxPfb;

        [Header("-audio-")] // 声音
        [SerializeField]
        private Game_RoleAudio _sndAppear;
        [SerializeField]
        private Game_RoleAudio _sndHit;

        Game_Fx _labelFx;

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
            if (getFormType() != eRoleSkill_FormType.none)
                return true;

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
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null)
                    return false;

                return _role.action(this, target);
            }

            return false;
        }

        public override IEnumerator coAction(Game_Role target)
        {
            float skillTime = _skillTime;
            // The hit handler closure writes this flag and the loop reads it.
            bool hitTarget = false;
            if (CommonCode.Ex.isNotNull(_clip))
            {

                _role.changeAni(_clip, true, true);
                fireEvts("run", _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, "run");
            }

            Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> onHitOne = ((fly, hitPos, hitOne, stackPfb, exDamage) =>
            {
                // Once the player has been hit, all later hit events from every stone are ignored.
                if (hitTarget)
                    return;

                // The hit on the player still deals damage, because the flag is set before onHit
                // runs.
                if (Game_Level.rwInst.rPlayer == hitOne)
                    hitTarget = true;
                Ex.fmod_play(_sndHit, _role);

                // The skill object may have been destroyed while stones still live, so damage is
                // skipped then. The sound still plays.
                if (this != null)
                {
                    // Damage comes from the value the cast object supplies, and knockback follows
                    // the stone's right axis.
                    onHit(_role, hitOne, this, exDamage, fly.rTrans.right);
                }
            });
            while (true)
            {
                // The budget drops by _delayTime for each stone. With _skillTime 3 and _delayTime
                // 1, three stones are placed before the loop exits.
                if (skillTime <= 0 || hitTarget)
                    break;

                if (target != null && target.rIsAlive)
                {
                    var targetPos = target.transform.position;
                    var roleDir = targetPos - _role.transform.position;
                    roleDir.y = 0;

                    // The code probes 4 units beyond the target, along the flat role-to-target
                    // direction. If that spot has no grid or is blocked, the stone is moved 1.5
                    // units back toward the role.
                    var checkPos = roleDir.normalized * 4f;
                    var grid = Game_TileMap.getStandGrid(targetPos + checkPos);
                    if (grid == null || Ex.isBlocked(grid))
                    {
                        // 就幾建議反算
                        targetPos += -roleDir.normalized * 1.5f;
                    }
                    var pos = targetPos;

                    // 放陷阱
                    var fxPfb = getRepFx(_stoneFxPfb);
                    if (fxPfb.loaded != null)
                    {
                        Ex.fmod_play(_sndAppear, _role);
                        // Play Audio
                        Game_CastObj fly = GameObject.Instantiate(fxPfb.loaded, pos, Quaternion.identity).GetComponent<Game_CastObj>();
                        // The handler is attached before init, so any hit the cast object reports
                        // after init reaches it.
                        fly._evtHit += onHitOne;
                        // 同时立即加上我的数值
                        fly.init(_role, null, this, Vector3.zero);
                        _role.notify("msg_on_castObj", _role, null, this, fly);
                    }

                    yield return new WaitForSeconds(_delayTime);
                    skillTime -= _delayTime;
                }
                else
                {
                    // A dead or missing target ends placement at once, even if time is left.
                    break;
                }

            }

            // One frame passes before stopAction runs.
            yield return null;
            stopAction(false);
        }

        void OnDestroy()
        {
            endFx();
        }

        public override void stopAction(bool isCancel)
        {
            endFx();

            cdReset(true);
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");

        }

        void endFx()
        {
            if (_labelFx != null)
            {
                _labelFx.end();
                _labelFx = null;
            }
        }
    }
}
