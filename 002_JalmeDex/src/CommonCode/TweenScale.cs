using UnityEngine;

namespace CommonCode
{
/// <summary>
/// Tweens local scale from _from to _to along the base tween curve. In relative mode the values are
/// added to the scale captured in Start.
/// </summary>
public class TweenScale : Tween
{
	[SerializeField]
	bool _isRelative = true;
	[SerializeField]
	Vector3 _from = new Vector3(1f,1f,1f);
	[SerializeField]
	Vector3 _to	= new Vector3(1f,1f,1f);
	[SerializeField , Tooltip("是否要在重播时重置默认尺寸")]
	bool	_resetScaleOnReplay;

	Vector3 _dis;

	Transform	_trans;
	Vector3		_oriScale;

	protected override void onAwake()
	{
		_trans = transform;
	}

	void Start()
	{
		_dis = _to - _from;
		_oriScale = _trans.localScale;
		onUpdate();
	}

	protected override void onUpdate()
	{
		if(_isRelative)
		{
			// Relative values are added, not multiplied: an original scale of 1 with from 0 and to
			// 0.5 ends at 1.5.
			Vector3 r = _oriScale + _from + _dis * curvePercent;
			_trans.localScale = r;
		}
		else
		{
			Vector3 r = _from + _dis * curvePercent;
			_trans.localScale = r;
		}
	}

	/// <summary>
	/// base.replay may apply the start value first. The reset to the original scale comes
	/// afterwards, so it is what remains until the next Update.
	/// </summary>
	public override void replay()
	{
		base.replay();
		if(_resetScaleOnReplay)
		{
			_trans.localScale = _oriScale;
		}
	}
}	
}
