/*
 * Shows the training view for the department picked by the inherited groupIndex and deptIndex.
 * Each show or refresh reads that DeptEntity from Season2Data and passes the indices to
 * TrainDeptPropertiesRoot. The root builds six property bars, stacks them vertically, and makes
 * the selected bar taller. When a bar completes selection, the choice goes back to the canvas,
 * which writes it through DeptDao and saves. While enabled, the canvas listens to DeptDao and
 * Season2Dao events, so training changes trigger Refresh and a found spy plays an animation. The
 * properties root must have its indices set before its Refresh reads Season2Data.
 */
using CommonCode;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2 {

    [Path("Canvas_S2/TrainDeptInfoCanvas", true, true)]
    public class TrainDeptInfoCanvas: AComDeptInfoCanvas<TrainDeptInfoCanvas> {

        /// <summary>
        /// TrainPBarSelect invokes this with true while its set panel is open or the member has
        /// reached its maximum total, and with false otherwise.
        /// </summary>
        public Action<bool> onChangeTrainState;

        public DeptTrainPoint trainPoint;

        public TrainDeptPropertiesRoot propertiesRoot;

        int _deptId;

        /// <summary>
        /// True only when an instance exists and its own GameObject is active; activeSelf ignores
        /// whether parents are active.
        /// </summary>
        public static bool IsShowing() {
            if (!IsNullInstance() && instance.gameObject.activeSelf) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable means a hidden canvas gets no events,
        /// and repeated show/hide never stacks handlers.
        /// </summary>
        protected override void OnEnable() {
            base.OnEnable();
            Season2Dao.onFindASpyEvent += OnFindSpy;
            DeptDao.onTrainingMemberPropertyChangeEvent += TrainingPropertyChange;
        }

        protected override void OnDisable() {
            base.OnDisable();
            Season2Dao.onFindASpyEvent -= OnFindSpy;
            DeptDao.onTrainingMemberPropertyChangeEvent -= TrainingPropertyChange;
        }

        /// <summary>
        /// Both indices must match, so changes in any other department are ignored.
        /// </summary>
        private void TrainingPropertyChange(int groupIndex, int deptIndex) {
            //获取训练中，退出训练中，英灵变化得情况下，refresh数据（缓存训练属性，退出训练属性）
            if (groupIndex == this.groupIndex && deptIndex == this.deptIndex) {
                Refresh();
            }
        }

        /// <summary>
        /// The animation plays only for a spy that is in training in this exact department.
        /// </summary>
        private void OnFindSpy(SpyFindData data) {
            //训练中的间谍被找到
            if (data.inTraining) {
                if (data.groupIndex == groupIndex && data.deptIndex == deptIndex) {
                    trainPoint.cavalier.SpyLeakAni();
                }
            }
        }

        protected override void OnShowCanvas() {
            //提高锁的层级
            GetComponent<Canvas>().planeDistance = 20;
            // Precondition: groupIndex and deptIndex must be valid indices into Season2Data, or
            // the lookup throws.
            DeptEntity curDeptEn = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            _deptId = curDeptEn.id;
            propertiesRoot.groupIndex = groupIndex;
            propertiesRoot.deptIndex = deptIndex;
            propertiesRoot.onSelectPropertyEvent = OnSelectProperty;
            // Real values are shown only when a member is training; otherwise the root is hidden,
            // but its indices are still set so the Refresh below can run.
            if (curDeptEn.trainingMember != null) {
                propertiesRoot.gameObject.SetActive(true);
                propertiesRoot.Show(curDeptEn.trainingMember);
            } else {
                propertiesRoot.gameObject.SetActive(false);
            }
            // The train point gets its back reference before its own Refresh runs.
            trainPoint.deptCanvas = this;
            propertiesRoot.groupIndex = groupIndex;
            propertiesRoot.deptIndex = deptIndex;
            // Refresh comes after Show, so the selection and layout are applied to bars that
            // already hold the member's values.
            propertiesRoot.Refresh();
            trainPoint.Refresh();

            // The training guide is checked only while the info panel is visible.
            if (activeInfoPanel.gameObject.activeSelf) {
                Season2Canvas.instance.CheckTrainGuide(curDeptEn);
            }
        }

        protected override void DoRefreshShow() {
            if (activeInfoPanel.gameObject.activeSelf) {
                DeptEntity curDeptEn = Season2Data.Data.groups[groupIndex].depts[deptIndex];
                Season2Canvas.instance.CheckTrainGuide(curDeptEn);
            }
        }

        /// <summary>
        /// Repeats the data steps of OnShowCanvas but skips the guide check and the trainPoint back
        /// reference. TrainingPropertyChange and TrainingCavalier.RefreshShow call it.
        /// </summary>
        public void Refresh() {
            DeptEntity curDeptEn = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            _deptId = curDeptEn.id;
            propertiesRoot.groupIndex = groupIndex;
            propertiesRoot.deptIndex = deptIndex;
            propertiesRoot.onSelectPropertyEvent = OnSelectProperty;
            if (curDeptEn.trainingMember != null) {
                propertiesRoot.gameObject.SetActive(true);
                propertiesRoot.Show(curDeptEn.trainingMember);
            } else {
                propertiesRoot.gameObject.SetActive(false);
            }
            propertiesRoot.Refresh();
            trainPoint.Refresh();
        }

        /// <summary>
        /// Writes the chosen property for this department, then saves.
        /// </summary>
        private void OnSelectProperty(CavalierPropertyType property) {
            DeptDao.SetTrainProperty(groupIndex, deptIndex, property);
            Season2Dao.Save(false);
        }

        /// <summary>
        /// Only the train point is refreshed here; the property bars keep their current state.
        /// </summary>
        protected override void OnDeptIndexChange(AUITreeDept dept) {
            trainPoint.Refresh();
        }
    }

    /// <summary>
    /// Keeps six bars stacked under its transform. The bar that equals
    /// TrainDeptCavalierPropertyBar.nowSelectProperty takes selectItemHeight and every other bar
    /// takes itemHeight. Example with the defaults and bar 2 selected: y offsets are 0, -60, -120,
    /// -240, -300, -360.
    /// </summary>
    public class TrainDeptPropertiesRoot: MonoBehaviour {

        public Action<CavalierPropertyType> onSelectPropertyEvent;

        public float itemHeight = 60;
        public float selectItemHeight = 120;
        public TrainDeptCavalierPropertyBar propertyPre;

        /// <summary>
        /// Not serialized; the canvas sets it at runtime before calling Show or Refresh.
        /// </summary>
        [NonSerialized]
        public int groupIndex;
        [NonSerialized]
        public int deptIndex;

        List<TrainDeptCavalierPropertyBar> _nowProperties;

        /// <summary>
        /// Reads a static field, so every instance sees the same selection.
        /// </summary>
        public TrainDeptCavalierPropertyBar nowSelectPropertyBar {
            get {
                return TrainDeptCavalierPropertyBar.nowSelectProperty;
            }
        }

        /// <summary>
        /// Any access builds the bars if the list is null or does not hold six. A bar's list index
        /// is its (int)CavalierPropertyType.
        /// </summary>
        public List<TrainDeptCavalierPropertyBar> nowProperties {
            get {
                if (_nowProperties == null || _nowProperties.Count != 6) {
                    CreateNowProperties();
                }
                return _nowProperties;
            }
        }

        /// <summary>
        /// The enum value is used as a list index, so a type whose int value falls outside 0–5
        /// makes the indexer throw. Passing true snaps the bars into place with no tween.
        /// </summary>
        public void SelectProperty(CavalierPropertyType type) {
            nowProperties[(int)type].CompleteSelect();
            SmoothMoveProperties(true);
        }

        /// <summary>
        /// For an active department, the stored trainP is selected and the bars snap into place.
        /// Otherwise the completed selection is cleared, the first bar is selected and the bars
        /// animate.
        /// </summary>
        public void Refresh() {
            DeptEntity deptEn = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            if (deptEn.active) {
                SelectProperty(deptEn.trainP);
            } else {
                TrainDeptCavalierPropertyBar.nowCompleteSelecProperty = null;
                nowProperties[0].Select( true);
                SmoothMoveProperties(false);
            }
        }

        private void CreateNowProperties() {
            // Old bars are destroyed before the rebuild, so duplicates never pile up under the
            // transform.
            if (_nowProperties != null) {
                foreach (var p in _nowProperties) {
                    if (p != null) {
                        Destroy(p.gameObject);
                    }
                }
                _nowProperties.Clear();
            } else {
                _nowProperties = new List<TrainDeptCavalierPropertyBar>();
            }

            // -1 never matches, so the first layout uses itemHeight for every bar: 0, -60, …, -300
            // with the defaults.
            int selectIndex = -1;
            float nowOff = 0;
            for (int i = 0; i < 6; i++) {
                var bar = Instantiate(propertyPre, transform);
                bar.propertiesRoot = this;
                Vector2 pos = new Vector2(0, -nowOff);
                bar.gameObject.SetActive(true);
                bar.property = (CavalierPropertyType)i;
                string titleKey = CavalierPropertyTypeUtil.GetLocalKey(bar.property);
                // Placeholder of 0 out of 10 until Show(cavalier) fills in real values.
                bar.Show(titleKey.local(), 0f, 10f);
                ((RectTransform)bar.transform).anchoredPosition = pos;
                _nowProperties.Add(bar);
                bar.onSelectEvent = OnSelectProperty;
                bar.onCompleteSelectEvent = OnCompleteSelectProperty;
                
                if (i == selectIndex) {
                    nowOff += selectItemHeight;
                } else {
                    nowOff += itemHeight;
                }
            }
        }

        /// <summary>
        /// The prefab template is hidden, then reading nowProperties forces the six bars to be
        /// created.
        /// </summary>
        private void Start() {
            propertyPre.gameObject.SetActive(false);
            var bars = nowProperties;//初始化
        }

        private void OnSelectProperty(TrainDeptCavalierPropertyBar property) {
            SmoothMoveProperties();
        }

        /// <summary>
        /// After the relayout, the property is forwarded to the canvas, which saves it.
        /// </summary>
        private void OnCompleteSelectProperty(TrainDeptCavalierPropertyBar property) {
            SmoothMoveProperties();
            onSelectPropertyEvent?.Invoke(property.property);
        }

        public void Show(CavalierEntity cavalierEntiy) {
            var bars = nowProperties;
            // The bar maximum comes from config, and each bar's value comes from the member's
            // property of the same index.
            int max = SingletonConfig<Season2Config>.instance.data.cavalierSet.propertyBarMaxValue;
            for (int i = 0; i < nowProperties.Count; i++) {
                var bar = nowProperties[i];
                CavalierPropertyType property = (CavalierPropertyType)i;
                bar.property = property;
                int value = cavalierEntiy.property.GetValue(property);
                string titleKey = CavalierPropertyTypeUtil.GetLocalKey(property);
                bar.Show(titleKey.local(),  value, max);
            }
        }

        /// <summary>
        /// With no selection, or a selection not found in this list (IndexOf gives -1), index 0
        /// gets the tall slot.
        /// </summary>
        private void SmoothMoveProperties(bool direct = false) {
            int selectIndex = 0;
            if (TrainDeptCavalierPropertyBar.nowSelectProperty != null) {
                selectIndex = nowProperties.IndexOf(TrainDeptCavalierPropertyBar.nowSelectProperty);
                if (selectIndex < 0) {
                    selectIndex = 0;
                }
            }
            float nowOff = 0;
            for (int i = 0; i < nowProperties.Count; i++) {
                var trans = (RectTransform)nowProperties[i].transform;
                Vector2 pos = new Vector2(0, -nowOff);
                // Running tweens are killed first, so a new move never competes with an older one.
                trans.DOKill();
                if (direct) {
                    trans.anchoredPosition = pos;
                } else {
                    trans.DOAnchorPos(pos, 0.3f).UseCustomTimeScale();
                }
                if (i == selectIndex) {
                    nowOff += selectItemHeight;
                } else {
                    nowOff += itemHeight;
                }
            }
        }
    }
}
