/*
 * Thin wrapper around one AdDelegate that plays an ad, closes it and manages listeners; every call
 * does nothing when the wrapped delegate is null.
 */
using System;

namespace FENNERA.Ad
{
    public class SGAd
    {
        public class Cycle
        {
            public Action<AdType> OnShow;
            public Action OnClick;
            public Action<SGError[]> OnError;
            public Action OnClose;
            public Action OnReward;
            public Action<string> OnMessage;
        }

        private readonly AdDelegate dele;

        public SGAd(AdDelegate dele)
        {
            this.dele = dele;
        }

        /// <summary>
        /// Defaults to RewardType.show, so the reward is granted as soon as the ad is shown.
        /// </summary>
        public void Show(AdData adData)
        {
            Show(adData, RewardType.show);
        }

        public void Show(AdData adData, RewardType rewardType)
        {
            dele?.Show(rewardType, adData);
        }

        public bool IsReady
        {
            get { return dele != null && dele.IsReward; }
        }

        public void Close()
        {
            dele?.Close();
        }

        public void RegisterCycle(Cycle listener)
        {
            if (dele != null)
                dele.RegisterCycle(listener);
        }

        public void RemoveCycle(Cycle listener)
        {
            if (dele != null)
                dele.RemoveCycle(listener);
        }

        /// <summary>
        /// Links this ad after lastDele, so its show, click, skip, close and reward events bubble
        /// back to lastDele. With transferFail set, errors raised here are also pushed into
        /// lastDele.SetFail, which keeps only the first batch per play.
        /// </summary>
        public void ConnectLastDele(AdDelegate lastDele, bool transferFail)
        {
            if (dele != null)
            {
                lastDele.ConnectNextDele(dele);
                if (transferFail)
                {
                    dele.RegisterCycle(new Cycle
                    {
                        OnError = errs =>
                        {
                            lastDele.SetFail(true, errs);
                        }
                    });
                }
            }
        }
    }
}
