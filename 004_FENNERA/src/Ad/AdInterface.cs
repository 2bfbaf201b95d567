/*
 * Tracks one playback of an ad through an AdDelegate and passes its lifecycle on to listeners. A
 * caller starts a play with Show, which resets the per-play flags, unlinks any next delegate and
 * hands the work to the Handle's Show function. The ad side then reports progress through the Set*
 * methods. Each of those fires at most once per play, notifies the registered SGAd.Cycle
 * listeners, and repeats itself on lastDele so that earlier delegates in a chain see the same
 * events. Delegates are chained by a strong lastDele link backwards and a weak nextDele link
 * forwards, and only the delegate with no live next decides on the reward, which then climbs the
 * chain. AdCycleItem is a separate set of optional callbacks, which its OnAdCycle_ methods invoke
 * when they are assigned.
 */
using System;
using System.Collections.Generic;

namespace FENNERA.Ad
{
    public class AdPaidParam
    {
        public string adSource;
        public string currency;
        public double price;
        public Dictionary<string, object> content;
    }

    public class AdShowParam
    {
        public string adSource;
    }

    /// <summary>
    /// Each OnAdCycle_ method only invokes the matching public delegate field and does nothing when
    /// that field is null, so callers assign just the callbacks they need.
    /// </summary>
    public class AdCycleItem : AdObjCycle
    {
        public Action<AdData> On_UserPlayAd;
        public Action<AdBaseValue> On_StartLoad;
        public Action<AdLoadValue> On_LoadSuccess;
        public Action<AdLoadValue, SGError> On_LoadFail;
        public Action<AdRequestValue> On_userRequest;
        public Action<AdShowValue> On_ShowSuccess;
        public Action<AdShowValue, SGError> On_ShowFail;
        public Action<AdShowValue> On_DidClicked;
        public Action<AdShowValue> On_DidSkip;
        public Action<AdCompleteValue> On_DidClosed;
        public Action<AdRevenueValue> On_AdPaid;


        public void OnAd_userPlayAd(AdData adData)
        {
            On_UserPlayAd?.Invoke(adData);
        }

        public void OnAdCycle_startLoad(AdBaseValue value)
        {
            On_StartLoad?.Invoke(value);
        }

        public void OnAdCycle_loadSuccess(AdLoadValue value)
        {
            On_LoadSuccess?.Invoke(value);
        }

        public void OnAdCycle_loadFailed(AdLoadValue value, SGError err)
        {
            On_LoadFail?.Invoke(value, err);
        }

        public void OnAdCycle_userRequest(AdRequestValue value)
        {
            On_userRequest?.Invoke(value);
        }

        public void OnAdCycle_showSuccess(AdShowValue value)
        {
            On_ShowSuccess?.Invoke(value);
        }

        public void OnAdCycle_showFailed(AdShowValue value, SGError err)
        {
            On_ShowFail?.Invoke(value, err);
        }

        public void OnAdCycle_didClicked(AdShowValue value)
        {
            On_DidClicked?.Invoke(value);
        }

        public void OnAdCycle_didSkip(AdShowValue value)
        {
            On_DidSkip?.Invoke(value);
        }

        public void OnAdCycle_didClosed(AdCompleteValue value)
        {
            On_DidClosed?.Invoke(value);
        }

        public void OnAdCycle_adPaid(AdRevenueValue value)
        {
            On_AdPaid?.Invoke(value);
        }
    }

    public class AdDelegate
    {
        /// <summary>
        /// Functions supplied by the code that owns the ad; Show, IsReady and Close each receive
        /// the AdDelegate being driven as their first argument.
        /// </summary>
        internal class Handle
        {
            public Action<AdDelegate, AdData> Show;
            public Func<AdDelegate, bool> IsReady;
            public Action<AdDelegate> Close;
        }

        private readonly global::FENNERA.Executor.ListenerExecutor<SGAd.Cycle> cycleExecutor =
            new global::FENNERA.Executor.ListenerExecutor<SGAd.Cycle>();
        
        private readonly Handle handle;

        /// <summary>
        /// Strong link to the previous delegate in the chain; show, click, skip, close, reward and
        /// transferred messages are repeated on it.
        /// </summary>
        private AdDelegate lastDele;
        /// <summary>
        /// Held weakly, so GetNextDele returns null once the target has been collected, and this
        /// delegate then counts as the end of the chain when the reward is decided.
        /// </summary>
        private WeakReference<AdDelegate> nextDele;

        /// <summary>
        /// Set by each Show call; picks which event grants the reward: show, click, or a close with
        /// no skip.
        /// </summary>
        private RewardType rewardType;
        
        private bool isShowing;
        
