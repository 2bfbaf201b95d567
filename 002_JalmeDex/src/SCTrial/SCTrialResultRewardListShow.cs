/*
 * Rolls and shows the rewards for a finished trial floor. Show destroys the items from an earlier
 * run, takes the reward domain for the floor and starts DoShow. DoShow has CreateRewards roll
 * equipment, runes and ores and add each to the save as it is rolled; it then clears SBoxData,
 * saves and sizes the scroll area. Items are revealed one at a time, and clicks are ignored until
 * the last one is shown, when the OK button appears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using SBox;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SCTrial
{
    public class SCTrialResultRewardListShow : MonoBehaviour
    {
        /// <summary>
        /// Set by Show and invoked by Hide; each Show replaces it, so only the latest caller is
        /// notified.
        /// </summary>
        private Action _onClose;
        public GameObject okBtt;
        public RectTransform contentRt;
        public SCTrialResultRewardItem itemPre;
        [SerializeField] private Ui_Desc_ItemEquip _equipDesc;
        public Image equipShowIcon;
        public Material superMat;
        public SBoxRewardRuneOrMatDesPanel runeOrMatDesPanel;

        private int _floor;
        /// <summary>
        /// True from the start of DoShow until the last item has finished; OnItemClick returns
        /// early while it is set.
        /// </summary>
        private bool _showing;
        /// <summary>
        /// Reward ranges and rates for the current floor. CreateRewards and every Rand helper read
        /// this field, so Show must set it before DoShow starts.
        /// </summary>
        private SCTrialRewardDomain _floorRewardDomain;

        private void Start()
        {
            itemPre.gameObject.SetActive(false);
            runeOrMatDesPanel.gameObject.SetActive(false);
            _equipDesc.gameObject.SetActive(false);
        }

        public void Show(int floor,Action onClose)
        {
            gameObject.SetActive(true);
            _onClose = onClose;
            okBtt.SetActive(false);
            _floor = floor;
            // Clears the items from a previous run; the null check skips entries that were already
            // destroyed.
            foreach (var item in _nowItems)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
            _nowItems.Clear();
            //依照层数计算奖励
            _floorRewardDomain = SingletonConfig<SCTrialConfig>.instance.rewardSet.GetByFloor(floor);
            StartCoroutine(DoShow());
        }

        IEnumerator DoShow()
        {
            _showing = true;
            // The rewards are rolled and written to the save through addItem before anything is
            // displayed.
            var rewards = CreateRewards();
            
            //清空箱子
            SBoxData.Data.Clear();
            // This save comes after both the addItem calls in CreateRewards and the SBoxData clear
            // above.
            Game_SaveLoad.save();
            
            //先计算滚动区域
            //默认 1080 行高330
            var contentSize = contentRt.sizeDelta;
            contentSize.y = 1080;
            //每行5个,超出10个后, 多一行,超出15个后再多一行
            //行数
            var lineCount = Mathf.CeilToInt(rewards.Count / 5.0f);
            if (lineCount > 2)
            {
                contentSize.y += (lineCount - 1) * 330;
            }
            contentRt.sizeDelta = contentSize;
            contentRt.anchoredPosition = new Vector2(0,0);

            yield return null;

            //生成奖励
            for (int i = 0; i < rewards.Count; i++)
            {
                //创建物体
                var reward = rewards[i];
                var itemGo = Instantiate(itemPre, itemPre.transform.parent);
                itemGo.gameObject.SetActive(true);
                _nowItems.Add(itemGo);
                //绑定点击
                var wait = true;
                itemGo.onClick = OnItemClick;
                itemGo.Show(reward,i,()=>
                {
                    wait = false;
                });
                while (wait)
                {
                    yield return null;
                }
                //每显示5个往下滑动滚动区域
                if  (i>=10&&i%5 == 0)
                {
                    var pos = (i/5 - 1)*330;
                    contentRt.DOAnchorPos(new Vector2(0,pos),0.3f);
                }
            }
            okBtt.SetActive(true);
            _showing = false;
        }

        List<SCTrialRewardShowDomain> CreateRewards()
        {
            var rewards = new List<SCTrialRewardShowDomain>();
            //装备
            var eqCount = UnityEngine.Random.Range(_floorRewardDomain.eqCount.x,(_floorRewardDomain.eqCount.y)+1);
            for (int i = 0; i < eqCount; i++)
            {
                var reward = new SCTrialRewardShowDomain();
                reward.type = SCTrialRewardType.Item;
                reward.itemStr = RandEquip(out var isSuper,out var link);
                reward.item = link;
                reward.isSuper = isSuper;
                rewards.Add(reward);
                //放入箱子
                Game_SaveLoad.addItem(reward.itemStr,1);
            }
            
            //符文
            var runeCount = UnityEngine.Random.Range(_floorRewardDomain.runeCount.x,_floorRewardDomain.runeCount.y+1);
            for (int i = 0; i < runeCount; i++)
            {
                var reward = new SCTrialRewardShowDomain();
                reward.type = SCTrialRewardType.Item;
                reward.itemStr = RandRune(out var link);
                reward.item = link;
                reward.runeLv = (int) _floorRewardDomain.runeLv;
                rewards.Add(reward);
                //放入箱子
                Game_SaveLoad.addItem(reward.itemStr);
            }
            
            //原料
            var stoneCount = UnityEngine.Random.Range(_floorRewardDomain.stoneCount.x,_floorRewardDomain.stoneCount.y+1);
            for (int i = 0; i < stoneCount; i++)
            {
                var reward = new SCTrialRewardShowDomain();
                reward.type = SCTrialRewardType.Item;
                reward.itemStr = RandSmelt(out var isSuper,out var link);
                reward.item = link;
                reward.isSuper = isSuper;
                rewards.Add(reward);
                //放入箱子
                Game_SaveLoad.addItem(reward.itemStr);
            }

            return rewards;
        }

        /// <summary>
        /// A roll below superEqRate marks the item as super; a rate of 0.25 succeeds about one time
        /// in four. A random itemPool entry is then built at the floor's level and quality, and the
        /// two genNewEquip calls differ only in the GenEquipType argument.
        /// </summary>
        string RandEquip(out bool isSuper,out Game_Item linkItem)
        {

            //是否是高级装备
            if (UnityEngine.Random.Range(0f, 1f) < _floorRewardDomain.superEqRate)
            {
                isSuper = true;
            }
            else
            {
                isSuper = false;
            }
            //随机装备类型
            var index = UnityEngine.Random.Range(0,SingletonConfig<SCTrialConfig>.instance.rewardSet.itemPool.Count);
            var equipObj = SingletonConfig<SCTrialConfig>.instance.rewardSet.itemPool[index].loaded;
            linkItem = equipObj.GetComponent<Game_Item>();
            string equipStr;
            if (isSuper)
            {
                equipStr = Game_ItemEquip.genNewEquip(equipObj.name, (int)_floorRewardDomain.eqLv,_floorRewardDomain.eqQuality,"",null,null,true,0f,false,true,GenEquipType.Smelt);
            }
            else
            {
                equipStr = Game_ItemEquip.genNewEquip(equipObj.name, (int)_floorRewardDomain.eqLv,_floorRewardDomain.eqQuality,"",null,null,true,0f,false,true,GenEquipType.None);
            }
            return equipStr;
        }
        
        /// <summary>
        /// Returns null when the picked entry has no Game_Item or is not a rune, but linkItem is
        /// still set to whatever component was found.
        /// </summary>
        string RandRune(out Game_Item linkItem)
        {
            //随机符文类型
            var index = UnityEngine.Random.Range(0,SingletonConfig<SCTrialConfig>.instance.rewardSet.runePool.Count);
            var runeObj = SingletonConfig<SCTrialConfig>.instance.rewardSet.runePool[index].loaded.GetComponent<Game_Item>();
            linkItem = runeObj;
            if (runeObj != null && runeObj.rType == eItemType.rune)
            {
                var runeStr = Game_ItemRune.genNewRune(runeObj.name, (int)_floorRewardDomain.runeLv);
                    
                return runeStr;
            }

            return null;
        }
        
        /// <summary>
        /// With probability superStoneRate the item comes from highStonePool, otherwise from
        /// lowStonePool. Its name is returned only when it is of smelt type; any other result
        /// returns null.
        /// </summary>
        string RandSmelt(out bool isSuper,out Game_Item linkItem)
        {
            //是否是高级原矿
            if (UnityEngine.Random.Range(0f, 1f) < _floorRewardDomain.superStoneRate)
            {
                isSuper = true;
                //随机高级原矿类型
                var index = UnityEngine.Random.Range(0,SingletonConfig<SCTrialConfig>.instance.rewardSet.highStonePool.Count);
                var go = SingletonConfig<SCTrialConfig>.instance.rewardSet.highStonePool[index].loaded.GetComponent<Game_Item>();
                linkItem = go;
            }
            else
            {
                isSuper = false;
                //随机普通原矿类型
                var index = UnityEngine.Random.Range(0,SingletonConfig<SCTrialConfig>.instance.rewardSet.lowStonePool.Count);
                var go = SingletonConfig<SCTrialConfig>.instance.rewardSet.lowStonePool[index].loaded;
                if (go != null)
                {
                    linkItem = go.GetComponent<Game_Item>();
                }
                else
                {
                    linkItem = null;
                }
            }
            if(linkItem != null && linkItem.rType == eItemType.smelt)
            {
                return linkItem.name;
            }
            return null;
        }

        /// <summary>
        /// A non-equipment item opens the rune or material panel when it has a linked item.
        /// Equipment opens the equipment description, built from save data parsed from the second
        /// field of toItemData, and sets the preview icon. Super items get superMat tinted with the
        /// bright colour for their quality.
        /// </summary>
        void OnItemClick(SCTrialResultRewardItem item)
        {
            if (_showing)
            {
                return;
            }
            //如果不是装备
            if (!item.isEquip)
            {
                //如果是符文
                if (item.showData.item != null)
                {
                    runeOrMatDesPanel.Show(item.showData.item);
                }
            }
            else
            {
                //装备界面弹出
                Ex_GameObject.to(_equipDesc.gameObject, true);
                var equip = item.showData.itemStr;
                Game_ItemEquip_Save eqSave = Game_ItemEquip_Save.loadStr(equip.toItemData()[1]);
                _equipDesc.init(equip, "shop", item.showData.item as Game_ItemEquip, eqSave, -1, () =>
                {
                }, true);

                var refLbe = item.showData.item;
                equipShowIcon.sprite = refLbe.rIcon;
                equipShowIcon.color = Color.white;
                equipShowIcon.SetNativeSize();
                if (item.isSuper)
                {
                    equipShowIcon.material = superMat;
                    var color = Vals.Inst._itemQuaColorBright.getVal((int) eqSave._quality);
                    // Image.material returns the assigned superMat itself, so the tint is written
                    // to that shared material.
                    equipShowIcon.material.SetColor("_TintColor", color);
                }
                else
                {
                    equipShowIcon.material = null;
                }
                Game_ExEffect.Inst.SetEnchant(equipShowIcon, CommonCode.Ex.isNotNull(eqSave._enchant), false);
            }
        }
        

        /// <summary>
        /// Items created by the current run; Show destroys and clears them before each new run.
        /// </summary>
        private List<SCTrialResultRewardItem> _nowItems = new List<SCTrialResultRewardItem>();

        /// <summary>
        /// Kills any running scroll tween on contentRt when this object is disabled.
        /// </summary>
        private void OnDisable()
        {
            contentRt.DOKill();
        }

        /// <summary>
        /// Deactivates the object instead of destroying it, so it can be shown again, and then
        /// notifies the caller.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            _onClose?.Invoke();
        }
    }
}
