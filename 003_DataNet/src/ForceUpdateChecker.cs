/*
 * Asks the account server whether this build may continue hot-updating. Check builds a form with
 * the app version, a platform-specific CRC code and the platform name, XOR-scrambles the bytes
 * with Bs1Encode, and sends them as a PUT with a 10-second timeout. The reply is unscrambled the
 * same way, parsed as JSON into ForceUpdateResponse, and its Base64 message decoded. Every exit
 * path, including no network, timeout, request error and parse failure, reports exactly one
 * ForceUpdateResult through the callback.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

// 强更检查响应
// code=0 通过  code=11 需强更  code=12 验证失败  其它=服务端错误
[Serializable]
public class ForceUpdateResponse
{
    /// <summary>
    /// Result code from the server; the switch at the end of Check maps it to a ForceUpdateResult.
    /// </summary>
    public int code;
    public string msg;
}

// 一次强更检查的结果枚举
public enum ForceUpdateResult
{
    Pass,           // 检查通过，继续热更流程
    ForceUpdate,    // 需强更，跳转商店
    VerifyFailed,   // 版本号或CRC验证不通过，跳转商店
    NetworkError,   // 网络不通（超时/连接失败/数据异常）
}

public static class ForceUpdateChecker
{
    // crcCode 缓存，避免每次热更重复计算
    static string _crcCode;

    // 请求头常量
    const string P_MODE    = "x-p-mode";
    /// <summary>
    /// Header value telling the server the body is BS1-scrambled; the response is expected to be
    /// scrambled the same way.
    /// </summary>
    const string BS1       = "bs1";
    /// <summary>
    /// Seconds, measured against real time, before the request is aborted.
    /// </summary>
    const float  TIMEOUT   = 10f;

    // 计算/获取设备 CRC 码（首次调用会计算，之后直接取缓存）
    // Android：使用 CheckFileUtil.Readil2cpp 计算
    // 其它平台：使用 IosCrc.v()
    static string GetCrcCode()
    {
        // The platform call runs at most once per session while it returns a value; the result is
        // then reused for every check.
        if (_crcCode == null)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                _crcCode = FENNERA.CheckFileUtil.Readil2cpp();
            }
            else
            {
                _crcCode = FENNERA.IosCrc.v();
            }
        }
        // 取不到时返回空字符串，避免服务端收到 null 导致解析异常
        if (_crcCode == null)
        {
            // A null result is cached as empty, so the platform call is not repeated either.
            _crcCode = "";
        }
        return _crcCode;
    }

    // BS1 编码/解码（异或），在 byte[] 级别操作
    static byte[] Bs1Encode(byte[] bytes, int offSet)
    {
        // The key for each byte depends only on its index and the total length, so applying this
        // to the scrambled bytes restores the original.
        int len = bytes.Length;
        byte[] res = new byte[len];
        int mod = len / 2 + offSet;
        for (int i = 0; i < len; i++)
        {
            // Example with 4 bytes and offset 0: mod is 2, so the keys are 2, 3, 4, 5 and a first
            // byte 0x41 becomes 0x43; the % 256 wraps keys past 255 back to 0.
            byte value = (byte)((i + mod) % 256);
            res[i] = (byte)(bytes[i] ^ value);
        }
        return res;
    }

    // ============ 强更检查协程 ============
    // 入参：serverBaseUrl   —— 服务端基础 URL（不含路径）
    //       onResult        —— (ForceUpdateResult 结果, string 信息) 信息可能为 null
    public static IEnumerator Check(string serverBaseUrl, System.Action<ForceUpdateResult, string> onResult)
    {
        string url = serverBaseUrl.TrimEnd('/') + "/version/checkForceUpdate";

        Debug.Log("[ForceUpdateChecker] " + url);

        // Fails fast with no request when the device reports no connection.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            onResult?.Invoke(ForceUpdateResult.NetworkError, "未连接到网络");
            yield break;
        }

        // —— 构造表单并二进制编码 ——
        WWWForm form = new WWWForm();
        form.AddField("version", Application.version);
        form.AddField("crcCode", GetCrcCode());
        // 我的新加字段, 以便服务端判断该系统的crc存储方式
        form.AddField("rtPlatform", Application.platform.ToString());
        // form.data is the URL-encoded body, matching the Content-type header set below.
        byte[] rawBody = form.data;
        byte[] bs1Body = Bs1Encode(rawBody, 0);

        // —— 发起 PUT 请求 ——
        UnityWebRequest www = UnityWebRequest.Put(url, bs1Body);
        www.SetRequestHeader(P_MODE, BS1);
        www.SetRequestHeader("Content-type", "application/x-www-form-urlencoded;charset=utf-8");
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SendWebRequest();

        // —— 超时控制 ——
        float beginTime = Time.realtimeSinceStartup;
        bool  isTimeOut = false;
        while (!www.isDone)
        {
            // realtimeSinceStartup is not affected by timeScale, so the timeout still fires if the
            // game is paused.
            if (beginTime + TIMEOUT <= Time.realtimeSinceStartup)
            {
                isTimeOut = true;
                break;
            }
            yield return null;
        }
        if (isTimeOut)
        {
            // Abort stops the pending request before Dispose releases it.
            www.Abort();
            www.Dispose();
            onResult?.Invoke(ForceUpdateResult.NetworkError, "Connect time out.");
            yield break;
        }

        // —— 网络错误 ——
        if (www.error != null)
        {
            string err = www.error;
            www.Abort();
            www.Dispose();
            onResult?.Invoke(ForceUpdateResult.NetworkError, err);
            yield break;
        }

        // —— 解码 ——
        ForceUpdateResponse res;
        try
        {
            byte[] rawResp = www.downloadHandler.data;
            // The same XOR routine unscrambles the reply because the key is derived only from
            // length and index.
            byte[] b64Decoded = Bs1Encode(rawResp, 0);
            string jsonStr = Encoding.UTF8.GetString(b64Decoded);
            res = JsonUtility.FromJson<ForceUpdateResponse>(jsonStr);
            // msg 是 Base64(UTF8(原始文本))，需再做一次 Base64 解码和 UTF8 解码才能得到原始文本
            if (!string.IsNullOrEmpty(res.msg))
            {
                // An invalid Base64 msg throws FormatException here, which the catch below reports
                // as NetworkError.
                byte[] msgBytes = Convert.FromBase64String(res.msg);
                res.msg = Encoding.UTF8.GetString(msgBytes);
            }
        }
        catch (Exception ex)
        {
            www.Abort();
            www.Dispose();
            onResult?.Invoke(ForceUpdateResult.NetworkError, "数据解析出错: " + ex.Message);
            yield break;
        }

        // The request is released before the callback runs so nothing is left open while the
        // caller reacts.
        www.Abort();
        www.Dispose();

        // —— 根据 code 分支处理 ——
        switch (res.code)
        {
            // Only 0 lets the flow continue; 11 and 12 pass the server message on, and any other
            // code is reported as a network error so the caller retries.
            case 0:
                // 通过，热更继续
                onResult?.Invoke(ForceUpdateResult.Pass, null);
                break;
            case 11:
                // 需要强更，跳转到商店
                onResult?.Invoke(ForceUpdateResult.ForceUpdate, res.msg);
                break;
            case 12:
                // 版本或 CRC 验证失败，跳转商店
                onResult?.Invoke(ForceUpdateResult.VerifyFailed, res.msg);
                break;
            default:
                // 其它未知码，统一为 NetworkError
                onResult?.Invoke(ForceUpdateResult.NetworkError, "Unknown code: " + res.code);
                break;
        }
    }
}
