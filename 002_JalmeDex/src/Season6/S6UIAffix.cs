/*
 * One row in the affix list, showing the description of one of a node's affixes and the cost of
 * rerolling it. Show picks the affix config from the common space pool or from the pit area's
 * pool, formats its localized text with the affix value and updates the cost. The click handlers
 * only forward to the onNormalClick and onRefreshClick callbacks that the owning panel sets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Ex = CommonCode.Ex;
using CommonCode;
using JalmeDex;
using Season7;

namespace Season6
{
    public class S6UIAffix : MonoBehaviour
    {
        public Action<S6UIAffix> onNormalClick;
        public Action<S6UIAffix> onRefreshClick;
        public GameObject normalRoot;
        public GameObject selectRoot;
        public Text[] desTxts;
        public Text refreshCostTxt;
        public Text refreshCostNoGoldTxt;
        public GameObject refreshEffect;

        /// <summary>
        /// Runtime values set by the owning panel: the encoded affix, and the row's position in the
        /// panel's list, which is used to write a rerolled code back.
        /// </summary>
        [NonSerialized]
        public int affixCode;
        [NonSerialized]
        public int index;

        Vector2Int _pos;
        bool _free;
        public bool free => _free;
        public void Show(Vector2Int pos, int affixCode, S6PitArea pitArea)
        {
            _pos = pos;
            this.affixCode = affixCode;
            AS6Affix affixCfg;
            // The stored code is decoded to an index within its pool; the code itself decides
            // whether that pool is the common one.
            int newIndex = S6NodeCode.GetRealAffixIndex(affixCode);
            // With no pit area, every affix is read from the space pool.
            if (pitArea == null || S6NodeCode.IsComAffix(affixCode))
            {
                affixCfg = SingletonConfig<S6ResConfig>.instance.spaceAffixPool.GetAffix(newIndex);
            }
            else
            {
                affixCfg = pitArea.affixPool.GetAffix(newIndex);
            }
            string des = Ex.local(affixCfg.rDesc);
            des = string.Format(des, affixCfg.GetValue());
            foreach (var item in desTxts)
            {
                item.text = des;
            }
            RefreshCost();
            if (refreshEffect!=null)
            {
                refreshEffect.SetActive(false);
            }
        }

        public void RefreshCost()
        {
            // 免费积分的免费
            _free = S7BuffDao.CanFreeRefreshS6Affix(_pos);
            if (_free)
            {
                string free = Ex.local("s6_btn_free");
                refreshCostTxt.text = free;
                refreshCostNoGoldTxt.text = free;
            }
            else
            {
                refreshCostTxt.text = SingletonConfig<S6Config>.instance.data.refreshAffixCost.ToString();
                refreshCostNoGoldTxt.text = SingletonConfig<S6Config>.instance.data.refreshAffixCost.ToString();
            }
            // Which cost label shows depends on comparing gold with the full refreshAffixCost,
            // whether or not this refresh is free.
            if (Game_SaveLoad.rwGold >= (int)SingletonConfig<S6Config>.instance.data.refreshAffixCost)
            {
                refreshCostTxt.gameObject.SetActive(true);
                refreshCostNoGoldTxt.gameObject.SetActive(false);
            }
            else
            {
                refreshCostTxt.gameObject.SetActive(false);
                refreshCostNoGoldTxt.gameObject.SetActive(true);
            }
        }
        public void PlayRefreshEffect()
        {
            if (refreshEffect != null)
            {
                refreshEffect.SetActive(true);
            }
        }

        /// <summary>
        /// Select sets normalRoot and selectRoot to opposite states.
        /// </summary>
        public void Select(bool value)
        {
            normalRoot.SetActive(!value);
            selectRoot.SetActive(value);
        }

        public void UIRefreshClick()
        {
            onRefreshClick?.Invoke(this);
        }
        public void UINormalClick()
        {
            onNormalClick?.Invoke(this);
        }

    }
}
