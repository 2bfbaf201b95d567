/*
 * While this boss-killed screen exists, each frame sets the camera's ColorPassX screen effect. The
 * value is lerped from (1,1,1) toward _colorValFrom by the canvas group's alpha, so alpha 0 gives
 * (1,1,1) and alpha 1 gives _colorValFrom. Start resets time scale to 1, and OnDestroy switches
 * the effect off.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using Shimmer;
using DG.Tweening;

namespace JalmeDex {
	public class Ui_OnBossKilled : Ui_Generic {

		#region editer  
		[SerializeField] CanvasGroup	_canvasGrp		= null;
		[SerializeField] Vector3		_colorValFrom	= default(Vector3);

		void Start() {
			Game_ExFunc.timeScaleSet(1f);
		}

		void OnDestroy() {
			if (!Glb<Game_CamMgr>.hasInst) { return; }
			Glb<Game_CamMgr>.Inst.screenEffectOff();
		}

		void Update() {
			if (!Glb<Game_CamMgr>.hasInst) { return; }
			Vector3 val = Vector3.Lerp(Vector3.one, _colorValFrom, _canvasGrp.alpha);
			Glb<Game_CamMgr>.Inst.screenEffect("ColorPassX", val.x, val.y, val.z);
		}
		#endregion
	}
}
