/*
 * Passive skill whose `use` reports success and does nothing else. `canUse` returns `_canUse`,
 * which `Start` sets to true, and `Update` only advances the cooldown. `getSummon` walks the
 * role's own team and returns the first member that is alive, can take damage, and is counted by
 * `mySummon` as the role's summon of type summon.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_SummonWatch : Game_RoleSkill
    {
        /// <summary>
        /// 死神武器
        /// 
        /// RDebugFx_SummonWatch
        /// </summary>
        [Header("------")]
        [SerializeField] private string _defKey;
        [SerializeField] private Vector2 _endTimeCtrl;
        [SerializeField] private AnimationCurve _endTimeCurve;

        private bool _canUse;
        private float _preRtHp = -1.0f;

        private void Start()
        {
            _canUse = true;
        }

        private void Update()
        {
            updateCd();
        }

        public override bool canUse()
        {
            return _canUse;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        private Game_Role getSummon()
        {
            // Team order decides which summon is returned when there are several. The result is
            // null when none qualifies.
            foreach (var node in Game_ExFunc.getSelfTeam(_role))
            {
                if (node == null)
                    continue;

                if (!node.rIsAlive)
                    continue;

                if (node.rwIgnoreDamage)
                    continue;

                if (_role.mySummon(node, eRoleType.summon))
                    return node;
            }
            return null;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            return true;
        }
    }
}
