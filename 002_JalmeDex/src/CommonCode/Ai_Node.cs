/*
 * Abstract search node that exposes a grid coordinate and an int through getRtC, lists adjacent
 * nodes in _adj, and carries inspector-hidden _p, _hC and _tC fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CommonCode
{
/// <summary>
/// AI搜寻节点
/// </summary>
[Serializable]
public abstract class Ai_Node
{
	/// <summary>
	/// 获取所属地图网格坐标
	/// </summary>
	/// <returns></returns>
	public abstract Vector2I getGlbPos();
	public abstract int getRtC();
	public List<Ai_Node> _adj = new List<Ai_Node>(8);
	[HideInInspector]
	public Ai_Node _p = null;
	[HideInInspector]
	public int _hC = 0;
	[HideInInspector]
	public int _tC = 0;
}
}
