/*
 * Shows the end-of-season reward panel and grants the rewards it lists. Show starts coShow. coShow
 * picks the all-player rank or the new-player rank and looks up the first rank tier the player
 * falls within. If no tier matches, it stores -1 for that season and stops. If one matches, it
 * stores the rank, builds one item entry per reward, grants the rewards, saves and scales the
 * panel in under a near-zero game time scale. Hide plays an effect, scales the panel out, restores
 * music volume and time scale, and saves. The static Glb instance is set in onInit and cleared in
 * ui_destroy. _isShowed is true while a show is in progress or on screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// Inspector entry for a reward key that has no item config. key is matched against the reward
    /// entry's first field, and items is granted only for generic "Skin" keys.
    /// </summary>
    [Serializable]
    public class Ui_SeasonAwardData
    {
        public string key;
        public Sprite icon;
        public string[] items;
    }
    /// <summary>
    /// Inspector settings for a season and overriding ranks, with 0 meaning unused.
    /// </summary>
    [Serializable]
    public class Ui_SeasonAwardTestModeData
    {
        [Header("需要测试的赛季编号，当前赛季的取vals_season中的seasonRankID")]
        public int seasonID;
        [Header("设置总排名（所有玩家）,填0则不使用")]
        public int seasonRank;
        [Header("设置新玩家排名,填0则不使用")]
        public int seasonNewRank;
    }

    public class Ui_SeasonAward : Ui_Generic_ex
    {
        [SerializeField]
        private RectTransform _view;
        [SerializeField]
        private GameObject _shadow;
        [SerializeField]
        private Text _textTitle;
        [SerializeField]
        private Color[] _cTextTitleRank;
        [SerializeField]
        private Color[] _cOutLineTitleRank;
        [SerializeField]
        private GameObject _effParent;
        [SerializeField]
        private GameObject _eff;

        [SerializeField]
        private GameObject _itemCup;
        [SerializeField]
        private GameObject _item;

        [SerializeField]
        private Ui_SeasonAwardData[] _data;

        /// <summary>
        /// Cloned reward entries from the last show, destroyed at the start of the next show.
        /// </summary>
        private int _selfAllRank = 0;
        private int _curCfgIndex = 0;

        private bool isShowAllRank = true;//是否显示总排名
        private bool isShowSeasonRank = true;//是否显示专服排名

        /// <summary>
        /// Duration in seconds of the scale-in and scale-out tweens, also used for the button
        /// locks.
        /// </summary>
        private float _doScaleTime = 0.3f;
        List<GameObject> _items = new List<GameObject>();

        /// <summary>
        /// Set at the start of coShow. It is cleared on an early exit or when coHide finishes, so
        /// it stays true while the panel is shown.
        /// </summary>
        public bool _isShowed = false;

        /// <summary>
        /// Registers this panel as the Glb instance and hides the shadow and both item templates.
        /// If the save flag rwIsResetS4State is set, any stored new-player rank above -2 for season
        /// ID 401 is lowered to -2, the flag is cleared and the save is written.
        /// </summary>
        protected override void onInit()
        {
            Glb<Ui_SeasonAward>.Inst = this;

            _shadow.gameObject.SetActive(false);

            _item.gameObject.SetActive(false);
            _itemCup.gameObject.SetActive(false);

            if (Game_SaveLoad.rwIsResetS4State == true)
            {
                if (Game_SaveLoad.GetSeasonNewPlayRank(401) > -2)
                {
                    Game_SaveLoad.SetSeasonNewPlayRank(401, -2);
                }

                Game_SaveLoad.rwIsResetS4State = false;
                Game_SaveLoad.save(false, null, null);
            }
        }
        public void Show(int selfAllRank, int selfSeasonRank, Vals_SeasonAward.seasonAwardData cfg, bool isShowAllRank)
        {
            // Runs on this component's coroutines, so the object must be active.
            StartCoroutine(coShow(selfAllRank, selfSeasonRank, cfg, isShowAllRank));
        }

        IEnumerator coShow(int selfAllRank, int selfSeasonRank, Vals_SeasonAward.seasonAwardData cfg, bool isShowAllRank)
        {
            _isShowed = true;

            // Game time is almost frozen while the panel is prepared, and the tweens below use
            // unscaled time.
            Game_ExFunc.timeScaleSet(0.00001f);
            // Clones from an earlier show are destroyed so rewards don't pile up.
            foreach (var i in _items)
            {
                i.safeDestory();
            }
            _items.Clear();

            _view.localScale = Vector3.zero;

            // Ranks -3 and -1 mean nothing to show. Normal time is restored only if this panel is
            // the topmost UI.
            int selfRank = isShowAllRank ? selfAllRank : selfSeasonRank;
            if (selfRank == -3 || selfRank == -1)
            {
                if (Game_SaveLoad.IsLastUI(gameObject) == true)
                    Game_ExFunc.timeScaleSet(1f);
                _isShowed = false;
                yield break;
            }


            // The rank thresholds and medal sprites come from the matching parallel arrays in cfg.
            var medalSprite = isShowAllRank ? cfg._allRankMedalSP : cfg._seasonRankMedalSP;
            var rankNum = isShowAllRank ? cfg._allRank : cfg._seasonRank;

            string s = "";
            Sprite seasonIcon = null;
            var hasReward = false;

            // Takes the first tier whose threshold is at least the player's rank. With thresholds
            // {1, 10, 100} and rank 7, tier 1 is chosen. Rank 0 or below never matches. The loop
            // stops with an error if there are fewer medal sprites than thresholds.
            for (int i = 0; i < rankNum.Length; i++)
            {
                if (i >= medalSprite.Length)
                {
                    Debug.LogError("赛季奖励 勋章图片数组异常。");
                    break;
                }

                if (selfRank <= rankNum[i] && selfRank > 0)
                {
                    _itemCup.gameObject.SetActive(true);

                    seasonIcon = medalSprite[i];
                    if (cfg._seasonRankItem.Length > i)
                        s = cfg._seasonRankItem[i];

                    // Tier 0 uses title colors 0 and every later tier uses colors 1, so both color
                    // arrays need at least two entries.
                    CommonCode.Ex.uiText(_itemCup, "textTitle").color = _cTextTitleRank[i > 0 ? 1 : 0];
                    CommonCode.Ex.uiText(_itemCup, "textTitle").GetComponent<Outline2>().OutlineColor = _cOutLineTitleRank[i > 0 ? 1 : 0];

                    hasReward = true;

                    break;
                }
            }

            // No matching tier stores -1 for this season. Show treats -1 as nothing to show, so
            // the panel won't appear for it again.
            if (hasReward == false)
            {
                if (isShowAllRank)
                {
                    Game_SaveLoad.SetSeasonAllRank(cfg._seasonID, -1);
                }
                else
                {
                    Game_SaveLoad.SetSeasonNewPlayRank(cfg._seasonID, -1);
                }

                _isShowed = false;
                yield break;
            }

            // The rank is stored before the rewards are granted. A later show for this rank
            // reaches the reward step again, because only -1 and -3 stop it early.
            if (isShowAllRank)
            {
                Game_SaveLoad.SetSeasonAllRank(cfg._seasonID, selfRank);
            }
            else
            {
                Game_SaveLoad.SetSeasonNewPlayRank(cfg._seasonID, selfRank);
            }


            CommonCode.Ex.uiImage(_itemCup, "icon").sprite = seasonIcon;
            CommonCode.Ex.textSet(CommonCode.Ex.uiText(_itemCup, "textRank"), selfRank.ToString());
            CommonCode.Ex.textSet(CommonCode.Ex.uiText(_itemCup, "textDesc"), string.Format(CommonCode.Ex.local("ui_seasonAward_desc"), cfg._seasonNum, selfRank), LangPack.rFontS);

            CommonCode.Ex.textSet(_textTitle, string.Format(CommonCode.Ex.local("ui_seasonAward_title"), cfg._seasonNum));

            // The reward string holds space-separated entries, each "key,count", for example
            // "seasonCoin,50 someItem,3". Empty entries from repeated spaces are skipped.
            if (CommonCode.Ex.isNotNull(s))
            {
                string[] items;
                if (s.Contains(' '))
                {
                    items = s.Split(' ');
                }
                else
                {
                    items = new string[1] { s };
                }

                for (int i = 0; i < items.Length; i++)
                {
                    if (CommonCode.Ex.isNull(items[i]))
                    {
                        continue;
                    }

                    var ss = items[i].Split(',');

                    // A key with an item config is used as an item. A key without one is looked up
                    // in _data, and a key found in neither is skipped.
                    var cfg2 = Game_Item.getPfb(ss[0]);
                    if (cfg2 == null)
                    {
                        var dd = CommonCode.Ex.find(_data, data => data.key == ss[0]);
                        if (dd != null)
                        {
                            var itemGo = Instantiate(_item, _item.transform.parent);
                            itemGo.gameObject.SetActive(true);

                            _items.Add(itemGo);

                            // Named skin keys show the inspector icon at 0.6 scale with no count
                            // and grant one of each of four fixed skin parts.
                            if (dd.key == "archangelSkin")
                            {
                                CommonCode.Ex.uiImage(itemGo, "icon").sprite = dd.icon;
                                CommonCode.Ex.uiImage(itemGo, "icon").SetNativeSize();
                                CommonCode.Ex.uiImage(itemGo, "icon").transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                                CommonCode.Ex.uiText(itemGo, "textNum").gameObject.SetActive(false);
                                CommonCode.Ex.textSetLocal(CommonCode.Ex.uiText(itemGo, "textDesc"), "ui_seasonAward_archangelSkin", LangPack.rFontS);

                                Game_SaveLoad.addItem("skin_archangel_head", 1, true);
                                Game_SaveLoad.addItem("skin_archangel_feet", 1, true);
                                Game_SaveLoad.addItem("skin_archangel_misc", 1, true);
                                Game_SaveLoad.addItem("skin_archangel_body", 1, true);
                            }
                            else if (dd.key == "zeusSkin")
                            {
                                CommonCode.Ex.uiImage(itemGo, "icon").sprite = dd.icon;
                                CommonCode.Ex.uiImage(itemGo, "icon").SetNativeSize();
                                CommonCode.Ex.uiImage(itemGo, "icon").transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                                CommonCode.Ex.uiText(itemGo, "textNum").gameObject.SetActive(false);
                                CommonCode.Ex.textSetLocal(CommonCode.Ex.uiText(itemGo, "textDesc"), "ui_seasonAward_zeusSkin", LangPack.rFontS);

                                Game_SaveLoad.addItem("skin_zeus_head", 1, true);
                                Game_SaveLoad.addItem("skin_zeus_body", 1, true);
                                Game_SaveLoad.addItem("skin_zeus_feet", 1, true);
                                Game_SaveLoad.addItem("skin_zeus_misc", 1, true);
                            }
                            else if (dd.key == "anubisSkin")
                            {
                                CommonCode.Ex.uiImage(itemGo, "icon").sprite = dd.icon;
                                CommonCode.Ex.uiImage(itemGo, "icon").SetNativeSize();
                                CommonCode.Ex.uiImage(itemGo, "icon").transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                                CommonCode.Ex.uiText(itemGo, "textNum").gameObject.SetActive(false);
                                CommonCode.Ex.textSetLocal(CommonCode.Ex.uiText(itemGo, "textDesc"), "ui_seasonAward_zeusSkin", LangPack.rFontS);

                                Game_SaveLoad.addItem("skin_anubis_head", 1, true);
                                Game_SaveLoad.addItem("skin_anubis_body", 1, true);
                                Game_SaveLoad.addItem("skin_anubis_feet", 1, true);
                                Game_SaveLoad.addItem("skin_anubis_misc", 1, true);
                            }
                            else if (dd.key == "apolloSkin")
                            {
                                CommonCode.Ex.uiImage(itemGo, "icon").sprite = dd.icon;
                                CommonCode.Ex.uiImage(itemGo, "icon").SetNativeSize();
                                CommonCode.Ex.uiImage(itemGo, "icon").transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                                CommonCode.Ex.uiText(itemGo, "textNum").gameObject.SetActive(false);
                                CommonCode.Ex.textSetLocal(CommonCode.Ex.uiText(itemGo, "textDesc"), "ui_seasonAward_zeusSkin", LangPack.rFontS);

                                Game_SaveLoad.addItem("skin_apollo_head", 1, true);
                                Game_SaveLoad.addItem("skin_apollo_body", 1, true);
                                Game_SaveLoad.addItem("skin_apollo_feet", 1, true);
                                Game_SaveLoad.addItem("skin_apollo_misc", 1, true);
                            }
                            else if (dd.key == "spartanSkin")
                            {
                                CommonCode.Ex.uiImage(itemGo, "icon").sprite = dd.icon;
                                CommonCode.Ex.uiImage(itemGo, "icon").SetNativeSize();
                                CommonCode.Ex.uiImage(itemGo, "icon").transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                                CommonCode.Ex.uiText(itemGo, "textNum").gameObject.SetActive(false);
                                CommonCode.Ex.textSetLocal(CommonCode.Ex.uiText(itemGo, "textDesc"), "ui_seasonAward_zeusSkin", LangPack.rFontS);

                                Game_SaveLoad.addItem("skin_Spartan_misc", 1, true);
                                Game_SaveLoad.addItem("skin_Spartan_body", 1, true);
                                Game_SaveLoad.addItem("skin_Spartan_head", 1, true);
                                Game_SaveLoad.addItem("skin_Spartan_feet", 1, true);
                            }
                            else if (dd.key == "poseidonSkin")
                            {
                                CommonCode.Ex.uiImage(itemGo, "icon").sprite = dd.icon;
                                CommonCode.Ex.uiImage(itemGo, "icon").SetNativeSize();
                                CommonCode.Ex.uiImage(itemGo, "icon").transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                                CommonCode.Ex.uiText(itemGo, "textNum").gameObject.SetActive(false);
                                CommonCode.Ex.textSetLocal(CommonCode.Ex.uiText(itemGo, "textDesc"), "ui_seasonAward_zeusSkin", LangPack.rFontS);

                                Game_SaveLoad.addItem("skin_poseidon_misc", 1, true);
                                Game_SaveLoad.addItem("skin_poseidon_body", 1, true);
                                Game_SaveLoad.addItem("skin_poseidon_head", 1, true);
                                Game_SaveLoad.addItem("skin_poseidon_feet", 1, true);
                            }
                            else if (dd.key.Contains("Skin"))
                            {
                                CommonCode.Ex.uiImage(itemGo, "icon").sprite = dd.icon;
                                CommonCode.Ex.uiImage(itemGo, "icon").SetNativeSize();
                                CommonCode.Ex.uiImage(itemGo, "icon").transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                                CommonCode.Ex.uiText(itemGo, "textNum").gameObject.SetActive(false);
                                CommonCode.Ex.textSetLocal(CommonCode.Ex.uiText(itemGo, "textDesc"), "ui_seasonAward_zeusSkin", LangPack.rFontS);

                                foreach (var item in dd.items)
                                {
                                    Game_SaveLoad.addItem(item, 1, true);
                                }
                            }
                            else if (dd.key == "seasonCoin")
                            {
                                CommonCode.Ex.uiImage(itemGo, "icon").sprite = dd.icon;
                                CommonCode.Ex.uiImage(itemGo, "icon").SetNativeSize();
                                CommonCode.Ex.uiImage(itemGo, "icon").transform.localScale = new Vector3(1, 1f, 1f);
                                var textNum = CommonCode.Ex.uiText(itemGo, "textNum");
                                CommonCode.Ex.textSet(textNum, "x" + ss[1]);
                                CommonCode.Ex.textSetLocal(CommonCode.Ex.uiText(itemGo, "textDesc"), "ui_seasonCoin", LangPack.rFontS);
                                textNum.gameObject.SetActive(true);

                                Game_SaveLoad.rwSeasonCoin += int.Parse(ss[1]);
                            }
                        }
                    }
                    else if (cfg2.rType == eItemType.goods)
                    {
                        var itemGo = Instantiate(_item, _item.transform.parent);
                        itemGo.gameObject.SetActive(true);

                        _items.Add(itemGo);

                        CommonCode.Ex.uiImage(itemGo, "icon").sprite = cfg2.rIcon;
                        CommonCode.Ex.uiImage(itemGo, "icon").SetNativeSize();
                        CommonCode.Ex.uiImage(itemGo, "icon").transform.localScale = new Vector3(0.8f, 0.8f, 1f);
                        CommonCode.Ex.uiText(itemGo, "textNum").gameObject.SetActive(true);
                        CommonCode.Ex.textSet(CommonCode.Ex.uiText(itemGo, "textNum"), "x" + ss[1]);
                        CommonCode.Ex.textSetLocal(CommonCode.Ex.uiText(itemGo, "textDesc"), cfg2.rGameName, LangPack.rFontS);

                        Game_SaveLoad.addItem(ss[0], int.Parse(ss[1]), true);
                    }
                }
            }

            // Rewards are saved before the panel is shown, so they persist even if the panel is
            // closed early.
            Game_SaveLoad.save(false);


            // Waits one frame so the new entries exist before the panel scales in.
            yield return 0;


            transform.localScale = Vector3.one;

            Ex.fmod_volume("bgm", 0.5f);

            DOTween.timeScale = 1;
            // DOTween and game time scales are set separately. The scale tween uses
            // SetUpdate(true), so it runs on real time at 0.001 game time scale.
            Game_ExFunc.timeScaleSet(0.001f);
            // Blocks buttons for the length of the scale-in tween.
            CommonCode.Ex.isLocked("btn", _doScaleTime);

            _shadow.gameObject.SetActive(true);
            _view.transform.DOKill();
            _view.transform.DOScale(Vector3.one, _doScaleTime).SetUpdate(true);

            Ex.fmod_eventPlay("", "UI/season_reward_show");


        }




        public void Hide()
        {
            // Blocks buttons at once. coHide then extends the lock to the effect time plus the
            // scale-out time, 0.7 + 0.3 = 1.0 s by default.
            CommonCode.Ex.isLocked("btn", 0.5f);

            StartCoroutine(coHide());
        }

        IEnumerator coHide()
        {
            var effTime = 0.7f;
            var go = Instantiate(_eff, _effParent.transform);
            go.gameObject.to(true);

            CommonCode.Ex.isLocked("btn", _doScaleTime + effTime);

            // Waits in real time because game time is nearly stopped while the panel is open.
            yield return new WaitForSecondsRealtime(effTime);

            _view.transform.DOKill();
            _view.transform.DOScale(Vector3.zero, _doScaleTime).SetUpdate(true);
            yield return new WaitForSecondsRealtime(_doScaleTime);

            yield return 0;

            _shadow.gameObject.SetActive(false);

            DOTween.timeScale = 1;
            Ex.fmod_volume("bgm", 1f);


            // Normal time is restored only if this panel is the topmost UI, so another open panel
            // keeps the game paused.
            if (Game_SaveLoad.IsLastUI(gameObject) == true)
                Game_ExFunc.timeScaleSet(1f);

            _isShowed = false;

            Game_SaveLoad.save(true);
        }




        /// <summary>
        /// Kills any running scale tween and restores time scale as Hide does. It then clears the
        /// static instance so callers stop using this panel, saves arena data and destroys the
        /// object.
        /// </summary>
        public override void ui_destroy()
        {
            base.ui_destroy();

            _view.transform.DOKill(false);

            if (Game_SaveLoad.IsLastUI(gameObject) == true)
                Game_ExFunc.timeScaleSet(1f);

            Glb<Ui_SeasonAward>.Inst = null;

            Game_GlbFunc.saveArenaData();

            Ex_GameObject.safeDestory(this.gameObject);
        }

    }
}
