/*
 * Holds two inspector settings, a sort layer number and a scale flag, and has no behaviour of its
 * own.
 */
using UnityEngine;

public class fx_tool_excursionForUI : MonoBehaviour {
	public int _sortLayer;// 要挂在特效本体。根据报错自动添加多层sortlayer，不必手动加
    public bool _isNotNeedfollowLocalScale;
}
