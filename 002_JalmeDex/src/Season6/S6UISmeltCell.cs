/*
 * A craft formula row that collapses to a header or expands to show its costs. Init sets the
 * result icon, name and depth lock. SmoothOpen creates one S6UISmeltNeed per formula need, fills
 * them for the chosen result count, derives _fit from them and tweens the row height. Make then
 * spends each need times the result count, grants the items, saves and reopens the row to redraw.
 * onOpenChange and onMakeEvent let the owning panel relayout and refresh its other rows.
 */
using CommonCode;
using DG.Tweening;
using JalmeDex;
using Season2;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Ex = JalmeDex.Ex;

namespace Season6
{
    public class S6UISmeltCell : MonoBehaviour
    {
        public Action<S6UISmeltCell> onMakeEvent;
        public Action onOpenChange;
        public GameObject openRoot;
        public GameObject closeRoot;

        public GameObject openLockedRoot;
        public GameObject openUnlockRoot;
        public GameObject closeLockedRoot;
        public GameObject closeUnlockRoot;

        /// <summary>
        /// Target heights for the tweens in SmoothOpen and SmoothClose.
        /// </summary>
        public float openHeight = 200;
        public float closeHeight = 50;


        public Image[] resultIconImgs;
        public Text resultCountTxt;
        public Text[] resultItemNameTxts;

        public S6UISmeltNeed needPre;

        public GameObject validMakeBtt;
        public GameObject inValidMakeBtt;

        S6CraftFormula _formula;
        /// <summary>
        /// Multiplier for both output and costs, kept within 1..99 by the plus and minus handlers.
        /// </summary>
        int _resultCount = 1;

        /// <summary>
        /// Open state is read from which root is active, not from the height, so it changes as soon
        /// as an animation starts.
        /// </summary>
        public bool IsOpen()
        {
            return openRoot.activeSelf;
        }

