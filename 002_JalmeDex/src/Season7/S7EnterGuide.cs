/*
 * Starts the Season 7 entry tip on a new GameObject when the "enter" guide is incomplete and no
 * other guide is active. It sets the time scale to 0.0001 and points at the battle UI head icon.
 * On the click it opens the menu and the Season 7 guide inside it.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season7
{
	public class S7EnterGuide : AS7Guide
	{
		public const string GUIDE_KEY = "enter";
		public const string word1 = "s7_guide_enter";
		
		
		/// <summary>
		/// Returns true only when it created the holder and started the guide, and false otherwise.
		/// </summary>
		public static bool CheckGuide()
		{
			if (S7Data.Data.self.isGuideComplete(GUIDE_KEY) || Ui_Guide.isInGuide())
			{
				return false;
			}
			GameObject holder = new GameObject("s7EnterGuide");
			var enterGuide = holder.AddComponent<S7EnterGuide>();
			enterGuide.EnterGuide();
			return true;
		}

		private void EnterGuide()
		{
			StartCoroutine(DoGuide());
		}
		
		private IEnumerator DoGuide()
		{
			Game_ExFunc.cancelTimeCtrl(false);
			// Waits use unscaled time, so the guide keeps moving at this tiny scale.
			Game_ExFunc.timeScaleSet(0.0001f);
			yield return Talk(word1);
		}

		private IEnumerator Talk(string word)
		{
			yield return new WaitForSecondsRealtime(0.1f);
			bool wait = true;
			// rHeadIconPos is used as it is, without GetGuidPos, and opType keeps its default.
			Vector3 guidPoint = Glb<Ui_Battle>.Inst.rHeadIconPos;
			Vector3 opArea = new Vector3(100, 100, 0);

			GuideInfos guideInfos = new GuideInfos(word);
			guideInfos.posType = GuidePos.RightDown;
			guideInfos.opArea = new[] { guidPoint, opArea };
			guideInfos.animDataId = 1;
			guideInfos.onOpSucc = (_) =>
			{
				// The menu is opened before OpenGuideS7 is called on it.
				Glb<Ui_Battle>.Inst.ui_btnMenu();
				Glb<Ui_Menu>.Inst.OpenGuideS7();
				wait = false;
			};
			Ui_Guide.showGuide(guideInfos, EInputAction.None);
			while (wait)
			{
				yield return null;
			}
		}
	}
}
