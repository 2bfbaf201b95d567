/*
 * Toggle used as a tab. Its on state switches paired selected and unselected images, texts and
 * object lists, and a pre-click callback can veto clicks. Automatic navigation is turned off and
 * selection is driven through OnSelect and OnDeselect, so the highlight follows the on state and
 * the pointer. On, PreOn and ForceOn set the state from code. ForceOn and ForceOff also invoke
 * onValueChanged, so listeners run even when the value did not change.
 */
using System.Collections.Generic;
using Shimmer.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Shimmer.Helper;

public class SHTabPage : Toggle
{
    public GameObject _imgSelect;
    public GameObject _imgClick;
    public TMPro.TextMeshProUGUI _txtSelect;
    public TMPro.TextMeshProUGUI _txtClick;
    [SerializeField] public List<GameObject> SelectList;
    public List<GameObject> UnSelectList;

    private PreClickAction            _preClick;
    public  bool                      dealMultiTouch = false; // 多touch idle的处理
    public  bool                      changeOnlyClick = false;

    /// <summary>
    /// Static, so one handler is shared by every tab. It runs on each click that passes the touch
    /// check, before the group check and the veto.
    /// </summary>
    public static ClickCallBack PointerClicked { get; set; } //点击回调

    public delegate void ClickCallBack(GameObject obj);

    public delegate bool PreClickAction();

    public void OnClick(UnityAction<bool> callback)
    {
        // The wrapper passes on only a switch to on.
        onValueChanged.AddListener((value) =>
                                   {
                                       if (value) callback?.Invoke(value);
                                   });
    }

    public void AddListener(UnityAction<bool> callback)
    {
        onValueChanged.AddListener((value) => { callback?.Invoke(value); });
    }

    public void OnPreClick(PreClickAction callback)
    {
        _preClick = callback;
    }

    public void On()
    {
        isOn = true;
        // Passing true to NotifyToggleOn lets the group turn the other toggles off.
        if (IsActive() && group != null) group.NotifyToggleOn(this,true);
        Select();
    }

    private void Off()
    {
        isOn = false;
        if (IsActive() && group != null) group.NotifyToggleOn(this,true);
        Select();
    }

    public void ForceOn()
    {
        On();
        onValueChanged?.Invoke(true); //强制Notify 执行复位逻辑
    }

    public void ForceOff()
    {
        Off();
        onValueChanged?.Invoke(false); //强制Notify 执行复位逻辑
    }

    /// <summary>
    /// Like On, but does nothing when the tab is already on and respects the pre-click veto: a
    /// callback that returns false leaves the tab off.
    /// </summary>
    public void PreOn()
    {
        if (isOn)
            return;
        if (_preClick != null)
        {
            if (!_preClick.Invoke())
                return;
        }

        isOn = true;
        if (IsActive() && group != null) group.NotifyToggleOn(this,true);
        Select();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Navigation is disabled on every enable, so selection changes only through these
        // overrides.
        var preNav = Navigation.defaultNavigation;
        preNav.mode = Navigation.Mode.None;
        navigation  = preNav;
        if (isOn)
            Select();
        else
            Deselect();
        SetImgBgActive(isOn);
        SetTextColor(isOn);
        SetShowList(isOn);

        // This listener keeps the visuals in step with later value changes; the calls above sync
        // them with the state at enable time.
        onValueChanged.AddListener((value) =>
                                   {
                                       if (!value)
                                           Deselect();
                                       SetImgBgActive(value);
                                       SetTextColor(value);
                                       SetShowList(value);
                                   });
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (IsInteractable()) Select();
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        // Touches other than the first (pointerId > 0) are ignored unless dealMultiTouch is set.
        // Mouse buttons use negative IDs, so they always pass.
        if (!dealMultiTouch && eventData.pointerId > 0)
        {
            return;
        }

        PointerClicked?.Invoke(gameObject);

        // In a group, an already-on tab ignores the click, so clicking it cannot turn it off;
        // outside a group, a click toggles it.
        if (isOn && group != null) return;

        if (_preClick != null)
        {
            if (!_preClick.Invoke())
                return;
        }

        // The base click flips isOn, which raises onValueChanged.
        base.OnPointerClick(eventData);
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);

        // Leaving an off tab removes its highlight, and the text goes back to the unselected
        // version unless changeOnlyClick is set.
        if (!isOn)
        {
            Deselect();
            if (!changeOnlyClick) SetTextColor(false);

            return;
        }
    }

    public override void Select()
    {
        // Only the visual selection state changes here; this override does not set the
        // EventSystem's selected object.
        OnSelect(null);
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);
    }

    public void Deselect()
    {
        OnDeselect(null);
    }

    public void SetImgBgActive(bool active)
    {
        // The two images are always opposites: on shows _imgSelect and hides _imgClick.
        if (_imgSelect != null) SetActive(_imgSelect, active, false);
        if (_imgClick != null) SetActive(_imgClick, !active, false);
    }

    public void SetShowList(bool active)
    {
        if (SelectList != null)
        {
            foreach (var obj in SelectList)
            {
                SetActive(obj, active, false);
            }
        }
        if (UnSelectList != null)
        {
            foreach (var obj in UnSelectList)
            {
                SetActive(obj, !active, false);
            }
        }
    }

    public void SetTextColor(bool on)
    {
        // Same pairing as the images: on shows _txtSelect and hides _txtClick.
        if (_txtClick != null) SetActive(_txtClick.gameObject, !on, false);
        if (_txtSelect != null) SetActive(_txtSelect.gameObject, on, false);
    }

    public UnityEngine.Color _colorSelect = UnityEngine.Color.white;
    public UnityEngine.Color _colorClick  = UnityEngine.Color.white;
}
