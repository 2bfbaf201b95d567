/*
 * Anchors a sorting hierarchy: keeps a Canvas on this object with overrideSorting on and
 * sortingOrder at _baseRenderOrder, and reports that value as the current order for nodes. Init,
 * once and only when _startInitialize is set, and SetBaseOrder both write the canvas, sync
 * _curSortingOrder, apply the raycaster setting and refresh the cached nodes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
public class RenderSortingOrderRoot : RenderSortingOrderBase
{
    [Header("基准Order")]
    [SerializeField] private int _baseRenderOrder = 0;
    [SerializeField] private bool _isUseGraphicRay = true;

    private Canvas _canvas = null;

    /// <summary>
    ///  当前的
    /// </summary>
    public int rCurSortingOrder
    {
        get => _baseRenderOrder;
    }

    // Nodes read the root through a base-class reference, so the base order is served there too.
    protected override int GetCurSortingOrder()
    {
        return _baseRenderOrder;
    }

    private Canvas rCanvas
    {
        get
        {
            // The canvas is fetched lazily; if none exists one is added, and a GraphicRaycaster is
            // added with it when _isUseGraphicRay is set.
            if (_canvas == null)
            {
                _canvas = gameObject.GetComponent<Canvas>();
                if (_canvas == null)
                {
                    _canvas = gameObject.AddComponent<Canvas>();
                    if (_isUseGraphicRay)
                    {
                        if (gameObject.GetComponent<GraphicRaycaster>() == null)
                        {
                            gameObject.AddComponent<GraphicRaycaster>();
                        }
                    }
                }
            }
            return _canvas;
        }
    }

    public bool rwIsUerGraphicRay
    {
        get
        {
            return _isUseGraphicRay;
        }
        set
        {
            _isUseGraphicRay = value;
            CheckUerGraphicRay();
        }
    }

    /// <summary>
    /// Turning the setting on adds or re-enables the raycaster; turning it off destroys it with
    /// DestroyImmediate, which also works in edit mode.
    /// </summary>
    public void CheckUerGraphicRay()
    {
        GraphicRaycaster graphicRaycaster = gameObject.GetComponent<GraphicRaycaster>();
        if (_isUseGraphicRay)
        {
            if (graphicRaycaster == null)
            {
                graphicRaycaster = gameObject.AddComponent<GraphicRaycaster>();
            }
            else 
            {
                graphicRaycaster.enabled = true;
            }
        }
        else
        {
            if (graphicRaycaster != null)
            {
                DestroyImmediate(graphicRaycaster);
            }
        }
    }

    protected override void Init()
    {
        // Unlike the node's Init, this check does not depend on play mode, so the editor also
        // waits for _startInitialize.
        if (!_startInitialize)
        {
            return;
        }

        if (_init)
        {
            return;
        }
        _init = true;
        rCanvas.overrideSorting = true;
        rCanvas.sortingOrder = _baseRenderOrder;
        _curSortingOrder = _baseRenderOrder;
        CheckUerGraphicRay();
        RefreshNodeRenderSoringOrder();
    }

    private void ChangedBaseOrder()
    {
        SetBaseOrder(_baseRenderOrder);
    }

    public void SetBaseOrder(int baseRenderOrder)
    {
        // Example: SetBaseOrder(200) sets the canvas to 200, and a node with offset 3 then reads
        // 203.
        _baseRenderOrder = baseRenderOrder;
        _curSortingOrder = _baseRenderOrder;
        rCanvas.overrideSorting = true;
        rCanvas.sortingOrder = _baseRenderOrder;
        CheckUerGraphicRay();
        RefreshNodeRenderSoringOrder();
    }
}
