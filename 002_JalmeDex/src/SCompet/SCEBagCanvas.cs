/*
 * Shows the endless-mode bag as a pausing overlay: Show drops the time scale to 0.0001, disables
 * battle input and rebuilds one card per bag entry, and Hide restores both and runs the close
 * callback at once. Clicking a card toggles its selection and opens the description panel. When
 * that panel closes through its use button, the item's ASCShopItem.Use runs, and on success one
 * copy leaves the bag, the cards are rebuilt, the game is saved and a short use effect plays.
 * _nowSelItem is the single selection shared by the click handler and the panel callback.
 */
using CommonCode;
using Season2;
using JalmeDex;
using System.Collections.Generic;
using UnityEngine;

namespace SCompet
{
    [Path("Canvas_SCompet/SCEBagCanvas", true, true)]
    public class SCEBagCanvas : AComCanvas<SCEBagCanvas>
    {
        public Animator ani;
        /// <summary>
        /// Seconds that Hide waits, through Invoke, before DoHide deactivates the canvas, so the
        /// "hide" animation plays for that long.
        /// </summary>
        public float hideAniTime = 0.35f;
        public UISCEBagItem itemPre;
        public ParticleSystem bgEffect;
        public GameObject useEffectPre;
        public SCEBagItemDesPanel desPanel;
        public UISCEShopItemTipPanel itemTipPanel;
        /// <summary>
        /// Pool of cards cloned from itemPre and reused by position. After Refresh only the first
        /// bag.Count of them are active.
        /// </summary>
        List<UISCEBagItem> _nowItems = new List<UISCEBagItem>();
        UISCEBagItem _nowSelItem;
        /// <summary>
        /// Set by Hide and cleared by Show. It makes repeated Hide calls return early and blocks
        /// card clicks while the hide animation plays.
        /// </summary>
        bool _hiding = false;
        /// <summary>
        /// Use effects still alive, so the next Show can destroy any that outlived their coroutine.
        /// </summary>
        List<GameObject> _nowUseEffects = new List<GameObject>();
        System.Action _onClose;

        void Start()
        {
            // The templates stay inactive; only their clones are switched on.
            itemPre.gameObject.SetActive(false);
            useEffectPre.SetActive(false);
        }

        public void Show(System.Action onClose)
        {
            // Cancels a DoHide still pending from an earlier Hide, so reopening within hideAniTime
            // is not switched off by the old timer.
            this.CancelInvoke();
            _onClose = onClose;
            //关闭背景粒子，防止在子弹时出现
            bgEffect.gameObject.SetActive(false);
            bgEffect.gameObject.SetActive(true);
            this.gameObject.SetActive(true);

            Refresh();
            ani.Play("show");
            _hiding = false;
            //设置时间系统
            Game_ExFunc.timeScaleSet(0.0001f);
            //禁用战斗系统，不再允许拖动等
            ComBattleUtil.EnableBattle(false);
            // Unity reports destroyed objects as null, so entries already removed by their
            // coroutine are skipped.
            foreach (var use in _nowUseEffects)
            {
                if (use != null)
                {
                    GameObject.Destroy(use);
                }
            }
            _nowUseEffects.Clear();
        }

        public void Hide()
        {
            // The early return means _onClose runs at most once for each Show.
            if (_hiding)
            {
                return;
            }
            _hiding = true;
            ComBattleUtil.EnableBattle(true);
            bgEffect.Stop(true);
            //恢复战斗系统
            Game_ExFunc.timeScaleSet(1.0f);
            // When the canvas is already inactive, no animation or timer is started, but _onClose
            // below still runs.
            if (this.gameObject.activeInHierarchy)
            {
                desPanel.gameObject.SetActive(false);
                ani.Play("hide");

                this.Invoke(nameof(DoHide), hideAniTime);
            }
            _onClose?.Invoke();
        }

        void DoHide()
        {
            this.gameObject.SetActive(false);
        }

        void Refresh()
        {
            //先把目前的全关闭
            foreach (var item in _nowItems)
            {
                item.gameObject.SetActive(false);
            }
            var difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);

