/*
 * Builds a selectable list of candidate equipment properties by cloning a hidden row template, in
 * one of three modes: random properties the equipment lacks, special suits other than its current
 * ones, or rebuild options for one rebuild slot. Init and InitSuit store the equipment and pick
 * the mode before Refresh fills the rows, while RefreshRebuild takes its inputs directly. Every
 * fill first destroys earlier clones and drops the selection. Rows report selection back here so
 * only one stays highlighted, and confirming a row passes its pid to onOkClick.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
  public class UI_ForgeRandPList :MonoBehaviour
  {
    /// <summary>
    /// The pid is a random property id, a suit name, or a rebuild id, optionally followed by "|"
    /// and the chosen variant.
    /// </summary>
    public Action<string> onOkClick; //string pid
    
    /// <summary>
    /// Template row that is only cloned. It is never added to _nowItems, so Clear never destroys
    /// it.
    /// </summary>
    public UI_ForgeRandPListItem itemPre;

    private Game_ItemEquip _equip;
    private Game_ItemEquip_Save _equipSave;
    /// <summary>
    /// Only read by RefreshRandP. InitSuit leaves it unchanged.
    /// </summary>
    private eSmeltRandPropTag _tag;

    private bool _suit;

    /// <summary>
    /// Remembered so that selecting another row can switch the old one back to its normal look.
    /// </summary>
    private UI_ForgeRandPListItem _nowSelectItem; 
    private List<UI_ForgeRandPListItem> _nowItems = new List<UI_ForgeRandPListItem>();

    /// <summary>
    /// Reused by GetRandPropDes and cleared before each placeholder, which avoids a new builder per
    /// call.
    /// </summary>
    private StringBuilder _sb = new StringBuilder();

    void Start()
    {
      // The template stays hidden, and each clone is activated when it is created.
      itemPre.gameObject.SetActive(false);
    }

    public void Init(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, eSmeltRandPropTag tag)
    {
      _equip = equip;
      _equipSave = equipSave;
      _tag = tag;
      _suit = false;
      Refresh();
    }
    /// <summary>
    /// Unlike Init, this does not touch _tag, so a later Init call is needed to change it.
    /// </summary>
    public void InitSuit(Game_ItemEquip equip, Game_ItemEquip_Save equipSave)
    {
      _equip = equip;
      _equipSave = equipSave;
      _suit = true;
      Refresh();
    }

    void Clear()
    {
      foreach (var item in _nowItems)
      {
        // Destroy is deferred by Unity to the end of the frame, but the list is emptied at once,
        // so the new rows do not mix with the old ones.
        Destroy(item.gameObject);
      }
      _nowItems.Clear();
    }

    void Refresh()
    {
      if (_suit)
      {
        RefreshSuit();
        return;
      }
      RefreshRandP();
    }

    /// <summary>
    /// Fills the list without going through Refresh or changing _suit. The index picks the entry in
    /// rRebuildProps that each option is checked against for mutual exclusion.
    /// </summary>
    public void RefreshRebuild(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, int index)
    {
      _equip = equip;
      _equipSave = equipSave;
      Clear();
      _nowSelectItem = null;
      var validIds = Vals_Rebuild.Inst.getValidRebuildIds(_equipSave.getRandPropAllowType(_equip, false));
      if (validIds == null) 
        return;
      for (int i = 0; i < validIds.Count; i++)
      {
        var id = validIds[i];
        var v = Vals_Rebuild.Inst.GetRebuildProp(id);
        // Keeps only options whose tags match a word of the equipment type and subtype, joined
        // with a space.
        if (!v._tags.hasMatchWords(_equip.rEquipType + " " + _equip.rSubType, ' '))
          continue;
        if (Vals_Rebuild.Inst.CheckRefreshMutex(_equip, _equipSave, v, equipSave.rRebuildProps[index]))//检测目前词条是否支持
          continue;
        var desc = ("rb_desc_" + id).local();
        // Shared row factory for every branch below. The pid and the finished text differ per
        // option.
        var vItem = new Action<string, string>((pId, msg) =>
        {
          var item = Instantiate(itemPre, itemPre.transform.parent);
          item.pid = pId;
          item.Init(msg);
          item.gameObject.SetActive(true);
          item.onOkBttClick = OnItemOkClick;
          item.onSelect = OnItemSelect;
          item.Select(false);
          _nowItems.Add(item);
        });

        // This uses Contains rather than equality, so any id that includes the enum name takes
        // this branch.
        if (id.Contains(rebuildId.ex_suit.ToString()))
        {
          // Offers each special suit except the main suit, the existing extra suit (only when one
          // is set), and suits whose minimum quality is above the equipment's.
          foreach (Data_SpSuitPropPair pair in Vals.Inst._suitCfgs.spSuitPropCfg)//ex_suit
          {
            if (pair._spName == _equipSave._suitName)
              continue;
            if (_equipSave._exSuitName.isNotNull() && pair._spName == _equipSave._exSuitName)
              continue;
            if (pair._minQuality > _equipSave._quality)
              continue;
            var speId = id + "|" + pair._spName ;
            var spename = pair._spName.local();
            var str = String.Format(desc, spename);
            vItem(speId, str);
          }
        }
        else if (id.Contains(rebuildId.dataMainChange_wp.ToString())) //dataMainChange_wp
        {
          foreach (string str in Vals_Rebuild.Inst.GetRebuildProp(id)._typeStrs)
          {
            // Only the text before the first comma is compared with the current main type, but the
            // whole entry goes into the pid.
            var realVal = str.Split(',')[0];
            if (realVal == _equipSave._changeMainType)
              continue;
            var speId = id + "|" + str;
            var mainName = ("prop_" + realVal).local().Split('$')[0];
            var realdesc = String.Format(desc, mainName);
            vItem(speId, realdesc);
          }
        }
        else if (id.Contains(rebuildId.ex_randPropPool.ToString()))//ex_randPropPool
        {
          foreach (var cate in Vals_Rebuild.Inst.GetRebuildProp(id)._typeStrs)
          {
            if (cate == _equipSave._exRandPropPool)
              continue;
            // A pool that matches the equipment's own type is not offered.
            if (_equip.rEquipType.ToString() == cate)
              continue;
            var speId = id + "|" + cate;
            var realdesc = String.Format(desc, cate.local());
            vItem(speId, realdesc);
          }
        }
        else
        {
          // The placeholder text shows the value range, so the value is sampled at 0 and at 1.
          float minVal = Vals_Rebuild.Inst.GetPropValForDesc(id, 0f);
          float maxVal = Vals_Rebuild.Inst.GetPropValForDesc(id, 1f);
          var realdesc = desc;
          // Each piece after a "{" begins with a format spec. For example, "Atk +{0:F1}%" with 2
          // and 5 gives the key "{0:F1}", which becomes "2.0-5.0", so the text reads "Atk
          // +2.0-5.0%".
          var sList = realdesc.Split('{');
          Dictionary<string, string> dic = new Dictionary<string, string>();
          for (int ii = 1; ii < sList.Length; ii++)
          {
            var strKey = sList[ii].Split('}')[0];
            strKey = "{" + strKey + "}";

            // A placeholder that appears more than once is formatted only once, and the later
            // Replace covers all its occurrences.
            if (!dic.ContainsKey(strKey))
            {
              var minStr = System.String.Format(strKey, minVal);
              var maxStr = System.String.Format(strKey, maxVal);
              dic.Add(strKey, minStr + "-" + maxStr);
            }
          }

          foreach (KeyValuePair<string,string> p in dic)
          {
            realdesc = realdesc.Replace(p.Key, p.Value);
          }
          vItem(id, realdesc);
        }
      }
    }

    void RefreshSuit()
    {
      Clear();
      _nowSelectItem = null;
      eItemQuality quality = _equipSave._quality;
      Data_SpSuitPropPair[] cfgs = Vals.Inst._suitCfgs.spSuitPropCfg;
      if (cfgs != null)
      {
        for (int i = 0; i < cfgs.Length; i++)
        {
          Data_SpSuitPropPair cfg = cfgs[i];
          // Skips the suit already on the equipment and its extra suit.
          if (_equipSave._suitName == cfg._spName || _equipSave._exSuitName == cfg._spName)
            continue;
          UI_ForgeRandPListItem obj = Instantiate(itemPre, itemPre.transform.parent);
          string suitStr = cfg._spName.local();
          // Only the first property of the suit describes the row.
          string dataStr = cfg._data_SpSuitProps[0]._desc.local().Replace("<N>","");//unity text 中<>表示字体，不支持掛數值
          string str = "[" + suitStr + "]" + dataStr;
          obj.pid = cfg._spName;
          obj.Init(str);
          obj.gameObject.SetActive(true);
          obj.onOkBttClick = OnItemOkClick;
          obj.onSelect = OnItemSelect;
          obj.Select(false);
          _nowItems.Add(obj);
        }
      }
    }

    void RefreshRandP ()
    {
      Clear();
      _nowSelectItem = null;
      eItemQuality quality = _equipSave._quality;
      Data_ItemRandProp[] pList = Vals.Inst.getAllItemRandProps(_equipSave.getRandPropAllowType(_equip, false), quality, new string[0], _tag);
      if (pList != null)
      {
        for (int i = 0; i < pList.Length; i++)
        {
          Data_ItemRandProp p = pList[i];
          // Properties that the equipment already carries are left out.
          if (_equipSave.getRandProp(p._id) != null)
            continue;
          UI_ForgeRandPListItem obj = Instantiate(itemPre, itemPre.transform.parent);
          obj.pid = p._id;
          obj.Init(GetRandPropDes(p._id));
          obj.gameObject.SetActive(true);
          obj.onOkBttClick = OnItemOkClick;
          obj.onSelect = OnItemSelect;
          obj.Select(false);
          _nowItems.Add(obj);
        }
      }
    }

    void OnItemOkClick(UI_ForgeRandPListItem item)
    {
      onOkClick?.Invoke(item.pid);
    }

    void OnItemSelect(UI_ForgeRandPListItem item)
    {
      // Deselecting only a different row means a repeated click on the same row keeps it selected.
      if (_nowSelectItem != null && _nowSelectItem != item)
      {
        _nowSelectItem.Select(false);
      }
      _nowSelectItem = item;
      _nowSelectItem.Select(true);
    }

    string GetRandPropDes (string id)
    {
      Data_ItemRandProp p = Vals.Inst.getItemRandProp(id);
      string desc = p._desc.local();
      float perVal = 1;
      float cost = 0;
      // An optional "(cost perVal)" group sets the formula value = cost + bound * perVal and is
      // removed from the shown text. Without the group, cost stays 0 and perVal stays 1, so the
      // raw bounds are shown.
      int start = desc.IndexOf("(");
      if (start >= 0)
      {
        int end = desc.IndexOf(")");
        string v = desc.Substring(start, end - start + 1);
        desc = desc.Replace(v, "");
        v = v.Substring(1, v.Length - 2);
        string[] vs = v.Split(' ');
        cost = vs.getVal(0, 0f);
        perVal = vs.getVal(1, 0f);
      }
      // Each pass replaces every copy of the first remaining placeholder, so the loop ends once no
      // "{" is left.
      while (true)
      {
        start = desc.IndexOf("{");
        if (start < 0)
          break;
        int end = desc.IndexOf("}");
        string v = desc.Substring(start, end - start + 1);
        _sb.Clear();
        // Signs are removed from the format spec. For example, "{+0:F0}" becomes "{0:F0}", so with
        // cost 10, perVal 2 and a range of 1 to 3, the row reads "(12-16)".
        string cv = v.Replace("+", "");
        cv = cv.Replace("-", "");
        // Writes one "(min-max)" group for each entry in _valRange. If the range is empty, the
        // placeholder is replaced with nothing.
        for (int i = 0; i < p._valRange.Length; i++)
        {
          ValMinMax vm = p._valRange[i];
          _sb.Append("(");
          _sb.Append(String.Format(cv, cost + vm._min * perVal));
          _sb.Append("-");
          _sb.Append(String.Format(cv, cost + vm._max * perVal));
          _sb.Append(")");
        }
        var realv = _sb.ToString();
        desc = desc.Replace(v, realv);
      }
      return desc;
    }
  }
}
