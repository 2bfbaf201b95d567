/*
 * Fills one reward slot from an item string. It parses the string into an equipment definition and
 * saved state. It gives the icon its own material copy tinted by quality, sets the name,
 * background and optional suit display, and shows or hides the legend-property effects, reusing
 * effect instances across calls. It then starts a tilt tween whose completion calls the finish
 * callback, and for super rewards also a scale tween, a delayed camera shake and a different
 * sound.
 */
using CommonCode;
using DG.Tweening;
using JalmeDex;
using System;
using UnityEngine;
using UnityEngine.UI;


namespace SBox
{
    /// <summary>
    /// 礼包式抽奖藏品开启
    /// </summary>
    public class SBoxRewardEquipSlot : MonoBehaviour
    {

        [SerializeField]
        private Button _button;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private Image _bg;

        [SerializeField]
        private Image _suitIcon;

        [SerializeField]
        private Text _name;

        [SerializeField]
        private Text _suitName;

        private Action _onFinish;
        private string _itemStr = string.Empty;
        private Action<string> _onClick;

        [SerializeField]
        private Material[] _materials;

        [SerializeField]
        private AnimationCurve _ScaleCurve;

        private GameObject _fxLegendQualiay;
        private GameObject _fxLegendQualiayEx;
        private Material _iconMat;
        /// <summary>
        /// Passes the item string stored by the last InitSlot, which is empty before any InitSlot
        /// call. Nothing happens if no click handler was supplied.
        /// </summary>
        public void OnClick()
        {
            _onClick?.Invoke(_itemStr);
        }

