using System;
using System.Collections;
using HUpdate;
using UnityEngine;

/// <summary>
/// 配置热更: downloads the changed config files with HUpdater, then reads them all into memory so
/// SynRead can hand out their text.
/// </summary>
public class SG_HotFix : SingletonUnity<SG_HotFix>
{
    /// <summary>
    /// Runs one hot update and the reload of the local files; onFinish is called either way, a
    /// failed update leaves the files of the last one in use.
    /// </summary>
    public IEnumerator DoBeginUpdate(Action onFinish)
    {
        var track = HUpdater.instance.BeginUpdate();
        while (track.state != HUpdateState.Complete && track.state != HUpdateState.Error)
        {
            yield return null;
        }

        if (track.state == HUpdateState.Error)
        {
            Debug.LogWarning("hot update failed: " + track.error);
        }

        bool isRead = false;
        HUpdateFileReader.AsynReadAllFiles(() => isRead = true);
        while (!isRead)
        {
            yield return null;
        }

        if (onFinish != null) onFinish();
    }

    /// <summary>
    /// Text of a hot-update file, or null when there is none.
    /// </summary>
    public string SynRead(string fileName)
    {
        string text;
        if (HUpdateFileReader.fileMap.TryGetValue(fileName, out text) && text != null)
        {
            return text;
        }

        return HUpdateFileReader.SynReadFile(fileName);
    }
}
