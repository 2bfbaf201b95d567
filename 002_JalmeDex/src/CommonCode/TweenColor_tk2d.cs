/*
 * Interpolates a tk2dSprite's full colour, alpha included, from _from to _to along the base tween
 * curve.
 */
using UnityEngine;

namespace CommonCode
{
[RequireComponent(typeof(tk2dSprite))]
public class TweenColor_tk2d : Tween
{
	[SerializeField]
	Color _from = new Color(1f,1f,1f,1f);
	[SerializeField]
	Color _to	= new Color(1f,1f,1f,1f);
	
	Color	_dis;
	tk2dSprite	_spr;

	protected override void onAwake()
	{
		_spr = GetComponent<tk2dSprite>();
	}

	void Start()
	{
		_dis = _to - _from;
		onUpdate();
	}

	protected override void onUpdate()
	{
		// The colour is computed per channel: from (1,0,0,1) to (0,0,1,1) at 0.5 gives
		// (0.5,0,0.5,1).
		Color r = _from + _dis * curvePercent;
		_spr.color = r;
	}
}	
}
