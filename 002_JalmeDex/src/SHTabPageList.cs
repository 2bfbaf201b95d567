/*
 * Drop-down tab list. Clicking InteractButton toggles whether Content is shown, together with the
 * ExpandShow and UnExpandShow objects, and reports the new state to the callback passed to Launch.
 * Launch fills Content with count SHTabPage items. It reuses existing children, instantiates
 * ItemPrefab for missing ones and hides any extras, so the set of children never shrinks.
 */
using System;
using Shimmer.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Shimmer.Helper;

[RequireComponent(typeof(ToggleGroup))]
public class SHTabPageList : MonoBehaviour
{
    public GameObject InteractButton; //点击按钮
    public Transform Content;         //父节点
    public SHTabPage ItemPrefab;      //列表节点
    private bool  _isDropListShow; //是否展示下拉菜单
    private Action<bool> _clickAction;//关闭下拉菜单回调

    public GameObject[] ExpandShow; // 下拉显示的UI
    public GameObject[] UnExpandShow; // 不下拉显示的UI
    private void Start()
    {
        TouchHelper.OnClick(InteractButton, OnClickButton, null, false, 0f, false);
        // Starts collapsed, because _isDropListShow defaults to false.
        SetActive(Content.gameObject, _isDropListShow, true);
        RefreshExpandList();
    }

    private bool OnClickButton(GameObject obj, PointerEventData eventdata, object userdata)
    {
        _isDropListShow = !_isDropListShow;
        SetActive(Content.gameObject, _isDropListShow, true);
        // _clickAction stays null until Launch supplies one.
        _clickAction?.Invoke(_isDropListShow);
        RefreshExpandList();
        return false;
    }

    private void RefreshExpandList()
    {
        foreach (var obj in ExpandShow)
        {
            SetActive(obj, _isDropListShow, false);
        }
        foreach (var obj in UnExpandShow)
        {
            SetActive(obj, !_isDropListShow, false);
        }
    }

    public void Launch(int count, Action<int, SHTabPage> refreshAction = null, Action<bool> clickFilterAction = null)
    {
        _clickAction = clickFilterAction;

        for (int i = 0; i < count; i++)
        {
            // A child is created only when index i does not exist yet. With 3 children and count
            // 5, two items are instantiated; with count 2, the third child is hidden by the loop
            // below.
            if (Content.childCount <= i)
            {
                if(ItemPrefab == null)
                {
                    UnityEngine.Debug.LogError(gameObject.name + " 预制体为空");
                    // A missing prefab stops the fill part-way: earlier items are already set up,
                    // and extra children are not hidden.
                    return;
                }
                var item = GameObject.Instantiate(ItemPrefab,Content); //生成预制体
                // Instantiated copies are renamed to the prefab's name, which drops Unity's
                // "(Clone)" suffix.
                item.name = ItemPrefab.name;
            }

            var child = Content.GetChild(i);
            if (refreshAction != null)
                refreshAction.Invoke(i, child.GetComponent<SHTabPage>());
            SetActive(child.gameObject,true,true);
        }

        for (int i = count; i < Content.childCount; i++)
        {
            SetActive(Content.GetChild(i).gameObject,false,true);
        }
    }

    /// <summary>
    /// Forces every visible tab off through ForceOff, so each tab's onValueChanged listeners run
    /// even if it was already off.
    /// </summary>
    public void AllUnActive()
    {
        for (int i = 0; i < Content.childCount; i++)
        {
            var child = Content.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                child.GetComponent<SHTabPage>().ForceOff();
            }
        }
    }
}
