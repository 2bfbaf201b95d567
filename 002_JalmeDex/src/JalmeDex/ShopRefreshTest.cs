/*
 * Runs a shop restock countdown from an inspector toggle. Setting debug stops the coroutines on
 * the sibling Ui_Shop and on this component, then starts coTimeUpdate. The timer uses
 * realtimeSinceStartup, so time scale does not affect it. The first restock comes leftTime seconds
 * later and then every interval seconds: it rerolls sales for the reached level, closes open
 * descriptions and refreshes the shop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using System;

namespace JalmeDex
{
    public class ShopRefreshTest : MonoBehaviour
    {
        
        public float leftTime = 60;
        public float interval = 3600;
        public Text timeTxt;
        public bool debug;
        Ui_Shop _shop;

        void Start()
        {
            _shop = GetComponent<Ui_Shop>();
        }
        void Update()
        {
            if (debug)
            {
                debug = false;
                _shop.StopAllCoroutines();
                this.StopAllCoroutines();
                this.StartCoroutine(coTimeUpdate());
            }
        }
        IEnumerator coTimeUpdate()
        {
            
            float _refresTime = Time.realtimeSinceStartup + leftTime;
            while (true)
            {
                if (_refresTime < Time.realtimeSinceStartup)
                {
                    _refresTime = Time.realtimeSinceStartup + interval;
                    Vals.Inst.randShopSales(Game_SaveLoad.rwReachLevel, true);
                    Game_ExFunc.closeAllDesc();
                    _shop.refresh();
                }
                else
                {
                    float newTime = _refresTime - Time.realtimeSinceStartup;
                    SetTime(newTime);
                }
                yield return null;
            }

        }

        void SetTime(float leftTime)
        {
            TimeSpan span = TimeSpan.FromSeconds(leftTime);
            // Hours use TotalHours, so they can exceed 24: 3725 s shows 01:02:05 and 90000 s shows
            // 25:00:00.
            timeTxt.textSet(string.Format("{0:#00}:{1:#00}:{2:#00}", (int)span.TotalHours, span.Minutes, span.Seconds), LangPack.rFontL);
        }
    }
}
