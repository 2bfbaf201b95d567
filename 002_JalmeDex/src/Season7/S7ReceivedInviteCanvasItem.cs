/*
 * One invite row: Show writes the same text into every Text in desTxts, Select shows exactly one
 * of the normal and selected roots, and a pointer click passes the row to onClickEvent, which the
 * invite canvas sets to its selection handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Season7
{
    /// <summary>
    /// 接受到的邀请 item
    /// </summary>
    public class S7ReceivedInviteCanvasItem : MonoBehaviour, IPointerClickHandler
    {

        public System.Action<S7ReceivedInviteCanvasItem> onClickEvent;
        public GameObject normalRoot;
        public GameObject selectRoot;
        public Text[] desTxts;
        [System.NonSerialized]
        public int index;
        [System.NonSerialized]
        public DataNet.GangOptMsgEntity msgEntity;
        public void Show(string msg)
        {
            foreach (var des in desTxts)
            {
                des.text = msg;
            }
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
    }
}