            //防止多开发人员删掉道具,进行数据纠错处理
            difData.ClearInvalidItem();
            // The loop walks backwards so RemoveAt does not shift entries not yet checked.
            // Example: for bag [A,B,C] with B missing from the shop config, i=2 keeps C, i=1
            // removes B, and i=0 keeps A.
            for (int i = difData.bag.Count - 1; i >= 0; i--)
            {
                var tinfo = difData.bag[i];
                if ( SingletonConfig<SCEndlessConfig>.instance.shopSet.GetItem(tinfo.index)== null)
                {
                    difData.bag.RemoveAt(i);
                }
            }

            // Card i reuses _nowItems[i] or clones a new one. With 3 pooled cards and 5 entries,
            // cards 3 and 4 are created and added.
            for (int i = 0; i < difData.bag.Count; i++)
            {
                UISCEBagItem item;
                if (i < _nowItems.Count)
                {
                    item = _nowItems[i];
                }
                else
                {
                    item = GameObject.Instantiate<UISCEBagItem>(itemPre, itemPre.transform.parent);
                    _nowItems.Add(item);
                }
                item.gameObject.SetActive(true);
                var itemInfo = difData.bag[i];
                item.Show(itemInfo.index);
                // Assigning the handler, rather than adding it, keeps one handler per card across
                // repeated Refresh calls.
                item.onClickEvent =OnItemClick;
                item.Select(false);
            }

            // Cards were just rebound to new entries, so any old selection and its description
            // panel are dropped.
            _nowSelItem = null;
            desPanel.gameObject.SetActive(false);
            itemTipPanel.Show();
        }

        void OnItemClick(UISCEBagItem item)
        {
            if (_hiding)
            {
                return;
            }
            // A second click on the selected card deselects it. desPanel.Hide then calls
            // OnDesPanelHide(false), which finds the selection already cleared.
            if (_nowSelItem == item)
            {
                _nowSelItem.Select(false);
                _nowSelItem = null;
                desPanel.Hide();
                return;
            }
            if (_nowSelItem != null)
            {
                _nowSelItem.Select(false);
            }
            _nowSelItem = item;
            _nowSelItem.Select(true);
            desPanel.Show(item, OnDesPanelHide);
        }

        void OnDesPanelHide(bool value)
        {
            if (value)
            {
                //应用道具
                int itemIndex = _nowSelItem.itemIndex;
                // itemIndex is read before Use, because the callback clears _nowSelItem.
                var item = SingletonConfig<SCEndlessConfig>.instance.shopSet.GetItem(itemIndex).
                    item.loaded.GetComponent<ASCShopItem>();
                item.Use((ret) => {
                    if (ret)
                    {
                        //ok
                        _nowSelItem.Select(false);
                        _nowSelItem = null;
                        // The count drops by one before Refresh, so the rebuilt cards show the new
                        // count or omit the entry.
                        SCEndlessDao.AddBagItem(SCBattleManager.difficultyMode, itemIndex, -1);
                        Refresh();
                        Game_SaveLoad.save(false);
                        SCEndlessBattleUI.instance.RefreshAffixShows();
                        PlayUseEffect();
                    }
                    else
                    {
                        //failed
                        _nowSelItem.Select(false);
                        _nowSelItem = null;
                    }
                });
            }
            else
            {
                //放回原处
                if (_nowSelItem != null)
                {
                    _nowSelItem.Select(false);
                    _nowSelItem = null;
                }
            }
        }

        void PlayUseEffect()
        {

            this.StartCoroutine(DoPlayUseEffect());
        }

        /// <summary>
        /// Uses real time, because the canvas holds the time scale at 0.0001 and a scaled 2 s wait
        /// would last far longer.
        /// </summary>
        System.Collections.IEnumerator DoPlayUseEffect()
        {

            var effect = GameObject.Instantiate(useEffectPre, useEffectPre.transform.parent);
            effect.gameObject.SetActive(true);
            _nowUseEffects.Add(effect);
            yield return new WaitForSecondsRealtime(2f);
            // The effect is null if a later Show has already destroyed it.
            if (effect != null)
            {
                _nowUseEffects.Remove(effect);
                GameObject.Destroy(effect);
            }
        }

    }
}
