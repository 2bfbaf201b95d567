/*
 * Fills the boss first-kill list from the server's first-kill records. Each config entry of the
 * BossFirst racing model gets one row, reusing pooled rows or cloning the hidden template, and is
 * matched to server data by tag.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    public class Ui_BossFireshPanel : MonoBehaviour
    {
        [SerializeField]
        private Ui_BossFireshPanel_item _item;

        private List<Ui_BossFireshPanel_item> _itemList = new List<Ui_BossFireshPanel_item>();
        
        void Start()
        {
            _item.gameObject.SetActive(false);
        }
    
        public void Init(FirstKillEntity[] data)
        {
            // Every pooled row is hidden first, so rows beyond the current config count stay
            // hidden.
            foreach (var info in _itemList)
            {
                info.gameObject.SetActive(false);
            }

            var cfg = Vals_GameActivity.Inst.rAllServerRacing._cfg.find(val =>
            {
                return val.rModel == Game_ActivityAllServerRacing.eAllServerRacingModel.BossFirst;
            });

            FirstKillEntity curData = null;  
            for (int i = 0; i < cfg._data.Length; i++)
            {
                if (_itemList.Count <= i)
                {
                    var info = Instantiate(_item, _item.transform.parent);
                    _itemList.Add(info);
                }

                curData = null;
                if (data != null && data.Length > 0)
                {
                    // A boss with no server record gets null, which the row shows as not yet
                    // killed.
                    curData = data.find(val => val.tagId == cfg._data[i]._tag);
                }

                _itemList[i].Show(curData, cfg._data[i]);
                _itemList[i].gameObject.SetActive(true);
            }
        }
    }
}
