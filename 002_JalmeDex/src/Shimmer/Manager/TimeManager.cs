/*
 * Runs delayed and repeating callbacks; delays are given in milliseconds and converted to seconds.
 * Each timer is a pooled Timer from ClassPoolManager, kept in one of two lists: game-time timers
 * measured with Time.time, which skip updates while paused, and real-time timers measured with
 * Time.realtimeSinceStartup. Update processes the real-time list first. Creation returns an ID;
 * RemoveTimer only flags the timer, and the next update of its list recycles it and drops it. A
 * non-positive interval runs the callback at once and returns -1 without creating a timer.
 */
using System;
using System.Collections.Generic;
using Shimmer.Interface;
using UnityEngine;

namespace Shimmer.Manager
{
    public class TimeManager : Singleton<TimeManager>,IAwake, IStart, IDestroy, IUpdate
    {
        /// <summary>
        /// Milliseconds per second; the Create methods divide intervals by it, so 250 becomes 0.25
        /// seconds.
        /// </summary>
        public const int PER_SECOND = 1000;//ms

        private bool _pause = false;

        private float _timeBeginPause;

        private Dictionary<long, Timer> _dicUpdateTimer;

        private List<Timer> _lsUpdateTimer = new List<Timer>();

        private List<Timer> _lsUpdateRealTimer = new List<Timer>();

        public void Awake()
        {
            _lsUpdateTimer.Clear();
            _lsUpdateRealTimer.Clear();
        }

        public void Start()
        {
        }

        public override void Destroy()
        {
            // Recycles every timer still listed, flagged or not, without invoking any callback.
            foreach (var X in _lsUpdateTimer)
            {
                ClassPoolManager.I.Recycle(X);
            }

            _lsUpdateTimer.Clear();
            foreach (var X in _lsUpdateRealTimer)
            {
                ClassPoolManager.I.Recycle(X);
            }

            _lsUpdateRealTimer.Clear();
            base.Destroy();
        }

        /// <summary>
        /// 可中断的
        /// </summary>
        private void UpdateDicTimer()
        {
            if (_lsUpdateTimer.Count == 0 || _pause)
            {
                return;
            }

            // Time.time follows Time.timeScale, so these timers slow down or stop with it.
            float currTime = Time.time;
            // Iterates from the end because UpdateTimer can remove the current entry; timers that
            // callbacks add during the pass land past the start index and wait for the next frame.
            for (int i = _lsUpdateTimer.Count - 1; i >= 0; i--)
            {
                try
                {
                    UpdateTimer(currTime, _lsUpdateTimer[i], 1);
                }
                catch (Exception e)
                {
                    // The error is logged with the list size and index and then rethrown, so
                    // timers not yet visited in this pass wait for a later frame.
                    Debug.LogError(e+" count "+_lsUpdateTimer.Count+" i "+i);
                    throw;
                }
            }
        }

        /// <summary>
        /// 不可中断的
        /// </summary>
        private void UpdateDicRealTimer()
        {
            if (_lsUpdateRealTimer.Count == 0)
            {
                return;
            }

            float currTime = Time.realtimeSinceStartup;
            for (int i = _lsUpdateRealTimer.Count - 1; i >= 0; i--)
            {
                UpdateTimer(currTime, _lsUpdateRealTimer[i], 2);
            }
        }

