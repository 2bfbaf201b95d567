/*
 * Tweens a SpriteRenderer's colour, alpha included, from _from to _to along the base tween curve,
 * and disables itself when there is no renderer.
 */
using UnityEngine;

namespace CommonCode
{
public class TweenColor_uSpr : Tween
{
	[SerializeField]
	Color _from = new Color(1f,1f,1f,1f);
	[SerializeField]
	Color _to	= new Color(1f,1f,1f,1f);

	Color	_dis;
	SpriteRenderer		_self;

	protected override void onAwake()
	{
		_self = GetComponent<SpriteRenderer>();
		if(_self == null)
		{
			enabled = false;
		}
	}

	void Start()
	{
		_dis = _to - _from;
		onUpdate();
	}

	protected override void onUpdate()
	{
		// Returns early because the renderer may be missing or destroyed.
		if(_self == null)
			return;
		
		Color r = _from + _dis * curvePercent;
		_self.color = r;
	}
}	
}
