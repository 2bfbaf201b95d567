/*
 * Throws _trapNum traps from the caster's hit position to spots scattered around the target. Each
 * trap is registered with the caster's tribal berserker passive, and that passive's list is capped
 * at _trapMax by removing its entry at index 0 first. A trap stays disabled during a DOTween
 * flight of _flyTime along an arc, then lands, is enabled and shows _endFxPfb. The first direction
 * is opposite the caster's facing. Each later one turns by a span drawn once per fire from [0,
 * 360/_trapNum), so 4 traps with a span of 60 point at 0, 60, 120 and 180 degrees from that
 * direction. Any exception is caught and logged, which stops placing the remaining traps.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;
namespace JalmeDex
{
public class Game_RoleSkillEvt_TribalBerserkerTrap: Game_RoleSkillEvt
{
    [SerializeField] float _flyTime;
    [SerializeField] int _trapNum;
    [SerializeField] int _trapMax;
    [SerializeField] float _disToTarget;
    [SerializeField] RefGameObject _trapObj;
    [SerializeField] RefGameObject _trailFxPfb;
    [SerializeField] RefGameObject _endFxPfb;
    [SerializeField] RefGameObject _passiveSkill;
    public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
    {
        try
        {
            Game_RoleSkill_TribalBerserkerPassive passive = (Game_RoleSkill_TribalBerserkerPassive)role.hasPassiveSkill(_passiveSkill.rResName);
	        Vector3 startPos = role.rHitPos;
            Vector3 targetPos = target.rTrans.position;
	        Vector3 vec = -role.rwDir;
	        float span = CommonCode.Ex.rand(0f, 360f/_trapNum);
	        for (int i = 0; i < _trapNum; i++)
	        {
	            if (i != 0)
	            {
	                vec = CommonCode.Ex.rotateY(vec, span);
	            }
                // The distance from the target is random, between the target's collider size and
                // that size plus _disToTarget.
                Vector3 trapPos = targetPos + vec * CommonCode.Ex.rand(target.rMisc._colSize, target.rMisc._colSize+_disToTarget);
                if (!Game_ExFunc.checkStandPosValid(trapPos))
                {
                    // When the spot is not valid to stand on, it is replaced by findMovePos, which
                    // is given the spot and the caster's position.
                    trapPos = Game_ExFunc.findMovePos(trapPos, role.rTrans.position);
                }
                if (passive._traps != null)
                {
                    if (passive._traps.Find((Game_ContentObj_Base obj)=> obj && obj.transform.position == trapPos)!= null)
                    {
                        // When a registered trap already sits exactly on this spot, the same index
                        // is tried again. For indices above 0 that also turns the direction by
                        // another span.
                        i--;
                        continue;
                    }
			        
                    if (passive._traps.Count >= _trapMax)
                    {
                        passive.removeTrap(0);
                    }
                }
	            
                var trapObj = GameObject.Instantiate(_trapObj.loaded, startPos, Quaternion.identity);
	            Game_ContentObj_Base trap = trapObj.GetComponent<Game_ContentObj_Base>();
	            trap.to(false);
	            passive.addTrap(trap);
	            GameObject trailFx = Game_ExFunc.instFx(_trailFxPfb.loaded, startPos, 1, trapObj.transform);
	            // The tween value goes from 0 to 1 over _flyTime. The position is a straight lerp,
	            // lifted by startPos.y times the default curve sampled at that value.
	            DOTween.To(() => {return 0f;}, (float val) => {
	                Vector3 pos = Vector3.Lerp(startPos, trapPos, val);
	                pos.y += startPos.y*Vals.Inst._curves._defCurve.Evaluate(val);
	                trapObj.transform.position = pos;
	            }, 1f, _flyTime).OnComplete(() =>
	            {
	                // On landing the trap is enabled and snapped to its exact spot, and the trail
	                // effect attached to it is destroyed.
	                trap.to(true);
	                trapObj.transform.position = trapPos;
	                if (trailFx)
	                {
	                    Ex_GameObject.safeDestory(trailFx);
	                }
	                Game_ExFunc.instFx(_endFxPfb.loaded, trapPos);
	            });
        }
	    }
        catch (Exception e)
        {
	        e.logError();
	    }
    }
}
}
