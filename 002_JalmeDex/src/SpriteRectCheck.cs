using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads the signing certificate of the installed Android package and returns its MD5 as hex,
/// so the server can tell a re-signed build. Returns null where no Java runtime answers.
/// </summary>
public static class SpriteRectCheck
{
    const int GET_SIGNATURES = 64;

    public static string GetValue()
    {
        try
        {
            using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject activity = up.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject pm = activity.Call<AndroidJavaObject>("getPackageManager");
                string packageName = activity.Call<string>("getPackageName");
                AndroidJavaObject info = pm.Call<AndroidJavaObject>("getPackageInfo", packageName, GET_SIGNATURES);
                AndroidJavaObject[] signs = info.Get<AndroidJavaObject[]>("signatures");
                if (signs == null || signs.Length == 0)
                {
                    return null;
                }
                byte[] cert = signs[0].Call<byte[]>("toByteArray");
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(cert);
                    StringBuilder sb = new StringBuilder(hash.Length * 2);
                    foreach (byte b in hash)
                    {
                        sb.Append(b.ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
        }
        catch (Exception)
        {
            return null;
        }
    }
}