        private void UpdateTimer(float currTime, Timer timer, int typ)
        {
            if(timer == null)
            {
                return;
            }
            // A flagged timer is recycled and removed on the next pass over its list, not at the
            // moment it is flagged.
            if (timer.IsDestroy)
            {
                
                ClassPoolManager.I.Recycle(timer);
                if (typ == 1)
                {
                    _lsUpdateTimer.Remove(timer);
                }
                else
                {
                    _lsUpdateRealTimer.Remove(timer);
                }
                return;
            }

            // A Loop of 1 is a one-shot that fires once currTime reaches EndTime.
            if (timer.Loop == 1)
            {
                if (currTime >= timer.EndTime)
                {
                    // The flag is set before the callbacks run, so a callback that removes or
                    // creates timers cannot make this one fire again.
                    timer.IsDestroy = true;
                    // Arg01 equal to this marker means an Action overload created the timer, so
                    // CallBack runs without arguments; any other value calls CallBackArg with
                    // Arg01.
                    if (timer.Arg01 == -998877)
                    {
                        if (timer.CallBack != null)
                        {
                            timer.CallBack.Invoke();
                        }
                    }
                    else
                    {
                        if (timer.CallBackArg != null)
                        {
                            timer.CallBackArg.Invoke(timer.Arg01);
                        }
                        if (timer.FinishCallBack != null)
                        {
                            timer.FinishCallBack.Invoke(timer.Arg01);
                        }
                    }
                }
            }
            else
            {
                // Repeating timers fire at StartTime + LoopIndex × Interval, and LoopIndex starts
                // at 1, so the first call comes one interval after creation. Example: interval 500
                // ms and loop 3 fire at 0.5, 1.0 and 1.5 s; after the third call LoopIndex is 4,
                // which exceeds 3, so the timer ends. At most one call happens per frame, so calls
                // missed during a long frame catch up over the following frames.
                if (currTime >= timer.StartTime + timer.LoopIndex * timer.Interval)
                {
                    if (!timer.IsDestroy)
                    {
                        if (timer.Arg01 == -998877)
                        {
                            if (timer.CallBack != null)
                            {
                                timer.CallBack.Invoke();
                            }
                        }
                        else
                        {
                            if (timer.CallBackArg != null)
                            {
                                timer.CallBackArg.Invoke(timer.Arg01);
                            }
                        }
                    }

                    timer.LoopIndex++;
                    // A Loop of -1 repeats until RemoveTimer is called.
                    if (timer.Loop != -1 && timer.LoopIndex > timer.Loop)
                    {
                        timer.IsDestroy = true;
                        if (timer.FinishCallBack != null)
                        {
                            timer.FinishCallBack.Invoke(timer.Arg01);
                        }
                    }
                }
            }
        }

        public void Update(float deltaTime)
        {
            UpdateDicRealTimer();//实时优先级更高
            UpdateDicTimer();
        }

        public long CreateTimer(Action<long> callBack, float interval, long arg01, bool isRealTime = false)
        {
            // Zero or negative intervals run the callback synchronously and return -1, which
            // RemoveTimer ignores.
            if(interval <= 0)
            {
                if(callBack != null)
                {
                    callBack(arg01);
                }
                return -1;
            }

            // Every field is reassigned because the pooled object may carry values from its
            // previous use.
            Timer timer = ClassPoolManager.I.Spawn<Timer>();
            timer.Arg01 = arg01;
            timer.CallBack = null;
            timer.CallBackArg = callBack;
            timer.FinishCallBack = null;
            timer.StartTime = isRealTime ? Time.realtimeSinceStartup : Time.time;
            // interval is a float here, so the division keeps fractions.
            timer.Interval = interval / PER_SECOND;
            timer.EndTime = timer.StartTime + timer.Interval;
            timer.Loop = 1;
            timer.LoopIndex = 0;
            timer.IsDestroy = false;
            timer.ID = GlobalClientID.GetID();

            if (isRealTime)
            {
                _lsUpdateRealTimer.Add(timer);
            }
            else
            {
                _lsUpdateTimer.Add(timer);
            }

            return timer.ID;
        }

