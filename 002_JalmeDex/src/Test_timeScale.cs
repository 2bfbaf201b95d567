/*
 * Shows Unity's clocks in UI texts every frame so they can be compared under different time
 * scales. Every 60 seconds it also calls checkTimeScale on Ex_CheatCheck. change cycles through
 * four display modes. In modes 1 to 3 a coroutine writes the mode, time scale, real time and both
 * frame deltas into the time-scale text, either after rendering, after each fixed update or once
 * per frame.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using JalmeDex;
using CommonCode;

public class Test_timeScale : MonoBehaviour
{
    [SerializeField]
    Text _sysTime;

    [SerializeField]
    Text _time;

    [SerializeField]
    Text _realTime;

    [SerializeField]
    Text _deltaTime;

    [SerializeField]
    Text _usTime;

    [SerializeField]
    Text _fixUsTime;

    [SerializeField]
    Text _fixDelTime;

    [SerializeField]
    Text _unScaleDel;

    [SerializeField]
    Text _fixUnScaleDel;

    [SerializeField]
    Text _timeScale;

    private int _modCount = 4;
    private int _mod = 0;
    private int _lastMod = 0;
    private float lastTimeScale = 1f;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(check());
    }

    IEnumerator check()
    {
        while (true)
        {
            yield return new WaitForSeconds(60);
            Ex_CheatCheck.Inst.checkTimeScale();
        }
    }
		
    // Update is called once per frame
    void Update()
    {
        // Whole seconds elapsed in UTC since a fixed reference date.
        _sysTime.text = ((int)(DateTime.UtcNow - new DateTime(2019, 10, 08)).TotalSeconds).ToString();
        _time.text = Time.time.ToString();
        _realTime.text = Time.realtimeSinceStartup.ToString();
        _usTime.text = Time.unscaledTime.ToString();
        _fixUsTime.text = Time.fixedUnscaledTime.ToString();

        _deltaTime.text = Time.deltaTime.ToString();
        _fixDelTime.text = Time.fixedDeltaTime.ToString();
        _unScaleDel.text = Time.unscaledDeltaTime.ToString();
        _fixUnScaleDel.text = Time.fixedUnscaledDeltaTime.ToString();
        _timeScale.text = Time.timeScale.ToString();
    }
    
    void show()
    {
        _timeScale.text = _mod.ToString() + ":" + lastTimeScale.ToString() + "/" + Time.realtimeSinceStartup.ToString() +
            "/" + Time.deltaTime.ToString() + "/" + Time.unscaledDeltaTime.ToString();
    }

    public void change()
    {
        // The mode wraps around: 0, 1, 2, 3, then back to 0. In mode 0 the coroutine idles each
        // frame without writing.
        _mod = (_mod + 1) % _modCount;
        // Stopping by name works because the coroutine is also started by name. Restarting it
        // makes the new mode take effect at once.
        StopCoroutine("endFrameShow");
        StartCoroutine("endFrameShow");
    }

    IEnumerator endFrameShow()
    {
        while (true)
        {
            if (_mod == 1)
            {
                yield return new WaitForEndOfFrame();
                lastTimeScale = Time.timeScale;
                show();
                // continue tests the mode again, so mode 1 writes once per frame.
                continue;
            }

            while (_mod == 2)
            {
                yield return new WaitForFixedUpdate();
                lastTimeScale = Time.timeScale;
                show();
            }

            while (_mod == 3)
            {
                yield return null;
                lastTimeScale = Time.timeScale;
                show();
            }

            yield return null;
        }
    }
}
