/*
 * Shows a floating number that drifts to a jittered end point and is scaled per call. On
 * call_destroy it notifies listeners, stops child tweens, returns itself to the message pool when
 * enabled and runs the end action given to setMsg. This call_destroy hides the base one, so a call
 * made through a Ui_3dWorld_Cell reference runs the base version instead.
 */
namespace JalmeDex
{
	public class Ui_3dWorld_FloatMsg : JalmeDex.Ui_3dWorld_Cell
	{
		[UnityEngine.HeaderAttribute("------")]
		[UnityEngine.SerializeField]
		private UnityEngine.UI.Text _msg;
		[UnityEngine.SerializeField]
		private float _offsetMaxX;
		[UnityEngine.SerializeField]
		private float _offsetMaxY;
		[UnityEngine.SerializeField]
		private UnityEngine.UI.Text _ratio;
		private int _origFontSize;
		private bool _hasOrigTo;
		private UnityEngine.Vector3 _origTo;
		private System.Action _onEnd;
		public void setMsg(string msg, UnityEngine.Color c, bool isPlayerTeam = true, float scale = 1f, System.Action onEnd = null)
		{
			if (_origFontSize == 0)
			{
				_origFontSize = _msg.fontSize;
			}
			_msg.text = Shimmer.Helper.ConvertNumberToSuffix(msg);
			if (isPlayerTeam)
			{
				_msg.fontSize = (int)(_origFontSize * 0.75f);
			}
			if (c.a > 0.1f)
			{
				_msg.color = c;
			}
			CommonCode.TweenPos tweenPos = transform.GetComponentInChildren<CommonCode.TweenPos>();
			if (tweenPos != null)
			{
				// Adds the jitter to the prefab _to, cached once so reuse from the pool does not
				// keep adding to the earlier offsets.
				if (!_hasOrigTo)
				{
					_origTo = tweenPos._to;
					_hasOrigTo = true;
				}
				// X jitter lies in [-_offsetMaxX, _offsetMaxX] and Y jitter only in [0,
				// _offsetMaxY], so the end point is never pulled below the prefab target.
				tweenPos._to = _origTo + new UnityEngine.Vector3(UnityEngine.Random.Range(-_offsetMaxX, _offsetMaxX), UnityEngine.Random.Range(0f, _offsetMaxY));
			}
			transform.localScale = UnityEngine.Vector3.one * scale;
			_onEnd = onEnd;
		}
		public void setAlpha(float a)
		{
			UnityEngine.Color color = _msg.color;
			color.a = a;
			_msg.color = color;
		}
		public void setRatio(float ratio)
		{
			if (_ratio)
			{
				// A ratio of 1.5 shows as "1.5x"; an unassigned or destroyed Text skips this step.
				_ratio.text = ratio.ToString() + "x";
			}
		}
		[UnityEngine.SerializeField]
		private bool _isUsePool = true;
		public new void call_destroy()
		{
			onDestroy?.Invoke(this);
			if (transform != null)
			{
				foreach (object child in transform)
				{
					if (child != null)
					{
						DG.Tweening.DOTween.Kill(child, false);
					}
				}
			}
			if (_isUsePool)
			{
				SingletonUnity<ui_pool_stateMsg>.Instance.recoveryMsg(this);
			}
			_onEnd?.Invoke();
		}
	}
}
