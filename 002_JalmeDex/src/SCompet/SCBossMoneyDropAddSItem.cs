/*
 * Timed shop item that sets the affix controller's boss money drop bonus. It resets the bonus to
 * zero after duration seconds of game time. Use adds the item to the controller's active list once
 * and restarts the countdown on the global coroutine runner. While that countdown runs, IsAtiveNow
 * reports the remaining fraction.
 */
using System;
using System.Collections;
using Season2;
using UnityEngine;
using JalmeDex;

namespace SCompet {


    public class SCBossMoneyDropAddSItem : ASCShopItem {

        public float dropAddRate = 1;
        public float duration    = 120;

        private float _timeLeft;

        public override void Use(Action<bool> onFinish) {
            if (!ASingleton<SCAffixController>.instance.nowUseItems.Contains(this)) {
                ASingleton<SCAffixController>.instance.nowUseItems.Add(this);
            }
            ASingleton<SCAffixController>.instance.bossMoneyDropAddRate = dropAddRate;
            ShowUseTip();
            onFinish?.Invoke(true);
            // Using the item again ends the old countdown first, so only one timer can reset the
            // rate.
            if(_coTime != null) {
                CommonCode.Glb.endCo(_coTime);
            }
            CommonCode.Glb.startCo(_coTime = coTime());
        }

        IEnumerator _coTime;

        public override bool IsAtiveNow(out float leftTimeP) {
            leftTimeP = 0;
            if (ASingleton<SCAffixController>.instance.nowUseItems.Contains(this) && _timeLeft < duration) {
                // With duration 120 and 30 seconds elapsed, this gives 1 - 30/120 = 0.75.
                leftTimeP = 1 - _timeLeft / duration;
                return true;
            }

            return false;
        }

        IEnumerator coTime() {
            _timeLeft = 0;
            while (_timeLeft < duration) {
                yield return null;
                _timeLeft += CommonCode.Glb.rGameDTime;
            }

            ASingleton<SCAffixController>.instance.bossMoneyDropAddRate = 0;
            _coTime = null;
        }

    }
}