        public long CreateTimer(Action callBack, float interval, bool isRealTime = false)
        {
            if (interval <= 0)
            {
                if (callBack != null)
                {
                    callBack();
                }
                return -1;
            }
            Timer timer = ClassPoolManager.I.Spawn<Timer>();
            timer.Arg01 = -998877;
            timer.CallBack = callBack;
            timer.CallBackArg = null;
            timer.FinishCallBack = null;
            timer.StartTime = isRealTime ? Time.realtimeSinceStartup : Time.time;
            timer.Interval = interval / PER_SECOND;
            timer.EndTime = timer.StartTime + timer.Interval;
            timer.Loop = 1;
            timer.LoopIndex = 0;
            timer.IsDestroy = false;
            timer.ID = GlobalClientID.GetID();

            if (isRealTime)
            {
                _lsUpdateRealTimer.Add(timer);
            }
            else
            {
                _lsUpdateTimer.Add(timer);
            }

            return timer.ID;
        }

        public long CreateLoopTimer(Action callBack, int interval, int loop = -1, bool isRealTime = false)
        {
            if (interval <= 0)
            {
                if (callBack != null)
                {
                    callBack();
                }
                return -1;
            }

            // A loop count of 1 is handed to the one-shot CreateTimer.
            if (loop == 1)
            {
                return CreateTimer(callBack, interval, isRealTime);
            }

            Timer timer = ClassPoolManager.I.Spawn<Timer>();
            timer.Arg01 = -998877;
            timer.CallBack = callBack;
            timer.CallBackArg = null;
            timer.FinishCallBack = null;
            timer.StartTime = isRealTime ? Time.realtimeSinceStartup : Time.time;
            timer.IsDestroy = false;
            // The int interval is divided by a float, so 250 gives 0.25 instead of the 0 that
            // integer division would give.
            timer.Interval = interval / (float)PER_SECOND;
            timer.EndTime = loop == -1 ? -1 : loop * timer.Interval;
            timer.Loop = loop;
            timer.LoopIndex = 1;
            timer.ID = GlobalClientID.GetID();

            if (isRealTime)
            {
                _lsUpdateRealTimer.Add(timer);
            }
            else
            {
                _lsUpdateTimer.Add(timer);
            }
            return timer.ID;
        }

        public long CreateLoopTimer(Action<long> callBack, float interval, long arg01, int loop = -1, bool isRealTime = false)
        {
            if (interval <= 0)
            {
                if (callBack != null)
                {
                    callBack(arg01);
                }
                return -1;
            }
            if (loop == 1)
            {
                return CreateTimer(callBack, interval, arg01, isRealTime);
            }

            Timer timer = ClassPoolManager.I.Spawn<Timer>();
            timer.Arg01 = arg01;
            timer.CallBackArg = callBack;
            timer.CallBack = null;
            timer.FinishCallBack = null;
            timer.StartTime = isRealTime ? Time.realtimeSinceStartup : Time.time;
            timer.IsDestroy = false;
            timer.Interval = interval / PER_SECOND;
            timer.EndTime = loop == -1 ? -1 : loop * timer.Interval;
            timer.Loop = loop;
            timer.LoopIndex = 1;
            timer.ID = GlobalClientID.GetID();

            if (isRealTime)
            {
                _lsUpdateRealTimer.Add(timer);
            }
            else
            {
                _lsUpdateTimer.Add(timer);
            }
            return timer.ID;
        }

        /// <summary>
        /// Only flags the first timer with this ID in either list; its callbacks stop at once, and
        /// it is recycled on that list's next update, which for game-time timers waits while
        /// paused. IDs of zero or below, including the -1 from immediate callbacks, are ignored.
        /// </summary>
        public void RemoveTimer(long id)
        {
            if(id <= 0)
            {
                return;
            }

            for (int i = _lsUpdateTimer.Count -1; i >= 0; i--)
            {
                if(_lsUpdateTimer[i].ID == id)
                {
                    _lsUpdateTimer[i].IsDestroy = true;
                    return;
                }
            }
            for (int i = _lsUpdateRealTimer.Count - 1; i >= 0; i--)
            {
                if (_lsUpdateRealTimer[i].ID == id)
                {
                    _lsUpdateRealTimer[i].IsDestroy = true;
                    return;
                }
            }
        }
        
        
    }
}
