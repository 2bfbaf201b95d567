/*
 * Fallback platform implementation. StartYiDun only logs and the SDK and analytics calls do
 * nothing. Skip2Update opens the configured update URL and then quits without invoking OnEnd.
 */
using System.Collections;
using FENNERA;
using UnityEngine;

public class VersionFun_Default : MonoBehaviour, IVersionFun
{
	public void StartYiDun(versionType type)
	{
		Debug.Log("启动易盾");
	}

    public void InitSDK()
    {
    }

    public void SendAdjustEvent(adjustKey key)
    {
    }

    public void SendAdjustIAPEvent(string transactionId, string currency, float price)
    {
    }

    public void SendFireBaseEvent(FireBaseKey key, FireBaseEventData[] data)
    {
    }

    public void Skip2Update(System.Action OnEnd)
    {
        Application.OpenURL(VersionConfigs.Instance.GetURL());
        Application.Quit();
    }

    public IEnumerator coGetServerZone()
    {
        // Ends at once, so a caller waiting on it continues immediately.
        yield break;
    }
}
