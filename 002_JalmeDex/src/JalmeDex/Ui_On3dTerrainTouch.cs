/*
 * Passes pointer presses and releases on this UI element to the Ui_Battle instance's onTouchDown
 * and onTouchUp. It does nothing when Glb<Ui_Battle> reports no instance, and clicks are accepted
 * but do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CommonCode;
using Shimmer;

namespace JalmeDex {
	public class Ui_On3dTerrainTouch : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {

		#region class
		#endregion

		#region system
		#endregion

		#region function
		public void OnPointerClick(PointerEventData eventData) {
		}
		public void OnPointerDown(PointerEventData eventData) { if (Glb<Ui_Battle>.hasInst) { Glb<Ui_Battle>.Inst.onTouchDown(eventData); } }
		public void OnPointerUp(PointerEventData eventData) { if (Glb<Ui_Battle>.hasInst) { Glb<Ui_Battle>.Inst.onTouchUp(eventData); } }
		#endregion
	}
}
