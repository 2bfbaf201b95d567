/*
 * Builds the ticket requirement panel for one boss. It clones a hidden template row for each
 * needed ticket kind, then sets tips, buttons and the background by whether the player has enough.
 * Hidden bosses below layer 3 need their hidden battle tickets and layer-0 bosses need the shared
 * ticket count. All other bosses need the tickets of every boss that links to them.
 */
using System.Collections.Generic;
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace Season3
{
    public class TicketNeedsRoot : MonoBehaviour
    {
        public TicketUIItem itemPre;
        public GameObject noEnoughTip;
        public GameObject enoughTip;
        public GameObject okBtt;
        public GameObject invalidBtt;
        public Image bg;
        public Color enoughBgColor;
        public Color noEnoughBgColor;

        /// <summary>
        /// Rows created by the last Init, which the next Init destroys.
        /// </summary>
        List<TicketUIItem> _nowTickets = new List<TicketUIItem>();

        private void Start()
        {
            // The template stays inactive; only its clones are shown.
            itemPre.gameObject.SetActive(false);
        }

        public void Init(string bossName)
        {
            foreach (var i in _nowTickets)
            {
                Destroy(i.gameObject);
            }
            _nowTickets.Clear();
            var data = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(bossName);
            bool enough = true;
            // Requires config data for bossName. Hidden bosses at layer 3 or above fall through to
            // the linked-boss branch.
            if (data._isHideBoss && data._layer < 3)
            {
                int count = Season3Dao.GetHideBossBattleTicketCount(bossName);
                // Enough means count is at least the cost, so 2 of 3 is not enough.
                if (count < data._cost)
                {
                    enough = false;
                }
                noEnoughTip.gameObject.SetActive(!enough);
                enoughTip.gameObject.SetActive(enough);
                okBtt.SetActive(enough);
                invalidBtt.SetActive(!enough);
                var ticketUI = Instantiate(itemPre, itemPre.transform.parent);
                ticketUI.gameObject.SetActive(true);
                ticketUI.ShowBattleHideBoss(bossName, data._cost);
                _nowTickets.Add(ticketUI);
            }
            else if (data._layer == 0)
            {
                if (Season3Data.Data.ticket < data._cost)
                {
                    enough = false;
                }
                noEnoughTip.gameObject.SetActive(!enough);
                enoughTip.gameObject.SetActive(enough);
                okBtt.SetActive(enough);
                invalidBtt.SetActive(!enough);
                var ticketUI = Instantiate(itemPre, itemPre.transform.parent);
                ticketUI.gameObject.SetActive(true);
                ticketUI.ShowNormal(data._cost);
                _nowTickets.Add(ticketUI);
            }
            else
            {
                foreach (var i in SingletonConfig<Season3BattleConfig>.instance.bosses)
                {
                    // One row per linking boss, each needing this boss's cost in that boss's
                    // tickets.
                    if (i._linkBosses.Contains(bossName))
                    {
                        var ticketUI = Instantiate(itemPre, itemPre.transform.parent);
                        ticketUI.gameObject.SetActive(true);
                        ticketUI.ShowBoss(i._bossName, data._cost);
                        _nowTickets.Add(ticketUI);
                        // After the first shortfall the checks stop, but rows are still created.
                        // With no linking bosses, enough stays true.
                        if (enough)
                        {
                            if (Season3Dao.GetBossTicketCount(i._bossName) < data._cost)
                            {
                                enough = false;
                            }
                        }
                    }
                }
                noEnoughTip.gameObject.SetActive(!enough);
                enoughTip.gameObject.SetActive(enough);
                okBtt.SetActive(enough);
                invalidBtt.SetActive(!enough);
            }

            // The background colour follows the same result as the tips and buttons.
            if (enough)
            {
                bg.color = enoughBgColor;
            }
            else
            {
                bg.color = noEnoughBgColor;
            }
        }
    }
}
