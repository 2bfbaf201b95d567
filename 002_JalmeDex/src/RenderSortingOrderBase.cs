/*
 * Tracks the RenderSortingOrderNode components below a transform so their sorting orders can be
 * refreshed together. SaveCacheNodeList builds the cache from a depth-first search that stops at
 * the first node on each branch, and it keeps earlier non-auto nodes that still point back here.
 * It then makes this the root of every auto node and has those nodes build their own caches, so
 * the hierarchy is registered level by level. RefreshNodeRenderSoringOrder walks that cache, or a
 * fresh search when caching is off, refreshing active nodes and flagging inactive ones. Subclasses
 * supply Init, EditorAwake, RefreshOrder and the current order.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 渲染层级排序管理脚本（可挂载父节点或特定节点）
/// </summary>
[ExecuteInEditMode]
public class RenderSortingOrderBase : MonoBehaviour
{
    [Header("当前SortingOrder")]
    [SerializeField]
    protected int _curSortingOrder;
    [SerializeField]
    protected List<RenderSortingOrderNode> _cacheNodeList;
    [Header("是否运行时初始化,运行时创建的对象需勾选")]
    [SerializeField]
    protected bool _startInitialize;
    protected bool _init;

    public int rCurSortingOrder { get { return GetCurSortingOrder(); } }
    protected virtual int GetCurSortingOrder()
    {
        return _curSortingOrder;
    }
    //是否缓存节点
    [SerializeField] protected bool _useCacheNode = true;
    /// <summary>
    /// Turning caching off drops the list to null, which also makes AddCacheNode and
    /// RemoveCacheNode do nothing; turning it on rebuilds the list by search.
    /// </summary>
    public bool rwUseCacheNode
    {
        set
        {
            this._useCacheNode = value;
            this.RefreshCacheNodeList();
        }
        get { return this._useCacheNode; }
    }

    protected void RefreshCacheNodeList()
    {
        if (this._useCacheNode == false)
        {
            this._cacheNodeList = null;
            return;
        }
        this.SaveCacheNodeList();
    }
    protected virtual void Awake()
    {
        Init();
        if (!Application.isPlaying)
        {
            EditorAwake();
        }
    }
    protected virtual void Init()
    {

    }
    protected virtual void EditorAwake()
    {

    }
    protected void SaveCacheNodeList()
    {
        var cacheNodeList = new List<RenderSortingOrderNode>();
        // Nodes without _autoRoot are never found by the search, so they are carried over only if
        // they still exist and still name this as their root.
        if (this._cacheNodeList != null)
            foreach (var item in this._cacheNodeList)
                if (item != null && !item._autoRoot && item.rRoot == this)
                    cacheNodeList.Add(item);
        var curCacheNodeList = this.FindAllNode(cacheNodeList);
        // Null here means both the kept list and the search came up empty.
        if (curCacheNodeList == null)
        {
            if (this._cacheNodeList != null)
                this._cacheNodeList.Clear();
            return;
        }
        this._cacheNodeList = curCacheNodeList;
        foreach (var item in this._cacheNodeList)
            if (item != null && item._autoRoot)
            {
                item.SetRootNode(this, true);
                if (item._useCacheNode)
                {
                    item.SaveCacheNodeList();
                }
            }
    }
    /// <summary>
    /// 查找当前节点下的所有子节点及其渲染排序（除此类型外）
    /// </summary>
    protected List<RenderSortingOrderNode> FindAllNode(List<RenderSortingOrderNode> list = null)
    {
        if (list == null)
        {
            list = new List<RenderSortingOrderNode>();
        }

        this.FindNode(this.transform, ref list);
        // An empty result comes back as null rather than an empty list, so callers must check for
        // null.
        if (list.Count == 0) return null;

        return list;
    }

    protected void FindNode(Transform root, ref List<RenderSortingOrderNode> list)
    {
        for (int i = 0; i < root.transform.childCount; i++)
        {
            var child = root.GetChild(i);

            var node = child.GetComponent<RenderSortingOrderNode>();
            // The search descends only through objects without a node, so a node's own children
            // are left to that node; a node without _autoRoot is skipped along with its children.
            if (node == null)
            {
                this.FindNode(child, ref list);
            }
            else
            {
                if (node._autoRoot)
                {
                    list.Add(node);
                }
            }
        }
    }
    /// <summary>
    /// 添加子节点
    /// </summary>
    public void AddCacheNode(RenderSortingOrderNode node)
    {
        if (this._cacheNodeList == null || this._cacheNodeList.Contains(node) || this._useCacheNode == false) return;
        this._cacheNodeList.Add(node);
    }
    public void RemoveCacheNode(RenderSortingOrderNode node)
    {
        if (this._cacheNodeList == null || this._cacheNodeList.Contains(node) == false || this._useCacheNode == false) return;

        this._cacheNodeList.Remove(node);
    }
    /// <summary>
    /// 刷新子节点层级排序，不刷新本节点
    /// </summary>
    protected void RefreshNodeRenderSoringOrder()
    {
        List<RenderSortingOrderNode> nodes;
        if (this._useCacheNode)
        {
            nodes = this._cacheNodeList;
        }
        else
        {
            nodes = this.FindAllNode();
        }

        if (nodes != null)
            foreach (var item in nodes)
                if (item != null)
                {
                    // Inactive nodes are only flagged with isRefreshOrder, leaving their refresh
                    // for later.
                    if (item.gameObject.activeInHierarchy == true)
                        item.RefreshOrder();
                    else
                        item.isRefreshOrder = true;
                }
    }

    protected virtual void RefreshOrder()
    {
    }
}
