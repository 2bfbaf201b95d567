/*
 * A single backpack entry that handles its own pointer input and count display. A click opens the
 * use dialog with UseItem as its callback. At the start of a drag, the first delta decides the
 * route: mostly vertical movement sends the gesture to the shared DragItem, and anything else goes
 * to the list's ScrollRect. That choice holds until the drag ends. UpdateCount shows the number
 * and, at zero, hides or destroys the entry. UseItem applies the buff with a multiplier summed
 * from a static event, then consumes one item through ItemMgr.AddItem.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using JalmeDex;
using CommonCode;

namespace Season1
{
    public class ItemProto : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        //是否可以拖动(只能物品列表显示时才能拖动)
        private bool m_bCanDrag = true;

        private Transform m_trfSelf = null;
        private Image m_imgIcon = null;
        private Text m_txtCount = null;
        private ItemData m_itemData;
        private int m_nCount = 0;
        /// <summary>
        /// Set once in OnBeginDrag and read by OnDrag and OnEndDrag, so one gesture always goes to
        /// one target.
        /// </summary>
        private bool isDragNotSlide = true;

        private Coroutine m_crtDragItem = null;

        /// <summary>
        /// ItemMgr wires this to DragItem.ActiveDragItem; it is called with the icon sprite when an
        /// item drag starts.
        /// </summary>
        private BeginDragItemEvent m_onBeginDragItem;
        private Action m_onEndDragItem;

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// 点击
        /// </summary>
        /// <param name="evtData"></param>
        public void OnPointerClick(PointerEventData evtData)
        {
            if (!m_bCanDrag) return;

            JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);

            // The last argument, UseItem, is the callback given to the dialog; the bool tells it
            // whether the item is a Buff.
            Game_ExFunc.popMsgBoxS1UseItem(m_itemData.Name, m_itemData.Desc, m_itemData.Type == eItemType_S1.Buff, UseItem);
            // Calls the end-drag callback, wired by ItemMgr to DragItem.InactiveDragItem.
            m_onEndDragItem?.Invoke();
        }

        /// <summary>
        /// 按下
        /// </summary>
        /// <param name="evtData"></param>
        public void OnPointerDown(PointerEventData evtData)
        {
            if (!m_bCanDrag) return;
        }

        /// <summary>
        /// 抬起
        /// </summary>
        /// <param name="evtData"></param>
        public void OnPointerUp(PointerEventData evtData)
        {
            if (!m_bCanDrag) return;
            m_onEndDragItem?.Invoke();
        }

        /// <summary>
        /// 开始拖拽(刚触发OnDrag时执行1次)
        /// </summary>
        /// <param name="evtData"></param>
        public void OnBeginDrag(PointerEventData evtData)
        {
            if (!m_bCanDrag) return;
            // The list stops blocking raycasts while dragging; OnEndDrag turns this back on.
            SingletonUnity<ItemMgr>.Instance.ItemListCavGroup.blocksRaycasts = false;

            Vector2 delta = evtData.delta;
            //1为拖动翻页反应灵敏度，值越大上下容忍度越大
            isDragNotSlide = Mathf.Abs(delta.x) * 1 < Mathf.Abs(delta.y);
            if (isDragNotSlide)
            {
                // The item's ID, type and Func are copied to the DragItem before it begins, so the
                // drop side can read them.
                SingletonUnity<ItemMgr>.Instance.CurDragItem.ItemID = m_itemData.ID;
                SingletonUnity<ItemMgr>.Instance.CurDragItem.ItemType = m_itemData.Type;
                SingletonUnity<ItemMgr>.Instance.CurDragItem.ItemFunc = m_itemData.Func;
                SingletonUnity<ItemMgr>.Instance.IsCanDrag = true;
                m_onBeginDragItem?.Invoke(m_imgIcon.sprite, evtData);

                //开始拖拽
                SingletonUnity<ItemMgr>.Instance.CurDragItem.OnBeginDrag(evtData);
            }
            else
            {
                // A sideways start is passed to the ScrollRect, so the swipe scrolls the list.
                SingletonUnity<ItemMgr>.Instance.ItemListScrollRect.OnBeginDrag(evtData);
            }
        }

        /// <summary>
        /// 拖拽中
        /// </summary>
        /// <param name="evtData"></param>
        public void OnDrag(PointerEventData evtData)
        {
            if (!m_bCanDrag) return;
            if (isDragNotSlide)
            {
                SingletonUnity<ItemMgr>.Instance.CurDragItem.OnDrag(evtData);
            }
            else
            {
                SingletonUnity<ItemMgr>.Instance.ItemListScrollRect.OnDrag(evtData);
            }
        }

        /// <summary>
        /// 拖拽结束
        /// </summary>
        /// <param name="evtData"></param>
        public void OnEndDrag(PointerEventData evtData)
        {
            if (!m_bCanDrag) return;

            SingletonUnity<ItemMgr>.Instance.ItemListCavGroup.blocksRaycasts = true;
            if (isDragNotSlide)
            {
                SingletonUnity<ItemMgr>.Instance.IsCanDrag = false;
                SingletonUnity<ItemMgr>.Instance.CurDragItem.OnEndDrag(evtData);

                //结束拖拽
                if (m_nCount < 1 && m_itemData.Type == eItemType_S1.Normal)
                {
                    SingletonUnity<ItemMgr>.Instance.removeItem(this);
                    Ex_GameObject.safeDestory(gameObject);
                }
            }
            else
            {
                SingletonUnity<ItemMgr>.Instance.ItemListScrollRect.OnEndDrag(evtData);
            }
        }

        /// <summary>
        /// Each subscriber returns an extra amount that CalBuffEffectMul adds to the base
        /// multiplier of 1.
        /// </summary>
        public static event Func<string, float> onUseItemBuffEffectMulAddEvent;
        #region 属性

        public Image IconImage => m_imgIcon;

        public ItemData CurItemData => m_itemData;

        public int Count => m_nCount;

        public bool IsCanDrag
        {
            get { return m_bCanDrag; }
            set { m_bCanDrag = value; }
        }

        public BeginDragItemEvent OnBeginDragItem { get => m_onBeginDragItem; set => m_onBeginDragItem = value; }
        public Action OnEndDragItem { get => m_onEndDragItem; set => m_onEndDragItem = value; }

        #endregion 属性

        #region 公开方法

        private void Init()
        {
            if (m_trfSelf == null) m_trfSelf = transform;
            m_imgIcon = m_trfSelf.GetComponent<Image>();
            // The entry needs a child named "Count" with a Text component.
            m_txtCount = m_trfSelf.Find("Count").GetComponent<Text>();
        }

        /// <summary>
        /// 设置Item数据
        /// </summary>
        /// <param name="itemData"></param>
        /// <param name="isfake"></param>
        public void SetItemData(ItemData itemData, bool isfake = false)
        {
            // ItemMgr.AddItem can call this on a new clone before it is activated, when Awake may
            // not have run yet, so Init runs here as needed.
            if (m_imgIcon == null) Init();
            m_itemData = itemData;
            m_imgIcon.sprite = itemData.Icon;
            m_imgIcon.SetNativeSize();
            if (isfake)
            {
                // A fake entry has its height collapsed to zero and its count text hidden.
                this.m_imgIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(this.m_imgIcon.GetComponent<RectTransform>().sizeDelta.x, 0);
                Ex_GameObject.to(this.m_txtCount, false);
            }
        }

        /// <summary>
        /// 更新数量
        /// </summary>
        /// <param name="nCount"></param>
        public void UpdateCount(int nCount)
        {
            // Because m_nCount starts at 0, UpdateCount(0) on a fresh entry returns here and
            // changes nothing.
            if (m_nCount == nCount) return;
            m_nCount = nCount;

            if (m_nCount > 0)
            {
                CommonCode.Ex.textSet(m_txtCount, m_nCount.ToString());
                // Turns the entry on again, so a Normal entry hidden at zero reappears when its
                // count rises.
                gameObject.SetActive(true);
            }
            else
            {
                CommonCode.Ex.textSet(m_txtCount, string.Empty);
                // Non-Normal entries are removed and destroyed at once. Normal entries stay in
                // ItemList and are only hidden after a delay.
                if (m_itemData.Type != eItemType_S1.Normal)
                {
                    SingletonUnity<ItemMgr>.Instance.removeItem(this);
                    Ex_GameObject.safeDestory(gameObject);
                }
                else
                {
                    base.StartCoroutine(this.ActiveFalse());
                }
            }
        }

        public System.Collections.IEnumerator ActiveFalse()
        {
            // Real time is used, so the 0.2 s delay ignores Time.timeScale.
            yield return new WaitForSecondsRealtime(0.2f);
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// 计算药水buff倍率
        /// </summary>
        /// <param name="potionId"></param>
        /// <returns></returns>
        public static float CalBuffEffectMul(string potionId)
        {
            //1为原始倍率
            float potionBuffEffectMul = 1;
            if (onUseItemBuffEffectMulAddEvent != null)
            {
                // Each delegate is called separately so that every return value is added; a plain
                // call of the event would give only the last one. For example, returns of 0.2 and
                // 0.3 give 1.5, and with no subscribers the result is 1.
                var list = onUseItemBuffEffectMulAddEvent.GetInvocationList();
                foreach (var item in list)
                {
                    potionBuffEffectMul += (float)item.DynamicInvoke(new object[] { potionId });
                }
            }

            return potionBuffEffectMul;
        }
        #endregion 公开方法

        #region 私有方法

        //使用Item
        private void UseItem()
        {
            var itemName = m_itemData.Func;
            // Func names the buff prefab; if it is not found, a tip is shown and the item is not
            // consumed.
            var buff = Game_RoleBuff.getPfb(itemName);
            if (buff == null)
            {
                JalmeDex.Ex.showTip("没找到buff：" + itemName);
                return;
            }

            // The use effect plays before the player check, so it still plays when no player
            // exists and no item is consumed.
            SingletonUnity<ItemMgr>.Instance.PlayFXUseItem();

            //增加buff
            var rPlayer = Game_Level.rwInst.rPlayer;
            if (rPlayer == null)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("ui_tip_addbuff_fail"));
                return;
            }
            CommonCode.Ex.log("加buff：" + itemName, Color.red);
            // Listeners are notified before the buff is added.
            rPlayer.notify(new object[] { "msg_useS1BuffItem", rPlayer, rPlayer, null, buff.gameObject.GetComponent<Game_RoleBuff>() });

            float potionBuffEffectMul = CalBuffEffectMul(m_itemData.ID);
            rPlayer.addBuffWithEffectMul(buff.gameObject, rPlayer, null, potionBuffEffectMul);

            //减少Item
            SingletonUnity<ItemMgr>.Instance.AddItem(m_itemData.ID, -1);
        }

        #endregion 私有方法
    }
}
