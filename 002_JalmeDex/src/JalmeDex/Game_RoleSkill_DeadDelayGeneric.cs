/*
 * When the role dies, it leaves its team, ignores damage, turns stealthed, plays optional ready,
 * loop and dead clips in turn, sinks six units into the ground and is removed after a delay. use
 * stores the kill direction and killer and forces the skill as the role's action. coAction starts
 * coGlbAction through CommonCode.Glb.startCo and keeps its handle in _coGlbAction, so later calls
 * return at once. coGlbAction ends in delRole, which kills a boss through the kill path or deletes
 * any other role, and may first report a kill for item drops.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace JalmeDex
{
    /// <summary>
    /// 播放死亡后移除角色
    /// </summary>
    public class Game_RoleSkill_DeadDelayGeneric : Game_RoleSkill
    {
        /// <summary>
        /// Set by use, so canUse allows this death only once.
        /// </summary>
        bool _bUsed = false;
        [Header("------")]
        [SerializeField] string _readyClip = null;
        [SerializeField] string _loopClip = null;
        [SerializeField] string _deadClip = null;
        [SerializeField] float _loopTime = 2f;
        [SerializeField] string _endFire = null;
        [SerializeField] float _delayTimeForSink = 2f;
        [SerializeField] float _delayTimeForDel = 5f;
        [SerializeField] Vector3 _killVec = Vector3.zero;
        [SerializeField] bool _needDropItem = false;
        [SerializeField] bool _targetIsKiller = false;
        Vector3 _hitVec = Vector3.zero;
        Game_Role _killer = null;
        /// <summary>
        /// Handle of the running death sequence; while it is non-null a second start is refused,
        /// and it is cleared when the sequence ends.
        /// </summary>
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
        /// <summary>
        /// Rebuilds the skill duration from all three clips before the skill speed is computed.
        /// </summary>
        void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _readyClip);
            addAniDurInSkillDur(_role, _loopClip);
            addAniDurInSkillDur(_role, _deadClip);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            if (_coGlbAction != null)
            {
                yield break;
            }
            // When configured, the killer becomes the target, but only while the killer is still
            // alive.
            if (_targetIsKiller && _killer && _killer.rIsAlive)
            {
                target = _killer;
            }
            CommonCode.Glb.startCo(_coGlbAction = coGlbAction(target));
            yield return null;
        }

        IEnumerator coGlbAction(Game_Role target)
        {
            // The role leaves its team, then ignores damage, turns stealthed and frees its tile
            // grid slot before any clip plays.
            Game_ExFunc.getSelfTeam(_role).Remove(_role);
            setSkillSpd();
            var roleMisc = _role.rMisc;
            _role.rwIgnoreDamage = _role.rwStealth = true;
            clearGrid();
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            float aniTime = 0f;
            if (CommonCode.Ex.isNotNull(_readyClip))
            {
                aniTime = playAniWithEvts(_role, _readyClip);
                yield return new WaitForSeconds(aniTime);
            }

            if (CommonCode.Ex.isNotNull(_loopClip))
            {
                _role.changeAni(_loopClip, true, true);
                // The loop clip plays for the fixed _loopTime, not for its own length.
                yield return new WaitForSeconds(_loopTime);
            }
            if (CommonCode.Ex.isNotNull(_deadClip))
            {
                aniTime = playAniWithEvts(_role, _deadClip);
                yield return new WaitForSeconds(aniTime);
            }
            else if (CommonCode.Ex.isNotNull(_role.rAniComp._dead[0]))
            {
                aniTime = playAniWithEvts(_role, _role.rAniComp._dead[0]);
                yield return new WaitForSeconds(aniTime);
            }
            yield return new WaitForSeconds(_delayTimeForSink);
            // Unity's null check catches the skill or the role being destroyed during the waits.
            if (this != null && _role != null)
            {
                if (CommonCode.Ex.isNotNull(_endFire))
                {
                    fireEvts(_endFire, _role, target, this);
                }
                if (_role.rMisc._rig != null)
                {
                    // The rigidbody is destroyed, then the role is tweened 6 units down over 1 s
                    // with an InQuint ease.
                    Destroy(roleMisc._rig);
                }
                _role.rTrans.DOMoveY(_role.rTrans.position.y - 6f, 1f).SetEase(Ease.InQuint);
                yield return new WaitForSeconds(1f);
                if (this != null && _role != null)
                {
                    fireEvts("end", _role, null, this);
                    _role.notify("msg_on_skillEvt", _role, null, this, "end");
                    // Delays at or below 0.0001 count as none: the role is not hidden, and only
                    // one end of frame passes before deletion.
                    if (_delayTimeForDel > 0.0001f)
                    {
                        _role.disappear(true);
                        yield return new WaitForSeconds(_delayTimeForDel);
                    }
                    else
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            // delRole is reached even when the role was destroyed during the waits; it returns
            // early on a null role.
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
        /// A boss is killed only while the player exists and is alive; otherwise it is left as it
        /// is. Other roles may report a kill for drops and are then deleted.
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
                _role.kill(Vector3.up * 3f, rKillType);
                Game_Event.onRoleKilled(_killer, _role, 0f, eDamageType.anyType, null);
            }
            else
            {
                if (needDropItem())
                {
                    dropItem();
                }
                _role.del();
            }
        }

        /// <summary>
        /// Roles with the boss drop type never drop here; all others follow _needDropItem.
        /// </summary>
        bool needDropItem()
        {
            if (_role.rwDropTpye == eRoleDropType.boss)
            {
                return false;
            }
            return _needDropItem;
        }

        /// <summary>
        /// Reports the kill with zero damage through Game_Event.onRoleKilled and skips boss-type
        /// roles.
        /// </summary>
        void dropItem()
        {
            if (_role.rMisc._roleType == eRoleType.boss)
            {
                return;
            }
            Game_Event.onRoleKilled(_killer, _role, 0f, eDamageType.anyType, null);
        }

    }
}
