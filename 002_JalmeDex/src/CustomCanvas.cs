/*
 * Gives a UI object its own Canvas whose sorting order stays relative to a root object's order.
 * Init adds an override-sorting Canvas, plus a GraphicRaycaster if enabled, once. It then finds
 * the root's CustomCanvas, or falls back to the root's plain Canvas, and initialises a root
 * CustomCanvas first so chains of these components resolve from the top down. The stored offset
 * orderInLaer is the state both setters share: SetCustomOrder keeps the offset and derives the
 * absolute order, while SetOrder keeps the absolute order and derives the offset. GetOrder and
 * both setters call Init lazily, so they work before Awake has run.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

public class CustomCanvas : MonoBehaviour
{
    public GameObject root;
    /// <summary>
    /// Offset from the root's sorting order; the serialized inspector value becomes the starting
    /// offset that Init applies.
    /// </summary>
    [SerializeField] int orderInLaer;
    [SerializeField]private bool isGraphicRaycaster = true;
    Canvas canvas;
    /// <summary>
    /// Set only after the root lookup succeeds; while it is false, every public method retries
    /// Init.
    /// </summary>
    bool isInitRoot = false;
    private CustomCanvas rootCustomCanvas;
    private Canvas rootCanvas;
    void Awake()
    {
        Init();
    }
    /// <summary>
    /// 自定义层序列
    /// </summary>
    /// <returns></returns>
    public int GetCustomOrder()
    {
        return orderInLaer;
    }
    /// <summary>
    /// 当前层序
    /// </summary>
    /// <returns></returns>
    public int GetOrder()
    {
        if (!isInitRoot)
        {
            Init();
        }
        return canvas.sortingOrder;
    }
    /// <summary>
    /// 设置自定义层序
    /// </summary>
    /// <param name="order"></param>
    public void SetCustomOrder(int order)
    {
        if (!isInitRoot)
        {
            Init();
        }

        // Example: root order 10 and order 3 give sortingOrder 13. A root CustomCanvas is read
        // through GetOrder, so its own offset is already included in rootOrder.
        int rootOrder = rootCustomCanvas != null ? rootCustomCanvas.GetOrder() : rootCanvas.sortingOrder;
        orderInLaer = order;
        if (canvas != null)
        {
            canvas.sortingOrder = rootOrder + orderInLaer;
        }
    }
    /// <summary>
    /// 设置固定层序，主要用于一级界面等
    /// </summary>
    /// <param name="order"></param>
    public void SetOrder(int order)
    {
        if (!isInitRoot)
        {
            Init();
        }
        int rootOrder = rootCustomCanvas != null ? rootCustomCanvas.GetOrder() : rootCanvas.sortingOrder;
        // Example: root order 10 and order 25 store offset 15, so a later Init or SetCustomOrder
        // reproduces 25 as long as the root stays at 10.
        orderInLaer = order - rootOrder;
        if (canvas != null)
        {
            canvas.sortingOrder = order;
        }
    }
    /// <summary>
    /// 初始化
    /// 首次挂载脚本，会调用Awake(),如果想提前初始化，可以单独调用Init();
    /// </summary>
    public void Init()
    {
        // Without a root nothing is set up, no Canvas is added and isInitRoot stays false.
        if(root == null)
        {
            return;
        }

        if (!isInitRoot)
        {
            if (canvas == null)
            {
                canvas = gameObject.AddComponent<Canvas>();
                if (canvas != null)
                {
                    // overrideSorting makes this nested Canvas use its own sortingOrder instead of
                    // inheriting the parent's.
                    canvas.overrideSorting = true;
                }

                if(isGraphicRaycaster)
                {
                    gameObject.AddComponent<GraphicRaycaster>();
                }
            }
            rootCustomCanvas = root.GetComponent<CustomCanvas>();
            if (rootCustomCanvas == null)
            {
                rootCanvas = root.GetComponent<Canvas>();
                if (rootCanvas == null)
                {
                    Debug.LogError("CustomCanvas：未找到对应组件，初始化失败（" + gameObject.name + "）");
                    // Returns before isInitRoot is set, so the next public call retries the
                    // lookup; the Canvas added above is kept and not added a second time.
                    return;
                }
            }
            else if (!rootCustomCanvas.isInitRoot)
            {
                // The root is initialised first so that its GetOrder already returns its final
                // order when this component computes its own.
                rootCustomCanvas.Init();
            }
            isInitRoot = true;
        }

        if (isInitRoot)
        {
            // Reapplies the stored offset on every Init call, including repeated ones, so the
            // order follows the root's current value.
            SetCustomOrder(orderInLaer);
        }
    }
}
