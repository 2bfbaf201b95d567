/*
 * Tweens the full colour of one UI Graphic, or of this object's Graphic and all its children, from
 * _from to _to along the base tween curve.
 */
using UnityEngine;

namespace CommonCode
{
public class TweenColor_uGui : Tween
{
	[SerializeField]
	Color _from = new Color(1f,1f,1f,1f);
	[SerializeField]
	Color _to	= new Color(1f,1f,1f,1f);
	[SerializeField]
	bool  _affectChild = true;
	
	Color	_dis;
	UnityEngine.UI.Graphic		_self;
	UnityEngine.UI.Graphic[]	_compList;

	protected override void onAwake()
	{
		if(_affectChild)
		{
			// This object's own Graphic is included; with none found, the tween disables itself.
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
	/// <summary>
	/// Read-only access to the start colour.
	/// </summary>
	public Color rFrom
	{
		get{return _from;}
	}

	void Start()
	{
		_dis = _to - _from;
		onUpdate();
	}

	protected override void onUpdate()
	{
		Color r = _from + _dis * curvePercent;

		if(_affectChild)
		{
			for(int i=0; i<_compList.Length; i++)
			{
				// Every Graphic gets the same colour, which overwrites its own previous colour,
				// alpha included.
				_compList[i].color = r;
			}
		}
		else
		{
			if(_self == null)
				return;
			
			_self.color = r;
		}
	}
}	
}
