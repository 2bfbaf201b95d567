/*
 * Moves the local position from _from to _to along the base tween curve, either as offsets from
 * the start position or as absolute values.
 */
using UnityEngine;

namespace CommonCode
{
public class TweenPos : Tween
{
	[SerializeField]
	bool _isRelative = true;
	[SerializeField]
	public Vector3 _from;
	[SerializeField]
	public Vector3 _to;

	Vector3 _dis;
	Vector3	_oriPos;

	protected override void onAwake()
	{

	}

	void Start()
	{
		_dis = _to - _from;
		// The start position is captured once, in Start; replay does not recapture it.
		_oriPos = transform.localPosition;
		onUpdate();
	}

	protected override void onUpdate()
	{
		if(transform == null)
			return;

		if(_isRelative)
		{
			// Offsets add to the start position: ori (5,0,0), from 0, to (0,10,0) at 0.5 gives
			// (5,5,0).
			Vector3 r = _oriPos + _from + _dis * curvePercent;
			transform.localPosition = r;
		}
		else
		{
			Vector3 r = _from + _dis * curvePercent;
			transform.localPosition = r;
		}
	}
}	
}
