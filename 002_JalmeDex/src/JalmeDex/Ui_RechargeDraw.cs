using DataNet;
using DG.Tweening;
using JsonFx.Json;
using Rewired;
using System.Collections;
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
    public class Ui_RechargeDraw : MonoBehaviour
    {
        public bool rIsPlayingAni => _isPlayingAni;

        [SerializeField]
        private Text _textTime;
        [SerializeField]
        private Text _textCost;
        [SerializeField]
        private Text _textBtnOneCost;
        [SerializeField]
        private Text _textBtnTenCost;
        [SerializeField]
        private Text _textAccumulateCount;
        [SerializeField]
        private Text _textRemainCount;
        [SerializeField]
        private Text _textRemoveAll;
        [SerializeField]
        private Toggle _skipAni;
        [SerializeField]
        private Ui_RechargeDraw_Item[] _items = null;
        [SerializeField]
        private Ui_RechargeDraw_AwardPanel _awardPanel = null;
        [SerializeField]
        private GameObject _rulesPanel = null;
        [SerializeField]
        private Text _textRulesMsg;
        public IconData[] _iconData;
        public Color[] _quaTitleColor;
        public Color[] _quaBgColor;
        public Color[] _quaOutLineColor;
        public CommonCode.RefGameObject _fxHighQuaLoop;
        public GameObject _fxSelect;
        public CommonCode.RefGameObject _fxSelectGhost;
        public CommonCode.RefGameObject _fxNormalWinners;
        public CommonCode.RefGameObject _fxHighWinners;
        public CommonCode.RefGameObject _fxRemoveAll;

        private bool _isPlayingAni = false;
        private GameObject _effRemoveAll;

        private void OnEnable()
        {
            _isPlayingAni = false;
            _awardPanel.gameObject.SetActive(false);

            _rulesPanel.gameObject.SetActive(false);

            RefreshActivityTime();
            RefreshCost();
            RefreshBtnCost();
            RefreshAccumulateCount();
            RefreshRemainCount();
            RefreshSkipAni();
            RefreshItems();
            if (_effRemoveAll)
            {
                CommonCode.Ex_GameObject.safeDestory(_effRemoveAll);
            }
            _fxSelect.gameObject.SetActive(false);
        }
        private void OnDisable()
        {
            Game_ExFunc.closeAllDesc();
        }
        public void RefreshActivityTime()
        {
            Ex.textSet(_textTime, GActivity_RechargeDrawConfig.rInfo.GetStrActivityTime(), CommonCode.LangPack.rFontS);
            TextBestFitExtention.MyBestFit(_textTime);
        }
        public void RefreshCost()
        {
            Ex.textSet(_textCost, string.Format("x{0}", GActivity_RechargeDrawConfig.rInfo.rRemainValue));
            TextBestFitExtention.MyBestFit(_textCost);
        }
        public void RefreshBtnCost()
        {
            Ex.textSet(_textBtnOneCost, GActivity_RechargeDrawConfig.rData._expendCost.ToString());
            Ex.textSet(_textBtnTenCost, (GActivity_RechargeDrawConfig.rData._expendCost * 10).ToString());
        }
        public void RefreshAccumulateCount(int count = -1)
        {
            if(count == -1)
            {
                count = (int)(GActivity_RechargeDrawConfig.rInfo.rwExpendValue / GActivity_RechargeDrawConfig.rData._expendCost);
            }
            Ex.textSet(_textAccumulateCount, string.Format(Ex.local("ui_rechargeDraw_accumulateCount"), count));
            TextBestFitExtention.MyBestFit(_textAccumulateCount);
        }
        public void RefreshRemainCount(int count = -1)
        {
            if (count == -1)
            {
                count = GActivity_RechargeDrawConfig.rInfo.GetAllRemainCount();
            }
            _textRemoveAll.gameObject.SetActive(count <= 0);
            _textAccumulateCount.transform.parent.gameObject.SetActive(count > 0);
            _textRemainCount.gameObject.SetActive(count > 0);
            Ex.textSet(_textRemainCount, string.Format(Ex.local("ui_rechargeDraw_residueCount"), count));
            TextBestFitExtention.MyBestFit(_textRemainCount);
        }
        public void RefreshSkipAni()
        {
            _skipAni.isOn = GActivity_RechargeDrawConfig.rInfo.rwSkipAni;
        }

        public void BtnSkipAni()
        {
            GActivity_RechargeDrawConfig.rInfo.rwSkipAni = _skipAni.isOn;
            RefreshSkipAni();
        }
        public void RefreshItems()
        {
            for (int i = 0; i < _items.Length; i++)
            {
                if (GActivity_RechargeDrawConfig.rData._prizeItems.Length > i)
                {
                    _items[i].Show(GActivity_RechargeDrawConfig.rData._prizeItems[i]);
                }
                else
                {
                    Debug.LogError("累充抽奖配置异常！");
                }
            }
        }
        public void BtnOpen(int count)
        {
            if (rIsPlayingAni) return;
            if (GActivity_RechargeDrawConfig.rInfo.GetAllRemainCount() < count)
            {
                Ex.showTip(Ex.local("hint_rechargeDraw_emptyStock"), Color.red);
                return;
            }
            float cost = GActivity_RechargeDrawConfig.rData._expendCost * count;
            if (GActivity_RechargeDrawConfig.rInfo.rRemainValue < cost)
            {
                Ex.showTip(Ex.local("hint_rechargeDraw_shortCost"), Color.red);
                return;
            }
            if (Ex.isLocked("rechargeDrawnBtnOpen", 0.5f)) return;
            Ex_DataNetOp.checkIsLogin(
                () =>
                {
                    Opening(cost, count);
                }, null);
        }
        public void Opening(float cost, int count)
        {
            _isPlayingAni = true;

            GActivity_RechargeDrawConfig.rInfo.rwExpendValue += cost;
            Vals_GameActivity.Inst.CheckGameAcitivtyEventeState();//刷新红点
            RefreshCost();
            var list = GActivity_RechargeDrawConfig.rInfo.GivePrizes(count);
            Game_SaveLoad.save();
            StartCoroutine(coPlayAni(count, list));

            int v = (int)(GActivity_RechargeDrawConfig.rInfo.rwExpendValue / GActivity_RechargeDrawConfig.rData._expendCost);
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "累充抽奖", string.Format("抽{0}次",count));
            Game_ExFunc.sendGa("game", "RechargeDraw", "accumulateCount", v.ToString());
            Game_ExFunc.sendGa("game", "RechargeDraw", "lotteries", count.ToString());
            string contentLog = "";
            foreach (var data in list)
            {
                contentLog = contentLog + string.Format("itemID:{0},num:{1}-", Ex.isNull(data.Key._item.itemID) ? data.Key._item.typeStr : data.Key._item.itemID, data.Value * Ex.max(data.Key._item.num, 1));
            }
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "累充抽奖", "抽中"+ contentLog);
        }
        private IEnumerator coPlayAni(int count, Dictionary<RechargeDrawDataCfg.RechargeDrawPrizeCfg.PrizeItemCfg, int> dicPrizes)
        {
            if (dicPrizes == null || dicPrizes.Count <= 0) yield break;

            if (GActivity_RechargeDrawConfig.rInfo.rwSkipAni == false)
            {
                CloseItemsSelectEff();
                int tempCount = 0;
                int curIndex = 0;
                float curSpeed = GActivity_RechargeDrawConfig.rAniData.beginMinSpeed;
                RechargeDrawDataCfg.RechargeDrawPrizeCfg.PrizeItemCfg curPrize = null;
                var stockItemList = new List<Ui_RechargeDraw_Item>();
                var prizeItemList = new List<RechargeDrawDataCfg.RechargeDrawPrizeCfg.PrizeItemCfg>();
                foreach (var item in _items)
                {
                    if (GActivity_RechargeDrawConfig.rInfo.GetRemainCount(item._prizeCfg) <= 0 && Ex.find(item._prizeCfg._items, val => dicPrizes.ContainsKey(val)) == null) continue;
                    stockItemList.Add(item);
                }
                foreach (var prize in dicPrizes)
                {
                    for (int i=0; i<prize.Value; i++)
                    {
                        prizeItemList.Add(prize.Key);
                    }
                }

                curPrize = Ex.randGet(prizeItemList);
                prizeItemList.Remove(curPrize);

                System.Action onAddIndex = () =>
                {
                    if (curIndex + 1 >= stockItemList.Count) curIndex = 0;
                    else curIndex++;
                };

                RefreshAccumulateCount((int)(GActivity_RechargeDrawConfig.rInfo.rwExpendValue / GActivity_RechargeDrawConfig.rData._expendCost - count + 1));
                if (stockItemList.Count != 1)
                {

                    int speedUpIndex = Random.Range(GActivity_RechargeDrawConfig.rAniData.speedUpMinCount, GActivity_RechargeDrawConfig.rAniData.speedUpMaxCount + 1);
                    for (int i = 0; i < speedUpIndex; i++)
                    {
                        stockItemList[curIndex].ShowSelect();
                        curSpeed = Mathf.Lerp(curSpeed, GActivity_RechargeDrawConfig.rAniData.maxSpeed, i / (speedUpIndex + 1f));
                        yield return new WaitForSecondsRealtime(curSpeed);
                        stockItemList[curIndex].ShowSelectGhost();
                        onAddIndex();
                    }
                }

                tempCount = 1;
                curSpeed = GActivity_RechargeDrawConfig.rAniData.maxSpeed;
                for (int speedUpIndex = 0; speedUpIndex < count; speedUpIndex++)
                {
                    RefreshAccumulateCount((int)(GActivity_RechargeDrawConfig.rInfo.rwExpendValue / GActivity_RechargeDrawConfig.rData._expendCost - count + speedUpIndex + 1));
                    tempCount = (int)(GActivity_RechargeDrawConfig.rAniData.speedCutTime / GActivity_RechargeDrawConfig.rAniData.maxSpeed);
                    for (int i = 0; i < tempCount; i++)
                    {
                        stockItemList[curIndex].ShowSelect();
                        yield return new WaitForSecondsRealtime(curSpeed);
                        stockItemList[curIndex].ShowSelectGhost();
                        onAddIndex();
                    }

                    if (speedUpIndex + 1 >= count)
                    {
                        tempCount = 2;
                    }
                    else
                    {
                        tempCount = 1;
                    }
                    int curTargetIndex = 0;
                    for (int i = 0; i < stockItemList.Count; i++)
                    {
                        if(Ex.find(stockItemList[i]._prizeCfg._items, val => val._itemId == curPrize._itemId) != null)
                        {
                            curTargetIndex = i;
                            break;
                        }
                    }
                    
                    if (tempCount == 2)
                    {
                        if (stockItemList.Count != 1)
                        {

                            int cutSpeedIndex = Random.Range(GActivity_RechargeDrawConfig.rAniData.speedCutMinCount, GActivity_RechargeDrawConfig.rAniData.speedCutMaxCount + 1);
                            int talTargetIndex = curTargetIndex - cutSpeedIndex;
                            if (talTargetIndex < 0)
                            {
                                talTargetIndex = stockItemList.Count + talTargetIndex;
                            }
                            int tarCutCount = talTargetIndex - curIndex;
                            if (tarCutCount < 0)
                            {
                                tarCutCount = stockItemList.Count - curIndex + talTargetIndex;
                            }
                            for (int i = 0; i < tarCutCount; i++)
                            {
                                stockItemList[curIndex].ShowSelect();
                                yield return new WaitForSecondsRealtime(curSpeed);
                                stockItemList[curIndex].ShowSelectGhost();
                                onAddIndex();
                            }
                            for (int i = 0; i < cutSpeedIndex; i++)
                            {
                                stockItemList[curIndex].ShowSelect();
                                curSpeed = Mathf.Lerp(curSpeed, GActivity_RechargeDrawConfig.rAniData.endMinSpeed, i / (float)cutSpeedIndex);
                                yield return new WaitForSecondsRealtime(curSpeed);
                                stockItemList[curIndex].ShowSelectGhost();
                                onAddIndex();
                            }
                        }
                        else
                        {
                            stockItemList[curIndex].ShowSelect();
                            yield return new WaitForSecondsRealtime(curSpeed);
                            stockItemList[curIndex].ShowSelectGhost();
                            onAddIndex();
                        }

                        var curStockItem = stockItemList[curIndex];
                        int curShowCount = GetCurRemainCount(stockItemList[curIndex]._prizeCfg, prizeItemList);
                        curStockItem.RefreshStock(curShowCount);
                        curStockItem.ShowSelect();
                        curStockItem.ShowWinning(curPrize, curStockItem._prizeCfg._quality);
                        RefreshRemainCount(prizeItemList.Count + GActivity_RechargeDrawConfig.rInfo.GetAllRemainCount());
                        if (curStockItem._prizeCfg._quality > 1)
                        {
                            yield return new WaitForSecondsRealtime(GActivity_RechargeDrawConfig.rAniData.stopTime);
                        }
                        else
                        {
                            yield return new WaitForSecondsRealtime(0.5f);
                        }
                    }
                    else
                    {
                        int tarCutCount = curTargetIndex - curIndex;
                        if (tarCutCount < 0)
                        {
                            tarCutCount = stockItemList.Count - curIndex + curTargetIndex;
                        }
                        for (int i = 0; i < tarCutCount; i++)
                        {
                            stockItemList[curIndex].ShowSelect();
                            yield return new WaitForSecondsRealtime(curSpeed);
                            stockItemList[curIndex].ShowSelectGhost();
                            onAddIndex();
                        }


                        var curStockItem = stockItemList[curIndex];
                        int curShowCount = GetCurRemainCount(curStockItem._prizeCfg, prizeItemList);
                        if (curShowCount <= 0)
                        {
                            curStockItem.RefreshStock();
                            stockItemList.Remove(curStockItem);
                            if (curIndex >= stockItemList.Count) curIndex = 0;
                        }
                        else
                        {
                            curStockItem.RefreshStock(curShowCount);
                        }
                        curStockItem.ShowSelect();
                        curStockItem.ShowWinning(curPrize, curStockItem._prizeCfg._quality);
                        RefreshRemainCount(prizeItemList.Count + GActivity_RechargeDrawConfig.rInfo.GetAllRemainCount());
                        curPrize = Ex.randGet(prizeItemList);
                        prizeItemList.Remove(curPrize);
                        if(curStockItem._prizeCfg._quality > 1)
                        {
                            yield return new WaitForSecondsRealtime(GActivity_RechargeDrawConfig.rAniData.stopTime);
                        }
                    }
                }
            }
            RefreshAccumulateCount();
            RefreshRemainCount();
            RefreshItems();
            List<RechargeDrawDataCfg.RechargeDrawPrizeCfg.PrizeItemCfg> prizeList = new List<RechargeDrawDataCfg.RechargeDrawPrizeCfg.PrizeItemCfg>();
            foreach (var prize in dicPrizes)
            {
                for (int i = 0; i < prize.Value; i++)
                {
                    prizeList.Add(prize.Key);
                }
            }
            CloseItemsSelectEff();
            _awardPanel.Show(prizeList);
            _isPlayingAni = false;
        }
        public int GetCurRemainCount(RechargeDrawDataCfg.RechargeDrawPrizeCfg cfg, List<RechargeDrawDataCfg.RechargeDrawPrizeCfg.PrizeItemCfg> prizeItemList)
        {
            int databaseCount = GActivity_RechargeDrawConfig.rInfo.GetRemainCount(cfg);
            int prizeItemCount = 0;
            foreach (var prize in prizeItemList)
            {
                if (Ex.find(cfg._items, val => val._itemId == prize._itemId) != null)
                {
                    prizeItemCount++;
                }
            }
            return databaseCount + prizeItemCount;
        }
        public void CloseItemsSelectEff()
        {
            _fxSelect.gameObject.SetActive(false);
        }

        public void OpenRulesPanel(bool enable)
        {
            if (rIsPlayingAni) return;
            Ex.textSetLocal(_textRulesMsg, "ui_rechargeDraw_descMsg", CommonCode.LangPack.rFontS);
            Ex.delayCallAbs(0.02f, () =>
            {
                _rulesPanel.gameObject.SetActive(enable);
            });
        }
        public void CheckPlayRemoveAllFx()
        {
            if(GActivity_RechargeDrawConfig.rInfo.GetAllRemainCount() <= 0)
            {
                if(_effRemoveAll == null)
                {
                    _effRemoveAll = GameObject.Instantiate(_fxRemoveAll.loaded, transform);
                }
                _effRemoveAll.SetActive(true);
            }
        }
    }
}
