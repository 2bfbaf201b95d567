/*
 * Runs a stationary defending role. At init it registers with the role and spawns enter and stay
 * effects parented to it. When _needPlayerPerk is set, it gives the role the saved player perks
 * whose bound skill resource name matches one of the allowed prefabs. At run time it reacts only
 * to "msg_on_hit", playing a hit animation, an effect and a sound.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleAi_Defence : IGame_RoleAi
	{
		[SerializeField] private bool _needPlayerPerk = true;
		[SerializeField] private RefGameObject _fxEnter;
		[SerializeField] private RefGameObject _fxStay;
		[SerializeField] private RefGameObject _fxHit;
		[SerializeField] private GameObject[] _perkAllowedList;
		private Game_RoleSkill _castSkill;
		[SerializeField] private Game_Role role;
		private static IProduct create(params object[] msg)
		{
			GameObject go = Ex.getVal(msg, 0, (GameObject)null);
			if (go == null) return null;
			Game_RoleAi_Defence ai = go.AddComponent<Game_RoleAi_Defence>();
			return ai;
		}

		protected override void onInit()
		{
			base.onInit();
			// An unset inspector role falls back to the owning role.
			if (role == null) role = _role;
			role.addCell(this);

			if (_fxEnter.loaded != null)
			{
				GameObject fx = GameObject.Instantiate(_fxEnter.loaded, _role.rTrans.position, Quaternion.identity);
				fx.transform.parent = _role.rTrans;
			}

			if (_fxStay.loaded != null)
			{
				// The stay effect is raised 0.65 units above the role's position.
				GameObject fx = GameObject.Instantiate(_fxStay.loaded, _role.rTrans.position + new Vector3(0, 0.65f),
					Quaternion.identity);
				fx.transform.parent = _role.rTrans;
			}

			// Allowed perks are matched by the names of these prefabs.
			string[] perkAllowedList = new string[_perkAllowedList.Length];
			for (int i = 0; i < _perkAllowedList.Length; i++)
			{
				perkAllowedList[i] = _perkAllowedList[i].name;
			}

			if (_needPlayerPerk)
			{
				Hashtable ht = Game_SaveLoad.getPerks();
				if(ht != null)
				{
                    Hashtable hs = new Hashtable(32);
                    foreach (DictionaryEntry de in ht)
                    {
                    	var perk = Vals.Inst.getPerk(de.Key as string);
                    	if (Ex.contains(perkAllowedList, perk._bindSkill.rResName))
                        {
                            hs.Add(de.Key, de.Value);
                        }
                    }

                    // Perks are set only when at least one of them passes the filter.
                    if (hs.Count > 0)
                        _role.setPerks(hs);
                }
			}
		}

		public override void to(bool bActive)
		{
			enabled = bActive;
		}

		public override object onMsg(params object[] rawData)
		{
			if (Ex.getVal(rawData, 0, "").Equals("msg_on_hit"))
			{
				// A hit animation plays only when the current animation differs from a randomly
				// drawn hit clip; the clip played comes from a second draw.
				if (role.rAniComp._onHit.randGet(null) != _role.rAni.AnimationName)
				{
					role.changeAni(role.rAniComp._onHit.randGet(null), false, true);
					if (_fxHit.loaded)
						Game_ExFunc.instFxHit(_fxHit.loaded, _role, null, null);
				}
				// The hit sound plays on every hit, even when the animation is skipped.
				Ex.fmod_play(role, "onhit");
			}

			return null;
		}
	}
}
