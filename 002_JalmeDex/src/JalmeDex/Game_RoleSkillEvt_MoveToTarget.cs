/*
 * Dashes the role a distance set by its target over a set time, between the _keyOnStart and
 * _keyOnEnd events. At start it measures the flat distance to the target and caps it at _maxDis.
 * It then picks a speed that covers that distance in _expectTime divided by the skill's animation
 * scale. Update moves the role along its facing at that speed, scaled by track speed and
 * actionMove, and slides along walls.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_MoveToTarget : Game_RoleSkillEvt
    {
        [SerializeField] float _maxDis = 15f;
        [SerializeField] float _expectTime = 0.3f;
        [SerializeField] string _keyOnStart;
        [SerializeField] string _keyOnEnd;

        [SerializeField] bool _affectBySkillDis;

        // 实时数据
        Game_Role _role;
        Game_RoleSkill _skill;
        bool _inMove;
        Vector3 _dir;
        float _moveSpeed;

        void Awake() {
            _onKey = _keyOnStart + " " + _keyOnEnd + " " + _key_end + " " + "msg_setSkillData";
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            CommonCode.Ex.log("move evt " + key + ":" + _keyOnStart, Color.red);
            if(key == "msg_setSkillData") {
                _dir = CommonCode.Ex.getVal(exData, 0, _dir);
            } else if(key == _keyOnStart) {
                // Without a target, the start key is ignored and no movement begins.
                if(target == null) {
                    return;
                }
                Vector3 dstPos = target.rTrans.position.fitOnTerrain();
                _inMove = true;
                if(_role != role)
                    _role = role;
                // Motion follows the role's facing, not the line to the target; only the distance
                // comes from the target.
                if(_role != null)
                    _dir = _role.rwDir;
                if(skill != null) // 当前运行的技能
                    _skill = skill;
                // Overwrites _maxDis for this cast and every later one.
                if(_affectBySkillDis)
                    _maxDis = _skill.getAtkDis();
                Vector3 offset = dstPos - _role.rTrans.position;
                offset.y = 0;
                float dis = CommonCode.Ex.min(offset.magnitude, _maxDis);
                float scale = _expectTime / skill.getAniScale();
                // Example: a target 6 units away, _maxDis 15, _expectTime 0.3 and animation scale
                // 1.5 give a time of 0.2 and a speed of 30.
                _moveSpeed = dis / scale;

            } else if(key == _keyOnEnd || key == _key_end) {
                _inMove = false;
            }
        }
        
        void Update() {
            if(_role == null)
                return;
            if(!_inMove || _role.rFreezeStatus != eRoleFreezeType.none
                || !_role.rIsAlive || _role.rActionSkill != _skill)
                return;
            float spd = _role.getMoveSpd();
            if(spd < 0.01)
                return;
            float actionMove = _skill != null ? _skill.rRunData.getProp(eRoleSkillPropType.actionMove, true) : 1;
            // Unlike the plain move event, the track time scale here has no cap.
            float scaleTime = _role.rCurAniTrack != null ? _role.rCurAniTrack.TimeScale : 1;
            scaleTime += scaleTime * actionMove;
            
            float deltaDis = _moveSpeed * scaleTime * CommonCode.Glb.rGameDTime;
            

            Vector3 dst = _role.rTrans.position + _dir * deltaDis;
            dst = dst.fitOnTerrain();
            if(!Game_ExFunc.checkStandPosValid(dst)) {
                var wallRet = Game_ExFunc.moveWithWall(_role.rTrans.position, _dir, deltaDis);
                if(wallRet == null) {
                    return;
                }
                dst = wallRet.Item1;
                _role.rwDir = wallRet.Item2;
            }
            _role.rTrans.position = dst;


        }
    }
}
