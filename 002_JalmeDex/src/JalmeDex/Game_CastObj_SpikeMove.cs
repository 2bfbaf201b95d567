/*
 * Lays a line of spikes. It starts _offsetStartPos ahead along a direction from exData slot 0
 * (default the caster's facing) and steps _moveDisInv at a time, snapped to terrain. At each valid
 * spot it spawns a spike and hits every live enemy within the skill's radius, waiting _moveTimeInv
 * between steps. Once the horizontal distance from the start reaches _length, the object destroys
 * itself.
 */
using System;
using System.Collections;
using CommonCode;
using UnityEngine;


#region 已弃用
namespace JalmeDex
{
    public class Game_CastObj_SpikeMove : Game_CastObj
    {
        [SerializeField] private RefGameObject _spikesPfb;
        
        [SerializeField] private float _length;
        
        [SerializeField] private float _moveDisInv;
        
        [SerializeField] private float _moveTimeInv;
        
        [SerializeField] private float _offsetStartPos;

        private Vector3 _dir;
        public override void onInit()
        {
            _dir = _exData.getVal(0, _caster.rwDir).normalized;
            StartCoroutine(coMakePath());
        }

        private IEnumerator coMakePath()
        {
            Vector3 currentPos = this.transform.position + _dir * _offsetStartPos;
            Vector3 startPos = currentPos;
            Vector3 dis = currentPos - startPos;
            // Only horizontal distance counts toward _length; terrain height is ignored.
            dis.y = 0;
            float checkSize = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);
            eLayer layer = Game_ExFunc.getOppositeLayerE(_caster);
            Action<Vector3> hitFunc = (checkPos) =>
            {
                //判定攻击碰撞
                Game_Role[] arr = _skill.getTargetListByArea(layer, checkSize, checkPos);
                // No hit record is kept, so a role inside the radius of several spikes is hit by
                // each.
                if (arr.Length == 0)
                {
                    return;
                }
                foreach (Game_Role hitOne in arr)
                {
                    if (hitOne != null && hitOne.rIsAlive)
                    {
                        onHit(this, hitOne.rHitPos, hitOne);
                    }
                }
            };
            // Example: _length 6 and step 2 place spikes at about 2, 4 and 6; at 6, 36 < 36 fails
            // and the loop stops.
            while (dis.sqrMagnitude < _length * _length)
            {
                Vector3 movePos = Game_ExFunc.fitOnTerrain(currentPos + _dir * _moveDisInv);
                if (Game_ExFunc.checkStandPosValid(movePos))
                {
                    Instantiate(_spikesPfb.loaded, movePos, Quaternion.identity);
                    hitFunc(movePos);
                }
                // The position advances even past an invalid spot, so that spot is skipped rather
                // than retried.
                currentPos = movePos;
                dis = currentPos - startPos;
                dis.y = 0;
                yield return new WaitForSeconds(_moveTimeInv);
            }
            Ex_GameObject.safeDestory(gameObject);
        }
    }
}
#endregion
