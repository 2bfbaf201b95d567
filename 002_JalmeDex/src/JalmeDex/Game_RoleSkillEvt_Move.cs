/*
 * Pushes the role along a direction while a skill animation is between the _keyOnStart and
 * _keyOnEnd events. At start, fire records the role, skill and direction, caps the animation time
 * scale from the Spine event times, and flags the role as moving. The end key or the base end key
 * stops it, and msg_setSkillData replaces the direction. Update then advances the role each frame,
 * scaled by track speed and the skill's actionMove, and slides along walls.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Move : Game_RoleSkillEvt
    {
        [SerializeField]
        float _moveSpeed = 9;

        [SerializeField] string _keyOnStart;
        [SerializeField] string _keyOnEnd;

        [SerializeField] bool _affectByRoleSpd;

        [SerializeField] bool _endWithWall; // 撞到墙立即停止技能

        float maxScale = 100;

        // 实时数据
        Game_Role _role;
        Game_RoleSkill _skill;
        bool _inMove;
        Vector3 _dir;
        int skipFrame;

        void Awake() {
            // Lists every key fire must answer: start, end, the base end key and msg_setSkillData.
            _onKey = _keyOnStart + " " + _keyOnEnd + " " + _key_end + " " + "msg_setSkillData";
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            if(key == "msg_setSkillData") {
                _dir = CommonCode.Ex.getVal(exData, 0, _dir);
            } else if(key == _keyOnStart) {
                _inMove = true;
                if(_role != role) 
                    _role = role;
                if(_role != null)
                    _dir = _role.rwDir;
                if(skill != null) // 当前运行的技能
                    _skill = skill;

                maxScale = 100;
                if(_role && _role.rCurAnim != null) {
                    float crossStamp = 0;
                    float endStamp = 0;
                    foreach(Spine.Timeline timeline in _role.rCurAnim.Timelines) {
                        if(timeline.GetType() == typeof(Spine.EventTimeline)) {
                            foreach(var evt in (timeline as Spine.EventTimeline).Events) {
                                if(evt.Data.Name == _keyOnStart) {
                                    crossStamp = evt.Time;
                                } else if(evt.Data.Name == _keyOnEnd) {
                                    endStamp = evt.Time;
                                }
                            }
                        }
                    }
                    // Example: events at 0.2 and 0.4 on an animation of length 1.5 give 0.3. With
                    // rGameDTime 0.02, the cap is 15. Missing or reversed events keep the default
                    // of 100.
                    if(crossStamp > 0 && endStamp > 0 && crossStamp < endStamp) {
                        float aniRawTime = _role.rCurAnim.Duration;
                        float aniCareRawTime = (endStamp - crossStamp) * aniRawTime;
                        maxScale = aniCareRawTime / CommonCode.Glb.rGameDTime;
                    }
                }
                // Steps once now. Recording the frame makes this frame's own Update skip, so the
                // start frame moves only once.
                Update();
                skipFrame = Time.frameCount;
            } else if(key == _keyOnEnd || key == _key_end) {
                _inMove = false;
            }
            // rwMoving mirrors _inMove after every key, including msg_setSkillData.
            if(_role) 
                _role.rwMoving = _inMove; 
        }

        void Update() {
            if(_moveSpeed == 0)
                return;
            if(Time.frameCount == skipFrame)
                return;
            // Movement pauses while the role is frozen, dead or running another action skill,
            // though _inMove stays set.
            if(_role == null || !_inMove || _role.rFreezeStatus != eRoleFreezeType.none
                || !_role.rIsAlive || _role.rActionSkill != _skill)
                return;
            float spd = _role.getMoveSpd();
            if(spd < 0.01)
                return;

            // The role's speed overwrites the configured value and is kept for later frames.
            if(_affectByRoleSpd)
                _moveSpeed = spd;

            float actionMove = _skill != null ? _skill.rRunData.getProp(eRoleSkillPropType.actionMove, true) : 1;

            float scaleTime = 1;
            if(_role.rCurAniTrack != null) {
                scaleTime = CommonCode.Ex.min(_role.rCurAniTrack.TimeScale, maxScale);
            }
            // Example: a time scale of 1.2 and actionMove 0.5 give 1.8, and at speed 9 and
            // rGameDTime 0.02 the step is 0.324. With no skill, actionMove is 1, which doubles the
            // scale.
            scaleTime += scaleTime * actionMove;

            float deltaDis = _moveSpeed * scaleTime * CommonCode.Glb.rGameDTime;

            Vector3 dst = _role.rTrans.position + _dir * deltaDis;
            dst = dst.fitOnTerrain();
            if(!Game_ExFunc.checkStandPosValid(dst)) {
                var wallRet = Game_ExFunc.moveWithWall(_role.rTrans.position, _dir, deltaDis);
                if(wallRet == null) {
                    return;
                }
                // With _endWithWall set, the action stops, but this frame's wall-slide position is
                // still applied.
                if(_endWithWall)
                    _role.actionStop();
                dst = wallRet.Item1;
                _role.rwDir = wallRet.Item2;
            }
            _role.rTrans.position = dst;
        }
    }
}
