/*
 * Shows one reward of a rank tier: its amount in abbreviated form and exactly one of five icon
 * roots, chosen by reward type. Item rewards also take their icon sprite from the item's loaded
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season7 {
    public class S7UIRankRewardItem : MonoBehaviour
    {
        public GameObject goldRoot;
        public GameObject gemRoot;
        public GameObject coinRoot;
        public GameObject itemRoot;
        public GameObject scoreRoot;
        public Text countTxt;
        public Image itemIconImg;

        public void Show(S7RewardDomain rewardDomain)
        {
      this.gameObject.SetActive(true);
      // The count is cast to int before toKMBStr abbreviates it.
      int count = (int) rewardDomain.count;
      this.countTxt.text = CommonCode.Ex.toKMBStr(count);
      // Every listed case sets all five roots, so a reused instance never shows two icons. A type
      // not listed leaves the roots as they were.
      switch (rewardDomain.type)
      {
        case S7RewardType.Gold:
          this.goldRoot.SetActive(true);
          this.gemRoot.SetActive(false);
          this.coinRoot.SetActive(false);
          this.scoreRoot.SetActive(false);
          this.itemRoot.SetActive(false);
          break;
        case S7RewardType.Gem:
          this.goldRoot.SetActive(false);
          this.gemRoot.SetActive(true);
          this.coinRoot.SetActive(false);
          this.itemRoot.SetActive(false);
          this.scoreRoot.SetActive(false);
          break;
        case S7RewardType.Coin:
          this.goldRoot.SetActive(false);
          this.gemRoot.SetActive(false);
          this.coinRoot.SetActive(true);
          this.itemRoot.SetActive(false);
          this.scoreRoot.SetActive(false);
          break;
        case S7RewardType.Score:
          this.goldRoot.SetActive(false);
          this.gemRoot.SetActive(false);
          this.coinRoot.SetActive(false);
          this.itemRoot.SetActive(false);
          this.scoreRoot.SetActive(true);
          break;
        case S7RewardType.Item:
          this.goldRoot.SetActive(false);
          this.gemRoot.SetActive(false);
          this.coinRoot.SetActive(false);
          this.itemRoot.SetActive(true);
          this.scoreRoot.SetActive(false);
          // The icon comes from the Game_Item component on the loaded item object, and
          // SetNativeSize sizes the image to that sprite.
          JalmeDex.Game_Item component = rewardDomain.item.loaded.GetComponent<JalmeDex.Game_Item>();
          this.itemIconImg.sprite = component.rIcon;
          this.itemIconImg.SetNativeSize();
          break;
      }
        }
    }
}
