/*
 * When the role dies, it leaves its team, ignores damage, turns stealthed, frees its grid slot and
 * plays its death sound. Then its rigidbody falls under gravity, pushed along the kill direction,
 * while a dead clip plays. After the clip and the sink delay it sinks six units, is hidden and
 * possibly deactivated, and after _delayTimeForDel delRole removes it. use stores the kill
 * direction and killer and forces the action; coAction starts coGlbAction once and keeps its
 * handle to block a second run. addExDeadSkill merges another instance's settings into this one.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Scripting;

namespace JalmeDex
{
    public class Game_RoleSkill_DeadGeneric : Game_RoleSkill
    {
        /// <summary>
        /// Set by use, so canUse allows this death only once.
        /// </summary>
        bool _bUsed = false;
        [Header("------")] 
        [SerializeField] public string _deadClip = "si_wl_chuan";
        [SerializeField] string _beforeSinkFire;
        public float _delayTimeForSink = 1f;
        [SerializeField] public float _delayTimeForDel = 5f;
        [SerializeField] public bool _needDropItem = false;
        [SerializeField] bool _targetIsKiller = false;
        /// <summary>
        /// When set, the rigidbody still falls under gravity but is not given the kill direction as
        /// its velocity.
        /// </summary>
        public bool _banVelocity;
        
        [Header("-audio-")]
        [SerializeField] Game_RoleAudio _sndDead;
        Vector3 _hitVec = Vector3.zero;
        Game_Role _killer = null;
        
        [Tooltip("等待销毁时间内，将角色关闭")]
        public bool _setRoleInactiveOnDead = false;

        IEnumerator _coGlbAction = null;

        public override bool canUse()
        {
            return !_bUsed;
        }

        public override bool isDeadTriggerSkill()
        {
            return true;
        }

        public override bool isActionSkill()
        {
            return true;
        }

        /// <summary>
        /// The death message data is (kill direction, killer, ...); the role is frozen no more and
        /// the death runs as a forced action.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            _bUsed = true;
            _hitVec = CommonCode.Ex.getVal(msgData, 0, Vector3.up);
            _killer = CommonCode.Ex.getVal<Game_Role>(msgData, 1, null);
            _role.clearFreeze();
            _role.action(this, null, true);
            return true;
        }
        void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _deadClip);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            if (_coGlbAction != null)
            {
                yield break;
            }
            if (_targetIsKiller && _killer && _killer.rIsAlive)
            {
                target = _killer;
            }
            CommonCode.Glb.startCo(_coGlbAction = coGlbAction(target));
            yield return null;
        }

        /// <summary>
        /// Merges another dead skill's settings: its clip is taken only if this skill has none,
        /// each delay takes the larger of the two, and each flag becomes true if either skill has
        /// it; e.g. sink delays 1 and 2.5 give 2.5.
        /// </summary>
        public void addExDeadSkill(Game_RoleSkill_DeadGeneric exSkill)
        {
            if(CommonCode.Ex.isNull(this._deadClip))
                this._deadClip = exSkill._deadClip;
            this._delayTimeForDel = CommonCode.Ex.max(_delayTimeForDel, exSkill._delayTimeForDel);
            this._delayTimeForSink = CommonCode.Ex.max(this._delayTimeForSink, exSkill._delayTimeForSink);
            if(!this._needDropItem)
                _needDropItem = exSkill._needDropItem;
            if(!this._setRoleInactiveOnDead)
                this._setRoleInactiveOnDead = exSkill._setRoleInactiveOnDead;
            if (!this._banVelocity)
                this._banVelocity = exSkill._banVelocity;
        }

        IEnumerator coGlbAction(Game_Role target)
        {
            Game_ExFunc.getSelfTeam(_role).Remove(_role);
            setSkillSpd();
            var roleMisc = _role.rMisc;
            _role.rwIgnoreDamage = _role.rwStealth = true;
            clearGrid();
            Ex.fmod_play(_sndDead, _role);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            // The rigidbody is made dynamic with gravity, and unless _banVelocity is set it gets
            // the kill direction from use as its velocity (Vector3.up when use was given none).
            if (roleMisc._rig != null)
            {
                roleMisc._rig.isKinematic = false;
                roleMisc._rig.useGravity = true;
                if (!this._banVelocity)
                {
                    roleMisc._rig.velocity = _hitVec;
                }
            }
            float aniTime = 0f;
            if (CommonCode.Ex.isNotNull(_deadClip))
            {
                aniTime = playAniWithEvts(_role, _deadClip);
            }
            else if (CommonCode.Ex.isNotNull(_role.rAniComp._dead[0]))
            {
                aniTime = playAniWithEvts(_role, _role.rAniComp._dead[0]);
            }
            // A single wait covers both the clip length and the sink delay.
            yield return new WaitForSeconds(aniTime + _delayTimeForSink);
            // Unity's null check catches the skill or the role being destroyed during the wait.
            if (this != null && _role != null)
            {
                if (CommonCode.Ex.isNotNull(_beforeSinkFire))
                {
                    // Optional extra event, fired just before the sink.
                    fireEvts(_beforeSinkFire, _role, target, this);
                }
                if (_role.rMisc._rig != null)
                {
                    Destroy(roleMisc._rig);
                }
                // The rigidbody is destroyed first, then the role is tweened 6 units down over 1 s
                // with an InQuint ease.
                _role.rTrans.DOMoveY(_role.rTrans.position.y - 6f, 1f).SetEase(Ease.InQuint);

                yield return new WaitForSeconds(1f);
                if (this != null && _role != null)
                {
                    fireEvts("end", _role, null, this);
                    _role.notify("msg_on_skillEvt", _role, null, this, "end");
                    // Delays at or below 0.0001 count as none: the role stays visible, and only
                    // one end of frame passes before deletion.
                    if (_delayTimeForDel > 0.0001f)
                    {
                        _role.disappear(true);
                        if (_setRoleInactiveOnDead)
                        {
                            _role.gameObject.SetActive(false);
                        }
                        yield return new WaitForSeconds(_delayTimeForDel);
                    }
                    else
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            // Reached even if the role was destroyed during the waits; delRole returns on a null
            // role.
            delRole();
            _coGlbAction = null;
        }

        public override void stopAction(bool isCancel)
        {
        }

        void clearGrid()
        {
            Game_TileMap_Grid standGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
            if (standGrid != null && standGrid.rwObj == _role)
            {
                standGrid.rwObj = null;
            }
        }

        /// <summary>
        /// Non-boss roles are simply deleted. A boss is killed through the kill path only while the
        /// player exists and is alive, and not when it both drops items and has
        /// _isNoActionDeadSkill set.
        /// </summary>
        void delRole()
        {
            if (_role == null)
            {
                return;
            }
            if (_role.rMisc._roleType == eRoleType.boss)
            {
                Game_Role player = Game_Level.rwInst.rPlayer;
                if (player == null || !player.rIsAlive)
                {
                    return;
                }

                if (this._needDropItem && _isNoActionDeadSkill)
                {
                    return;
                }
                _role.kill(Vector3.up * 3f, rKillType);
                Game_Event.onRoleKilled(_killer, _role, 0f, eDamageType.anyType, null);
            }
            else
            {
                _role.del();
            }
        }

        /// <summary>
        /// Reports the kill with zero damage when _needDropItem is set; a boss with
        /// _isNoActionDeadSkill is first killed through the kill path, and the method returns after
        /// that.
        /// </summary>
        void dropItem()
        {
            if (_needDropItem == false)
                return;
            if (_role.rMisc._roleType == eRoleType.boss)
            {
                if (_isNoActionDeadSkill)
                {
                    _role.kill(Vector3.up * 3f, rKillType);
                    Game_Event.onRoleKilled(_killer, _role, 0f, eDamageType.anyType, null);
                    return;
                }
            }

            Game_Event.onRoleKilled(_killer, _role, 0f, eDamageType.anyType, null);
        }

    }
}
