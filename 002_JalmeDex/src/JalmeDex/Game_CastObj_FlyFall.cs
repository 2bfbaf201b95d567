/*
 * Flies a projectile in a straight line from its spawn point to a landing point, with a
 * curve-driven arc added on Y. It can hit roles on the way, and on landing it can spawn a ground
 * prefab and deal area damage. onInit chooses the landing point from the fly type, adds a random
 * offset, fits it to terrain and clips it with a scene raycast. One DOTween value from 0 to 1 over
 * flyTime then drives the whole flight. Its update closure moves the object and, while _hitTarget
 * is on, sweeps for roles; its completion handles the landing. Every exit goes through RemoveSelf.
 */
using System;

using UnityEngine;

using DG.Tweening;

using CommonCode;

namespace JalmeDex
{
public class Game_CastObj_FlyFall : Game_CastObj
{
    [SerializeField] private float _flySpeed	= 100f; //飞行击中速度
    /// <summary>
    /// The sweep radius used is _checkSize * (1 + size).
    /// </summary>
    [SerializeField] private float _checkSize	= 0.2f; //角色检测范围 实际范围要*资源中的3.5f x缩放

    [SerializeField] private float _flyHeight	= 3f; //飞行高度
    //命中后攻击
    [SerializeField] private bool  _hitTarget	= true;
    
    /// <summary>
    /// Replaced in onInit by the skill's radius value, which sizes both the landing area check and
    /// the ground effect.
    /// </summary>
    private float _radius						= 1f; //实际攻击范围(skill中计算了大小,但是升级为实时,只能每帧计算了), 用来知道怎么放置地面特效 x缩放

    /// <summary>
    /// Chooses the landing rule; gravity takes its distance from atkDis, the other types from
    /// getFlyDis.
    /// </summary>
    [SerializeField] private eFlyFallType	_flyType	= 0; //0=普通跳砸 1=随机玩家远处砸落
    [SerializeField] private float	_randOffRadius		= 0; //随机偏离 中心点半径
    [SerializeField] private bool	_hitGround			= false; //砸中地面 范围伤害 (走factory生成)
    [SerializeField] private RefGameObject	_groundPfb	= null; //(cast内作用的特效需要自己做比例)

    [SerializeField] private bool	_FadeRemove			= false;

    int   _checkLayer;
    //惯性
    [SerializeField] private float _inertia = -1; //落地后,还有惯性冲击 (至少在这个时间前,让他做一次直接下落动作)
    float _inertiaEndTime;
    bool  _finishHit;
    public override void onInit()
    {
        // Defaults to world up when slot 0 of the extra data is not set.
        Vector3 dir = _exData.getVal(0, Vector3.up); //抛物线方向 这个不需要可以不起
        rTrans.right = dir;
        
        _radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, true);//击中伤害范围
        float size = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size, true);	//飞行触碰半径
        float speed_x = Ex.getProp(_skill.rRunData, eRoleSkillPropType.speed_x, true); //飞行速度
        //按距离飞行
        float flyDis = (_flyType == eFlyFallType.gravity ? Ex.getProp(_skill.rRunData, eRoleSkillPropType.atkDis, true) : _skill.getFlyDis() ); //飞行总距离
        
        //计算和地面碰撞点
        Vector3 startPos	= _trans.position;
        Vector3 endPos = startPos + dir * flyDis;
        //是对着目标发射的
        if (_flyType == eFlyFallType.toTarget && _target != null)
        {
            endPos = _target.rTrans.position;
        }
        else if (_flyType == eFlyFallType.randFall)
        {
            // Picks a random yaw from -180 to 180 degrees and a distance between 20% and 100% of
            // flyDis from the caster; flyDis 10 gives 2 to 10 units.
            endPos = _caster.rTrans.position + CommonCode.Ex.rotateY(Vector3.right, UnityEngine.Random.Range(-180f, 180f)) * UnityEngine.Random.Range(flyDis*0.2f, flyDis);
        }
        else if (_flyType == eFlyFallType.self)
        {
            endPos = _caster.rTrans.position;
        }

        //随机偏移掉落点
        if (_randOffRadius > 0.01f)
        {
            // Offsets below 0.01 are skipped; otherwise the point moves up to _randOffRadius in a
            // random horizontal direction.
            endPos += CommonCode.Ex.rotateY(Vector3.right, UnityEngine.Random.Range(-180f, 180f)) * UnityEngine.Random.Range(0, _randOffRadius);
        }
        

        //计算落点 这个意义不大 走factory生成不会出问题 拿走也没事
        endPos = Game_ExFunc.fitOnTerrain(endPos);
        //计算射线碰撞落点
        Vector3 disVec = endPos - startPos;
        dir = disVec.normalized;
        RaycastHit hit;
        // Stops the landing point at the first scene collider on the line from the start.
        if (Physics.Raycast(startPos, dir, out hit, disVec.magnitude, Ex.toFlag(eLayer.scene)))
        {
            endPos = hit.point;
            disVec = endPos - startPos;
        }

        float checkSize = _checkSize * (1f + size); //乘上技能buff skill.buff ...
        float speedFactor = 1f + speed_x; //乘上技能buff

        float myScale = 1f + size;
        _trans.localScale *= myScale;

