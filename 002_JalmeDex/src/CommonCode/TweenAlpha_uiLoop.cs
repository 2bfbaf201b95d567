/*
 * Loops an Image's alpha fade with DOTween. Each run resets alpha to _from and fades to _to over a
 * random duration within _durationRange.
 */
using DG.Tweening;
using UnityEngine;

namespace CommonCode
{
public class TweenAlpha_uiLoop : MonoBehaviour
{
	[SerializeField]
	float _from = 1f;
	[SerializeField]
	float _to	= 1f;
	[SerializeField]
	Vector2 _durationRange;
	[SerializeField]
	bool	_useTimeScale = true;
	[SerializeField]
	AnimationCurve _curve;

	UnityEngine.UI.Image _self;

	void Awake()
	{
		_self = GetComponent<UnityEngine.UI.Image>();
		if(_self==null)
		{
			enabled = false;
		}
	}

	void OnEnable()
	{
		if(_self == null)
			return;

		UnityEngine.Color	c = _self.color;
		c.a = _from;
		_self.color = c;
		// SetUpdate(true) runs the tween independently of time scale. OnComplete calls OnEnable
		// again to restart, until OnDisable kills the tween.
		_self.DOFade(_to, Random.Range(_durationRange.x,_durationRange.y))
			 .SetEase(_curve)
			 .SetUpdate(true)
			 .OnComplete(()=>OnEnable());
		// This sets the global DOTween time scale for all tweens.
		DOTween.timeScale = 1f;
	}

	void OnDisable()
	{
		if(_self == null)
			return;

		_self.DOKill();
	}
}
}
