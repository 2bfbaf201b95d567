/*
 * Builds a vertical, pooled list of AffixBar rows inside a scrolling content rect, one row for
 * each random-property config entry allowed for an equipment type. Show releases the current rows
 * and resets the shared selection. It filters configs with GetAllRandProp, fills each row with
 * text from GetRandPropDes, stacks the rows and sizes content. Selecting or confirming a row
 * changes its height, so SmoothAffixPos recomputes every position and tweens the rows over 0.3
 * seconds. Select does the same instantly and scrolls to the chosen row. Confirmation is forwarded
 * to onSelectAffixEvent.
 */
using System;
using CommonCode;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;

namespace Season2
{
  public class AffixPanel : MonoBehaviour
  {
    public float space = 10;
    public Action<AffixBar> onSelectAffixEvent;
    /// <summary>
    /// Inactive rows waiting for reuse; _nowAffixs holds the shown rows in display order, index for
    /// index with _pIds.
    /// </summary>
    List<AffixBar> _pool = new List<AffixBar>();
    List<AffixBar> _nowAffixs = new List<AffixBar>();

    public RectTransform content;
    public AffixBar affixPre;
    public float topPadding;
    public float bottomPadding;

    private int _nowIndex;
    private float _nowHeight;
    StringBuilder _sb = new StringBuilder();
    List<string> _pIds = new List<string>();
    private Color _color;

    /// <summary>
    /// The index matches both _nowAffixs and _pIds because Show fills them together.
    /// </summary>
    public string nowSelectPId => _pIds[_nowIndex];
    public List<string> pIds => _pIds;

    AffixBar GetFromPool()
    {
      AffixBar item = null;
      if (_pool.Count > 0)
      {
        item = _pool[0];
        _pool.RemoveAt(0);
      }
      else
      {
        item = GameObject.Instantiate(affixPre, content);
      }
      item.gameObject.SetActive(true);

      return item;
    }
    /// <summary>
    /// The Contains check keeps a row from entering the pool twice, which would let GetFromPool
    /// hand the same row out for two entries.
    /// </summary>
    void Release(AffixBar bar)
    {
      if (!_pool.Contains(bar))
      {
        bar.gameObject.SetActive(false);
        _pool.Add(bar);
      }
    }

    private void Start()
    {
      affixPre.gameObject.SetActive(false);
    }

    public void Select(int index, bool complete)
    {
      //取消之前选择的完成选择标记
      AffixBar.nowCompleteSelectItem = null;

      // An out-of-range index falls back to the first row, e.g. index 7 with 5 rows selects row 0;
      // with no rows nothing is selected.
      if (index < _nowAffixs.Count)
      {
        if (complete)
        {
          _nowAffixs[index].CompleteSelect();
        }
        else
        {
          _nowAffixs[index].Select(true);
        }
        _nowIndex = index;
      }
      else if (_nowAffixs.Count > 0)
      {
        if (complete)
        {
          _nowAffixs[0].CompleteSelect();
        }
        else
        {
          _nowAffixs[0].Select(true);
        }
        _nowIndex = 0;
      }

      // Positions are set directly rather than tweened, so the scroll offset below reads each
      // row's final place.
      SmoothAffixPos(true);

      var contentSize = (transform as RectTransform).sizeDelta;
      var rowRT = _nowAffixs[_nowIndex].transform as RectTransform;
      // The offset is the row's top edge: its centre distance from the top minus half its height,
      // e.g. a row centred 300 down with height 100 gives 250.
      var offset = Mathf.Abs(rowRT.anchoredPosition.y) - Mathf.Abs(rowRT.sizeDelta.y) * 0.5f;
      var pos = content.anchoredPosition;
      pos.y = offset;
      content.anchoredPosition = pos;
    }

    string GetRandPropDes(string id)
    {
      var cfg = Vals.Inst.getItemRandProp(id);
      var des = cfg._desc.local();

      float pMul = 1;
      float pPlus = 0;

      //处理部门等级加成
      var index1 = des.IndexOf("(");
      // A bracketed pair such as "(5 2)" is removed from the text and read as addend then
      // multiplier, giving pPlus 5 and pMul 2; without brackets the configured values are used as
      // they are (pMul 1, pPlus 0).
      if (index1 >= 0)
      {
        var index2 = des.IndexOf(")");

        var str = des.Substring(index1, index2 - index1 + 1);
        des = des.Replace(str, "");
        str = str.Substring(1, str.Length - 2);
        var levelPro = str.Split(' ');
        pPlus = CommonCode.Ex.getVal(levelPro, 0, 0f);
        pMul = CommonCode.Ex.getVal(levelPro, 1, 0f);
      }

      // Each pass replaces the first {...} placeholder, so the loop ends once none remain.
      while (true)
      {
        var braceStart = des.IndexOf("{");
        if (braceStart < 0)
        {
          break;
        }

        var braceEnd = des.IndexOf("}");

        var str = des.Substring(braceStart, braceEnd - braceStart + 1);


        _sb.Clear();
        // Sign characters are stripped, and the rest of the placeholder is used as the composite
        // format string for each bound.
        var formate = str.Replace("+", "");
        formate = formate.Replace("-", "");
        // Each configured value range adds one "(min-max)" group, e.g. range 1..3 with pPlus 5 and
        // pMul 2 gives (7-11).
        for (int i = 0; i < cfg._valRange.Length; i++)
        {
          var treem = cfg._valRange[i];
          _sb.Append("(");
          _sb.Append(string.Format(formate, pPlus + treem._min * pMul));
          _sb.Append("-");
          _sb.Append(string.Format(formate, pPlus + treem._max * pMul));
          _sb.Append(")");
        }
        var newStr = _sb.ToString();
        des = des.Replace(str, newStr);

      }
      return des;
    }

