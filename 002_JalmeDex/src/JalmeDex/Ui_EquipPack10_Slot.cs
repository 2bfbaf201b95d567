/*
 * Sets up and animates one result card when a ten-item equipment pack is opened. InitSlot parses
 * the item string into a prefab id and a save string. From these it fills the icon, name, quality
 * colours, recommendation mark, suit badge and legend-property effects. The card then flies from
 * the centre to its place in a grid of two rows of five. A super pack uses a slower variant that
 * scales the card and shakes the camera. onFinish fires when the rotation tween completes, and
 * OnClick later reports the stored item string.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CommonCode;
using System;
using TMPro;

namespace JalmeDex
{
    public class Ui_EquipPack10_Slot : MonoBehaviour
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
        /// <summary>
        /// Item string given to InitSlot; OnClick passes it to the click callback, if one was
        /// given.
        /// </summary>
        private string _itemStr = string.Empty;
        private Action _onFinish;
        private Action<string> _onClick;

        [SerializeField]
        private Material[] _materials;
        [SerializeField]
        private AnimationCurve _ScaleCurve;
        [SerializeField]
        private GameObject _bdRecommend;
        
        private GameObject _fxLegendQualiay;
        private GameObject _fxLegendQualiayEx;
        /// <summary>
        /// Material owned by this slot, created in InitSlot and destroyed when replaced or when the
        /// slot is destroyed.
        /// </summary>
        private Material _iconMat;

        private void OnDestroy()
        {
            if (_iconMat != null) Destroy(_iconMat);
        }
        
        /// <summary>
        /// 这个物体上面按钮的点击事件
        /// </summary>
        public void OnClick() 
        { 
            Ex.log("click!"+_itemStr,Color.red);
            _onClick?.Invoke(_itemStr);
        }

        public void InitSlot(string itemStr, int id, bool isSuper, Action onFinish, Action<string> onClick = null) 
        {
            _itemStr = itemStr;
            // Element 0 is used as the prefab id and element 1 as the save string.
            var itemData = Ex.toItemData(_itemStr);
            
            //装备信息
            Game_ItemEquip itemPfb = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
            Game_ItemEquip_Save itemSave = Game_ItemEquip_Save.loadStr(itemData[1]);

            //物体显示处理
            eItemQuality q = itemSave._quality;
            if (_iconMat != null) Destroy(_iconMat);
            // Material 1 is used for super packs and 0 otherwise; the old copy is destroyed first,
            // so repeated InitSlot calls leave no materials behind.
            _iconMat = new Material(_materials[isSuper ? 1 : 0]);
            _icon.material = _iconMat;
            _icon.sprite = itemPfb.rIcon;
            // The quality value indexes both colour tables: the bright colour tints the icon and
            // name, and the dark colour tints the background.
            var color = Ex.getVal(Vals.Inst._itemQuaColorBright, (int)q);
            // Each slot uses its own copy of the material, so the tint here changes only this icon.
            _icon.material.SetColor("_TintColor", color);
            _name.textSetLocal(itemPfb.rGameName, LangPack.rFontS);
            _name.color = color;
            _bg.color = Ex.getVal(Vals.Inst._itemQuaColorDark, (int)q);

            _bdRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendEquip(itemData[0]));

            //处理套装
            var suitName = itemSave._suitName;
            if (suitName.isNotNull()) 
            {
                _suitIcon.gameObject.to(true);
                // The badge is shown even when no suit icon is found, and then keeps its previous
                // sprite.
                var suitIcon = Vals.Inst._suitCfgs.getSuitIcon(suitName);
                if (suitIcon != null)
                {
                    _suitIcon.sprite = suitIcon;
                    _suitIcon.SetNativeSize();
                }

                _suitName.gameObject.to(true);
                _suitName.textSetLocal(suitName, LangPack.rFontS);
            }
            else 
            {
                _suitIcon.gameObject.to(false);
                _suitName.gameObject.to(false);
            }

            #region 精华属性特效
            if (itemSave.rRandPropLegend.isNotNull())
            {
                // Effect prefabs are indexed by quality; a missing prefab or empty asset path only
                // logs an error.
                var prefab =Vals_LegendProp.Inst._fxEquipPackIconQualiay[(int)itemSave._quality];
                if (prefab == null || prefab.rwAssetPath.isNull())
                {
                    Debug.LogError("未找到对应品质的精华属性特效");
                }
                else
                {
                    // An existing effect whose name differs from the prefab's resource name is
                    // destroyed; a new one is instantiated only when none remains.
                    if (_fxLegendQualiay != null && prefab.rResName != _fxLegendQualiay.name)
                    {
                        _fxLegendQualiay.safeDestory();
                        _fxLegendQualiay = null;
                    }
                    if (_fxLegendQualiay == null)
                    {
                        //精华属性特效
                        _fxLegendQualiay = GameObject.Instantiate(prefab.loaded,transform);
                    }
                    _fxLegendQualiay.SetActive(true);
                }


                // The extra effect is shown only when rIsPropMax accepts this item; otherwise any
                // leftover one is hidden.
                if (Vals_LegendProp.Inst.rIsPropMax(itemSave)) 
                {
                    prefab = Vals_LegendProp.Inst._fxEquipPackIconQualiayEx[(int)itemSave._quality];
                    if (prefab == null || prefab.rwAssetPath.isNull())
                    {
                        Debug.LogError("未找到对应品质的精华属性特效");
                    }
                    else
                    {
                        if (_fxLegendQualiayEx != null && prefab.rResName != _fxLegendQualiayEx.name)
                        {
                            _fxLegendQualiayEx.safeDestory();
                            _fxLegendQualiayEx = null;
                        }
                        if (_fxLegendQualiayEx == null)
                        {
                            //精华属性最好特效
                            _fxLegendQualiayEx =  GameObject.Instantiate(prefab.loaded,transform);
                        }
                        _fxLegendQualiayEx.SetActive(true);
                    }
                }
                else if(_fxLegendQualiayEx != null)
                {
                    _fxLegendQualiayEx.SetActive(false);
                }


            }
            else 
            {
                // Items without a legend property hide both effects but keep the objects for later
                // calls.
                if(_fxLegendQualiay != null) 
                {
                    _fxLegendQualiay.SetActive(false);
                }
                if (_fxLegendQualiayEx != null)
                {
                    _fxLegendQualiayEx.SetActive(false);
                }
            }
            #endregion

            _onClick = onClick;
            _onFinish = onFinish;
            Vector2 targetPos = Vector2.zero;
            var time = isSuper ? 1f : 0.2f;
            // Cards fall into two rows of five. Ids 0 to 4 sit at y 210 and ids 5 to 9 at y -120,
            // with x = id % 5 * 300 - 600; id 7 gives x 0, y -120. Each coordinate then moves by
            // -Ex.rand(20f).
            targetPos.x = (id % 5 * 300 - 600) + (-Ex.rand(20f));
            targetPos.y = (id > 4 ? -120 : 210) + (-Ex.rand(20f));
            // Resets DOTween's global time scale. Each tween here also uses SetUpdate(true), so it
            // runs independently of Unity's time scale.
            DOTween.timeScale = 1;
            var rect = GetComponent<RectTransform>();
            
            //先放在正中央
            rect.anchoredPosition = Vector2.zero;
            // Random tilt over the full duration, 1 s for super and 0.2 s otherwise; its
            // completion fires _onFinish.
            transform.DOLocalRotate(new Vector3(0,0,-Ex.rand(20f)),time).
                SetEase(Ease.OutQuad).OnComplete(
                    () => { _onFinish?.Invoke(); }).
                SetUpdate(true);

            if (isSuper) 
            {
                // The super card reaches its place in half the time while its scale follows
                // _ScaleCurve toward 0. A 50 s camera shake starts at that halfway point.
                rect.DOAnchorPos(targetPos,time*0.5f,false).SetEase(Ease.OutQuint).SetUpdate(true);
                transform.DOScale(0,time).SetEase(_ScaleCurve).SetUpdate(true);
                Ex.delayCallAbsLite(time * 0.5f, () => 
                {
                    Camera.main.DOShakePosition(50f,3f,10,90,true).SetUpdate(true);
                });
                Ex.fmod_play("", Vals_Audio.Inst["onOpenTen_show_super"]);
            }
            else 
            {
                rect.DOAnchorPos(targetPos,time,false).SetEase(Ease.OutQuad).SetUpdate(true);
                Ex.fmod_play("", Vals_Audio.Inst["onOpenTen_show"]);
            }
        }
    }
}
