/*
 * A row in the gang list. Show stores a gang entity, and Refresh writes its id, name,
 * introduction, level (computed from experience) and member count into every bound text, then
 * picks one of three states. The row's buttons only forward the row to onJoinBttClick or
 * onViewBttClick; the owner reads gang to act on it.
 */
using DataNet;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Season7 {
    public class S7UIGangItem : MonoBehaviour
    {
        public Action<S7UIGangItem> onViewBttClick;
        public Action<S7UIGangItem> onJoinBttClick;
        /// <summary>
        /// Arrays let one value feed several labels; an empty array simply writes nothing.
        /// </summary>
        public Text[] idTxts;
        public Text[] nameTxts;
        public Text[] lvTxts;
        public Text[] countTxts;
        public Text[] desTxts;
        public GameObject waitRoot;
        public GameObject normalRoot;
        public GameObject fullRoot;
        public GameObject joinBtt;
        public GameObject applyJoinBtt;

        public GameObject cantJoinTip;

        private GangInfoEntity _gang;

        public GangInfoEntity gang => _gang;

        /// <summary>
        /// Must be called before the row is refreshed, because Refresh reads the stored gang.
        /// </summary>
        public void Show(GangInfoEntity gang)
        {
            _gang = gang;
            Refresh();
        }

        private void Refresh()
        {
            foreach ( var t in idTxts)
            {
                t.text = _gang.gangId + "";
            }
            foreach (var t in nameTxts)
            {
                t.text = _gang.gangName;
            }
            foreach (var t in desTxts)
            {
                t.text = _gang.introduce;
            }
            int lv = SingletonConfig<S7Config>.instance.CalGangLv(_gang.exp);
            foreach (var t in lvTxts)
            {
                t.text = lv + "";
            }
            foreach (var t in countTxts)
            {
                t.text = _gang.gangCurNum + "/" + _gang.maxLimit;
            }
            // The order of these checks matters. A pending application (isApplay 1) wins even over
            // a full gang; the full state (e.g. 20/20 or above) comes next; otherwise the row is
            // in the normal state.
            if (_gang.isApplay==1)
            {
                waitRoot.SetActive(true);
                normalRoot.SetActive(false);
                fullRoot.SetActive(false);
            }
            else if (_gang.gangCurNum >= _gang.maxLimit)
            {
                waitRoot.SetActive(false);
                normalRoot.SetActive(false);
                fullRoot.SetActive(true);
            }
            else
            {
                waitRoot.SetActive(false);
                normalRoot.SetActive(true);
                fullRoot.SetActive(false);
                // In the normal state the join condition picks one control: FREEENTER shows direct
                // join, PLAYENTER shows apply, and any other condition shows the can't-join tip.
                if (_gang.enterGangCond == EnterGangCondtion.FREEENTER)
                {
                    joinBtt.SetActive(true);
                    applyJoinBtt.SetActive(false);
                    cantJoinTip.SetActive(false);
                    
                }
                else if (_gang.enterGangCond == EnterGangCondtion.PLAYENTER)
                {
                    joinBtt.SetActive(false);
                    applyJoinBtt.SetActive(true);
                    cantJoinTip.SetActive(false);
                }
                else
                {
                    joinBtt.SetActive(false);
                    applyJoinBtt.SetActive(false);
                    cantJoinTip.SetActive(true);
                }
            }


        }

        public void UI_JoinBttClick()
        {
            onJoinBttClick?.Invoke(this);
        }
        public void UI_ViewBttClick()
        {
            onViewBttClick?.Invoke(this);
        }
    }
}
