/*
 * Instantiates a message-box prefab and fills its title, message and OK-button text, either
 * through PatchLocale key lookup (Show) or as raw strings (ShowRaw). Both factories share the same
 * path: instantiate the prefab, fetch this component, store the two callbacks, write the texts,
 * then wire the buttons. A click on OK or Close runs the stored callback first and then destroys
 * the whole box, so each instance is used for one answer only. The close button is hidden when no
 * close callback is given.
 */
using UnityEngine;
using UnityEngine.UI;


// 强更消息框（位于热更 DLL 中）
// 用于显示强更提示、错误提示等，可由 ForceUpdateFlow 或 HotUpdateManager 通过预设 GameObject 实例化并配置。
public class BeforePatchMessageBox : MonoBehaviour
{
    [Header("UI 组件引用（在预设中绑定）")]
    [SerializeField] private Text m_titleText;
    [SerializeField] private Text m_messageText;
    [SerializeField] private Text m_okButtonText;
    [SerializeField] private Button m_okButton;
    [SerializeField] private Button m_closeButton;

    private System.Action m_onOk;
    private System.Action m_onClose;

    // 静态创建工厂：从预设实例化并完成本地化设置
    // titleKey/messageKey 通过 PatchLocale.Get() 查表，okTextKey 可为空
    public static BeforePatchMessageBox Show(GameObject prefab,
        string titleKey, string messageKey, string okTextKey,
        System.Action onOk, System.Action onClose)
    {
        // Instantiated with no parent, so the prefab must carry its own Canvas or be reparented by
        // the caller to be visible.
        GameObject instance = Instantiate(prefab);
        instance.name = "BeforePatchMessageBox";

        BeforePatchMessageBox box = instance.GetComponent<BeforePatchMessageBox>();
        // A prefab without this component is destroyed at once and null is returned, so callers
        // must handle a null box.
        if (box == null)
        {
            Debug.LogError("[BeforePatchMessageBox] 预设上未挂载 BeforePatchMessageBox 组件");
            Destroy(instance);
            return null;
        }

        box.Setup(titleKey, messageKey, okTextKey, onOk, onClose);
        return box;
    }

    // 静态创建工厂（原始文本模式）：直接设置文本，不走本地化 key 映射
    // 用于设置面板等需要动态文本的场景（如强更提示）
    public static BeforePatchMessageBox ShowRaw(GameObject prefab,
        string title, string message, string okText,
        System.Action onOk, System.Action onClose = null)
    {
        GameObject instance = Instantiate(prefab);
        instance.name = "BeforePatchMessageBox";

        BeforePatchMessageBox box = instance.GetComponent<BeforePatchMessageBox>();
        if (box == null)
        {
            Debug.LogError("[BeforePatchMessageBox] 预设上未挂载 BeforePatchMessageBox 组件");
            Destroy(instance);
            return null;
        }

        box.SetupRaw(title, message, okText, onOk, onClose);
        return box;
    }

    // 关闭消息框
    public void Close()
    {
        Destroy(gameObject);
    }

    // ---- 核心逻辑 ----

    private void Setup(string titleKey, string messageKey, string okTextKey,
        System.Action onOk, System.Action onClose)
    {
        m_onOk = onOk;
        m_onClose = onClose;

        // 设置文本
        SetLocalizedText(m_titleText, titleKey);
        SetLocalizedText(m_messageText, messageKey);
        SetLocalizedText(m_okButtonText, okTextKey);

        // 绑定按钮事件
        if (m_okButton != null)
        {
            // Listeners are added, not replaced; Setup runs once per fresh instance, so each
            // button ends up with exactly one handler.
            m_okButton.onClick.AddListener(OnOkClicked);
        }

        if (m_closeButton != null)
        {
            // With no close callback the close button is hidden instead of wired, leaving OK as
            // the only way to dismiss the box.
            if (onClose == null)
            {
                m_closeButton.gameObject.SetActive(false);
            }
            else
            {
                m_closeButton.onClick.AddListener(OnCloseClicked);
            }
        }
    }

    private void SetupRaw(string title, string message, string okText,
        System.Action onOk, System.Action onClose)
    {
        m_onOk = onOk;
        m_onClose = onClose;

        // 直接设置原始文本（不走本地化 key 映射）
        SetRawText(m_titleText, title);
        SetRawText(m_messageText, message);
        SetRawText(m_okButtonText, okText);

        // 绑定按钮事件
        if (m_okButton != null)
        {
            m_okButton.onClick.AddListener(OnOkClicked);
        }

        if (m_closeButton != null)
        {
            if (onClose == null)
            {
                m_closeButton.gameObject.SetActive(false);
            }
            else
            {
                m_closeButton.onClick.AddListener(OnCloseClicked);
            }
        }
    }

    // 直接将文本写入 Text 并应用当前字体
    private static void SetRawText(Text textComponent, string text)
    {
        if (textComponent == null)
        {
            return;
        }
        // A null string is shown as empty text rather than leaving the prefab's placeholder text
        // in place.
        textComponent.text = text ?? "";

        // The font is swapped only when PatchLocale has loaded one; otherwise the prefab's own
        // font stays.
        if (PatchLocale.LoadedFont != null)
        {
            textComponent.font = PatchLocale.LoadedFont;
        }
    }

    // 通过 PatchLocale.Get() 查表并应用当前字体
    private static void SetLocalizedText(Text textComponent, string localeKey)
    {
        if (textComponent == null)
        {
            return;
        }
        // The key is resolved at setup time, so a later language change does not update an open
        // box.
        textComponent.text = PatchLocale.Get(localeKey);

        if (PatchLocale.LoadedFont != null)
        {
            textComponent.font = PatchLocale.LoadedFont;
        }
    }

    private void OnOkClicked()
    {
        // The callback runs before Close, so it can still read or act on the box; Unity destroys
        // the object only at the end of the frame.
        m_onOk?.Invoke();
        Close();
    }

    private void OnCloseClicked()
    {
        m_onClose?.Invoke();
        Close();
    }
}
