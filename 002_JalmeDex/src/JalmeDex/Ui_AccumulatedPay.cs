/*
 * Fills the accumulated-payment activity panel each time it is enabled, using the config in
 * Vals_GameActivity. It shows the date range and total paid, fills one reward row per configured
 * tier by reusing or cloning the _item template, and marks the tiers already claimed. It then sets
 * the progress bar from the claimed-tier index plus the fraction of the way to the next tier.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using CommonCode;
using System.Collections.Generic;
namespace JalmeDex
{
	public class Ui_AccumulatedPay:MonoBehaviour
	{
		[SerializeField]
		private Text _textTime;
		[SerializeField]
		private Text _textCost;
		[SerializeField]
		private GameObject _item;
		[SerializeField]
		private Image _progress;
		/// <summary>
		/// Pool of cloned reward rows; it grows only when more rows are needed and is reused on
		/// later enables.
		/// </summary>
		private List<GameObject> _items = new List<GameObject>();
		private void Awake ()
		{
		}
		private void OnEnable ()
		{
			var cfg = Vals_GameActivity.Inst.rAccumulatedPayCfg;
			DateTime startTime = DateTime.Parse(cfg._startTime);
			DateTime endTime = DateTime.Parse(cfg._endTime);
			// The shown range ends one day before the configured end, so an end on the 15th
			// displays as the 14th.
			endTime = endTime.AddDays(-1);
			string startdateTime = startTime.Month.ToString() + "." + startTime.Day.ToString();
			string enddateTime = endTime.Month.ToString() + "." + endTime.Day.ToString();
			Ex.textSet(_textTime,string.Format(Ex.local("ui_newYearTime"),startdateTime,enddateTime),LangPack.rFontS);
			_textTime.MyBestFit();
			Ex.textSet(_textCost,"x"+Vals_GameActivity.Inst.rAccumulatedPayCfg.rwAccumulatedPayValue.ToString(),LangPack.rFontS);
			_textCost.MyBestFit();
			// Every pooled row is hidden first so that rows left over from a longer earlier list
			// do not stay visible.
			foreach(var item in _items)
			{
				item.SetActive(false);
			}
			// Counts only rows actually filled; tiers whose item prefab is missing are skipped
			// without using a row, so index can lag behind i.
			int index = 0;
			for(int i=0;i<cfg._data.Length;i++)
			{
				var data = cfg._data[i];
				var itemdata = data._itemData;
				string itemid = itemdata.itemID;
				Game_Item itemP=Game_Item.getPfb(itemid);
				if(itemP ==null)
					continue;
				if(index>=_items.Count)
				{
					var tempItem = GameObject.Instantiate(_item,_item.transform.parent);
					_items.Add(tempItem);
				}
				var temp = _items[index];
				Ex.uiImage(temp,"icon").sprite=itemP.rIcon;
				Ex.uiImage(temp,"icon").SetNativeSize();
				Ex.textSet(Ex.uiText(temp,"name"),Ex.local(itemP.rGameName)+"x"+itemdata.num.ToString(),LangPack.rFontS);
				Ex.uiText(temp,"name").MyBestFit();
				// The check mark uses the config index i, not the row index; a progress value of
				// -1 marks no tier.
				temp.transform.Find("gou").gameObject.SetActive(Vals_GameActivity.Inst.rAccumulatedPayCfg.rwAccumulatedPayAwardProgress>=i);
				Ex.textSet(Ex.uiText(temp,"cost"),"x"+data._cost.ToString());
				index++;
				if(itemid=="voucher_skin_normal")
					Ex.uiImage(temp,"icon").transform.localScale = new Vector3(1.2f,1.2f,1.2f);
				else
					Ex.uiImage(temp,"icon").transform.localScale = new Vector3(1.6f,1.6f,1.6f);
				temp.SetActive(true);
			}
			// The bar is split into Length+1 equal segments. With costs 10, 20, 30 and 40,
			// progress 1 and value 25: diffcs=10, diffVal=5, so csoffset=0.5/5=0.1 and the fill is
			// 2/5+0.1=0.5.
			float csoffset = 0;
			if(Vals_GameActivity.Inst.rAccumulatedPayCfg.rwAccumulatedPayAwardProgress>=0)
			{
				float diffcs=0;
				float diffVal = 0;
				if(Vals_GameActivity.Inst.rAccumulatedPayCfg.rwAccumulatedPayAwardProgress+1<cfg._data.Length)
				{
					diffcs= cfg._data[Vals_GameActivity.Inst.rAccumulatedPayCfg.rwAccumulatedPayAwardProgress+1]._cost-
					cfg._data[Vals_GameActivity.Inst.rAccumulatedPayCfg.rwAccumulatedPayAwardProgress]._cost;
					diffVal = Vals_GameActivity.Inst.rAccumulatedPayCfg.rwAccumulatedPayValue-cfg._data[Vals_GameActivity.Inst.rAccumulatedPayCfg.rwAccumulatedPayAwardProgress]._cost;
				}
				else //全部解锁
				{
					// Every tier is unlocked, so a full extra segment is added only when the value
					// exceeds the last cost.
					diffcs = 1;
					diffVal = Vals_GameActivity.Inst.rAccumulatedPayCfg.rwAccumulatedPayValue>cfg._data[cfg._data.Length-1]._cost?1:0;

				}
				csoffset = diffVal/diffcs * 1f /(cfg._data.Length+1);
			}
			else
			{
				// No tier is reached yet, so the offset is the fraction of the first tier's cost
				// paid so far.
				csoffset = Vals_GameActivity.Inst.rAccumulatedPayCfg.rwAccumulatedPayValue/cfg._data[0]._cost * 1f /(cfg._data.Length+1);
			}
			float baseProgress = (Vals_GameActivity.Inst.rAccumulatedPayCfg.rwAccumulatedPayAwardProgress+1)*1f/(cfg._data.Length+1) + csoffset;
			// Keeps a small minimum fill so the bar never looks empty.
			_progress.fillAmount = Ex.max(baseProgress,0.02f);
			_item.SetActive(false);
		}
	}
}
