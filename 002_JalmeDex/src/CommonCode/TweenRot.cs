/*
 * Interpolates local Euler angles from _from to _to along the base tween curve, either added to
 * the starting rotation or as absolute angles.
 */
using UnityEngine;

namespace CommonCode
{
public class TweenRot : Tween
{
	[SerializeField]
	bool _isRelative = true;
	[SerializeField]
	Vector3 _from;
	[SerializeField]
	Vector3 _to;

	Vector3 _dis;

	Transform	_trans;
	Vector3		_oriRot;

	protected override void onAwake()
	{
		_trans = transform;
	}

	void Start()
	{
		_dis = _to - _from;
		_oriRot = _trans.localEulerAngles;
		onUpdate();
	}

	protected override void onUpdate()
	{
		if(_isRelative)
		{
			Vector3 r = _oriRot + _from + _dis * curvePercent;
			// Each Euler component is interpolated linearly, so from 0 to 360 on z makes one full
			// turn.
			_trans.localEulerAngles = r;
		}
		else
		{
			Vector3 r = _from + _dis * curvePercent;
			_trans.localEulerAngles = r;
		}
	}
}	
}