        private bool isShowed;
        private bool isClicked;
        private bool isSkiped;
        private bool isClosed;
        private bool isFail;

        private bool isReward;
        /// <summary>
        /// Errors gathered during the current play; ResetPlayStatus clears it, and OnError
        /// listeners receive the whole list so far as a new array.
        /// </summary>
        private List<SGError> errStack = new List<SGError>();

        internal AdDelegate(Handle handle)
        {
            this.handle = handle;
        }

        public RewardType RewardType
        {
            get { return rewardType; }
        }

        public void RegisterCycle(SGAd.Cycle listener)
        {
            cycleExecutor.Register(listener);
        }

        public void RemoveCycle(SGAd.Cycle listener)
        {
            cycleExecutor.UnRegister(listener);
        }

        /// <summary>
        /// Detaches the current next delegate first by clearing its back link, so it stops
        /// forwarding events here; passing null only detaches. Example: with A linked to B,
        /// A.ConnectNextDele(C) leaves B.lastDele null and sets C.lastDele to A.
        /// </summary>
        public void ConnectNextDele(AdDelegate nextDele)
        {
            AdDelegate _nextDele = GetNextDele();
            if (_nextDele != null)
            {
                _nextDele.lastDele = null;
                this.nextDele = null;
            }

            if (nextDele == null) return;

            this.nextDele = new WeakReference<AdDelegate>(nextDele);
            nextDele.lastDele = this;
        }

        private AdDelegate GetNextDele()
        {
            AdDelegate _nextDele = null;
            if (nextDele != null)
            {
                nextDele.TryGetTarget(out _nextDele);
            }

            return _nextDele;
        }

        #region Show
        public bool IsShowing
        {
            get { return isShowing; }
        }

        public bool IsShowed
        {
            get { return isShowed; }
        }

        /// <summary>
        /// Returns early on a repeated call or a false argument, so listeners hear about the show
        /// only once per play.
        /// </summary>
        public void SetShowed(bool showed, AdType adType)
        {
            if (isShowed || showed == false) return;
            isShowing = true;
            isShowed = true;

            cycleExecutor.ExecuteConcurrencyAll(cycle =>
            {
                if (cycle.OnShow != null)
                {
                    cycle.OnShow(adType);
                }
            });
            // Sent with false because the lastDele.SetShowed call below sends that delegate its
            // own onShow message; passing true here would deliver it twice up the chain.
            SendMessage($"onShow:{adType}",false);
            if (lastDele != null) lastDele.SetShowed(true, adType);

            AdDelegate _nextDele = GetNextDele();
            // Only the tail of a chain decides on the reward; a delegate with a live next delegate
            // gets its reward through SetReward, called from that next delegate.
            if (_nextDele == null && rewardType == RewardType.show)
            {
                SetReward(true);
            }
        }
        #endregion
        
        #region Click
        public bool IsClicked
        {
            get { return isClicked; }
        }

        public void SetClicked(bool clicked)
        {
            if (isClicked || clicked == false) return;
            isClicked = true;

            cycleExecutor.ExecuteConcurrencyAll(cycle =>
            {
                if (cycle.OnClick != null)
                {
                    cycle.OnClick();
                }
            });
            SendMessage($"onClick:",false);
            if (lastDele != null) lastDele.SetClicked(true);

            AdDelegate _nextDele = GetNextDele();
            // As with shows, a click-type reward is granted only at the chain's tail.
            if (_nextDele == null && rewardType == RewardType.click)
            {
                SetReward(true);
            }
        }
        #endregion
        
        #region Skip
        public bool IsSkiped
        {
            get { return isSkiped; }
        }

        /// <summary>
        /// Fires no listener callback, only a message; the flag matters later because SetClosed
        /// withholds a closeNotSkip reward once a skip has been seen.
        /// </summary>
        public void SetSkiped(bool skiped)
        {
            if (isSkiped || skiped == false) return;
            isSkiped = true;
            
            SendMessage($"onSkiped:", false);
            if (lastDele != null) lastDele.SetSkiped(true);
        }
        #endregion
        
        #region Close
        public bool IsClosed
        {
            get { return isClosed; }
        }

        public void SetClosed(bool closed)
        {
            if (isClosed || closed == false) return;
            isClosed = true;
            isShowing = false;

            // The reward is decided before OnClose runs, so close listeners can already read
            // IsReward. Example: with rewardType closeNotSkip at the chain tail, a close with no
            // prior skip grants the reward, and a skip before the close grants nothing.
            AdDelegate _nextDele = GetNextDele();
            if (_nextDele == null && rewardType == RewardType.closeNotSkip)
            {
                if (isSkiped == false)
                {
                    SetReward(true);
                }
            }

            cycleExecutor.ExecuteConcurrencyAll(cycle =>
            {
                if (cycle.OnClose != null)
                {
                    cycle.OnClose();
                }
            });
            SendMessage($"onClose:",false);
            if (lastDele != null) lastDele.SetClosed(true);
        }
        #endregion
        
