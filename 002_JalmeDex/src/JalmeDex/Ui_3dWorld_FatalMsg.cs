/*
 * Shows a label headed by the localized "Critical" text over a suffixed number, with a frame that
 * animates in, then fades the text and calls the caller's end action. The frame motion runs 0.2 s.
 * The fade starts 0.6 s after setMsg and lasts 0.3 s, so the message ends about 0.9 s after the
 * call.
 */
using DG.Tweening;

namespace JalmeDex
{
	public class Ui_3dWorld_FatalMsg : JalmeDex.Ui_3dWorld_Cell
	{
		[UnityEngine.HeaderAttribute("------")]
		[UnityEngine.SerializeField]
		private UnityEngine.UI.Text _msg;
		[UnityEngine.SerializeField]
		private tk2dSprite _frame;
		[UnityEngine.SerializeField]
		private UnityEngine.Vector3 _framePosStart;
		[UnityEngine.SerializeField]
		private UnityEngine.Vector3 _framePosEnd;
		[UnityEngine.SerializeField]
		private UnityEngine.Vector3 _frameRotStart;
		[UnityEngine.SerializeField]
		private UnityEngine.Vector3 _frameRotEnd;
		[UnityEngine.SerializeField]
		private UnityEngine.Vector3 _frameScaleStart;
		[UnityEngine.SerializeField]
		private UnityEngine.Vector3 _frameScaleEnd;
		[UnityEngine.SerializeField]
		private UnityEngine.AnimationCurve _frameCurve;
		private DG.Tweening.Tweener _tween;
		private int _origFontSize;
		public void setMsg(string msg, UnityEngine.Color c, UnityEngine.Color frameColor, System.Action endFunc, bool isPlayerTeam = false)
		{
			// A zero font size means the prefab size is not cached yet; caching it on first use
			// keeps pooled reuse from shrinking the font again and again.
			if (_origFontSize == 0)
			{
				_origFontSize = _msg.fontSize;
			}
			string numberText = Shimmer.Helper.ConvertNumberToSuffix(msg);
			CommonCode.Ex.textSet(_msg, string.Format("{0}\n{1}", CommonCode.Ex.rich(CommonCode.Ex.local("Critical"), 30), numberText), isPlayerTeam ? CommonCode.LangPack.rFontL : CommonCode.LangPack.rFontS);
			if (isPlayerTeam)
			{
				_msg.fontSize = (int)(_origFontSize * 0.75f);
			}
			// A color with alpha 0.1 or less leaves the prefab color in place.
			if (c.a > 0.1f)
			{
				_msg.color = c;
			}
			if (frameColor.a > 0.1f)
			{
				_frame.color = frameColor;
			}
			UnityEngine.Transform frameTrans = _frame.transform;
			_tween = DOTween.To(() => 0f, (float val) =>
			{
				// Unity's overloaded null check stops tween callbacks once the object has been
				// destroyed.
				if (this == null)
				{
					return;
				}
				frameTrans.localPosition = UnityEngine.Vector3.Lerp(_framePosStart, _framePosEnd, val);
				frameTrans.localEulerAngles = UnityEngine.Vector3.Lerp(_frameRotStart, _frameRotEnd, val);
				frameTrans.localScale = UnityEngine.Vector3.Lerp(_frameScaleStart, _frameScaleEnd, val);
			}, 1f, 0.2f).SetEase(_frameCurve);
			CommonCode.Ex.delayCall(this, 0.6f, () =>
			{
				if (this == null)
				{
					return;
				}
				// This replaces _tween, so once the fade has started, OnDestroy kills only the
				// fade.
				_tween = DOTween.To(() => 1f, (float val) =>
				{
					if (this == null)
					{
						return;
					}
					c.a = val;
					_msg.color = c;
				}, 0f, 0.3f).SetEase(Ease.InSine).OnComplete(() => endFunc.Invoke());
			});
		}
		private void OnDestroy()
		{
			if (_tween != null)
			{
				_tween.Kill(false);
			}
		}
	}
}
