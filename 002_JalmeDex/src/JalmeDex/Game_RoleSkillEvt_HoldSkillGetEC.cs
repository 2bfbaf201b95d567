/*
 * Tracks an element type for a role's runtime element charges and holds a coroutine that adds
 * charges of that element at a fixed interval, shortened by the skill's ascend level. Start
 * registers this component as a cell on the role and computes the interval; fire spends the stored
 * element's charges and switches the element.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 预备技能激活时，按固定间隔增加元素充能
    /// </summary>
    public class Game_RoleSkillEvt_HoldSkillGetEC : Game_RoleSkillEvt
    {
        [SerializeField] string _skillRuneType;
        [SerializeField] private string _keyOnStart = "ready";
        [SerializeField] private string _keyOnEnd = "done";
        [SerializeField] private float _fireInv = 1;
        [SerializeField] private float _fireInvPerAscend;
        [SerializeField] private int _getNum = 1;

        private Game_Role _role;
        private Game_RoleSkill _skill;
        private eElemType _eElemType;
        private float _timeInv;
        private bool _effect;
        private IEnumerator _addOverlapBuff;

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.addCell(this);
            // Each ascend level cuts the interval by _fireInvPerAscend times _fireInv, floored at
            // 0.1 seconds: _fireInv 1, a rate of 0.1 and ascend 3 give 0.7.
            _timeInv = _fireInv * (1 - _fireInvPerAscend * Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.ascend));
            _timeInv = _timeInv.max(0.1f);
        }

        void OnDestroy()
        {
            if (_role == null) return; 
            _role.removeCell(this);
            _effect = false;
        }

        IEnumerator addOverlapBuff()
        {
            // Runs while the game object is active, adding at least one charge each interval.
            while (gameObject.activeInHierarchy)
            {
                yield return new WaitForSeconds(_timeInv);
                _getNum = _getNum.max(1);
                for (int i = 0; i < _getNum; i++)
                {
                    _role.rRoleElemChargesMgr.addRtElemCharges(_eElemType);
                }
            }

            _addOverlapBuff = null;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_role == null) return;
            // Before Start runs, _role is null and the call is ignored. Charges of the stored
            // element are used, then the key names the new element; Enum.Parse throws if the key
            // names no eElemType member.
            role.rRoleElemChargesMgr.useRtElemCharges(_eElemType, true);
            _eElemType = (eElemType)System.Enum.Parse(typeof(eElemType), key);
        }
    }
}
