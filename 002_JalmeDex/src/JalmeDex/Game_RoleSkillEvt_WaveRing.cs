/*
 * Sends a ring wave out from the caster over _waveTime. For the first half it expands and hits
 * enemies inside the current radius. For the second half it follows the curve back and hits
 * enemies outside it. Targets are gathered within the full skill radius once per half, and each
 * target can be hit once per half. An optional wave effect follows the caster's "zui" bone, scales
 * with the radius and spins. The caster's death or this component's destruction stops the wave and
 * ends every wave effect.
 */
using System.Linq;
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace JalmeDex
{
public class Game_RoleSkillEvt_WaveRing: Game_RoleSkillEvt
{
    [SerializeField] float _rotSpeed = 360;
    [SerializeField] float _rotSpeedBack = 360;
    [SerializeField] RefGameObject _waveFxPfb;
    [SerializeField] RefGameObject _hitFxPfb;
    [SerializeField] float _waveTime= 2;
    [SerializeField] AnimationCurve _radiusCurve;
    [SerializeField] [Header("snd")] Game_RoleAudio _sndHit;
    List<Game_Fx> _waveFxList = new List<Game_Fx>();
    private Game_Role _role;
    private Game_RoleSkill _skill;
    
    private void Start()
    {
        _skill = GetComponent<Game_RoleSkill>();
        _role = _skill.rRole;
        _role.rEvtManager._onDead += onDead;
    }

    void onDead(Game_Role caster, Game_RoleSkill skill)
    {
        // Dying runs the same cleanup as destruction, and that cleanup also removes this handler
        // from _onDead.
        OnDestroy();
    }
    void OnDestroy()
    {
        if (_role && _role.rEvtManager != null)
        {
            _role.rEvtManager._onDead -= onDead;   
        }
        StopAllCoroutines();
        foreach (var obj in _waveFxList)
        {
            if(obj)
                obj.selfEnd();
        }
        _waveFxList.Clear();
    }

    public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
    {
        StartCoroutine(coWave());
    }
    IEnumerator coWave()
    {
        Game_Fx waveFx = null;
        if (_waveFxPfb.loaded)
        {
            RefGameObject waveFxPfb = _skill.getRepFx(_waveFxPfb);
            // The wave effect is a child of the caster's transform and is tracked in _waveFxList
            // so cleanup can end it early.
            waveFx  = Game_ExFunc.instFx(waveFxPfb, _role.getBonePos("zui"), 0, _role.transform).GetComponent<Game_Fx>();
            _waveFxList.Add(waveFx);
        }

        float curRadius = 0;
        float radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, true);
        eLayer checkLayer = Game_ExFunc.getOppositeLayerE(_role);
        Game_Role[] targetList = _skill.getTargetListByArea(checkLayer, radius, _role.rTrans.position);
        List<Game_Role> hitList = new List<Game_Role>();
        int hitCount = 0;
        //spred
        float waveStep = 0;
        while (waveStep < _waveTime/2)
        {
            // The curve is sampled at elapsed time over _waveTime, so this half reads it on [0,
            // 0.5). For example, with _waveTime 2, a full radius of 6 and curve(0.25) = 0.5, the
            // radius at 0.5 s is 3.
            curRadius = _radiusCurve.Evaluate(waveStep / _waveTime) * radius;
            hitCount = makeHit(hitList, hitCount, targetList, curRadius);
            if (waveFx)
            {
                setFx(waveFx, curRadius, true);
            }
            waveStep += CommonCode.Glb.rGameDTime;
            yield return null;
        }

        if (waveFx)
        {
            // The scale is set to the last outward radius before the inward half begins.
            waveFx.rTrans.localScale = Vector3.one * curRadius;
        }
        //back
        targetList = _skill.getTargetListByArea(checkLayer, radius, _role.rTrans.position) ; 
        // Clearing the list lets a target hit on the way out be hit again on the way in. hitCount
        // is not reset, so overlap damage keeps counting across both halves.
        hitList.Clear();
        yield return null;
        // waveStep continues from the first half, so this half samples the curve on [0.5, 1).
        while (waveStep < _waveTime)
        {
            curRadius = _radiusCurve.Evaluate(waveStep / _waveTime) * radius;
            hitCount = makeHit(hitList, hitCount, targetList, curRadius, true);
            if (waveFx)
            {
                setFx(waveFx, curRadius, false);
            }
            waveStep += CommonCode.Glb.rGameDTime;
            yield return null;
        }

        if (waveFx)
        {
            waveFx.selfEnd();
        }

    }

    void setFx(Game_Fx waveFx, float curRadius, bool clockwise)
    {
        waveFx.rTrans.localScale = Vector3.one * curRadius;
        waveFx.rTrans.position = _role.getBonePos("zui");
        float rotSpeed = clockwise ? _rotSpeed : _rotSpeedBack;
        // Each frame the effect's right vector turns about Y by the speed for its direction times
        // the game delta time.
        waveFx.rTrans.right = waveFx.rTrans.right.rotateY(rotSpeed * CommonCode.Glb.rGameDTime);
    }
    
    int makeHit(List<Game_Role> hitList, int hitCount, Game_Role[] targetList, float curRadius, bool reduce = false)
    {
        foreach (var target in targetList)
        {
            if(target == null) continue;
            if(!target.rIsAlive) continue;
            if (hitList.Contains(target))
            {
                continue;
            }

            float dis = Vector3.Distance(target.rTrans.position, _role.rTrans.position);
            bool isHit;
            if (reduce)
            {
                // On the inward pass, a target is hit once the shrinking radius falls below its
                // distance from the caster.
                isHit = dis > curRadius;
            }
            else
            {
                isHit = dis <= curRadius;
            }
            if (isHit)
            {
                hitList.Add(target);
                float damage = _skill.getOverlapDamage(hitCount);
                float perDamage = Ex.getProp(_skill.rRunData, eRoleSkillPropType.rangeDamage_x, true);
                perDamage = SingletonUnity<Glb_SkillPropManager>.Instance.getPropChange(
                    _skill.rRole, eRoleSkillPropType.rangeDamage_x, perDamage, new object[] {"msg_generic", _role, target});
                // Distance adds perDamage per whole unit. For example, perDamage 2 at distance 3.7
                // adds 2 × 3 = 6 to the overlap damage for the current hitCount.
                damage += perDamage * (int)dis;
                if (_hitFxPfb.loaded)
                {
                    Game_ExFunc.instFxHit(_skill.getRepFx(_hitFxPfb), target);
                }
				
                Ex.fmod_play(_sndHit, _role);
                Game_RoleSkill.onHit(_role, target, _skill, damage);
                hitCount++;
            }
        }
        return hitCount;
    }
}
}
