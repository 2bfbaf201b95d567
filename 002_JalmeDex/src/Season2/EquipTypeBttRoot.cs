/*
 * Builds five EquipTypeBtt instances from a prefab and stacks them vertically, with the selected
 * one taller than the rest. The buttons are created lazily on first access to nowBtts, and Init
 * just forces that creation. A click animates the layout and raises onSelectEquipTypeEvent.
 * SelectBtt lays the buttons out immediately and raises no event.
 */
using System;
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Season2
{
    public class EquipTypeBttRoot : MonoBehaviour
    {
        public float noramlHeight = 100;
        public float selectHeight = 150;

        public System.Action<EquipType> onSelectEquipTypeEvent;

        public EquipTypeBtt bttPre;

        /// <summary>
        /// Stays null until nowBtts is first read.
        /// </summary>
        private List<EquipTypeBtt> _nowBtts = null;
        private List<EquipTypeBtt> nowBtts
        {
            get
            {
                if (_nowBtts == null)
                {
                    CreateBtts();
                }
                return _nowBtts;
            }
        }

        /// <summary>
        /// Reads the shared static selection, which is set once CreateBtts has run.
        /// </summary>
        public EquipType nowSelectEquipType
        {
            get { return EquipTypeBtt.nowSelectBtt.equipType; }
        }

        private void Start()
        {
            bttPre.gameObject.SetActive(false);
        }

        public void Init()
        {
            var tem = nowBtts;
        }

        private void CreateBtts()
        {
            _nowBtts = new List<EquipTypeBtt>();
            float t = 0;
            // Creates five buttons and casts the indices 0 to 4 to EquipType.
            for (int i = 0; i < 5; i++)
            {
                float btdH;
                if (i == 0)
                {
                    btdH = selectHeight;
                }
                else
                {
                    btdH = noramlHeight;
                }

                var btt = GameObject.Instantiate<EquipTypeBtt>(bttPre, this.transform);
                btt.Init((EquipType)i);
                btt.onSelectEvent = this.OnBttSelect;
                btt.gameObject.SetActive(true);
                _nowBtts.Add(btt);
                var myTran = (btt.transform as RectTransform);
                // Each button's centre sits half its height below the running total. With heights
                // 150 and 100, the centres land at -75, -200, -300, -400 and -500.
                t += btdH * 0.5f;
                myTran.anchoredPosition = new Vector2(0, -t);
                t += btdH * 0.5f;
            }
            // Selecting the first button replaces any earlier shared selection.
            _nowBtts[0].Select(true);
            this.SmoothBttPos(true);
        }

        public void SelectBtt(EquipType equipType)
        {
            var index = (int)equipType;
            nowBtts[index].Select(true);
            this.SmoothBttPos(true);
        }

        private void OnBttSelect(EquipTypeBtt btt)
        {
            this.SmoothBttPos();
            onSelectEquipTypeEvent?.Invoke(btt.equipType);
        }

        private void SmoothBttPos(bool direct = false)
        {
            int index = 0;
            if (EquipTypeBtt.nowSelectBtt != null)
            {
                // IndexOf returns -1 when the shared selection belongs to another root; falling
                // back to 0 makes the first button the tall one.
                index = nowBtts.IndexOf(EquipTypeBtt.nowSelectBtt);
                if (index < 0)
                {
                    index = 0;
                }
            }

            float t = 0;
            for (int i = 0; i < nowBtts.Count; i++)
            {
                float btdH;
                if (i == index)
                {
                    btdH = selectHeight;
                }
                else
                {
                    btdH = noramlHeight;
                }

                var myTran = (nowBtts[i].transform as RectTransform);
                t += btdH * 0.5f;
                var endPos = new Vector2(0, -t);
                t += btdH * 0.5f;
                // Kills any running move so a new layout does not fight an old one.
                myTran.DOKill();
                if (direct)
                {
                    myTran.anchoredPosition = endPos;
                }
                else
                {
                    myTran.DOAnchorPos(endPos, 0.3f).UseCustomTimeScale();
                }
            }
        }


    }
}
