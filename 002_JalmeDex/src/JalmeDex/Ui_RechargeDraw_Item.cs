/*
 * Drives one prize slot of a recharge draw panel. Show stores the prize config, refreshes the
 * quality state, stock text, quantity label and icon, and rewires the description button. The slot
 * reads shared effect prefabs, icon data and the panel's animation flag from _root, and it reads
 * stock counts from GActivity_RechargeDrawConfig.rInfo. During the draw, the panel calls
 * ShowSelect, ShowSelectGhost and ShowWinning, which attach effects under _eff. For multi-item
 * prizes, ShowWinning also pops the won item's icon with a curve-driven tween. Show must run
 * before the Refresh and Btn methods, because they all read _prizeCfg.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_RechargeDraw_Item : MonoBehaviour
    {
        /// <summary>
        /// This is the fraction of a 192-unit box that the icon's longer side fills after
        /// RefreshIcon scales it.
        /// </summary>
        [SerializeField] private float _iconBaseScale = 0.8f;
        [SerializeField] private Ui_RechargeDraw _root;
        [SerializeField] private CustomUiState _uiState;
        [SerializeField] private Image _icon;
        [SerializeField] private Text _textNum;
        [SerializeField] private Text _textStock;
        [SerializeField] private GameObject _eff;
        [SerializeField] private Image _tweenItemIcon;

        /// <summary>
        /// Show assigns this field, and every other method here reads it.
        /// </summary>
        public RechargeDrawDataCfg.RechargeDrawPrizeCfg _prizeCfg;
        [SerializeField] private Button _btnDesc;
        /// <summary>
        /// This looping effect is created lazily by RefreshStock for in-stock quality 3 prizes, and
        /// after that it is only toggled on and off.
        /// </summary>
        private GameObject _effLoop;
        /// <summary>
        /// This particle is instantiated on the first ShowSelectGhost and reused on later calls.
        /// </summary>
        private ParticleSystem _effSelectGhost;

        /// <summary>
        /// This holds the last icon-pop tween, so the next win can kill it before starting a new
        /// one.
        /// </summary>
        private Tweener _tween;
        
        /// <summary>
        /// Hides the ghost particle when the slot is disabled; ShowSelectGhost reactivates and
        /// replays it later.
        /// </summary>
        private void OnDisable()
        {
            if (_effSelectGhost != null)
            {
                _effSelectGhost.gameObject.SetActive(false);
            }
        }

        public void Show(RechargeDrawDataCfg.RechargeDrawPrizeCfg prizeCfg)
        {
            _prizeCfg = prizeCfg;

            RefreshQuality();
            RefreshStock();
            RefreshNum();
            RefreshIcon();
            // Listeners are cleared before adding, so repeated Show calls leave a single
            // BtnShowDesc handler.
            _btnDesc.onClick.RemoveAllListeners();
            _btnDesc.onClick.AddListener(BtnShowDesc);
            _eff.gameObject.SetActive(true);
            // Hides the icon left over from an earlier ShowWinning tween.
            _tweenItemIcon.gameObject.SetActive(false);
        }

        public void RefreshQuality()
        {
            // The state name is built from the quality number; for example, quality 3 selects
            // "quality3".
            _uiState.Change("quality" + _prizeCfg._quality);
        }

        /// <summary>
        /// A customRemainCount of zero or more replaces the stored remaining count, and the default
        /// of -1 keeps it. For example, with 5 of 10 remaining, passing 2 shows "2/10".
        /// </summary>
        public void RefreshStock(int customRemainCount = -1)
        {
            int remain;
            int totality;
            GActivity_RechargeDrawConfig.rInfo.GetRemainAndTotality(_prizeCfg, out remain, out totality);
            if (customRemainCount >= 0)
            {
                remain = customRemainCount;
            }

            if (remain > 0)
            {
                _uiState.Change("inStock");
                // Only quality 3 prizes that are in stock show the loop effect; other cases hide
                // it if it already exists.
                if (_prizeCfg._quality == 3)
                {
                    if (_effLoop == null)
                    {
                        _effLoop = UnityEngine.Object.Instantiate(_root._fxHighQuaLoop.loaded, _eff.transform);
                    }

                    _effLoop.SetActive(true);
                }
                else
                {
                    if (_effLoop)
                    {
                        _effLoop.SetActive(false);
                    }
                }
            }
            else
            {
                _uiState.Change("nonstock");
                if (_effLoop)
                {
                    _effLoop.SetActive(false);
                }
            }

            // The total always comes from the config, even when the remaining count is overridden.
            _textStock.textSet($"{remain}/{totality}");
        }

        public void RefreshNum()
        {
            string str = "";
            // A "+N" label appears only for a single-item prize whose num is above 1; for example,
            // num 5 shows "+5". Multi-item prizes and a num of 1 get an empty label.
            if (_prizeCfg._items.Length == 1)
            {
                if (_prizeCfg._items[0]._item.num > 1)
                {
                    str = "+" + _prizeCfg._items[0]._item.num.ToString();
                }
            }

            _textNum.textSet(str);
        }

        public void RefreshIcon()
        {
            // Without an icon id the first item's own icon is used; otherwise the sprite comes
            // from the panel's _iconData entry with a matching id.
            if (_prizeCfg._iconId.isNull())
            {
                _icon.sprite = _prizeCfg._items[0]._item.GetIcon();
            }
            else
            {
                var iconData = _root._iconData.find(val => val._iconId == _prizeCfg._iconId);
                if (iconData == null)
                {
                    Debug.LogError("未找到对应图片，请检查预设配置！");
                    // When no entry is found, the method returns before resizing, so the previous
                    // sprite and scale stay.
                    return;
                }

                _icon.sprite = iconData._icon;
            }

            // The icon is scaled uniformly so that its longer native side becomes 192 *
            // _iconBaseScale. For example, a 256x128 sprite with base 0.8 gets scale 192/256*0.8 =
            // 0.6 and shows 153.6 units wide.
            _icon.SetNativeSize();
            var size = Ex.max(_icon.rectTransform.sizeDelta.x, _icon.rectTransform.sizeDelta.y);
            var scale = 192f / size * _iconBaseScale;
            _icon.rectTransform.localScale = new Vector2(scale, scale);
        }

        public void ShowSelect()
        {
            // _fxSelect is a single object on the panel. Reparenting it under this slot's _eff
            // moves the highlight here and off any other slot.
            _root._fxSelect.transform.parent = _eff.transform;
            _root._fxSelect.transform.localPosition = Vector3.zero;
            _root._fxSelect.transform.localScale = Vector3.one;
            _root._fxSelect.gameObject.SetActive(true);
            Ex.fmod_eventPlay("", "UI/Lottery_Item_Highlight");
        }
        public void ShowSelectGhost()
        {
            // The first call instantiates the prefab; later calls reactivate and replay the kept
            // instance.
            if (_effSelectGhost == null)
            {
                var eff = UnityEngine.Object.Instantiate(_root._fxSelectGhost.loaded, _eff.transform);
                _effSelectGhost = eff.GetComponent<ParticleSystem>();
            }
            else
            {
                _effSelectGhost.gameObject.SetActive(true);
                _effSelectGhost.Play();
            }
        }

        public void ShowWinning(RechargeDrawDataCfg.RechargeDrawPrizeCfg.PrizeItemCfg prize, int quality)
        {
            // The winner effect follows this slot's configured quality (1 or below is normal,
            // anything higher is high), while the sound below follows the quality argument.
            if (_prizeCfg._quality <= 1)
            {
                UnityEngine.Object.Instantiate(_root._fxNormalWinners.loaded, _eff.transform);
            }
            else
            {
                UnityEngine.Object.Instantiate(_root._fxHighWinners.loaded, _eff.transform);
            }

            if (quality > 1)
            {
                Ex.fmod_eventPlay("", "UI/Lottery_Item_Twinkle_Rare");
            }
            else
            {
                Ex.fmod_eventPlay("", "UI/Lottery_Item_Twinkle");
            }

            // The icon pop runs only for multi-item prizes, to show which item was won.
            if (_prizeCfg._items.Length > 1)
            {
                if (_tween != null)
                {
                    // Kill(true) completes the previous tween, so its OnComplete hides the icon
                    // before the icon is reused.
                    _tween.Kill(true);
                }

                // This sets DOTween's global time scale, which affects every tween, not only this
                // one.
                DOTween.timeScale = 1f;

                _tweenItemIcon.sprite = prize._item.GetIcon();
                _tweenItemIcon.SetNativeSize();
                _tweenItemIcon.transform.localScale = Vector3.zero;
                var color = _tweenItemIcon.color;
                color.a = 0;
                _tweenItemIcon.color = color;
                _tweenItemIcon.gameObject.SetActive(true);
                // Tweens a value from 0 to 1 over randPrizeAniTime, and each step samples the
                // scale and alpha curves. SetUpdate(true) runs it on unscaled time.
                _tween = DOTween.To(() => 0f,
                        val =>
                        {
                            // Unity's overloaded == reports a destroyed component as null, so a
                            // tween outliving the slot stops writing to it.
                            if (this == null)
                            {
                                return;
                            }

                            var scale = GActivity_RechargeDrawConfig.rAniData.randPrizeScaleCurve.Evaluate(val);
                            _tweenItemIcon.rectTransform.localScale = new Vector3(scale, scale, 1);
                            var alpha = GActivity_RechargeDrawConfig.rAniData.randPrizeAlphaCurve.Evaluate(val);
                            // color is a captured copy of the icon colour; only its alpha changes
                            // on each step.
                            color.a = alpha;
                            _tweenItemIcon.color = color;
                        }, 1f, GActivity_RechargeDrawConfig.rAniData.randPrizeAniTime)
                    .SetUpdate(true)
                    .OnComplete(() => { _tweenItemIcon.gameObject.SetActive(false); });
            }
        }

        /// <summary>
        /// Does nothing while the panel plays its animation. A single-item prize shows the custom
        /// icon description when it has an icon id, and otherwise the item's own description chosen
        /// by rwType. A multi-item prize shows a description only when it has an icon id.
        /// </summary>
        public void BtnShowDesc()
        {
            if (_root.rIsPlayingAni)
            {
                return;
            }

            if (_prizeCfg._items.Length == 1)
            {
                if (_prizeCfg._iconId.isNotNull())
                {
                    var iconData = GetIconData(_prizeCfg._iconId);
                    if (iconData != null)
                    {
                        Ui_Desc_ItemRune.ShowDesc(iconData._icon, iconData._langName, iconData._langDesc);
                    }
                }
                else
                {
                    if (Game_CompositeItem.eCompositeItem.item == _prizeCfg._items[0]._item.rwType)
                    {
                        _prizeCfg._items[0]._item.ShowItemDesc("shop");
                    }
                    else
                    {
                        _prizeCfg._items[0]._item.ShowNotItemDesc();
                    }
                }
            }
            else
            {
                if (_prizeCfg._iconId.isNotNull())
                {
                    var iconData = GetIconData(_prizeCfg._iconId);
                    if (iconData != null)
                    {
                        Ui_Desc_ItemRune.ShowDesc(iconData._icon, iconData._langName, iconData._langDesc);
                    }
                }
            }
        }

        /// <summary>
        /// Searches _root._iconData using the prize config's icon id, logs and returns null when
        /// nothing matches.
        /// </summary>
        public IconData GetIconData(string iconId)
        {
            var iconData = _root._iconData.find(val => val._iconId == _prizeCfg._iconId);
            if (iconData == null)
            {
                Debug.LogError("获取Icon异常！请检查配置！");
                return null;
            }

            return iconData;
        }
    }
}
