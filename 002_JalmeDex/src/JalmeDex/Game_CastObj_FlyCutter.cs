/*
 * Moves a cutter projectile along its launch direction while it keeps turning around world Y,
 * damaging live enemy roles it sweeps through until it is a set distance from where it started.
 * onInit works out the detection radius, visual scale and pierce count, then starts coHitCheck.
 * coHitCheck waits for the end of the spawn frame, then each frame calls attack for the coming
 * step, moves, turns and accelerates. When pierce drops below zero, attack replaces the flight
 * distance with _baseFlyDis, so the loop ends once the cutter is that far from its start and
 * selfEnd runs.
 */
using System.Collections;

using UnityEngine;

using CommonCode;

namespace JalmeDex
{
public class Game_CastObj_FlyCutter : Game_CastObj
{
    [SerializeField] private float _size = 0.2f;                 //对角色检测半径

    [SerializeField] private ValMinMax _flyInitSpeed     = null; //近似飞行速度
    [SerializeField] private ValMinMax _flyAcceleration  = null;
    [SerializeField] private ValMinMax _flyMaxSpeed      = null;

    /// <summary>
    /// Turn rate in degrees per second about world Y, since it feeds Quaternion.Euler; it grows by
    /// the acceleration until it reaches the max.
    /// </summary>
    [SerializeField] private float _rotationInit;
    [SerializeField] private float _rotationAcceleration;
    [SerializeField] private float _rotationMax;

    /// <summary>
    /// Limit that takes over once pierce is used up; if the cutter is already farther than this
    /// from its start, the loop exits at the next check.
    /// </summary>
    [SerializeField] private float _baseFlyDis           = 3f;    //基础飞行距离

    Vector3 _dir;
    float   _checkSize;
    float   _flyDis;
    public override void onInit()
    {
        Game_Role c = _exData.getVal<Game_Role>(1);
        bool      forceDivide = false;
        if (Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.divide, true) > 0 && c != null)
        {
            forceDivide = true;
        }

        float size = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size, true);      //半径size
        float speed_x = Ex.getProp(_skill.rRunData, eRoleSkillPropType.speed_x, true);//速度speed_x
        rwCurPierce = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.pierce, true);//穿透次数

        // For example, _size 0.2 with size 1 gives a 0.4 sweep radius.
        _checkSize = _size * (1f + size);
        float myScale = 1f + size;
        if (forceDivide)
        {
            rwCurPierce = 0;//分裂子弹强制为0
            _checkSize *= Vals.Inst._exVals._divideCheckSize;
            myScale    *= Vals.Inst._exVals._divideScale;
        }
        rTrans.localScale *= myScale;
        StartCoroutine(coHitCheck());
	}

    IEnumerator coHitCheck()
    {
        // The start position and direction are read after the spawn frame ends, so changes made to
        // the object during that frame are included.
        yield return new WaitForEndOfFrame();

        float   flyVelocity     = _flyInitSpeed.RandVal;  //初始 飞行速度
        float   flyMaxSpeed     = _flyMaxSpeed.RandVal;   //飞行最大速度
        float   flyAcceleration = _flyAcceleration.RandVal;//飞行加速度

        float   rotationInit    = _rotationInit;//初始转向速度
        float   rotationMax     = _rotationMax;//转向最大速度
        float rotationAccleration = _rotationAcceleration;//转向加速度

        Vector3 startPos        = rTrans.position; //起始位置
        _dir                    = _exData.getVal(0, Vector3.right); //发射方向
        rTrans.right            = _dir;//初始右侧为发射方向朝向
        // atkDis is compared against straight-line distance from the start, so a turning cutter
        // travels a longer path than this value.
        _flyDis = Ex.getProp(_skill.rRunData, eRoleSkillPropType.atkDis, true); //飞行距离atkDis
        while (Vector3.Distance(rTrans.position, startPos) < _flyDis)
        {
            //发射人死亡,结束
            if (_caster == null || !_caster.rIsAlive)
            {
                onEnd(this, rTrans.position, null, null);
                break;
            }

            //计算飞行移动
            float flyLen = flyVelocity * Glb.rGameDTime;
            // Once pierce is below zero, the sweep is skipped entirely.
            if(rwCurPierce>=0)attack(flyLen);
            rTrans.position += (_dir.normalized * flyLen);
            // For example, 90 degrees per second at dt 0.02 turns the heading 1.8 degrees this
            // frame.
            _dir = Quaternion.Euler(0, rotationInit * Glb.rGameDTime, 0) * _dir;
            rTrans.right = _dir;

            //计算飞行速度
            if (flyVelocity < flyMaxSpeed)
            {
                flyVelocity += Glb.rGameDTime * flyAcceleration;
            }

            //计算转向速度
            if (rotationInit < rotationMax)
            {
                rotationInit += Glb.rGameDTime * rotationAccleration;
            }
            yield return null;
        }
        // Runs both when the distance is reached and after the caster-death break.
        selfEnd();
    }

    /// <summary>
    /// Sweeps along the cutter's right axis, which is kept equal to _dir, for this frame's
    /// distance. Null or dead roles are skipped before any pierce is spent. Roles met after pierce
    /// drops below zero get no onHit.
    /// </summary>
    void attack(float flyLen)
    {
        Game_Role[] roles = _skill.getTargetListByForward(Game_ExFunc.getOppositeLayerE(_caster), _trans.position, 
            _checkSize, _trans.right, flyLen);
        if (roles.Length != 0)
        {
            foreach (Game_Role role in roles)
            {
                if (rwCurPierce >= 0)
                {
                    if (role == null || !role.rIsAlive)
                    {
                        continue;
                    }
                    onHit(this, rTrans.position, role, null);
                }
                if (rIsNewHitFrame)
                {
                    rwCurPierce--;
                    lastHitFrame = Time.frameCount;
                }

                if (rwCurPierce < 0)
                {
                    _flyDis = _baseFlyDis;
                }
            }
        }
    }
}
}
