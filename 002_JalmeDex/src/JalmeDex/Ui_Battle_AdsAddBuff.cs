/*
 * Registers this canvas with the save/load UI list on awake. Show makes it visible and nearly
 * stops game time; destroying it restores a time scale of 1 and releases it.
 */
using CommonCode;
using JalmeDex.Ads;
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	[Path("ui/Ui_Battle_AdsAddBuff", true, true)]
	public class Ui_Battle_AdsAddBuff : AComCanvas<Ui_Battle_AdsAddBuff>
	{
		public override void onAwake_Ex()
		{
			Game_SaveLoad.addUIItem(gameObject, ui_destroy);
		}

		public override void ui_close()
		{
			Game_SaveLoad.removeUIItem(gameObject);
		}

		public void Show()
		{
			gameObject.SetActive(true);
			Game_ExFunc.timeScaleSet(0.00001f);
		}

		public override void ui_destroy()
		{
			Game_ExFunc.timeScaleSet(1);
			Release();
		}
	}
}