    List<JalmeDex.Data_ItemRandProp> GetAllRandProp(EquipType type)
    {
      List<JalmeDex.Data_ItemRandProp> res = new List<JalmeDex.Data_ItemRandProp>();
      HashSet<string> allow = new HashSet<string>();

      //匹配部门类型
      switch (type)
      {
        case EquipType.Head: allow.Add("head"); break;
        case EquipType.Cloak: allow.Add("misc"); break;
        case EquipType.Cloth: allow.Add("body"); break;
        case EquipType.Shoe: allow.Add("feet"); break;
        case EquipType.Weapon:
          allow.Add("melee");
          allow.Add("range");
          allow.Add("hand_other");
          allow.Add("sum");
          allow.Add("fly");
          allow.Add("beam");
          allow.Add("aoe");
          allow.Add("control");
          allow.Add("single");
          break;
      }

      // An entry is kept when its _allowType is empty (any slot) or when any space-separated token
      // is in the allowed set; an equipment type with no case above matches only the empty
      // entries.
      foreach (var randProp in Vals.Inst.itemRandPropCfg)
      {
        //是否匹配
        bool isMatch = false;

        //允许所有类型
        if (randProp._allowType == "")
        {
          isMatch = true;
        }
        //允许的类型
        else
        {
          var allowArr = randProp._allowType.Split(' ');
          foreach (var aD in allowArr)
          {
            if (allow.Contains(aD))
            {
              isMatch = true;
              break;
            }
          }
        }

        if (isMatch)
        {
          res.Add(randProp);
        }
      }



      return res;
    }

    public void Show(EquipType type, Color activeColor)
    {
      _color = activeColor;
      foreach (var affix in _nowAffixs)
      {
        Release(affix);
      }
      _nowAffixs.Clear();



      var randPropList = GetAllRandProp(type);

      //创建新的
      float nowHeight = topPadding;
      _pIds.Clear();

      //清空之前选择
      AffixBar.ResetSelect();

      for (int i = 0; i < randPropList.Count; i++)
      {
        var randProp = randPropList[i];
        //记录需要显示的属性id
        _pIds.Add(randProp._id);

        var affix = GetFromPool();
        // Callbacks are reassigned on every reuse, so a pooled row does not keep handlers from a
        // previous Show.
        affix.onSelectEvent = OnSelectAffix;
        affix.onCompleteSelectEvent = OnCompleteSelectAffix;
        affix.affixId = randProp._id;
        // Init runs after ResetSelect, so every row starts unhighlighted and its height is its
        // label height alone.
        affix.Init(GetRandPropDes(randProp._id), _color);
        _nowAffixs.Add(affix);

        var rT = affix.transform as RectTransform;

        var height = affix.height;
        nowHeight += height * 0.5f;
        var pos = new Vector2(0, -nowHeight);
        rT.anchoredPosition = pos;

        nowHeight += height * 0.5f;

        nowHeight += space;
      }
      nowHeight += bottomPadding;

      //设置整体高度
      var contentSizeDelta = content.sizeDelta;
      contentSizeDelta.y = nowHeight;
      content.sizeDelta = contentSizeDelta;

      // The positions already match here, but DOKill inside also stops any tweens left over from
      // an earlier list.
      SmoothAffixPos(false);
    }

    void OnSelectAffix(AffixBar affix)
    {
      SmoothAffixPos(direct: false);
    }

    void OnCompleteSelectAffix(AffixBar affix)
    {
      SmoothAffixPos(direct: false);
      
      onSelectAffixEvent?.Invoke(affix);
    }

    /// <summary>
    /// Uses the same stacking rule as Show with the current heights, so the highlighted row's extra
    /// 40 pushes the rows below it down.
    /// </summary>
    void SmoothAffixPos(bool direct)
    {
      int selectIndex = -1;
      if (AffixBar.nowSelectItem != null)
      {
        selectIndex = _nowAffixs.IndexOf(AffixBar.nowSelectItem);
      }

      float nowHeight = topPadding;
      for (int i = 0; i < _nowAffixs.Count; i++)
      {
        var affix = _nowAffixs[i];
        var height = affix.height;
        var rT = affix.transform as RectTransform;

        nowHeight += height * 0.5f;

        var pos = new Vector2(0, -nowHeight);

        nowHeight += height * 0.5f;

        nowHeight += space;

        // Killing first keeps an older tween from finishing later and overwriting the new
        // position.
        rT.DOKill(false);
        if (direct)
        {
          rT.anchoredPosition = pos;
        }
        else
        {
          rT.DOAnchorPos(pos, 0.3f).UseCustomTimeScale();
        }
      }
      nowHeight += bottomPadding;

      _nowHeight = nowHeight;
    }


  }
}
