using DataNet;
using DG.Tweening;
using JsonFx.Json;
using Rewired;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
#if UNITY_EDITOR
using UnityEdits;
using UnityEditor.SceneManagement;

#endif
namespace JalmeDex
{
        public class Ui_RechargeDraw_AwardPanel : MonoBehaviour
        {
                [SerializeField]
                private Ui_RechargeDraw _root;
                [SerializeField]
                private GameObject _onePanel;
                [SerializeField]
                private GameObject _tenPanel;
                [SerializeField]
                private Ui_RechargeDraw_AwardPanelItem _item;
                [SerializeField]
                private Image _onePanelIcon;
                [SerializeField]
                private Text _onePanelTitle;
                [SerializeField]
                private Text _onePanelMsg;
                [SerializeField]
                private CommonCode.RefGameObject _effOpen;
                private List<Ui_RechargeDraw_AwardPanelItem> _items = new List<Ui_RechargeDraw_AwardPanelItem>();
                private List<RechargeDrawDataCfg.RechargeDrawPrizeCfg.PrizeItemCfg> _prizeList = null;
                private bool _isPlayNormalsSound = true;

                public void Show(List<RechargeDrawDataCfg.RechargeDrawPrizeCfg.PrizeItemCfg> prizeList)
                {
                        _prizeList = prizeList;
                        if(prizeList.Count == 1)
                        {
                                ShowOnePanel();
                        }
                        else if(prizeList.Count > 1)
                        {
                                ShowTenPanel();
                        }
                        else
                        {
                                Debug.LogError("中奖数据异常！！！");
                        }
                }
                private void ShowOnePanel()
                {
                    GameObject.Instantiate(_effOpen.loaded, transform);

                    gameObject.SetActive(true);
                        _onePanel.gameObject.SetActive(true);
                        _tenPanel.gameObject.SetActive(false);

                        var itemInfo = _prizeList[0]._item.GetItemInfo();
                        int quality = GetQuality(_prizeList[0]);

                        _onePanelIcon.sprite = itemInfo._icon;
                        var mat = CommonCode.ResLoader.Load<Material>("uiItemGlow");
                        if (mat != null)
                        {
                                _onePanelIcon.material = new Material(mat);
                                _onePanelIcon.material.SetColor("_TintColor", _root._quaOutLineColor[Ex.min(Ex.max(quality - 1, 0), _root._quaOutLineColor.Length - 1)]);
                        }
                        _onePanelIcon.SetNativeSize();
                        if (_prizeList[0]._item.rwType == Game_CompositeItem.eCompositeItem.gold)
                        {
                                Vector2 v = _onePanelIcon.rectTransform.sizeDelta * 0.5f;
                                _onePanelIcon.rectTransform.sizeDelta = v;
                        }
                        if (quality > 1)
                        {
                            Ex.fmod_eventPlay("", "UI/Lottery_Get_Rare");
                        }
                    else
                        {
                            Ex.fmod_eventPlay("", "UI/Lottery_Get_Normal");
                        }

                        Ex.textSetLocal(_onePanelTitle, itemInfo._name);
                        TextBestFitExtention.MyBestFit(_onePanelTitle);
                        _onePanelTitle.color = _root._quaTitleColor[Ex.min(Ex.max(quality - 1, 0), _root._quaTitleColor.Length - 1)];
                        Ex.textSetLocal(_onePanelMsg, itemInfo._desc);
                        TextBestFitExtention.MyBestFit(_onePanelMsg);
                }

                private void ShowTenPanel()
                {
                    GameObject.Instantiate(_effOpen.loaded, transform);
                    gameObject.SetActive(true);
                        _onePanel.gameObject.SetActive(false);
                        _tenPanel.gameObject.SetActive(true);

                        _item.gameObject.SetActive(false);
                        _isPlayNormalsSound = true;
                        foreach (var item in _items)
                        {
                            item.gameObject.SetActive(false);
                        }
                        for(int i=0; i< _prizeList.Count; i++)
                        {
                            if(i >= _items.Count)
                            {
                                var newItem = GameObject.Instantiate(_item, _item.transform.parent);
                                _items.Add(newItem);
                            }
                            _items[i].gameObject.SetActive(true);
                            SetItem(_items[i], _prizeList[i]);
                        }
                        if (_isPlayNormalsSound)
                        {
                            Ex.fmod_eventPlay("", "UI/Lottery_Get_Normal");
                        }
                        else
                        {
                            Ex.fmod_eventPlay("", "UI/Lottery_Get_Rare");
                        }
                }
                private void SetItem(Ui_RechargeDraw_AwardPanelItem item, RechargeDrawDataCfg.RechargeDrawPrizeCfg.PrizeItemCfg data)
                {
                        var itemInfo = data._item.GetItemInfo();
                        int quality = GetQuality(data);
                        if(quality > 1)
                        {
                            _isPlayNormalsSound = false;
                        }

                        item._icon.sprite = itemInfo._icon;
                        item._icon.SetNativeSize();
                        var mat = CommonCode.ResLoader.Load<Material>("uiItemGlow");
                        if (mat != null)
                        {
                                item._icon.material = new Material(mat);
                                item._icon.material.SetColor("_TintColor", _root._quaOutLineColor[Ex.min(Ex.max(quality - 1, 0), _root._quaOutLineColor.Length - 1)]);
                        }
                    float targetSize = 2f;
                        if (data._item.rwType == Game_CompositeItem.eCompositeItem.gold)
                        {
                                item._icon.rectTransform.localScale = new Vector2(targetSize * 0.5f, targetSize * 0.5f);
                        }
                        else if (data._item.rwType == Game_CompositeItem.eCompositeItem.item)
                        {
                                float nativeSize = Ex.max(item._icon.rectTransform.sizeDelta.x, item._icon.rectTransform.sizeDelta.y);
                                float scale = 128f / nativeSize * targetSize;
                                item._icon.rectTransform.localScale = new Vector2(scale, scale);
                        }
                        else
                        {
                                item._icon.rectTransform.localScale = new Vector2(targetSize, targetSize);
                        }
                        item._iconBg.color = _root._quaBgColor[Ex.min(Ex.max(quality - 1, 0), _root._quaBgColor.Length - 1)];

                        Ex.textSetLocal(item._textName, itemInfo._name);
                        TextBestFitExtention.MyBestFit(item._textName);
                        item._textName.color = _root._quaTitleColor[Ex.min(Ex.max(quality - 1, 0), _root._quaTitleColor.Length - 1)];
                        if(data._item.num > 1)
                        {
                                Ex.textSet(item._textNum, string.Format("+{0}", data._item.num));
                                TextBestFitExtention.MyBestFit(item._textNum);
                        }
                        else
                        {
                                Ex.textSet(item._textNum, "");
                        }
                }

                private int GetQuality(RechargeDrawDataCfg.RechargeDrawPrizeCfg.PrizeItemCfg prize)
                {
                        int quality = 1;
                        foreach(var data in GActivity_RechargeDrawConfig.rData._prizeItems)
                        {
                                if(Ex.find(data._items, val => val._itemId == prize._itemId) != null)
                                {
                                        quality = data._quality;
                                        break;
                                }
                        }
                        return quality;
                }
                public void BtnOk()
                {
                        gameObject.SetActive(false);
                        _root.CheckPlayRemoveAllFx();
                }
        }
}
