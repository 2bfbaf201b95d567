/*
 * Drives a UI icon that appears, optionally flies along a curved path to a target, and then
 * reports the gained item. Either Show overload prepares the icon, sound, enable effect and trail,
 * and sets the target; with bFly it calls Fly directly, otherwise Fly can be called later. Fly
 * moves along a three-point Catmull-Rom path without time scaling. On completion it tears down the
 * effects, raises OnAddItem and the one-shot OnTaskEvent when items are added, and always raises
 * OnFinish last. The ID, count, new flag and target set by Show are the state that Fly reads.
 */
using CommonCode;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season1
{
    public class TempItem : MonoBehaviour
    {
        /// <summary>
        /// The flight takes m_fStep1Time + m_fStep2Time, which is 0.5 with these defaults. The same
        /// sum drives the delayed fake-item check.
        /// </summary>
        [SerializeField] private float m_fStep1Time = 0.15f;
        [SerializeField] private float m_fStep2Time = 0.35f;

        /// <summary> 飞行终点 </summary>
        private Vector3 m_vecTargetPos = Vector3.zero;
        /// <summary> 此次选到的 ID </summary>
        private string m_strID = string.Empty;

        /// <summary> 自身的变形 </summary>
        private Transform m_trfSelf;
        /// <summary> 移动于场景中道具的图 </summary>
        private Image m_imgItemIcon;
        /// <summary> 拖尾动画 </summary>
        [SerializeField] private GameObject[] m_arrFXTrailPrefab;
        /// <summary>
        /// Created only while null and destroyed when a flight completes, so repeated Show calls
        /// during one flight reuse a single trail.
        /// </summary>
        private GameObject m_goFXTrail;
        /// <summary> 启动动画 </summary>
        [SerializeField] private GameObject m_goFXEnablePrefab;
        private GameObject m_goFXEnable;
        /// <summary> 拾取动画 </summary>
        [SerializeField] private GameObject m_goFXDisablePrefab;
        /// <summary> 获得动画 </summary>
        [SerializeField] private GameObject m_goFXReapPrefab;
        private DOTweenAnimation m_animItem;

        /// <summary>
        /// The count passed on to OnAddItem and OnTaskEvent when the flight ends.
        /// </summary>
        private int m_nCount;
        private bool isNew = true;

        /// <summary>
        /// The three callbacks are assigned by the owner. OnTaskEvent is cleared after it fires,
        /// while the others persist across flights.
        /// </summary>
        private ModifyItemCntEvent m_onAddItem;
        private System.Action m_onFinish;
        private System.Action<int> m_TaskEvent;

        public Image ItemIcon { get => m_imgItemIcon; set => m_imgItemIcon = value; }
        public Vector3 TargetPos { get => m_vecTargetPos; set => m_vecTargetPos = value; }

        public ModifyItemCntEvent OnAddItem { get => m_onAddItem; set => m_onAddItem = value; }
        public System.Action OnFinish { get => m_onFinish; set => m_onFinish = value; }
        public System.Action<int> OnTaskEvent { get => m_TaskEvent; set => m_TaskEvent = value; }

        /// <summary>
        /// Show calls this when m_trfSelf is still null, so Show works even before Unity has run
        /// Start.
        /// </summary>
        void Start()
        {
            m_trfSelf = transform;
            m_imgItemIcon = m_trfSelf.GetComponent<Image>();
            m_animItem = m_trfSelf.GetComponent<DOTweenAnimation>();
        }

        /// <summary>
        /// 显示图标
        /// </summary>
        /// <param name="sprite"></param>
        /// <param name="bPlayTrail"></param>
        public void Show(Sprite sprite, bool bPlayTrail, Vector3 endPos, int nCount = 1, bool bFly = false, bool bAddItem = false, bool isNewItem = true, bool showReapFx = true)
        {
            if(m_trfSelf == null)
            {
                Start();
            }

            m_strID = string.Empty;
            m_nCount = nCount;

            isNew = isNewItem;
            if (isNew && bFly)
            {
                JalmeDex.Ex.fmod_play("", JalmeDex.Vals_Audio.Inst["s1Get_item"]);
            }

            m_trfSelf.gameObject.to(true);
            // Zeroes the local z while keeping x and y.
            m_trfSelf.localPosition = new Vector3(m_trfSelf.localPosition.x, m_trfSelf.localPosition.y, 0);
            m_imgItemIcon.enabled = true;
            if (m_goFXEnablePrefab != null)
                m_goFXEnable = Instantiate(m_goFXEnablePrefab, m_trfSelf);
            if (m_animItem != null)
                m_animItem.DOPlayForward();

            m_imgItemIcon.sprite = sprite;
            m_imgItemIcon.SetNativeSize();

            m_vecTargetPos = endPos;

            if (bPlayTrail && m_goFXTrail == null && m_arrFXTrailPrefab.Length > 0 && m_arrFXTrailPrefab[0] != null)
                m_goFXTrail = Instantiate(m_arrFXTrailPrefab[0], m_trfSelf);

            if (bFly) Fly(1, bPlayTrail, bAddItem, isNew && showReapFx);
        }

        /// <summary>
        /// 显示图标
        /// </summary>
        /// <param name="strID"></param>
        /// <param name="btType"></param>
        /// <param name="bPlayTrail"></param>
        /// <param name="bFly"></param>
        public void Show(string strID, byte btType, bool bPlayTrail, int nCount = 1, bool bFly = false, bool bAddItem = false, bool isNewItem = true, bool showReapFx = true)
        {
            if (m_trfSelf == null)
            {
                Start();
            }

            m_strID = strID;
            m_nCount = nCount;
            isNew = isNewItem;
            if (isNew && bFly)
            {
                JalmeDex.Ex.fmod_play("", JalmeDex.Vals_Audio.Inst["s1Get_item"]);
            }

            m_trfSelf.gameObject.to(true);
            m_trfSelf.localPosition = new Vector3(m_trfSelf.localPosition.x, m_trfSelf.localPosition.y, 0);
            m_imgItemIcon.enabled = true;

            if (m_goFXEnablePrefab != null)
                m_goFXEnable = Instantiate(m_goFXEnablePrefab, m_trfSelf);
            if (m_animItem != null)
                m_animItem.DOPlayForward();

            ItemData data = Vals_Season.Inst.getS1ItemData(strID);

            m_imgItemIcon.sprite = data.Icon;
            m_imgItemIcon.SetNativeSize();

            int nSortOrder = data.SortOrder;

            // The target is searched in order: an existing slot with the same ID, then the active
            // fake item, then the first slot whose sort order is higher, and otherwise a newly
            // added fake item.
            if (btType == 1)
            {
                // 找出列表中排序位置大于要生成的道具的道具位置
                List<ItemProto> list = SingletonUnity<ItemMgr>.Instance.ItemList;

                JalmeDex.Game_ExFunc.removeNull(list);

                // Matching by ID makes a repeated item fly onto its existing slot.
                ItemProto pro = list.Find(x => x.CurItemData.ID.Equals(strID));
                if (pro != null)
                {
                    m_vecTargetPos = pro.transform.position;
                }
                else
                {
                    bool bFind = false;

                    // 玩家获得物品时自动生成假的物品，让玩家可以感受到
                    // 先找找看之前有没有生成过道具
                    if (SingletonUnity<ItemMgr>.Instance.rFakeItem.isActiveAndEnabled)
                    {
                        m_vecTargetPos = SingletonUnity<ItemMgr>.Instance.rFakeItem.transform.position;
                        bFind = true;
                    }
                    else
                    {
                        // Uses strict less-than on list order. For example, with SortOrder 5 and
                        // slot orders 2, 4, 7, 9 the target is the slot with 7, while equal orders
                        // never match.
                        for (int nNum = 0; nNum < list.Count; nNum++)
                        {
                            if (nSortOrder < list[nNum].CurItemData.SortOrder)
                            {
                                m_vecTargetPos = list[nNum].transform.position;
                                bFind = true;
                                break;
                            }
                        }
                    }

                    if (!bFind)
                    {
                        // The order matters: the fake item is added first, then its position is
                        // read with getLastPos, and only then is the list refreshed.
                        SingletonUnity<ItemMgr>.Instance.addFakeItem();
                        m_vecTargetPos = SingletonUnity<ItemMgr>.Instance.getLastPos();
                        SingletonUnity<ItemMgr>.Instance.refresh();
                    }
                }
            }

            if (bPlayTrail && m_goFXTrail == null && m_arrFXTrailPrefab.Length > (btType - 1) && m_arrFXTrailPrefab[btType - 1] != null)
                m_goFXTrail = Instantiate(m_arrFXTrailPrefab[btType - 1], m_trfSelf);

            if (bFly) Fly(btType, bPlayTrail, bAddItem, isNew && showReapFx);
        }

        /// <summary>
        /// bPlayedTrail true means the caller already created the trail, so none is created here.
        /// Unlike Show, bAddItem defaults to true.
        /// </summary>
        public void Fly(byte btTrailType, bool bPlayedTrail = false, bool bAddItem = true, bool showReapFx = false)
        {
            if (!bPlayedTrail && m_goFXTrail == null && m_arrFXTrailPrefab.Length > (btTrailType - 1) && m_arrFXTrailPrefab[btTrailType - 1] != null)
                m_goFXTrail = Instantiate(m_arrFXTrailPrefab[btTrailType - 1], m_trfSelf);

            if (showReapFx && m_goFXReapPrefab != null)
            {
                Instantiate(m_goFXReapPrefab).transform.position = m_trfSelf.position;
            }

            // Pauses the icon's own DOTweenAnimation so it does not fight the path tween.
            if (m_animItem != null)
                m_animItem.DOPause();

            Vector3[] path = new Vector3[3];
            path[0] = m_trfSelf.position;
            path[2] = m_vecTargetPos;
            // 中间点偏向起点并向上抬高
            path[1] = path[0] * 0.8f + path[2] * 0.2f + Vector3.up * 0.2f;

            if (bAddItem && m_strID != string.Empty)
            {
                // Passes 0.6 of the flight duration, 0.3 with the defaults, and only runs when
                // items are added and an ID was set.
                Ex.delayCallAbsLite(0.6f * (m_fStep1Time + m_fStep2Time), () =>
                {
                    SingletonUnity<ItemMgr>.Instance.checkFakeItem(m_strID);
                });
            }

            m_trfSelf.DOPath(path, m_fStep1Time + m_fStep2Time, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.InOutQuad).SetUpdate(true).OnComplete(() =>
            {
                if (m_goFXTrail != null)
                    m_goFXTrail.safeDestory();

                if (m_goFXEnable != null)
                    m_goFXEnable.safeDestory();

                // The disable effect is spawned under the icon and then moved to the icon's
                // parent, becoming its sibling.
                if (m_goFXDisablePrefab != null)
                    Instantiate(m_goFXDisablePrefab, m_trfSelf).GetComponent<Transform>().SetParent(m_trfSelf.parent);

                if (bAddItem)
                {
                    m_onAddItem?.Invoke(m_strID, m_nCount, isNew, true);
                    OnTaskEvent?.Invoke(m_nCount);
                    // Cleared right after firing, so a task handler runs once per assignment.
                    OnTaskEvent = null;
                }

                m_onFinish?.Invoke();
            });
        }
    }
}
