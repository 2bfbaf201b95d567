/*
 * Teleports the caster next to a target, or to the player when _targetIsPlayer is set and a player
 * exists. The landing point lies at an angle from GetAngle, at a distance of the caster's
 * collision size plus _exDistance. If that point is not standable, a point along the line from the
 * caster is used instead. Effects spawn at both ends; then the caster is moved, turned to the
 * target, announced with msg_on_teleportEnd and regridded, and _endFlashKey is fired.
 */
using CommonCode;
using System;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 这里被设计为：自己会瞬移到目标身边
    /// </summary>
    public class Game_RoleSkillEvt_Flash2Target : Game_RoleSkillEvt
    {
        public enum eFlash2TargetDir
        {
            rand = 0,
            face = 1,
            back = 2,
        }

        [SerializeField] protected string _endFlashKey;
        [SerializeField] protected eFlash2TargetDir _eDir;

        [SerializeField] private RefGameObject _fxFrom;
        [SerializeField] private RefGameObject _fxTo;

        [SerializeField] protected float _exDistance;
        [SerializeField] protected bool _targetIsPlayer;
        [SerializeField] protected bool _isLossLock;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {

            if (target == null
            || !target.rIsAlive
            || role == null
            || !role.rIsAlive)
            {
                return;
            }

            var oldPos = role.rTrans.position;

            //闪移目标是指定的主角 而不是当前攻击目标
            if (_targetIsPlayer && GameRolesManager.rwPlayer)
            {
                target = GameRolesManager.rwPlayer;
            }

            // Without rMisc the size defaults to 1; with a size of 1.5 and _exDistance 0.5, the
            // caster lands 2 units away.
            var len = role.rMisc != null ? role.rMisc._colSize : 1;
            var pos = target.RoleNearbyPos(GetAngle(), len + _exDistance);

            //坐标不可站立时 沿连线寻找可站立的位置
            if(!pos.checkStandPosValid())
                pos = role.rTrans.position.findLineBlockedPos(pos);

            if (_fxFrom.loaded != null)
            {
                var fx = GameObject.Instantiate(skill.getRepFx(_fxFrom).loaded, oldPos, Quaternion.identity);
                fx.GetComponent<Game_Fx>().setDir(role.rwDir);
            }

            if (_fxTo.loaded != null)
            {
                var fx = GameObject.Instantiate(skill.getRepFx(_fxTo).loaded, pos, Quaternion.identity);
                fx.GetComponent<Game_Fx>().setDir(role.rwDir);
            }
            role.rTrans.position = pos;
            role.faceTo(target);
            //通知技能闪移移动了
            role.notify("msg_on_teleportEnd", role, null, skill);
            role.updateGrid();

            skill.fireEvts(_endFlashKey, role, target, skill, exData);
        }


        /// <summary>
        /// face draws from -90 to 90 degrees, back from 90 to 270, and rand, the default, from the
        /// full circle.
        /// </summary>
        protected float GetAngle()
        {
            switch (_eDir)
            {
                case eFlash2TargetDir.face:
                    return UnityEngine.Random.Range(-90f, 90f);
                case eFlash2TargetDir.back:
                    return UnityEngine.Random.Range(90f, 270f);
                default:
                    return UnityEngine.Random.Range(0f, 360f);
            }
        }
    }
}
