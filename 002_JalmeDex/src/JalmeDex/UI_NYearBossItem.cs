/*
 * Represents one boss slot on the activity screen and works out its state from the clock and save
 * data on each Show. The slot is locked before the boss's unlock time, finished once the saved
 * reward count reaches the config's battle count, and unlocked otherwise. Exactly one of the three
 * root objects is active, and the status set here is what the click handler reads.
 */
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_NYearBossItem : MonoBehaviour
    {
        public System.Action<UI_NYearBossItem> onClickEvent;
        public GameObject lockedRoot;
        public GameObject unlockRoot;
        public GameObject finishedRoot;

        public Text unLockTimeTxt;

        public Animator ani;
        public UI_NYearBossItemStatus status { get; private set; }
        public int bossIndex { get; set; }

        private void Start()
        {
            // A slightly random animation speed keeps the items from animating in lockstep.
            ani.speed = UnityEngine.Random.Range(.9f, 1.1f);
        }
        public void UI_OnClick()
        {
            onClickEvent?.Invoke(this);
        }
        public void Show(int bossIndex)
        {
            this.bossIndex = bossIndex;
            var now = Game_SaveLoad.rDateNow;
            var open = DateUtil.ParseDateTimeOrNow(Vals_GameActivity.Inst.newYearCfg._bosses[bossIndex]._unLockTime);
            // With a tick comparison the item unlocks at exactly the configured time; the locked
            // text shows only month and day.
            if (now.Ticks < open.Ticks)
            {
                lockedRoot.SetActive(true);
                unlockRoot.SetActive(false);
                finishedRoot.SetActive(false);
                var str = string.Format(CommonCode.Ex.local("ui_newYear_unlockTime"), open.Month, open.Day);
                unLockTimeTxt.text = str;
                status = UI_NYearBossItemStatus.Locked;
            }
            else
            {
                var count = Vals_GameActivity.Inst.newYearCfg.GetData().GetBossRewardCount(bossIndex);
                // With a battle count of 3, claiming 3 rewards turns the item to Finished.
                if (count >= Vals_GameActivity.Inst.newYearCfg._battleCount)
                {
                    lockedRoot.SetActive(false);
                    unlockRoot.SetActive(false);
                    finishedRoot.SetActive(true);
                    status = UI_NYearBossItemStatus.Finished;
                }
                else
                {
                    lockedRoot.SetActive(false);
                    unlockRoot.SetActive(true);
                    finishedRoot.SetActive(false);
                    status = UI_NYearBossItemStatus.UnLock;
                }
            }
        }
    }
}