        #region Fail
        public bool IsFail
        {
            get { return isFail; }
        }

        /// <summary>
        /// Records only the first failure of a play; later calls return early and their error is
        /// not added. Failure is not repeated on lastDele here; SGAd.ConnectLastDele sets that up
        /// with a forwarding listener.
        /// </summary>
        public void SetFail(bool fail, SGError err)
        {
            if (isFail || fail == false) return;
            isFail = true;
            isShowing = false;
            errStack.Add(err);

            cycleExecutor.ExecuteConcurrencyAll(cycle =>
            {
                if (cycle.OnError != null)
                {
                    cycle.OnError(errStack.ToArray());
                }
            });

            // Uses the one-argument overload, so the error text also travels up through every
            // lastDele.
            SendMessage($"addError:{err.ToString()}");
        }
        
        /// <summary>
        /// Array form, taken by the forwarding listener from SGAd.ConnectLastDele; it adds every
        /// error and notifies listeners but sends no addError message.
        /// </summary>
        public void SetFail(bool fail, SGError[]  errs)
        {
            if (isFail || fail == false) return;
            isFail = true;
            isShowing = false;
            errStack.AddRange(errs);

            cycleExecutor.ExecuteConcurrencyAll(cycle =>
            {
                if (cycle.OnError != null)
                {
                    cycle.OnError(errStack.ToArray());
                }
            });
        }
        #endregion

        #region Reward
        public bool IsReward
        {
            get { return isReward; }
        }

        /// <summary>
        /// Private: called only from the Set* methods when the play's reward type matches, then
        /// repeated on lastDele so every earlier delegate reports the same reward.
        /// </summary>
        private void SetReward(bool reward)
        {
            if (isReward || reward == false) return;
            isReward = true;

            cycleExecutor.ExecuteConcurrencyAll(cycle =>
            {
                if (cycle.OnReward != null)
                {
                    cycle.OnReward();
                }
            });
            SendMessage($"onReward:", false);
            if (lastDele != null) lastDele.SetReward(true);
        }
        #endregion

        public void SendMessage(string mess)
        {
            SendMessage(mess, true);
        }

        /// <summary>
        /// When transfterSup is true, each earlier delegate in turn repeats the message and passes
        /// true on, until one has no lastDele.
        /// </summary>
        public void SendMessage(string mess, bool transfterSup)
        {
            cycleExecutor.ExecuteConcurrencyAll(cycle =>
            {
                if (cycle.OnMessage != null)
                {
                    cycle.OnMessage(mess);
                }
            });
            
            if (transfterSup && lastDele != null)
                lastDele.SendMessage(mess, transfterSup);
        }

        /// <summary>
        /// Ignored while a play is running. isShowing is set before the handle is called, so a
        /// second Show made from inside handle.Show is ignored; an exception from the handle
        /// becomes a failure, and that clears isShowing again.
        /// </summary>
        public void Show(RewardType rewardType, AdData adData)
        {
            if (isShowing || handle == null) return;
            ResetPlayStatus();
            isShowing = true;
            this.rewardType = rewardType;
            try
            {
                handle.Show(this, adData);
            }
            catch (Exception e)
            {
                SetFail(true, new SGError(e.Message));
            }
        }

        public bool IsReady
        {
            // Reports not ready while a play is running, whatever the handle says.
            get { return isShowing == false && handle.IsReady(this); }
        }

        /// <summary>
        /// Exceptions from handle.Close are caught so the close still reaches the next delegate in
        /// the chain. Close does not set isClosed itself; that happens only when SetClosed is
        /// reported.
        /// </summary>
        public void Close()
        {
            if (isShowing == false || handle == null) return;
            try
            {
                handle.Close(this);
            }
            catch (Exception)
            {
            }

            AdDelegate _nextDele = GetNextDele();
            if (_nextDele != null) _nextDele.Close();
        }

        /// <summary>
        /// Clears per-play state and unlinks the next delegate, so a new play starts with no chain
        /// until ConnectNextDele is called again; isShowing is left for Show to set.
        /// </summary>
        private void ResetPlayStatus()
        {
            errStack.Clear();
            isShowed = false;
            isClicked = false;
            isSkiped = false;
            isClosed = false;
            isFail = false;
            isReward = false;
            ConnectNextDele(null);
        }
    }
}
