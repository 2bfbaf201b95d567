/*
 * Instant skill that, on key down, restarts its cooldown, spends mana and fires the run event,
 * with no animation or action of its own; when _dontNeedTarget is false it needs the AI's current
 * target.
 */
namespace JalmeDex
{
    using UnityEngine;
    using CommonCode;
    using static CommonCode.Glb;
    using Sirenix.OdinInspector;
    using Spine;

    public class Game_RoleSkill_Instant : Game_RoleSkill
    {
        [HeaderAttribute("------")]
        [SerializeField]
        protected bool _dontNeedTarget = true;

        protected void Update()
        {
            updateCd();
        }

		public override bool isActionSkill()
		{
			return false;
		}

		public override bool canUse()
		{
			// A role without AI passes this check; only an AI that has no current target blocks
			// use.
			if (!_dontNeedTarget && _role.rAi != null && _role.rAi.rwTarget == null ) {
				return false;
			}
			if (!isCdOK()) {
				return false;
			}
            if (!isManaOk()) {
                return false;
            }
			return true;
		}

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (!isKeyDown) {
                return false;
            }
            Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
            if (!_dontNeedTarget && target == null) {
                return false;
            }
            // Costs are taken only after the target check, so a refused use spends nothing.
            cdReset(true);
            costMana();

            fireEvts("run", _role, target, this);
            return true;
        }
    }
}
