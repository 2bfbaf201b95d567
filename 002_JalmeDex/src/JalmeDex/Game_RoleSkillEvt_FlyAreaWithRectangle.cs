/*
 * Knocks back every live enemy inside a forward rectangle after _delayTime. The rectangle's length
 * is the skill radius, or its beamDis when _lengthUseBeamDis is set. Its width is
 * _widthLengthRatio times the length, or the size property. It starts at _castBone or at the
 * caster and points from that bone toward the target, or along the caster's facing. Each enemy hit
 * gets a hit effect and a fly freeze away from the caster, and _fireKey fires afterward even when
 * nothing was hit.
 */
using CommonCode;
using UnityEngine;


namespace JalmeDex
{
    /// <summary>
    /// 矩形范围，击飞筛选出来的对象
    /// </summary>
    public class Game_RoleSkillEvt_FlyAreaWithRectangle : Game_RoleSkillEvt
    {
        [SerializeField] private float _delayTime;
        [SerializeField] private string _fireKey;
        [SerializeField] private RefGameObject _hitFxPfb;

        [SerializeField, Range(0, 1)]
        private float _widthLengthRatio;
        /// <summary>
        /// 长度使用发光器距离
        /// </summary>
        [SerializeField] private bool _lengthUseBeamDis;
        /// <summary>
        /// 使用size代替
        /// </summary>
        [SerializeField] private bool _widthUseSize;

        [SerializeField]
        private string _castBone;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (role == null)
                return;
            Ex.fmod_play(_sndShout, role);
            role.notify("msg_enchant_cast", role, target, skill, role.rwDir);

            var length = skill.rRunData.getProp(eRoleSkillPropType.radius);
            if (_lengthUseBeamDis)
            {
                length = skill.rRunData.getProp(eRoleSkillPropType.beamDis);
            }
            Vector3 checkPos = _castBone.isNotNull() ? role.getBonePos(_castBone) : role.rTrans.position;
            eLayer checkLayer = role.getOppositeLayerE();
            // With a ratio of 0.5 and a length of 8, the rectangle is 4 wide.
            float width = _widthLengthRatio * length;
            if (_widthUseSize)
            {
                width = skill.rRunData.getProp(eRoleSkillPropType.size);
            }

            // When _castBone is set this reads target.rHitPos, so target must be non-null.
            Vector3 dir = ( _castBone.isNotNull() ? (target.rHitPos - checkPos).normalized : role.rwDir);
            dir.y = 0;

            // Shape and direction are fixed now; enemies are searched and pushed when the delay
            // ends.
            Ex.delayCall(_delayTime, () =>
            {
                var atRoles = skill.getTargetListByForward(checkLayer, checkPos, width, dir, length, true);
                if (atRoles.Length > 0)
                {
                    Ex.fmod_play(_sndHit, role);
                    for (var index = 0; index < atRoles.Length; index++)
                    {
                        var one = atRoles[index];
                        if (one == null || !one.rIsAlive)
                            continue;
                        var pos = one.rHitPos;
                        if (_hitFxPfb.loaded)
                        {
                            Game_ExFunc.instFxHit(skill.getRepFx(_hitFxPfb).loaded, one, null);
                        }

                        // The direction is horizontal from caster to victim, using the caster's
                        // position when the delay ends.
                        var flyVec = one.rTrans.position - role.rTrans.position;
                        flyVec.y = 0;
                        flyVec.Normalize();

                        Vector4 flyVals;
                        if (skill.rHitPower.Length != 0)
                        {
                            // Power is picked by the victim's mass index, with the first entry as
                            // the fallback; z scales horizontal speed, y becomes vertical speed,
                            // and x and w are passed to freeze.
                            flyVals = skill.rHitPower.getVal((int)one.rMisc._mass, skill.rHitPower[0]).randVec;
                            flyVec *= flyVals.z;
                            flyVec.y = flyVals.y;
                            one.freeze(skill, eRoleFreezeType.fly, true, flyVec, flyVals.x, flyVals.w);
                        }
                        else
                        {
                            flyVals = Vals.Inst._defHitPower[(int)one.rMisc._mass].randVec;
                            flyVec *= flyVals.z;
                            flyVec.y = flyVals.y;
                            one.freeze(skill, eRoleFreezeType.fly, true, flyVec, flyVals.x, flyVals.w);
                        }
                    }
                }
                skill.fireEvts(_fireKey, role, target, skill, exData);
            });
        }
    }
}
