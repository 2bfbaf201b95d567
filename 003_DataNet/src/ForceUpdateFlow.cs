/*
 * Runs the force-update check until it passes or the app quits. Run reads the server URL, then
 * loops: each pass calls ForceUpdateChecker through DoForceUpdateCheck, continues on Pass, shows a
 * store-redirect box on ForceUpdate or VerifyFailed, and on a network error retries once silently
 * before asking the user to retry. Message boxes wait for the Logo through the injected
 * waitForLogo coroutine, and every box blocks the flow until a button is clicked.
 */
using System;
using System.Collections;
using UnityEngine;


// 强更检查流程控制器
// 位于热更 DLL 中，封装了完整的强更检查逻辑：检查 → 提示 → 重试 → 结果处理
// 不依赖 MonoBehaviour，通过回调与主 DLL（HotUpdateManager）交互

public class ForceUpdateFlow
{
    // ---- 来自主 DLL 的依赖 ----
    private readonly GameObject m_messageBoxPrefab;              // 通用消息框预设
    /// <summary>
    /// Supplied by HotUpdateManager; yielding it pauses until the Logo video has finished.
    /// </summary>
    private readonly Func<IEnumerator> m_waitForLogo;            // 等待 Logo 播放完毕的协程

    /// <summary>
    /// Delay before the one silent retry after a network error.
    /// </summary>
    private const float SILENT_RETRY_DELAY = 1f;                 // 静默重试延迟（秒）

    // ---- 构造函数 ----
    public ForceUpdateFlow(GameObject messageBoxPrefab, Func<IEnumerator> waitForLogo)
    {
        m_messageBoxPrefab = messageBoxPrefab;
        m_waitForLogo = waitForLogo;
    }

    // ---- 完整强更检查流程（阻塞直到检查通过或应用退出） ----
    public IEnumerator Run()
    {
        // An empty URL skips the whole check and lets the update continue without one.
        string serverBaseUrl = VersionConfigs.Instance.accountServerUrl;

        // VersionConfigs 未配置时跳过强更检查
        if (string.IsNullOrEmpty(serverBaseUrl))
        {
            UnityEngine.Debug.LogWarning("[ForceUpdateFlow] accountServerUrl 未配置，跳过强更检查");
            yield break;
        }

        // 检查预设是否已配置
        if (m_messageBoxPrefab == null)
        {
            UnityEngine.Debug.LogError("[ForceUpdateFlow] BeforePatchMessageBox 预设没有配置，跳过强更检查");
            yield break;
        }

        // Set through the lambdas below, since a coroutine cannot return a value directly.
        ForceUpdateResult result = ForceUpdateResult.Pass;
        string message = null;

        while (true)
        {
            // Every pass of the loop starts with a fresh check.
            yield return DoForceUpdateCheck(serverBaseUrl, (r, msg) => { result = r; message = msg; });

            switch (result)
            {
                case ForceUpdateResult.Pass:
                    UnityEngine.Debug.Log("[ForceUpdateFlow] 强更检查通过，继续热更流程");
                    yield break;

                case ForceUpdateResult.ForceUpdate:
                case ForceUpdateResult.VerifyFailed:
                    UnityEngine.Debug.Log("[ForceUpdateFlow] " +
                        (result == ForceUpdateResult.ForceUpdate ? "需要强更" : "验证失败"));
                    // Both buttons end in Application.Quit, so the flow never continues past this
                    // box; the yield break only leaves the coroutine.
                    yield return ShowMessageBoxAndWait(
                        "ForceUpdateTitle", "ForceUpdateMessage", "OK",
                        () =>
                        {
                            // Opens the store URL before quitting so the user can install the
                            // required version.
                            Application.OpenURL(VersionConfigs.Instance.GetURL());
                            Application.Quit();
                        },
                        () => { Application.Quit(); });
                    yield break;

                case ForceUpdateResult.NetworkError:
                    // 第一次静默失败，1 秒后重试
                    UnityEngine.Debug.LogWarning("[ForceUpdateFlow] 强更检查网络错误(第1次): " + message);

                    // The first failure is not shown to the user; one second later the check is
                    // repeated once.
                    yield return new WaitForSeconds(SILENT_RETRY_DELAY);

                    // Whatever this retry returns, control goes back to the top of the loop, which
                    // runs another check.
                    yield return DoForceUpdateCheck(serverBaseUrl, (r, msg) => { result = r; message = msg; });

                    if (result == ForceUpdateResult.NetworkError)
                    {
                        // 第二次仍然失败，弹窗等用户重试
                        UnityEngine.Debug.LogWarning("[ForceUpdateFlow] 强更检查网络错误(第2次): " + message);
                        yield return ShowMessageBoxAndWait(
                            "ErrorTitle", "NetworkErrorMessage", "Retry", null, null);
                        // 用户点 OK → 回到循环顶部重试
                    }
                    // After the Retry box is dismissed the loop starts a new check, so repeated
                    // failures keep prompting the user.
                    break;
            }
        }
    }

    // ---- 执行一次强更检查，结果通过回调返回 ----
    private static IEnumerator DoForceUpdateCheck(string baseUrl,
        Action<ForceUpdateResult, string> onResult)
    {
        // Local copies filled by the checker callback and forwarded once the nested coroutine is
        // done.
        ForceUpdateResult r = ForceUpdateResult.Pass;
        string msg = null;
        bool done = false;

        // Yielding the IEnumerator runs Check as a nested coroutine, so this line waits for it to
        // finish.
        yield return ForceUpdateChecker.Check(baseUrl, (res, m) =>
        {
            r = res;
            msg = m;
            done = true;
        });

        // Waits until the checker has reported before forwarding the result.
        while (!done)
        {
            yield return null;
        }

        onResult(r, msg);
    }

    // ---- 在 Logo 播放完成后显示消息框并等待玩家点击 ----
    private IEnumerator ShowMessageBoxAndWait(string titleKey, string messageKey, string okTextKey,
        Action onOk, Action onClose)
    {
        // 弹窗必须在 Logo 播放完成后才能显示
        yield return m_waitForLogo();

        // Cleared by whichever button is pressed.
        bool waiting = true;

        // Both callbacks are always non-null here, so the box always shows its close button and
        // either button ends the wait.
        BeforePatchMessageBox.Show(m_messageBoxPrefab, titleKey, messageKey, okTextKey,
            () =>
            {
                onOk?.Invoke();
                waiting = false;
            },
            onClose != null ? () => { onClose(); waiting = false; } : () => { waiting = false; });

        // 阻塞等待玩家点击按钮
        while (waiting)
        {
            yield return null;
        }
    }
}