        /// <summary>
        /// The item string is split by toItemData: element 0 looks up the item definition and
        /// element 1 loads the saved equipment state. The cast to Game_ItemEquip means the string
        /// must describe equipment.
        /// </summary>
        public void InitSlot(string itemStr, int id, bool isSuper, Action onFinish, Action<string> onClick = null)
        {
            _itemStr = itemStr;

            // 装备显示
            string[] info = JalmeDex.Ex.toItemData(_itemStr);
            var data = Game_Item.getPfb(info[0]) as Game_ItemEquip;
            var save = Game_ItemEquip_Save.loadStr(info[1]);
            var quality = save._quality;

            // 刷新图标
            if (_iconMat != null)
            {
                // The previous copy is destroyed first, so calling InitSlot again on a reused slot
                // does not leave orphaned materials behind.
                Destroy(_iconMat);
            }
            // isSuper picks _materials[0], otherwise _materials[1], so the array needs at least
            // two entries. Copying gives this slot a private material to tint.
            _iconMat = new Material(_materials[isSuper ? 0 : 1]);
            _icon.material = _iconMat;
            _icon.sprite = data.rIcon;

            // 刷新品质
            Color qualityColor = Vals.Inst._itemQuaColorBright.getVal<UnityEngine.Color>((int)quality);
            // This tints this slot's own copy of the material, so other icons keep their colour.
            _icon.material.SetColor("_TintColor", qualityColor);

            // 刷新名字
            _name.textSetLocal(data.rGameName);
            _name.color = qualityColor;


            // The background uses the dark colour table, indexed by the same quality value as the
            // bright colour used for the icon and name.
            _bg.color = Vals.Inst._itemQuaColorDark.getVal<UnityEngine.Color>((int)quality);

            var suitName = save._suitName;
            // The suit icon and suit name are shown only when the saved state carries a suit name.
            // If no icon is found for that suit, the old sprite stays visible.
            if (suitName.isNotNull())
            {
                _suitIcon.gameObject.to(true);
                var suitIcon = Vals.Inst._suitCfgs.getSuitIcon(suitName);
                if (suitIcon != null)
                {
                    _suitIcon.sprite = suitIcon;
                    _suitIcon.SetNativeSize();
                }
                _suitName.gameObject.to(true);
                _suitName.textSetLocal(suitName);

            }
            else
            {
                _suitIcon.gameObject.to(false);
                _suitName.gameObject.to(false);

            }

            // 刷新精华相关的特效
            if (save.rRandPropLegend.isNotNull())
            {
                // 刷新基础图标
                var resPath = Vals_LegendProp.Inst._fxEquipPackIconQualiay[(int)save._quality];
                // A missing asset only logs an error, and the extra-effect check below still runs.
                if (resPath == null || resPath.rwAssetPath.isNull())
                {
                    Debug.LogError("未找到对应品质的精华属性特效");
                }
                else
                {
                    if (_fxLegendQualiay != null)
                    {
                        // An existing instance is kept when its name equals the configured
                        // resource name. Otherwise it is destroyed and replaced.
                        if (resPath.rResName != _fxLegendQualiay.name)
                        {
                            _fxLegendQualiay.safeDestory();
                            _fxLegendQualiay = null;
                        }
                    }
                    if (_fxLegendQualiay == null)
                    {
                        _fxLegendQualiay = Instantiate(resPath.loaded, this.transform);
                    }
                    _fxLegendQualiay.SetActive(true);
                }
                // 刷新额外图标
               
                if (Vals_LegendProp.Inst.rIsPropMax(save))
                {
                    // The extra effect appears only when rIsPropMax holds. Otherwise any earlier
                    // instance is hidden but kept for reuse.
                    resPath = Vals_LegendProp.Inst._fxEquipPackIconQualiayEx[(int)save._quality];
                    if (resPath == null || resPath.rwAssetPath.isNull())
                    {
                        Debug.LogError("未找到对应品质的精华属性特效");
                    }
                    else
                    {
                        if (_fxLegendQualiayEx != null)
                        {
                            if (resPath.rResName != _fxLegendQualiayEx.name)
                            {
                                _fxLegendQualiayEx.safeDestory();
                                _fxLegendQualiayEx = null;
                            }
                        }
                        if (_fxLegendQualiayEx == null)
                        {
                            _fxLegendQualiayEx = Instantiate(resPath.loaded, this.transform);
                        }
                        _fxLegendQualiayEx.SetActive(true);


                    }

                }
                else
                {
                    if (_fxLegendQualiayEx != null)
                    {
                        _fxLegendQualiayEx.SetActive(false);
                       
                    }
                }
            }
            else
            {
                // With no legend property, both effects are deactivated rather than destroyed, so
                // a later call can reactivate them.
                if (_fxLegendQualiay != null)
                {
                    _fxLegendQualiay.SetActive(false);
                }
                if (_fxLegendQualiayEx != null)
                {
                    _fxLegendQualiayEx.SetActive(false);
                }
            }



            _onClick = onClick;
            _onFinish = onFinish;
            // This value is the tween duration in seconds: 1 for super, 0.2 otherwise.
            float timeScale = isSuper ? 1f : 0.2f;
            // This sets DOTween's global time scale, which affects every tween in the game, not
            // just this slot.
            DOTween.timeScale = 1f;
            var rt = this.GetComponent<RectTransform>();
            // SetUpdate(true) runs the tween on unscaled time, so it plays even while
            // Time.timeScale is 0.
            transform.DOLocalRotate(new Vector3(0, 0, -CommonCode.Ex.rand(20f)), timeScale).SetEase(Ease.OutQuint).OnComplete(() =>
            {
                _onFinish?.Invoke();

            }).SetUpdate(true);
            if (isSuper)
            {
                rt.DOScale(0, timeScale).SetEase(_ScaleCurve).SetUpdate(true);
                // For super rewards with a 1s duration, the shake starts after 0.5s and lasts
                // 0.5s, so it ends together with the tilt.
                CommonCode.Ex.delayCallAbsLite(timeScale * 0.5f, () => {

                    Camera.main.DOShakePosition(timeScale * 0.5f, 3, 10, 90, true).SetUpdate(true);

                });
                // 更新音效
                JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onOpenTen_show_super"]);

            }
            else
            {
                JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onOpenTen_show"]);
            }
            
        }

        /// <summary>
        /// Kills tweens that target this transform. Killing them skips OnComplete, so a slot
        /// disabled mid-animation never calls _onFinish.
        /// </summary>
        private void OnDisable()
        {
            this.transform.DOKill();
        }

        private void OnDestroy()
        {
            // Frees the private material copy made in InitSlot.
            if (_iconMat != null)
            {
                Destroy(_iconMat);
            }
        }

    }





}
