/*
 * Fades the alpha of one UI Graphic, or of this object's Graphic and its children, from _from to
 * _to along the base tween curve, keeping RGB.
 */
using UnityEngine;

namespace CommonCode
{
public class TweenAlpha_Graphic : Tween
{
	[SerializeField]
	float _from = 1f;
	[SerializeField]
	float _to = 1f;
	[SerializeField]
	bool  _affectChild = true;

	float	_dis;
	UnityEngine.UI.Graphic	_self;
	UnityEngine.UI.Graphic[]	_compList;

	protected override void onAwake()
	{
		if(_affectChild)
		{
			// The list includes this object's own Graphic; if none are found, the tween disables
			// itself.
			_compList = GetComponentsInChildren<UnityEngine.UI.Graphic>();
			if( _compList.Length == 0 )
			{
				enabled = false;
				return;
			}
		}
		else
		{
			_self = GetComponent<UnityEngine.UI.Graphic>();
			if(_self == null)
			{
				enabled = false;
			}
		}
	}

	void Start()
	{
		_dis = _to - _from;
		onUpdate();
	}

	protected override void onUpdate()
	{
		// Linear mapping: from 0 to 1 with curvePercent 0.25 gives alpha 0.25.
		float	factor = _from + _dis * curvePercent;

		if(_affectChild)
		{
			for(int i=0; i<_compList.Length; i++)
			{
				UnityEngine.Color	c = _compList[i].color;
				c.a = factor;
				_compList[i].color = c;
			}
		}
		else
		{
			if(_self == null)
				return;

			UnityEngine.Color	c = _self.color;
			c.a = factor;
			_self.color = c;
		}
	}
}
}
