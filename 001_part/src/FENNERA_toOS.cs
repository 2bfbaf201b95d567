/*
 * Creates on first access one hidden game object that survives scene loads and hosts this
 * component. On Awake it turns screen cut-off on when the Android API level is below 28 and the
 * screen is wider than 2:1. A coroutine then polls device orientation every frame and raises
 * onScreenCutOff when the landscape side changes. The other public members return fixed values or
 * do nothing.
 */
using UnityEngine;

public class FENNERA_toOS : MonoBehaviour
{
	private const string UNITY_OBJECT_NAME = "FENNERA_toOS";

	private static FENNERA_toOS _instance;

	public System.Action<float> onScreenCutOff;

	private bool _needCutOffScreen;

	public static FENNERA_toOS Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject gameObject = new GameObject(UNITY_OBJECT_NAME);
				gameObject.hideFlags = HideFlags.HideAndDontSave;
				Object.DontDestroyOnLoad(gameObject);
				// AddComponent runs Awake, so the cut-off check happens here on first access.
				_instance = gameObject.AddComponent<FENNERA_toOS>();
			}
			return _instance;
		}
	}

	public void init()
	{
	}

	private DeviceOrientation lastOrientation = DeviceOrientation.LandscapeLeft;

	public DeviceOrientation LastOrientation => lastOrientation;

	private void initCutOff()
	{
		Debug.Log($"屏幕大小：w={Screen.width},h={Screen.height}");
		// Multiplying by 1f makes this float division, so 2340x1080 gives about 2.17 and
		// qualifies.
		if (getAPILevel() < 28 && Screen.width * 1f / Screen.height > 2f)
		{
			_needCutOffScreen = true;
		}
		if (_needCutOffScreen)
		{
			StartCoroutine(checkOrientationChange());
		}
	}

	public bool ifNeedCutOffScreen()
	{
		return _needCutOffScreen;
	}

	private System.Collections.IEnumerator checkOrientationChange()
	{
		Debug.Log($"启动检测屏幕旋转：{Input.deviceOrientation}");
		while (_needCutOffScreen)
		{
			yield return null;
			DeviceOrientation deviceOrientation = Input.deviceOrientation;
			// Portrait and face up/down readings are ignored, so starting from LandscapeLeft the
			// first event fires only on LandscapeRight.
			if ((deviceOrientation == DeviceOrientation.LandscapeLeft || deviceOrientation == DeviceOrientation.LandscapeRight) && lastOrientation != Input.deviceOrientation)
			{
				lastOrientation = Input.deviceOrientation;
				OnOrientationChanged(0.04f);
			}
		}
	}

	private void OnOrientationChanged(float rate)
	{
		Debug.Log($"旋转：{rate} => {Input.deviceOrientation}");
		if (_needCutOffScreen)
		{
			try
			{
				if (rate < 0.05f)
				{
					onScreenCutOff?.Invoke(rate);
				}
			}
			catch
			{
			}
		}
	}

	private void Awake()
	{
		initCutOff();
	}

	public int getAPILevel()
	{
		try
		{
			using (AndroidJavaClass obj = new AndroidJavaClass("android.os.Build$VERSION"))
			{
				return obj.GetStatic<int>("SDK_INT");
			}
		}
		catch
		{
			Debug.Log("获取android的APILevel失败了！");
			// A failure, as off Android, yields 31, which is at least 28, so cut-off stays off.
			return 31;
		}
	}

	public void LogToXcode(string str)
	{
	}

	public bool HasInstallWeChat()
	{
		return false;
	}

	public bool JoinQQGroup(string key, string uid)
	{
		return false;
	}

	public void CopyTextToClipboard(string text)
	{
	}
}
