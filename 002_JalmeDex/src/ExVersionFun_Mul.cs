/*
 * Holds one-shot setup steps that branch on the build version, with a flag per step so repeated
 * calls are ignored. InitLogType sets Unity's log filter. StartYiDun sets its flag before its
 * version switch.
 */
using FENNERA;
using UnityEngine;

public class ExVersionFun_Mul
{
	private bool hasStartYiDun = false;

    private bool hasInitLogType = false;

    public void InitLogType(versionType type)
    {
        if (hasInitLogType)
            return;

        if (type == versionType.CN_IOS || type == versionType.CN_TapTap)
        {
            // With the Warning filter, Debug.Log messages are dropped while warnings, errors,
            // asserts and exceptions still appear.
            Debug.unityLogger.filterLogType = LogType.Warning;
        }
        else
        {
            Debug.unityLogger.filterLogType = LogType.Log;
        }
        // Logged after the filter is set, so on CN_IOS and CN_TapTap this message is itself
        // filtered out.
        Debug.Log(string.Format("设置日志类型 = {0}", Debug.unityLogger.filterLogType));
        hasInitLogType = true;
    }

    public void StartYiDun(versionType type)
    {
        if (hasStartYiDun)
            return;
        hasStartYiDun = true;
        switch (type)
        {
            case versionType.GooglePlay:
                break;
            case versionType.IOS:
                break;
            case versionType.CN_TapTap:
                break;
            case versionType.CN_Lorrofen:
                break;
            case versionType.CN_IOS:
                break;
            case versionType.Google_CN:
                break;
            case versionType.Oppo:
                break;
            case versionType.VIVO:
                break;
            case versionType.Huawei:
                break;
            case versionType.Xiaomi:
                break;
            default:
                break;
        }
    }
}