        //------------------------
        //开始飞行
        float flyTime = flyDis / (_flySpeed * (1f + speed_x));

        // Previous point on the straight line, without the arc height; gravity mode sweeps from
        // here each frame.
        Vector3 rtPos = _trans.position;
        Vals vals = Vals.Inst;
        eLayer checkLayer = Game_ExFunc.getOppositeLayerE(_caster);
        _finishHit = false;
        Tweener lifeTween = null;
        // The getter always returns 0, so the setter receives progress rising linearly from 0 to 1
        // over flyTime.
        lifeTween = DOTween.To(() => 0f,
            val =>
            {
                // Distance covered in one frame at the boosted speed, for example 100 * 1.5 * 0.02
                // = 3.
                float checkLen = _flySpeed * speedFactor * Glb.rGameDTime;
                
                Vector3 nowPos = startPos + disVec * val;
                // Arc height is _flyHeight times the default curve sampled at the same progress.
                nowPos.y += _flyHeight * vals._curves._defCurve.Evaluate(val);
                if (_hitTarget && _finishHit == false)
                {
                    Game_Role[] roles = null;
                    if (_flyType != eFlyFallType.gravity)
                    {
                        // The other modes sweep from the current position to the next one, so the
                        // sweep follows the arc exactly.
                        Vector3 curDis = nowPos - _trans.position;
                        roles = _skill.getTargetListByForward(checkLayer, _trans.position, checkSize,
                            curDis.normalized, curDis.magnitude);
                    }
                    else
                        roles = _skill.getTargetListByForward(checkLayer, rtPos, checkSize, dir, checkLen);
                    if (roles.Length != 0)
                    {
                        for (int i = 0; i < roles.Length; i++)
                        {
                            //当发现了目标
                            Game_Role role = roles[i];
                            if (role == null) continue;
                            if (!role.rIsAlive) continue;
                            //碰撞回调
                            if (role.gameObject.layer != Ex.toInt(eLayer.scene))
                            {
                                onHit(this, role.rHitPos, role, null);
                                
                            }
                            else //击中了地面障碍
                            {
                                onHit(this, role.rHitPos, null, null);
                            }

                            if (_inertia < 0.0001f)
                            {
                                //停止生命周期
                                lifeTween?.Kill();
                                lifeTween = null;
                                if (this != null)
                                    RemoveSelf();
                                return;
                            }
                            // The break handles only the first valid role per frame; _finishHit
                            // then stops any further sweeps.
                            _finishHit = true;
                            _inertiaEndTime = val + _inertia;
                            break;
                        }
                    }
                }
                else if (_finishHit == true)
                {
                    if (val > _inertiaEndTime || (endPos - _trans.position).sqrMagnitude < 1.5f * 1.5f)
                    {
                        //停止生命周期
                        lifeTween?.Kill();
                        lifeTween = null;
                        if (this != null)
                            RemoveSelf();
                        return;
                    }
                }
                //------------------------------
                rtPos = startPos + disVec * val;
                _trans.position = nowPos;
                
            }, 1f, flyTime)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                //当完成的时候单位有可能射击命中导致实体消失
                if (lifeTween == null || _finishHit == true)
                {
                    if (this != null)
                        RemoveSelf();
                    return;
                }
                // The landing position is taken from the terrain under the object.
                Vector3 pos = Game_ExFunc.fitOnTerrain(_trans.position, float.MinValue);
                if (_groundPfb.loaded != null)
                {
                    // The spawned ground object receives this object's hit handlers and is
                    // initialized with the same caster and skill; a Game_Fx on it is scaled by
                    // _radius.
                    GameObject go = UnityEngine.Object.Instantiate(_skill.getRepFx(_groundPfb).loaded, pos, Quaternion.identity);
                    Game_CastObj cast = go.GetComponent<Game_CastObj>();
                    if (cast != null && _caster != null && _skill != null)
                    {
                        cast._evtHit += getEvtHit();
                        cast.init(_caster, null, _skill, Vector3.zero);
                        //------------
                        _caster.notify("msg_on_castObj", _caster, null, this, cast);
                    }
                    Game_Fx fx = go.GetComponent<Game_Fx>();
                    if (fx != null)
                    {
                        fx.setScale(_caster, null, _radius);
                    }
                }
                
                if (_hitGround)
                {
                    // Every role found in the landing area gets onHit at the landing position.
                    _skill.checkArea(_caster, _radius, pos, null, (hitOne, hitList) =>
                    {
                        onHit(this, pos, hitOne, null);
                    });
                }
                onEnd(this, Game_ExFunc.fitOnTerrain(_trans.position, float.MinValue), null, null);
                
                if (this != null)
                    RemoveSelf();
            }
            );
        rLifeTweenList.Add(lifeTween);
    }
    /// <summary>
    /// Returns early when the Unity object is already destroyed. With _FadeRemove, endFx(false) is
    /// tried first and any exception is swallowed, so the destroy still runs.
    /// </summary>
    void RemoveSelf()
    {
        if (!this)
        {
            return;
        }
        if (_FadeRemove)
        {
            try
            {
                endFx(false);
            }
            catch (Exception) { }
            Ex_GameObject.safeDestory(gameObject);
        }
        else
        {
            Ex_GameObject.safeDestory(gameObject);
        }
    }
}
}
