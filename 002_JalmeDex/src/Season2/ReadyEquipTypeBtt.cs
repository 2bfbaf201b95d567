/*
 * One equipment-type button. It shows the localized name of its type, relabels on language change
 * while enabled, and maps the tentative-pick, stored-type and lock flags onto CustomUiState states
 * and a background colour. A click reports its type as a tentative pick. The OK button asks to
 * unlock when locked; otherwise it plays confirmation feedback and reports the type as chosen.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2
{
  public class ReadyEquipTypeBtt : MonoBehaviour, IPointerClickHandler
  {
    public Text label;
    public Image bg;

    public GameObject _textActivating; //预选装备
    public CustomUiState uiState;

    [NonSerialized]
    public EquipType equipType;

    public Action<EquipType> onSelect;
    public Action<EquipType> onCompleteSelectEvent;
    public Action onResetSelect;
    bool _isLock;

    private void OnEnable()
    {
      Shimmer.NotifyManager.I.AddListener(Shimmer.ENotify.LangChange, OnChangeLangeuage);
      Localize();
    }

    private void OnDisable()
    {
      Shimmer.NotifyManager.I.RemoveListener(Shimmer.ENotify.LangChange, OnChangeLangeuage);
    }

    void OnChangeLangeuage()
    {
      Localize();
    }

    void Localize()
    {
      // The key is built from the enum name, e.g. "s2_btt_equip_Head".
      var str = ("s2_btt_equip_" + equipType).local();
      label.text = str;

      var font = CommonCode.LangPack.rFontL;
      // The current font is kept when the language pack provides none.
      if (font == null) return;
      label.font = font;
    }

    public void Init(EquipType equipType, bool isSelect, bool isActivty, bool isLock, Color color)
    {
      _isLock = isLock;
      this.equipType = equipType;

      Localize();

      if (isSelect)
      {
        // A locked, selected button switches to "reset" right after "select", matching OnOKBtt,
        // which asks to unlock when locked.
        uiState.Change("select");
        if (isLock)
        {
          uiState.Change("reset");
        }
      }
      else
      {
        if (isLock)
        {
          uiState.Change("lock");
        }
        else
        {
          uiState.Change("unlock");
        }
      }


      // Only the stored type's button is tinted; other buttons keep their current colour.
      if (isActivty)
      {
        bg.color = color;
        _textActivating.SetActive(true);
      }
      else
      {
        _textActivating.SetActive(false);
      }
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
      onSelect?.Invoke(equipType);
    }

    public void OnOKBtt()
    {
      if (_isLock)
      {
        onResetSelect?.Invoke();
      }
      else
      {
        JalmeDex.Ex.fmod_play("", "event:/ghost/dept_effect_confirmed");
        AMonoPool<EquipDepPItemSelectEffect, CommonObjEffect>.instance.PlayEffectAtPos(transform.position, transform);
        onCompleteSelectEvent?.Invoke(equipType);
      }
    }

    private void OnDestroy()
    {

    }
  }
}
