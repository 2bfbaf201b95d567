/*
 * Drives a CanvasGroup's alpha from _from to _to along the base tween curve; RequireComponent
 * ensures the CanvasGroup exists.
 */
using UnityEngine;

namespace CommonCode
{
[RequireComponent(typeof(CanvasGroup))]
public class TweenAlpha_uGui : Tween
{
	[SerializeField]
	float _from = 1f;
	[SerializeField]
	float _to = 1f;

	float	_dis;
	CanvasGroup		_canvas;

	protected override void onAwake()
	{
		_canvas = GetComponent<CanvasGroup>();
	}

	void Start()
	{
		// The start value is applied here, before the first Update.
		_dis = _to - _from;
		onUpdate();
	}

	protected override void onUpdate()
	{
		float r = _from + _dis * curvePercent;
		_canvas.alpha = r;
	}
}	
}
