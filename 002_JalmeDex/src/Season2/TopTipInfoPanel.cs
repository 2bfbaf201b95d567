/*
 * A floating tip panel: ShowInfo projects a world point through the main camera onto this canvas
 * at depth 20 and places the message there.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
	[Path("Canvas_S2/TopTipInfoPanel", true, true)]
	public class TopTipInfoPanel :AComCanvas<TopTipInfoPanel>
	{
		public Transform root;
		public Text msgTxt;

		protected override void onInit()
		{
			base.onInit();
			// The 20 here must equal the z used in ShowInfo so that the tip lands on the canvas
			// plane.
			GetComponent<Canvas>().planeDistance = 20;
		}

		public void ShowInfo(Vector3 pos,string str)
		{
			gameObject.SetActive(true);
			Camera cam = Camera.main;
			Canvas c = GetComponent<Canvas>();
			// The projection uses Camera.main, while the unprojection uses this canvas's
			// worldCamera, which maps a scene object onto the UI layer at the same screen
			// position.
			Vector3 sPos = cam.WorldToScreenPoint(pos);
			sPos.z = 20;
			Vector3 pos2 = c.worldCamera.ScreenToWorldPoint(sPos);
			root.position = pos2;
			msgTxt.text = str;
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public static void HideIfShow()
		{
			// Hide is called only when an instance already exists.
			if(!IsNullInstance())
			{
				instance.Hide();
			}
		}
	}
}
