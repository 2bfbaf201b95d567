/*
 * Applies each configured property modifier to the role's data, scaled by the role's
 * rSeasonAchvScore and by 1 + spskill_expower. It runs at most once per frame and is skipped when
 * the score is zero.
 */
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// 通过SAC系统进行角色属性加成
	/// </summary>
	public class Game_RoleSkill_Season_SpPropOpBySAC : Game_RoleSkill
	{
		[Header("------")]
        [SerializeField]
		private Game_Role_PropMod[] _spDataMod;

        private int _lastUpdateFrame = -1;

		public override bool canUse()
		{
			return false;
		}

		public override bool isActionSkill()
		{
			return false;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			return false;
		}

        public override void sp_affect(params object[] msgData)
        {
            if (_lastUpdateFrame == Time.frameCount) return;
            _lastUpdateFrame = Time.frameCount;

            // A score of zero returns after the frame has been marked, so further calls this frame
            // are skipped.
            if(_role.rSeasonAchvScore == 0) return;

			float rData = _role.rSeasonAchvScore;

			var spData = _role.getFData(false);
			for (int i = 0; i < _spDataMod.Length; ++i)
			{
				Game_Role_PropMod mod = _spDataMod[i];
				// For example, a value of 2 with a score of 10 and an expower of 0.5 gives 2 × 10
				// × 1.5 = 30.
				float modValue = mod._prop._val * rData * (1f + spskill_expower);
				Ex.mod(spData, spData, mod._op, mod._prop._type, modValue, true, _role);
			}
		}
	}
}
