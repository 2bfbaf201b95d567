/*
 * A scene singleton registered in Awake. getRect finds a child by name and, on Steam builds,
 * prefers a "_pc" variant: "tip" first tries "tip_pc". When neither exists it falls back to the
 * root rect.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Ui_Guide_PosList : MonoBehaviour
	{
		public static RectTransform getRect(string id)
		{
			RectTransform rct = Glb<Ui_Guide_PosList>.Inst._rect.Find(id) as RectTransform;
			if(Vals.Inst._versionType._curVersion == versionType.Steam)
			{
				id += "_pc";
				RectTransform rct1 = Glb<Ui_Guide_PosList>.Inst._rect.Find(id) as RectTransform;
				if (rct1 != null)
				{
					rct = rct1;
				}
			}
			return rct==null?Glb<Ui_Guide_PosList>.Inst._rect: rct;
		}

		RectTransform _rect;
		void Awake()
		{
			Glb<Ui_Guide_PosList>.Inst = this;
			_rect = transform as RectTransform;
		}
	}
}
