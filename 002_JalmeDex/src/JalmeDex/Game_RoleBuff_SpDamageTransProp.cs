/*
 * Adds an accumulated damage total as a flat bonus to a configured list of role properties,
 * capping each one at its initial value times _maxRate. init reads the initial values and
 * registers the component as a cell on the role. enableAffect applies the bonus and unableAffect
 * takes back an amount computed the same way. The removal matches the earlier addition only while
 * _totalDamage and the initial values are unchanged. Deactivation, reInit and destroy all remove
 * the bonus and zero the total.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuff_SpDamageTransProp : Game_RoleBuff_Sp
    {
        [SerializeField]
        eRolePropType[] _propList;

        [SerializeField]
        float _rate;                    //最终数值为多少倍

        [SerializeField]
        float _maxRate;                 //攻击力增加到最大为原值的倍数,-1为无限

        Game_Role _role;
        Game_RoleBuff _baseBuff;
        float _totalDamage;
        float[] _initPropVal;
        
        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            if (bActive)
            {
                enableAffect();
            }
            else
            {
                unableAffect();
                _totalDamage = 0f;
            }
        }

        public override void init(Game_RoleBuff baseBuff, params object[] exData)
        {
            _baseBuff = baseBuff;
            _role = baseBuff.rRole;
            _initPropVal = new float[_propList.Length];
            for (int i = 0; i < _propList.Length; i++)
            {
                // Initial values come from run data at init and serve as the base of each
                // property's cap.
                _initPropVal[i] = Ex.getProp(_role.rRunData, _propList[i], _role);
            }

            _role.addCell(this);
        }

        public override void reInit(Game_RoleBuff baseBuff, params object[] exData)
        {
            unableAffect();
            _totalDamage = 0f;
        }

        private void OnDestroy()
        {
            unableAffect();
            _totalDamage = 0f;
            _role.removeCell(this);
            _initPropVal = null;
        }

        private void unableAffect()
        {
            for (int i = 0; i < _propList.Length; i++)
            {
                if (_role == null)
                {
                    continue;
                }

                // Worked: initial value 100 and _maxRate 1.5 give a cap of 150; with total damage
                // 200 the amount used is 150, with 120 it is 120. A _maxRate of zero or less means
                // no cap.
                if (_maxRate > 0f && _initPropVal[i] * _maxRate <= _totalDamage)
                {
                    // The boolean passed to Ex.mod is false here and true in enableAffect; that is
                    // the only difference between the two methods.
                    Ex.mod(_role.rRunData,_role.rBaseData,eOp.add,_propList[i],_initPropVal[i] * _maxRate,false,_role);
                }
                else
                {
                    Ex.mod(_role.rRunData,_role.rBaseData,eOp.add,_propList[i],_totalDamage,false,_role);
                }
            }
        }

        private void enableAffect()
        {
            for (int i = 0; i < _propList.Length; i++)
            {
                if (_role == null)
                {
                    continue;
                }

                if (_maxRate > 0f && _initPropVal[i] * _maxRate <= _totalDamage)
                {
                    Ex.mod(_role.rRunData,_role.rBaseData,eOp.add,_propList[i],_initPropVal[i] * _maxRate,true,_role);
                }
                else
                {
                    Ex.mod(_role.rRunData,_role.rBaseData,eOp.add,_propList[i],_totalDamage,true,_role);
                }
            }
        }
    }
}
