/*
 * Raises the player role's minimum and maximum element charge limits for one element type, by
 * amounts that scale with the buff's power and overlap level. ChengeNum sends the charges manager
 * only the difference from what it applied last, tracked in _lastChangeMaxNum and
 * _lastChangeMinNum, so activations at a new overlap level adjust the limits instead of stacking.
 * Called with false, it subtracts the tracked amounts and zeroes them. The first onAffect caches
 * the buff, role and skill, and OnDestroy reverses whatever is still applied.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuff_SpElemCharges : Game_RoleBuff_Sp
    {
        [SerializeField] private eElemType _changeType;
        [SerializeField] private int _changeMinCharges;
        [SerializeField] private int _changeMaxCharges;
        
        Game_Role _role;
        Game_RoleSkill _skill;
        Game_RoleBuff _baseBuff;
        
        bool _inChargesMod;
        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            if (_role == null)
            {
                _baseBuff = baseBuff;
                _role = baseBuff.rRole;
                _skill = baseBuff.rCastSkill;
                if (_role == null || !_role.rIsAlive)
                {
                    return;
                }
            }
            // Charge limits change only for the player role, on every activation.
            if (_role != Game_Level.rwInst.rPlayer)
            {
                return;
            }
            ChengeNum(true);
        }
        
        int _lastChangeMaxNum;
        int _lastChangeMinNum;
        public void ChengeNum(bool bActive)
        {
            // The int cast truncates: a _power_x of 0.5 with no extra power gives 1.5, which
            // becomes 1.
            int power_x = (int)(1 + _baseBuff.rBuffMod._power_x + _baseBuff.rExPower);
            
            int unit_overlapLv = _baseBuff.rOverlapLv;

            if (bActive)
            {
                if (_changeMaxCharges != 0)
                {
                    // Worked: power 1, _changeMaxCharges 2 and overlap 3 give 6; if 4 was applied
                    // last, the manager gets +2 and 6 is recorded. Overlap 0 gives 0, which takes
                    // back any earlier amount.
                    int newMaxNum = power_x * _changeMaxCharges * unit_overlapLv;
                    if (_lastChangeMaxNum != newMaxNum)
                    {
                        _role.rRoleElemChargesMgr.setMaxECWithNum(_changeType,newMaxNum - _lastChangeMaxNum);
                        _lastChangeMaxNum = newMaxNum;
                    }
                }

                if (_changeMinCharges != 0)
                {
                    int newMinNum = power_x * _changeMinCharges * unit_overlapLv;
                    if (_lastChangeMinNum != newMinNum)
                    {
                        _role.rRoleElemChargesMgr.setMinECWithNum(_changeType, newMinNum - _lastChangeMinNum);
                        _lastChangeMinNum = newMinNum;
                    }
                }
            }
            else
            {
                if (_changeMaxCharges != 0)
                {
                    // The whole tracked amount is subtracted at once, whatever the current overlap
                    // level is.
                    _role.rRoleElemChargesMgr.setMaxECWithNum(_changeType,- _lastChangeMaxNum);
                    _lastChangeMaxNum = 0;
                }

                if (_changeMinCharges != 0)
                {
                    _role.rRoleElemChargesMgr.setMinECWithNum(_changeType,-_lastChangeMinNum);
                    _lastChangeMinNum = 0;
                }
            }
        }
        
        private void OnDestroy()
        {
            // Only what was applied is taken back; on a non-player nothing was.
            if (_lastChangeMaxNum != 0 || _lastChangeMinNum != 0)
            {
                ChengeNum(false);
            }
        }
    }
}
