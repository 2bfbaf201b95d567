/*
 * Gives its role an immunity buff after it fails the same kind of resist check _maxResistCount
 * times, with no gap longer than _duration seconds between consecutive failures. Each type keeps
 * its own count and its own reset coroutine in the two dictionaries.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RolePerkEvt_ResistSimilar : MonoBehaviour,IPerkEvt
    {

        [SerializeField]
        private int _maxResistCount = 3;
        [SerializeField]
        private RefGameObject _immueFaintBuff;
        [SerializeField]
        private RefGameObject _immueForceBuff;
        [SerializeField]
        private RefGameObject _immueHitFlyBuff;
        [SerializeField]
        private RefGameObject _immueHitPushBuff;
        [SerializeField]
        private float _duration = 1f;

        private Game_Role _role;
        private Game_RoleSkill _skill;

        /// <summary>
        /// Only these four types are seeded; a failed resist of any other type makes the indexer in
        /// AddResistCount throw KeyNotFoundException.
        /// </summary>
        private Dictionary<eRolePropType, int> _resistCounts = new Dictionary<eRolePropType, int>()
        {
            { eRolePropType.resistFaint,0 },
            { eRolePropType.resistForce,0 },
            { eRolePropType.resistHitFly,0 },
            { eRolePropType.resistHitPush,0 }
        };
        private Dictionary<eRolePropType, IEnumerator> _waitResists = new Dictionary<eRolePropType, IEnumerator>()
        {
            { eRolePropType.resistFaint,default },
            { eRolePropType.resistForce,default },
            { eRolePropType.resistHitFly,default },
            { eRolePropType.resistHitPush,default }
        };
        public void IaddEvt(Game_Role role, Game_RoleSkill skill)
        {
            _role = role;
            _skill = skill;
            _role.rEvtManager._onResistFailed += evt;
        }

        public void IremoveEvt()
        {
            _role.rEvtManager._onResistFailed -= evt;
        }
        private void evt(eRolePropType type)
        {
            if (AddResistCount(type))
            {
                _role.addBuff(getAddBuff(type), _role, _skill, 0, 0, true, false, 0, false, null);
            }
        }


        private IEnumerator WaitResetCount(eRolePropType type)
        {
            yield return new WaitForSeconds(_duration);
            _resistCounts[type] = 0;
        }
        /// <summary>
        /// Returns true on the failure that reaches the limit. Example with the defaults 3 and 1
        /// second: failures at 0, 0.5 and 0.9 seconds count 1, 2, 3 and grant the buff. Failures at
        /// 0 and 1.2 seconds each count as 1, because the timer zeroed the count at 1.0.
        /// </summary>
        private bool AddResistCount(eRolePropType type)
        {
            _resistCounts[type]++;
            if (_resistCounts[type] >= _maxResistCount)
            {
                // Reaching the limit cancels the pending reset, so the next streak starts from
                // zero.
                if (_waitResists[type] != null)
                {
                    StopCoroutine(_waitResists[type]);
                }
                _resistCounts[type] = 0;
                _waitResists[type] = null;
                return true;
            }
            else
            {
                if (_waitResists[type] != null)
                {
                    StopCoroutine(_waitResists[type]);
                }
                // The enumerator is stored so a later failure can stop this exact coroutine and
                // restart the window.
                StartCoroutine(_waitResists[type] = WaitResetCount(type));
                return false;
            }
        }
        /// <summary>
        /// Reached only for the four seeded types, each mapped to its serialized immunity prefab.
        /// </summary>
        private GameObject getAddBuff(eRolePropType type)
        {
            switch (type)
            {
                case eRolePropType.resistFaint: return _immueFaintBuff.loaded;
                case eRolePropType.resistForce: return _immueForceBuff.loaded;
                case eRolePropType.resistHitPush: return _immueHitPushBuff.loaded;
                case eRolePropType.resistHitFly: return _immueHitFlyBuff.loaded;

                default: return null;
            }
        }
    }
}
