/*
 * Flies a projectile up an arc for the first fifth of its flight time, then skims down to its
 * landing point while staying _disToGround above the terrain. Each enemy role is hit at most once.
 * onInit works out a fall point 20% of the way along and an end point, both raised above terrain,
 * and splits the flight time 20/80. It then chains two DOTween values, the second created in the
 * first one's OnComplete. Every frame both sweep for roles and scene colliders through makeHit. A
 * non-terrain scene hit destroys the object; otherwise the second tween's completion reports onEnd
 * and destroys it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using DG.Tweening;

using CommonCode;

namespace JalmeDex
{
public class Game_CastObj_FlyFallGround : Game_CastObj
{
    [SerializeField] private float _flySpeed = 100f; //飞行击中速度
    [SerializeField] private float _checkSize = 0.2f; //角色检测范围 实际范围要*资源中的3.5f x缩放
    
    [SerializeField] private float _flyHeight = 3f; //飞行高度

    /// <summary>
    /// Height kept above terrain at the fall point, the end point and along the whole descent.
    /// </summary>
    [SerializeField]
    private float _disToGround;
    
    /// <summary>
    /// Roles already hit by this projectile; makeHit checks it, so each role gets onHit once.
    /// </summary>
    HashSet<Game_Role> _skipList = new HashSet<Game_Role>();

    public override void onInit()
    {
        Vector3 dir = _exData.getVal(0, Vector3.up); //抛物线方向 这个不需要可以不起
        rTrans.right = dir;

        float size = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size, true);	//飞行触碰半径
        float speed_x = Ex.getProp(_skill.rRunData, eRoleSkillPropType.speed_x, true); //飞行速度
        //按距离飞行
        float flyDis = _skill.getFlyDis(); //飞行总距离

        //计算和地面碰撞点
        Vector3 startPos = _trans.position;
        Vector3 endPos = startPos + dir * flyDis;
        endPos = Game_ExFunc.fitOnTerrain(endPos);
        endPos.y += _disToGround;
        //落下的初始点
        //计算射线碰撞落点
        Vector3 disVec = endPos - startPos;

        // For example, a 10-unit path puts the fall point 2 units along, which is then fitted to
        // terrain and raised.
        Vector3 fallPos = startPos + disVec * 0.2f;
        fallPos = Game_ExFunc.fitOnTerrain(fallPos);
        fallPos.y += _disToGround;
        
        
        disVec = fallPos - startPos;
        dir = disVec.normalized;
        RaycastHit hit;
        // Casts up to 1000 units toward the fall point; a scene collider anywhere on that ray
        // moves the fall point to the hit.
        if (Physics.Raycast(startPos, dir, out hit, 1000, Ex.toFlag(eLayer.scene)))
        {
            fallPos = hit.point;
        }

        float checkSize = _checkSize * (1f + size); //乘上技能buff skill.buff ...
        float speedFactor = 1f + speed_x; //乘上技能buff

        float myScale = 1f + size;
        _trans.localScale *= myScale;

        //------------------------
        //开始飞行
        float flyTime = flyDis / (_flySpeed * (1f + speed_x));

        // For example, a 1 s flight gives 0.2 s rising and 0.8 s descending.
        float upTime = flyTime * 0.2f;
        float endTime = flyTime - upTime;
        //-------------------------------
        disVec = fallPos - startPos;
        dir = disVec.normalized;
        eLayer layer  = Game_ExFunc.getOppositeLayerE(_caster); //检测层
        Vector3 rtPos = _trans.position;
        Vals vals = Vals.Inst;
        Tweener lifeTween = null;
        lifeTween = DOTween.To(() => 0f,
            val =>
            {
                float checkLen = _flySpeed * speedFactor * Glb.rGameDTime;
                Vector3 nowPos = startPos + disVec * val;
                nowPos.y += (_flyHeight * vals._curves._defCurve.Evaluate(val));

                Game_Role[] roles = _skill.getTargetListByForward(layer, rtPos, checkSize, dir, checkLen);
                // Scene colliders are swept along the same path and radius as the roles.
                RaycastHit[] sceneHits = Physics.SphereCastAll(rtPos, checkSize, dir, checkLen, CommonCode.Ex.toBit(eLayer.scene));
                makeHit(roles, sceneHits, lifeTween);
                //------------------------------
                rtPos = startPos + disVec * val;
                _trans.position = nowPos;
            }, 1f, upTime)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                //向下着陆
                //计算倾斜向下的方向
                disVec = endPos - fallPos;
                dir = disVec.normalized;
                DG.Tweening.Core.DOGetter<float> get = () => 0f;
                lifeTween = DOTween.To(get,
                    val =>
                    {
                        float checkLen = _flySpeed * speedFactor * Glb.rGameDTime;
                        Vector3 nowPos = fallPos + disVec * val;
                        // The position is fitted to terrain and raised every frame, so the descent
                        // follows the ground.
                        nowPos = Game_ExFunc.fitOnTerrain(nowPos, nowPos.y);
                        nowPos.y += _disToGround;

                        Game_Role[] roles = _skill.getTargetListByForward(layer, rtPos, checkSize, dir, checkLen);
                        RaycastHit[] sceneHits = Physics.SphereCastAll(rtPos, checkSize, dir, checkLen, CommonCode.Ex.toBit(eLayer.scene));
                        makeHit(roles, sceneHits, lifeTween);
                        //------------------------------
                        rtPos = fallPos + disVec * val;
                        _trans.position = nowPos;
                    }, 1f, endTime)
                    .SetEase(Ease.Linear)
                    .OnComplete(() =>
                    {
                        // Guards against a null lifeTween before onEnd is reported.
                        if (lifeTween == null)
                        {
                            return;
                        }
                        onEnd(this, Game_ExFunc.fitOnTerrain(_trans.position), null, null);
                        if (this != null)
                            Ex_GameObject.safeDestory(gameObject);
                        return;
                    }
                    );
            }
            );
        rLifeTweenList.Add(lifeTween);
    }
    /// <summary>
    /// Hits live roles not yet in _skipList and records them. The first scene hit not tagged
    /// col_terrain ends the projectile. Unity reports a zero point for colliders already
    /// overlapping the sphere at the start, so the projectile's own position is used in that case.
    /// </summary>
    void makeHit(Game_Role[] hitList, RaycastHit[] sceneList, Tweener lifeTween)
    {
        if (hitList.Length != 0)
        {
            foreach (Game_Role role in hitList)
            {
                if (role == null) continue;
                if (!role.rIsAlive) continue;
                if (_skipList.Contains(role)) continue;
                _skipList.Add(role);
                onHit(this, role.rHitPos, role, null);
            }
        }

        if (sceneList.Length != 0)
        {
            foreach(RaycastHit h in sceneList)
            {
                if (h.collider.gameObject.tag == eTag.col_terrain.ToString()) continue;
                onHit(this, h.point == Vector3.zero ? rTrans.position : h.point, null, null);
                // Killing the tween stops further updates before the object is destroyed.
                lifeTween?.Kill();
                lifeTween = null;
                if (this != null)
                    Ex_GameObject.safeDestory(gameObject);
                return;
            }
        }
    }
}
}
