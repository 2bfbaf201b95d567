/*
 * One ticket requirement row showing a ticket icon and an owned/needed count. Each of its three
 * methods takes the icon and owned count from a different source: hidden battle tickets, a boss's
 * own tickets, or the shared ticket count. Each then switches between the has and no pairs of icon
 * and text.
 */
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace Season3
{
    public class TicketUIItem : MonoBehaviour
    {
        public Image hasIcon;
        public Image noIcon;
        public Text hasTxt;
        public Text noTxt;
        /// <summary>
        /// Passed to every SetNativeSize call for this row's icons.
        /// </summary>
        public Vector2 maxIconSize = new Vector2(80, 80);
        public Color countColor;
        public void ShowBattleHideBoss(string bossName, int needCount)
        {
            // One config icon is used for all hidden boss tickets.
            var ticketIcon = SingletonConfig<Season3Config>.instance.ticketSet.hideBossNeed;
            var hasCount = Season3Dao.GetHideBossBattleTicketCount(bossName);
            // The has pair is chosen for any count above zero, not only when the count meets the
            // need; 2 of 5 shows 2/5 in hasTxt.
            if (hasCount > 0)
            {
                hasIcon.gameObject.SetActive(true);
                noIcon.gameObject.SetActive(false);
                noTxt.gameObject.SetActive(false);
                hasTxt.gameObject.SetActive(true);

                hasIcon.sprite = ticketIcon;
                hasIcon.SetNativeSize(maxIconSize);
                ColorUtility.ToHtmlStringRGBA(countColor);
                hasTxt.text = hasCount.ToString() + "/" + needCount.ToString();
            }
            else
            {
                hasIcon.gameObject.SetActive(false);
                noIcon.gameObject.SetActive(true);
                noTxt.gameObject.SetActive(true);
                hasTxt.gameObject.SetActive(false);

                noIcon.sprite = ticketIcon;
                noIcon.SetNativeSize(maxIconSize);
                // A zero or negative count both show as 0/need.
                noTxt.text = "0" + "/" + needCount.ToString();
            }


        }
        public void ShowBoss(string bossName, int needCount)
        {
            // The icon comes from the linked boss's config entry, which must exist.
            var ticketIcon = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(bossName).GetIcon();

            var hasCount = Season3Dao.GetBossTicketCount(bossName);
            if (hasCount > 0)
            {
                hasIcon.gameObject.SetActive(true);
                noIcon.gameObject.SetActive(false);
                noTxt.gameObject.SetActive(false);
                hasTxt.gameObject.SetActive(true);

                hasIcon.sprite = ticketIcon;
                hasIcon.SetNativeSize(maxIconSize);
                ColorUtility.ToHtmlStringRGBA(countColor);
                hasTxt.text = hasCount.ToString() + "/" + needCount.ToString();
            }
            else
            {
                hasIcon.gameObject.SetActive(false);
                noIcon.gameObject.SetActive(true);
                noTxt.gameObject.SetActive(true);
                hasTxt.gameObject.SetActive(false);

                noIcon.sprite = ticketIcon;
                noIcon.SetNativeSize(maxIconSize);
                noTxt.text = "0" + "/" + needCount.ToString();
            }
        }

        public void ShowNormal(int needCount)
        {
            // The shared ticket counter, the same one the layer-0 lock check reads.
            int hasCount = Season3Data.Data.ticket;
            var ticketIcon = SingletonConfig<Season3Config>.instance.ticketSet.normal;
            if (hasCount > 0)
            {
                hasIcon.gameObject.SetActive(true);
                noIcon.gameObject.SetActive(false);
                noTxt.gameObject.SetActive(false);
                hasTxt.gameObject.SetActive(true);

                hasIcon.sprite = ticketIcon;
                hasIcon.SetNativeSize(maxIconSize);
                ColorUtility.ToHtmlStringRGBA(countColor);
                hasTxt.text = hasCount.ToString() + "/" + needCount.ToString();
            }
            else
            {
                hasIcon.gameObject.SetActive(false);
                noIcon.gameObject.SetActive(true);
                noTxt.gameObject.SetActive(true);
                hasTxt.gameObject.SetActive(false);

                noIcon.sprite = ticketIcon;
                noIcon.SetNativeSize(maxIconSize);
                noTxt.text = "0" + "/" + needCount.ToString();
            }

        }
    }
}
