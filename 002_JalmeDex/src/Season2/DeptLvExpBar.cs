/*
 * Draws a department's level progress as a filled bar with divider lines and a level label, and
 * tints the bar by the current money. Init places totalLv − 2 evenly spaced dividers. ShowProgress
 * fills the bar, moves the label and colours the dividers already passed. Update polls money every
 * frame and recolours only when its integer value changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{

  public class DeptLvExpBar : MonoBehaviour
  {
    public Image bar;
    public Color barNormalColor;
    public Color barBanColor;
    public Text LvTxt;
    public float maxBarWidth = 200;
    public float minLvTxtX;
    public float maxLvTxtX;
    public Image splitLinePre;
    public Color greaterLineColor;
    public Color lessLineColor;

    [System.NonSerialized] public ADeptDesign deptDesign;

    private int _totalLv = 6;

    private List<Image> _nowLines = new List<Image>();
    private bool _hasInit = false;

    private void Start()
    {
      splitLinePre.gameObject.SetActive(false);
    }

    public void Init(int totalLv)
    {
      foreach (var line in _nowLines)
      {
        GameObject.Destroy(line.gameObject);
      }
      _nowLines.Clear();

      _hasInit = true;
      _totalLv = totalLv;

      // The dividers split the width into totalLv − 1 segments, e.g. totalLv 6 on a 500-wide bar
      // gives 4 lines at 100, 200, 300 and 400.
      int num = _totalLv - 2;
      float dis = (transform as RectTransform).sizeDelta.x / (num + 1);

      var linePos = splitLinePre.rectTransform.anchoredPosition;
      for (int i = 0; i < num; i++)
      {
        var line = Instantiate(splitLinePre, splitLinePre.transform.parent);

        var pos = new Vector2((i + 1) * dis, linePos.y);
        line.rectTransform.anchoredPosition = pos;

        _nowLines.Add(line);
        line.gameObject.SetActive(true);
      }

    }

    public void ShowProgress(float LvExp)
    {
      // LvExp is zero-based and may be fractional: with 6 levels, 2.5 fills half the bar and shows
      // LV3.
      float pre = LvExp * 1.0f / (_totalLv - 1);
      int nowLv = (int)LvExp + 1;

      //等级展示
      LvTxt.text = "LV" + nowLv;
      bar.fillAmount = pre;

      //等级文本
      float barWidth = maxBarWidth * pre;
      // The label follows the fill edge but stays between minLvTxtX and maxLvTxtX.
      barWidth = Mathf.Clamp(barWidth, minLvTxtX, maxLvTxtX);

      var pos = LvTxt.rectTransform.anchoredPosition;
      pos.x = barWidth;
      LvTxt.rectTransform.anchoredPosition = pos;

      // If Init was never called, the lines are built here with the default of 6 levels.
      if (_hasInit == false)
      {
        Init(_totalLv);
      }

      for (int i = 0; i < _nowLines.Count; i++)
      {
        //划分线
        if (i < nowLv - 1)
        {
          _nowLines[i].color = greaterLineColor;
        }
        else
        {
          _nowLines[i].color = lessLineColor;
        }
      }
    }

    private int _nowMoney;
    private void OnEnable()
    {
      _nowMoney = (int)Season2Data.Data.money;
      OnMoneyChange();
    }

    private void OnMoneyChange()
    {

      //计时炸弹不受上限影响
      if ((deptDesign is ATimeDeptDesign) == false)
      {

        //钱满了
        if ((int)Season2Data.Data.money <= 0)
        {
          bar.color = barBanColor;
          return;
        }
      }

      bar.color = barNormalColor;
    }

    private void Update()
    {
      // Comparing truncated values means fractional money changes cause no recolouring.
      if (_nowMoney != (int)Season2Data.Data.money)
      {
        _nowMoney = (int)Season2Data.Data.money;
        OnMoneyChange();
      }
    }
  }
}