        List<S6UISmeltNeed> _needList = new List<S6UISmeltNeed>();
        // Start is called before the first frame update
        void Start()
        {
            needPre.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets the result count to 1. This must run before SmoothOpen or Make, because both read
        /// _formula.
        /// </summary>
        public void Init(S6CraftFormula formula)
        {
            _formula = formula;

            var itemRef = _formula.item.loaded;
            var item = itemRef.GetComponent<Game_Item>();
            _resultCount = 1;
            resultCountTxt.text = _resultCount.ToString();
            foreach (var src in resultIconImgs)
            {
                src.sprite = item.rIcon;
                src.SetNativeSize();
            }

            var desTxt = "";
            // The formula is unlocked when its unlockDepth is at most one past the deepest reached
            // layer; a locked row gets the localized lock title appended to the item name.
            var cdepth = new DInt(S6Data.Data.maxDepth + 1);
            if (formula.unlockDepth <= cdepth)
            {
                openLockedRoot.SetActive(false);
                openUnlockRoot.SetActive(true);
                closeLockedRoot.SetActive(false);
                closeUnlockRoot.SetActive(true);
            }
            else
            {
                openLockedRoot.SetActive(true);
                openUnlockRoot.SetActive(false);
                closeLockedRoot.SetActive(true);
                closeUnlockRoot.SetActive(false);
                desTxt = Ex.local("s6_upLockedTitle");
                desTxt = String.Format(desTxt, formula.unlockDepth);
            }
            var finalDesTxt = Ex.local(item.rGameName) + desTxt;
            foreach (var t in resultItemNameTxts)
            {
                t.text = finalDesTxt;
            }
        }

        /// <summary>
        /// At 99 the count stays 99; Open then redraws the costs for the new count.
        /// </summary>
        public void AddResultCount()
        {
            _resultCount++;
            _resultCount = Mathf.Min(99, _resultCount);
            Open();
        }

        /// <summary>
        /// The floor is 1, so costs never drop to zero.
        /// </summary>
        public void MinusResultCount()
        {
            _resultCount--;
            _resultCount = Mathf.Max(1, _resultCount);
            Open();
        }

        public void SmoothOpen(bool smooth = true)
        {
            closeRoot.SetActive(false);
            openRoot.SetActive(true);
            // Need widgets are recreated only when their number differs from the formula's;
            // otherwise the existing ones are refilled in place, with index i paired to needs[i].
            if (_needList.Count != _formula.needs.Length)
            {
                foreach (var need in _needList)
                {
                    Destroy(need.gameObject);
                }
                _needList.Clear();

                for(int i = 0; i < _formula.needs.Length; i++)
                {
                    var f = _formula.needs[i];
                    var need = GameObject.Instantiate(needPre, needPre.transform.parent);
                    need.gameObject.SetActive(true);
                    _needList.Add(need);
                }
            }
            // _fit starts true and is cleared by any need that is short for _resultCount; a need
            // with count 3 at _resultCount 4 requires 12.
            _fit = true;
            for (int i =0; i< _formula.needs.Length; i++)
            {
                var f = _formula.needs[i];
                var need = _needList[i];
                need.Show(f, _resultCount);
                if(need.fit == false)
                {
                    _fit = false;
                }
            }
            inValidMakeBtt.SetActive(!_fit);
            validMakeBtt.SetActive(_fit);


            var rect = transform as RectTransform;
            try
            {
                // DOKill(true) completes any running height tween first, so a close still in
                // progress cannot overwrite the new height.
                rect.DOKill(true);

            }
            catch
            {

            }
            var size = rect.sizeDelta;
            size.y = openHeight;
            if (smooth)
            {
                rect.DOSizeDelta(size, 0.3f).UseCustomTimeScale();
            }
            else
            {
                rect.sizeDelta = size;
            }
            resultCountTxt.text = _resultCount.ToString();

            //切换控制

            onOpenChange?.Invoke();
        }
        /// <summary>
        /// Kills height tweens so none keeps running on a disabled row.
        /// </summary>
        private void OnDisable()
        {
            (transform as RectTransform).DOKill();
        }

        /// <summary>
        /// Result of the last SmoothOpen. Make acts only when it is true, so a row that was never
        /// opened cannot craft.
        /// </summary>
        bool _fit;


        [ContextMenu("!Open")]
        public void Open()
        {
            SmoothOpen();
        }

        [ContextMenu("!Close")]
        public void Close()
        {
            SmoothClose(true);
        }

        /// <summary>
        /// Collapses the row; the need widgets are left as they are for the next open.
        /// </summary>
        public void SmoothClose(bool smooth)
        {
            closeRoot.SetActive(true);
            openRoot.SetActive(false);

            var rect = transform as RectTransform;
            var size = rect.sizeDelta;
            size.y = closeHeight;
            if (smooth)
            {
                rect.DOSizeDelta(size, 0.3f).UseCustomTimeScale();
            }
            else
            {
                rect.sizeDelta = size;
            }
            onOpenChange?.Invoke();
        }

        /// <summary>
        /// Shows the result item's description popup after closing the ore popup and the
        /// description windows listed for the item's type. Equipment is shown through a name
        /// generated by Game_ItemEquip.genNewEquip with normal quality rather than through the base
        /// item name.
        /// </summary>
        public void ShowMakeItemDes()
        {
            S6OreDesShowCanvas.HideIfNotNull();

            var itemRef = _formula.item.loaded;
            var item = itemRef.GetComponent<Game_Item>();
            var type = item.rType;
            if (type == eItemType.equip)
            {
                if(Glb<Ui_Desc_ItemBook>.hasInst)
                    Glb<Ui_Desc_ItemBook>.Inst.ui_destroy();
                if (Glb<Ui_Desc_ItemRune>.hasInst)
                    Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();
                if (Glb<Ui_Desc_ItemEquip>.hasInst)
                    Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy();
            }
            else if(type == eItemType.book)
            {
                if (Glb<Ui_Desc_ItemRune>.hasInst)
                    Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();
                if (Glb<Ui_Desc_ItemEquip>.hasInst)
                    Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy();
            }
            else
            {
                if (Glb<Ui_Desc_ItemBook>.hasInst)
                    Glb<Ui_Desc_ItemBook>.Inst.ui_destroy();
                if (Glb<Ui_Desc_ItemEquip>.hasInst)
                    Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy();
            }


            string itemName;
            if (item.rType == eItemType.equip)
            {
                itemName = Game_ItemEquip.genNewEquip(item.name, 1, eItemQuality.normal, "none", null, null, false);
            }
            else
            {
                itemName = item.name;
            }
            Game_ExFunc.popItemDesc(itemName, "handbook_lock", null, true);
        }

        /// <summary>
        /// Uses the _fit from the last SmoothOpen, so that call must have run with the current
        /// _resultCount; amounts are not read again here.
        /// </summary>
        public void Make()
        {
            if (_fit)
            {
                // Each need is charged count × _resultCount from its own store: items from the
                // inventory, ore types through their enum, and gold from rwGold. Any other need
                // type is skipped.
                for (int i = 0; i < _formula.needs.Length; i++)
                {
                    var f = _formula.needs[i];
                    if (f.type == S6CraftNeedType.Item)
                    {
                        var needItemRef = f.item.loaded;
                        var needItem = needItemRef.GetComponent<Game_Item>();
                        Game_SaveLoad.addItem(needItem.name, -f.count * _resultCount, true, false);
                    }
                    else if(f.type == S6CraftNeedType.Ore1)
                    {
                        S6Dao.AddOre(S6OreType.Ore1, -f.count * _resultCount);
                    }
                    else if (f.type == S6CraftNeedType.Ore2)
                    {
                        S6Dao.AddOre(S6OreType.Ore2, -f.count * _resultCount);
                    }
                    else if (f.type == S6CraftNeedType.Ore3)
                    {
                        S6Dao.AddOre(S6OreType.Ore3, -f.count * _resultCount);
                    }
                    else if (f.type == S6CraftNeedType.Ore4)
                    {
                        S6Dao.AddOre(S6OreType.Ore4, -f.count * _resultCount);
                    }
                    else if (f.type == S6CraftNeedType.Gold)
                    {
                        Game_SaveLoad.rwGold -= f.count * _resultCount;
                    }
                    
                }

                //任务回调
                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.s6makeSmelt, 0, -1, _resultCount);

                var itemRef = _formula.item.loaded;
                var item = itemRef.GetComponent<Game_Item>();
                // Items are granted and both saves written before Open, so the refreshed counts
                // include this craft.
                Game_SaveLoad.addItem(item.name, _resultCount, true, false);
                Game_SaveLoad.save(false);
                S6Dao.Save(false);
                Ex.showTip(Ex.local("s6_makeSuccess"), Color.green);
                // Open runs SmoothOpen again, which recomputes _fit for the next press.
                Open();

                PlayGetEffect();

                //成就
                Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.S6MakeSmelt, _resultCount);

                Ex.fmod_play("", "event:/s6/craft_smelt");

                // The panel then re-opens every open row, so costs in the other rows reflect the
                // spent resources.
                onMakeEvent?.Invoke(this);
            }
        }

        void PlayGetEffect()
        {
            // The effect starts at the first result icon, so resultIconImgs needs at least one
            // entry.
            AComCanvas<S6CraftCanvas>.instance.PlaySmeltGetEffect(resultIconImgs[0].transform.position);
        }
    }

}
