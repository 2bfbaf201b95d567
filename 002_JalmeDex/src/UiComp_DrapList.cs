/*
 * Runs a horizontal picker that snaps to an item. InitItem clones a template row for each name and
 * sizes the content. Update turns the scroll offset into a selected index every frame, and
 * onDragEnd tweens the content onto that index. The isDarg flag gates selection changes:
 * onDragStart raises it, onDragEnd drops it while the snap tween runs, and the tween raises it
 * again when it completes.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;

public class UiComp_DrapList : MonoBehaviour
{
    [SerializeField] private RectTransform _contents;
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private UiComp_DrapList_Item _item;
    [SerializeField] private float _awardWith;

    public Action<int> onRefresh;
    private bool isDungeonLevel;
    private float _standId;
    public int curTypeID;
    private bool isDarg;
    private UiComp_DrapList_Item _curItem;
    private List<UiComp_DrapList_Item> _curList;
    private List<UiComp_DrapList_Item> _items = new List<UiComp_DrapList_Item>();
    private int _lastStandId = 10;

    public void InitItem(string[] names, bool[] isLock)
    {
        foreach (UiComp_DrapList_Item item in _items)
        {
            Ex_GameObject.safeDestory(item.gameObject);
        }
        _items = new List<UiComp_DrapList_Item>();
        _curItem = _item;
        _curList = _items;
        // isLock is read at the same index, so it must be at least as long as names.
        for (int i = 0; i < names.Length; i++)
        {
            UiComp_DrapList_Item newItem = Instantiate(_curItem, _curItem.transform.parent);
            newItem.initLevel(i, names[i], isLock[i]);
            newItem.gameObject.SetActive(true);
            _curList.Add(newItem);
        }
        isDungeonLevel = false;
        _standId = 0f;
        curTypeID = 0;
        _lastStandId = names.Length;
        Vector2 size = _contents.sizeDelta;
        // For example, _awardWith 100, an item width of 200 and five names give a content width of
        // 1100.
        size.x = _awardWith + _curItem._maxPosX * names.Length;
        _contents.sizeDelta = size;
    }

    public void onDragStart()
    {
        isDarg = true;
        _contents.DOKill();
    }

    public GameObject GetCurSelItem()
    {
        if (_curList == null || _curList.Count <= curTypeID)
            return null;
        return _curList[curTypeID].gameObject;
    }

    public void onDragEnd()
    {
        if (_curList == null || curTypeID > _curList.Count - 1 || _curItem == null)
            return;
        _scrollRect.StopMovement();
        int itemWidth = _curItem._maxPosX;
        int targetX = -curTypeID * itemWidth;
        float startX = _scrollRect.content.anchoredPosition.x;
        // isDarg is cleared so Update keeps curTypeID fixed while the 0.2 second tween moves the
        // content.
        isDarg = false;
        CommonCode.Ex.fromTo(startX, targetX, val =>
        {
            if (_scrollRect == null || _scrollRect.content == null)
                return;
            _scrollRect.content.anchoredPosition = new Vector2(val, 0f);
        }, 0.2f, Vals.Inst._curves._scrollStopCurve, () =>
        {
            isDarg = true;
        });
    }

    private void Update()
    {
        if (isDungeonLevel || _curItem == null || _curList == null)
            return;
        // An offset of -450 with item width 200 gives 2.25, which rounds to index 2. The clamp's
        // upper bound is the item count, so the Count check below drops an out-of-range index
        // without a callback.
        _standId = -_contents.anchoredPosition.x / _curItem._maxPosX;
        int standIndex = CommonCode.Ex.max(CommonCode.Ex.min(Mathf.RoundToInt(_standId), _lastStandId), 0);
        if (curTypeID != standIndex && isDarg)
        {
            curTypeID = standIndex;
            if (curTypeID < _curList.Count)
            {
                onRefresh?.Invoke(curTypeID);
                JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onUiDungeonGear"]);
            }
        }
        // Every item gets the fractional position each frame, not only when the index changes.
        foreach (UiComp_DrapList_Item item in _curList)
        {
            item.refresh(_standId);
        }
    }
}
