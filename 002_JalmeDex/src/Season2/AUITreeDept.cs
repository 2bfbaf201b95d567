/*
 * Base for a department node on the season tree. It holds the node's group and department indices,
 * resolves the department design from config by the saved department name, and toggles the left or
 * right link line to its parent. Init and SetNewGroupAndDeptIndex both set indices and design
 * before calling their subclass hook; only the latter raises onIndexChangeEvent. Update polls
 * season money each frame and calls OnMoneyChange when its integer part changes, which redraws the
 * alias display once a design is set.
 */
using UnityEngine;
using System;

namespace Season2 {
    public abstract class AUITreeDept : MonoBehaviour {
        public Action<AUITreeDept> onIndexChangeEvent;
        public Action<AUITreeDept> onDeleteEvent;

        public Transform leftLineTopP;
        public Transform rightLineTopP;

        public GameObject leftTopLinkLine;
        public GameObject rightTopLinkLine;

        public Transform dragRoot;

        public Transform bgEffectPos;

        [NonSerialized]
        public bool inDragAni = false;

        [NonSerialized]
        public UITreeGroup group;
        private int _groupIndex;
        private int _deptIndex;

        public abstract void ShowNewCreateEffect();

        private ADeptDesign _deptDesign;
        public ADeptDesign deptDesign {
            get { return _deptDesign; }
        }
        public int groupIndex {
            get { return _groupIndex; }
        }
        public int deptIndex {
            get { return _deptIndex; }
        }

        private UnityEngine.SpriteRenderer _bg;
        /// <summary>
        /// Looked up lazily under dragRoot by the child name "bg" on first access and cached;
        /// dragRoot must have that child.
        /// </summary>
        public UnityEngine.SpriteRenderer bg {
            get {
                if (_bg == null) {
                    _bg = dragRoot.Find("bg").GetComponent<UnityEngine.SpriteRenderer>();
                }
                return _bg;
            }
        }

        protected virtual void Start() {
        }

        protected virtual void OnEnable() {
            // Re-reads money on enable so changes made while disabled aren't reported again by
            // Update, then refreshes once.
            _nowMoney = (int)Season2Data.Data.money;
            OnMoneyChange();
        }

        protected virtual void OnDisable() {
        }

        [NonSerialized]
        public Vector2 desiredAnchorPos;
        private int _nowMoney;


        protected virtual void OnMoneyChange() {
            // Skipped until a design is set, since OnEnable may call this before Init or
            // SetNewGroupAndDeptIndex.
            if (_deptDesign != null) {
                RefreshAliasShow();
            }
        }

        /// <summary>
        /// Shows exactly one of the two link lines; missing line objects are skipped.
        /// </summary>
        public void ShowTopLinkLine(bool left) {
            if (left) {
                if (leftTopLinkLine != null) {
                    leftTopLinkLine.SetActive(true);
                }
                if (rightTopLinkLine != null) {
                    rightTopLinkLine.SetActive(false);
                }
            } else {
                if (leftTopLinkLine != null) {
                    leftTopLinkLine.SetActive(false);
                }
                if (rightTopLinkLine != null) {
                    rightTopLinkLine.SetActive(true);
                }
            }
        }

        public Transform GetLineTopPoint(bool left) {
            if (left) {
                return leftLineTopP;
            } else {
                return rightLineTopP;
            }
        }

        public void HideTopLinkLine() {
            if (leftTopLinkLine != null) {
                leftTopLinkLine.SetActive(false);
            }
            if (rightTopLinkLine != null) {
                rightTopLinkLine.SetActive(false);
            }
        }

        public virtual void RefreshAliasShow() { }

        public void SetNewGroupAndDeptIndex(int groupIndex, int deptIndex) {
            _groupIndex = groupIndex;
            _deptIndex = deptIndex;
            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            // The design is set before the hook because subclasses refresh from deptDesign;
            // listeners are told only after the subclass has updated.
            _deptDesign = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(dept.deptName);
            OnSetNewGroupAndDeptIndex();

            if (onIndexChangeEvent != null) {
                onIndexChangeEvent(this);
            }
        }
        protected virtual void OnSetNewGroupAndDeptIndex() { }

        /// <summary>
        /// Same setup as SetNewGroupAndDeptIndex, but calls OnInit and raises no index-change
        /// event.
        /// </summary>
        public void Init(int groupIndex, int deptIndex) {
            _groupIndex = groupIndex;
            _deptIndex = deptIndex;
            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            _deptDesign = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(dept.deptName);
            OnInit();
        }

        protected abstract void OnInit();

        protected virtual void Update() {
            // Compares integer parts only, so a change from 10.2 to 10.8 doesn't trigger
            // OnMoneyChange.
            if (_nowMoney != (int)Season2Data.Data.money) {
                _nowMoney = (int)Season2Data.Data.money;
                OnMoneyChange();
            }
        }
    }
}
