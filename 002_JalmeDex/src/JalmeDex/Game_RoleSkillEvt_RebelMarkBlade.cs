/*
 * Moves the caster next to a marked enemy, or onto a flying blade effect, with effects spawned at
 * both ends. canUse looks for the first live enemy in attack range that carries _checkBuff and,
 * failing that, a blade effect found by name; either way it stores a point in _targetPos. fire
 * then reads that stored point, so canUse must succeed before fire for the move to aim at the
 * current target.
 */
using Rewired;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_RebelMarkBlade : Game_RoleSkillEvt,IGame_RoleSkill_UseCondition
    {
        [SerializeField] private RefGameObject _checkBuff;
        [SerializeField] private RefGameObject _fxFrom, _fxTo;
        private Vector3 _targetPos;
        private Game_Role _role;
        private Game_RoleSkill _skill;

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role  = _skill.rRole;
        }

        public bool canUse(params object[] rawData)
        {
            float dis = Ex.getProp(_skill.rRunData, eRoleSkillPropType.atkDis);
            var   le  = Game_ExFunc.getOppositeLayerE(_role);
            var tars = _skill.getTargetListByArea(le,dis,_role.rTrans.position);
            if (tars.Length != 0)
            {
                foreach(var one in tars)
                {
                    if (one == null || !one.rIsAlive)
                    {
                        continue;
                    }

                    if (one.hasBuff(_checkBuff.rResName))
                    {
                        _targetPos = one.rTrans.position;
                        return true;
                    }
                }
            }

            // With no marked enemy, a live blade effect is used instead: it is removed from the
            // scene and its position becomes the target.
            var obj = GameObject.Find("fx_rebelBoss_markBlade_fly(Clone)");
            if (obj == null)
            {
                return false;
            }
            Ex_GameObject.safeDestory(obj);
            _targetPos = obj.transform.position;
            return true;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            var vPrePos   = role.rTrans.position;
            // The offset runs from the target toward the caster with height dropped, so the
            // landing point sits on the caster's side at the two collision sizes added together;
            // e.g. caster (5,0,0), target (0,0,0), sizes 0.5 and 0.5 give (1,0,0).
            var vDir2Move = vPrePos - _targetPos;
            vDir2Move.y = 0;
            Vector3 vMoveTarget = _targetPos + vDir2Move.normalized * (role.rMisc._colSize + target.rMisc._colSize);
            var     vPos        = Game_ExFunc.findMovePos(vMoveTarget, vPrePos, 1f);

            var grid = Game_TileMap.getStandGrid(vPos);
            // The caster moves and effects spawn only when the resolved point has a stand grid
            // that is not blocked; updateGrid follows the position change.
            if (grid != null && !Ex.isBlocked(grid))
            {
                if (_fxFrom.loaded != null)
                {
                    GameObject.Instantiate<GameObject>(skill.getRepFx(_fxFrom).loaded, vPrePos,
                     Quaternion.identity).GetComponent<Game_Fx>().setDir(role.rwDir);    
                }
                if (_fxTo.loaded != null)
                {
                    GameObject.Instantiate<GameObject>(skill.getRepFx(_fxTo).loaded, vPos,
                     Quaternion.identity).GetComponent<Game_Fx>().setDir(role.rwDir);    
                }
                role.rTrans.position = vPos;
                role.updateGrid();
            }
        }
    }
}
