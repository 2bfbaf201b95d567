/*
 * A single selectable emoticon cell in the picker. Show stores the index, puts the configured
 * sprite on every icon image and resets the cell to its normal state. A click is only reported
 * through onClickEvent, and the owning panel decides whether to call Select. Pressing tints the
 * images named "icon" grey, and releasing fades them back to white.
 */
using System;
using DG.Tweening;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season7
{
    public class S7ChatPhizItem: MonoBehaviour,IPointerClickHandler,IPointerDownHandler,IPointerUpHandler
    {
        public Action<S7ChatPhizItem> onClickEvent;
        public int index { get; private set; }
        public Image[] iconImgs;
        public GameObject normalRoot;
        public GameObject selectRoot;
        public void Show(int phizIndex)
        {
            index = phizIndex;
            var phizSp = S7PhizConfig.instance.GetPhizIcon(phizIndex);
            foreach(var icon in iconImgs)
            {
                icon.sprite = phizSp;
                // Each image is resized to the native pixel size of the new sprite.
                icon.SetNativeSize();
            }
            normalRoot.SetActive(true);
            selectRoot.SetActive(false);
        }
        public void Select(bool value)
        {
            normalRoot.SetActive(!value);
            selectRoot.SetActive(value);
        }
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            foreach (var icon in iconImgs)
            {
                // Only images whose GameObject is named exactly "icon" are tinted; the others keep
                // their colour.
                if(icon.name!="icon"){
                    continue;
                }
                // DOKill(true) completes any running colour tween first, so a quick press and
                // release never leaves two tweens on the same image.
                icon.DOKill(true);
                // SetUpdate(true) runs the tween on unscaled time, so the tint still plays while
                // Time.timeScale is 0.
                icon.DOColor(CommonCode.Ex.strColor("#787878ff"), 0.3f).SetUpdate(true);
            }
        }
        public void OnPointerUp(PointerEventData eventData)
        {
            foreach (var icon in iconImgs)
            {
                if(icon.name!="icon"){
                    continue;
                }
                icon.DOKill(true);
                icon.DOColor(Color.white, 0.3f).SetUpdate(true);
            }
        }
    }
}
