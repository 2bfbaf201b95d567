/*
 * Keeps a buff label attached to a world object. The child Text is registered with ui_buff_pool,
 * moved under the shared 3D-world text rect and scaled down, and each UpdateState places it at the
 * chase target or at this transform.
 */
using CommonCode;
using Rewired;
using Shimmer;
using JalmeDex;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class Ui_role_buff : MonoBehaviour
{
	UnityEngine.UI.Text _val;
	public UnityEngine.UI.Text rVal
	{
		get { return _val; }
	}
	public Transform rwChaseTarget
	{
		get;
		set;
	}
	private void Awake()
	{
		_val = GetComponentInChildren<UnityEngine.UI.Text>();
	}
	void Start()
	{
		SingletonUnity<ui_buff_pool>.Instance.addBuff(this);
		// After reparenting, the Text is outside this object's hierarchy, which is why OnDestroy
		// destroys its GameObject separately.
		_val.transform.SetParent(Ui_3dWorld.Inst.rRect_texts);
		_val.transform.localScale = Vector3.one * 0.0125f;
	}
	public void UpdateState()
	{
		if (_val != null && _val.isActiveAndEnabled)
		{
			// Skipped while the label is inactive; a null chase target falls back to this object's
			// own position.
			_val.transform.position = (rwChaseTarget == null) ? transform.position : rwChaseTarget.position;
		}
	}
	private void OnDestroy()
	{
		UnityEngine.Object.Destroy(_val.gameObject);
	}
	private void OnEnable()
	{
		_val.to(true);
	}
	private void OnDisable()
	{
		_val.to(false);
	}
}
