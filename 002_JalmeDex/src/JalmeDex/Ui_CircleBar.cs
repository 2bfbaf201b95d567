/*
 * Rotates a handle so it sits at the leading edge of a radial fill image, updating every frame and
 * also in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	/// <summary>
	/// 圆形进度条
	/// </summary>
	[ExecuteInEditMode]
	public class Ui_CircleBar : MonoBehaviour
	{
		[SerializeField]
		private Image _fillImage;
		[SerializeField]
		private RectTransform _handleRoot;
		void Update()
		{
			if (_fillImage == null)
			{
				return;
			}
			if (_handleRoot == null)
			{
				return;
			}
			// For example, fillAmount 0.25 counter-clockwise gives 90°, and clockwise it gives
			// 270°, because a positive z rotation turns counter-clockwise.
			var angle = Mathf.Lerp(0, 360, _fillImage.fillClockwise ? (1 - _fillImage.fillAmount) : _fillImage.fillAmount);	//控制进度条完成方向
			_handleRoot.localEulerAngles = new Vector3(0, 0, angle);
		}
	}
}
