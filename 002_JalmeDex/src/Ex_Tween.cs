/*
 * Runs delayed callbacks from a per-frame Update. One table is keyed by due time in scaled game
 * time, so it stalls while Time.timeScale is zero. The other is keyed by real time since startup.
 * Calls scheduled for exactly the same due time share one key and are chained into one delegate. A
 * callback fires on the first frame whose time is strictly past its key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

public class Ex_Tween : SingletonUnity<Ex_Tween>
{
    private Dictionary<float, Action> myTweensAbs = new Dictionary<float, Action>();
    private Dictionary<float, Action> myTweens = new Dictionary<float, Action>();
    float curTime;
    int id;
    List<float> keys;
    void Update()
    {
        curTime = Time.time;
        id = myTweens.Count;
        // The keys are copied first because entries are removed inside the loop. Callbacks
        // scheduled during this pass go only into the dictionary and fire on a later frame.
        keys = new List<float>(myTweens.Keys);
        while (id > 0)
        {
            id--;
            if (curTime > keys[id])
            {
                myTweens[keys[id]]?.Invoke();
                myTweens.Remove(keys[id]);
            }
        }

        curTime = Time.realtimeSinceStartup;
        id = myTweensAbs.Count;
        keys = new List<float>(myTweensAbs.Keys);
        while (id > 0)
        {
            id--;
            if (curTime > keys[id])
            {
                myTweensAbs[keys[id]]?.Invoke();
                myTweensAbs.Remove(keys[id]);
            }
        }
        JalmeDex.Ex.Update();
        JalmeDex.Game_GlbRtData.Update();
    }
    float timeKey;
    public void delayCall(float delayTime, Action fun)
    {
        timeKey = Time.time + delayTime;
        if (myTweens.ContainsKey(timeKey))
        {
            myTweens[timeKey] += fun;
            return;
        }
        myTweens.Add(timeKey, fun);
    }
    public void delayCallAbs(float delayTime, Action fun)
    {
        timeKey = Time.realtimeSinceStartup + delayTime;
        if (myTweensAbs.ContainsKey(timeKey))
        {
            myTweensAbs[timeKey] += fun;
            return;
        }
        myTweensAbs.Add(timeKey, fun);
    }
}
