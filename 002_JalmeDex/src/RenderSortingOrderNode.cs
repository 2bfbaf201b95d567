/*
 * Gives a renderer a sorting order equal to its root's order plus _offRenderOrder, so it stacks
 * relative to a RenderSortingOrderBase above it. The root comes from the nearest ancestor when
 * _autoRoot is set, or from SetRootNode, and the node registers itself with that root through
 * AddCacheNode. Init runs once and, in play mode, only when _startInitialize is set; RefreshOrder
 * writes the order to the first of Renderer, Canvas or MeshRenderer found on this object.
 */
using UnityEngine;

public class RenderSortingOrderNode : RenderSortingOrderBase
{
    [Header("偏移量"), SerializeField] private int _offRenderOrder = 0;
    [SerializeField] private RenderSortingOrderBase _root = null;

    private Canvas _canvas = null;
    private MeshRenderer _meshRenderer = null;
    private Renderer _renderOrder = null;

    [Header("自动寻找父节点，不勾选则需要设置root"), SerializeField]
    public bool _autoRoot = true;

    /// <summary>
    /// 是否要刷新RenderOrder（动态逻辑需要始终显示在头顶上层）
    /// </summary>
    [HideInInspector] public bool isRefreshOrder = false;
    public int rCurSortingOrder
    {
        get
        {
            // Reading the order may look up the root, which also refreshes this node; with no root
            // the value is just the offset.
            if (_root == null)
            {
                FindRoot();
            }
            if (_root != null)
            {
                return _root.rCurSortingOrder + _offRenderOrder;
            }
            return _offRenderOrder;
        }
    }

    public int rwOffRenderOrder
    {
        get
        {
            return _offRenderOrder;
        }
        set
        {
            // The offset is kept even without a root and is applied once a root is found and
            // refreshes.
            _offRenderOrder = value;
            if (_root == null)
            {
                FindRoot();
            }
            if (_root != null)
            {
                RefreshOrder();
            }
        }
    }

    public RenderSortingOrderBase rRoot
    {
        get => _root;
    }

    protected void OnEnable()
    {
        // isRefreshOrder is a one-shot request consumed by the next enable.
        if (isRefreshOrder) 
        {
            isRefreshOrder = false;
            RefreshOrder();
        }
    }

    protected override void EditorAwake()
    {
        Init();
    }

    protected override void Init()
    {
        if (!_startInitialize && Application.isPlaying)
        {
            return;
        }

        if (_init)
        {
            return;
        }
        // _init is set before FindRoot because FindRoot calls RefreshOrder, which calls Init
        // again; the flag makes that nested call return at once.
        _init = true;

        if (_root == null)
        {
            FindRoot();
        }

        if (_useCacheNode) 
        {
            SaveCacheNodeList();
        }
        InitRendererComponent();

        if (_root != null)
        {
            RefreshOrder();
        }
    }

    private bool _isInitRendererComponent = false;

    private void InitRendererComponent()
    {
        // In play mode the component lookup happens once; in the editor it repeats on each call so
        // added or removed components are noticed.
        if (Application.isPlaying)
        {
            if (_isInitRendererComponent)
            {
                return;
            }
            _isInitRendererComponent = true;
        }
        _renderOrder = GetComponent<Renderer>();
        if (_renderOrder != null)
        {
            return;
        }

        _canvas = GetComponent<Canvas>();
        if (_canvas != null)
        {
            return;
        }

        _meshRenderer = GetComponent<MeshRenderer>();
        if (_meshRenderer != null)
        {
            return;
        }
    }

    protected override void RefreshOrder()
    {
        Init();
        if (_root == null)
        {
            return;
        }
        InitRendererComponent();
        // Example: a root at 100 and an offset of 5 give 105.
        _curSortingOrder = _root.rCurSortingOrder + _offRenderOrder;
        if (_renderOrder != null)
        {
            _renderOrder.sortingOrder = _curSortingOrder;
        }
        else if (_canvas != null)
        {
            // overrideSorting is turned on so the canvas uses its own sortingOrder instead of
            // inheriting the parent canvas's.
            _canvas.overrideSorting = true;
            _canvas.sortingOrder = _curSortingOrder;
        }
        else if (_meshRenderer != null)
        {
            _meshRenderer.sortingOrder = _curSortingOrder;
        }
        RefreshNodeRenderSoringOrder();
    }

    /// <summary>
    /// 寻找父节点
    /// </summary>
    private void FindRoot()
    {
        if (!_autoRoot)
        {
            return;
        }
        if (_root != null)
        {
            return;
        }
        // The search starts at the parent so this node's own component is not taken as its root.
        _root = transform.parent.GetComponentInParent<RenderSortingOrderBase>();
        if (_root == null)
        {
            return;
        }
        _root.AddCacheNode(this);
        RefreshOrder();
    }

    /// <summary>
    /// 设置根节点，会自动刷新sorting
    /// </summary>
    /// <param name="root"></param>
    public void SetRootNode(RenderSortingOrderBase root ,bool isAutoSetRoot=false)
    {
        // Reassigning the same root does nothing; otherwise the node moves from the old root's
        // cache to the new one, and _autoRoot defaults to false.
        if (root == _root)
        {
            return;
        }
        if (_root != null) 
        {
            _root.RemoveCacheNode(this);
        }
        _root = root;
        _root.AddCacheNode(this);
        _autoRoot = isAutoSetRoot;
        RefreshOrder();
    }
    /// <summary>
    /// 编辑器下修改Node
    /// </summary>
    private void EditorChangedRootNode()
    {
        if (_root == null)
        {
            return;
        }
        _root.AddCacheNode(this);
        RefreshOrder();
    }
}
