/*
 * Switches among three child roots — training, finished and set — for the department's training
 * member. Each frame Update recomputes the remaining points, shown as "+n". It then either keeps
 * the set root open while _setting is true, or shows finished once the member's total has reached
 * its maximum, or else shows training, and it reports that state through
 * TrainDeptInfoCanvas.onChangeTrainState. OnSetBttClick enters setting mode. The OK callback from
 * TrainPSetBar leaves it and passes the chosen value on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Season2 {
    //训练中：准备训练：训练完成
    public class TrainPBarSelect: MonoBehaviour {
        public Action<int> onOkBttClickEvent;

        public GameObject trainingRoot;
        public GameObject finishedRoot;
        public GameObject setRoot;
        public TrainPSetBar pSetBarRoot;

        public CavalierPropertyBar[] ghostPBars;
        public Text leftTrainPTxt;

        [System.NonSerialized]
        public TrainDeptCavalierPropertyBar trainPBar;

        private bool _lastTrainState = true;
        /// <summary>
        /// True from OnSetBttClick until TrainPSetBar reports OK.
        /// </summary>
        private bool _setting;

        public void Show() {
            gameObject.SetActive(true);
            var cavalier = trainPBar.GetDeptEntity().trainingMember;
            foreach (var p in ghostPBars) {
                p.Show(cavalier, trainPBar.property, true);
            }
            // The set root is closed here but _setting is left unchanged. If setting was in
            // progress, the next Update reopens the set root and shows the set bar again.
            setRoot.SetActive(false);
            RefreshLeftTrainP();
            pSetBarRoot.trainPBar = trainPBar;
            pSetBarRoot.onOkBttClickEvent = (value) => {
                _setting = false;
                if (onOkBttClickEvent != null) {
                    onOkBttClickEvent(value);
                }
            };
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

        private void RefreshLeftTrainP() {
            var deptEn = trainPBar.GetDeptEntity();
            var cavalier = deptEn.trainingMember;
            // With no training member, the text and roots keep their last state.
            if (cavalier == null) {
                return;
            }
            int leftTrainP = deptEn.trainPValue;
            int valued = cavalier.GetNowTotalPropertyValue();
            int total = cavalier.GetMaxPropertyValue();
            // Example: trainPValue 5, max 100, current 98 gives min(5, 2) = 2, shown as "+2". A
            // current value above max is clamped to 0.
            leftTrainP = Mathf.Min(leftTrainP, total - valued);
            leftTrainP = Mathf.Max(0, leftTrainP);
            leftTrainPTxt.text = "+" + leftTrainP.ToString();
            if (_setting) {
                bool opened = setRoot.activeSelf;
                setRoot.SetActive(true);
                trainingRoot.SetActive(false);
                finishedRoot.SetActive(false);
                // The set bar's Show reloads its value from the department, so it is called only
                // when the root goes from closed to open, not every frame.
                if (!opened) {
                    pSetBarRoot.trainPBar = trainPBar;
                    pSetBarRoot.Show();
                }
            } else {
                // Runs every frame from Update, so the state event fires every frame, not only
                // when the state changes.
                if (total - valued <= 0) {
                    trainingRoot.SetActive(false);
                    finishedRoot.SetActive(true);
                    if (!TrainDeptInfoCanvas.IsNullInstance()) {
                        //获取了trainPoint得canvas
                        TrainDeptInfoCanvas.instance.onChangeTrainState?.Invoke(true);
                    }
                } else {
                    trainingRoot.SetActive(true);
                    finishedRoot.SetActive(false);
                    if (!TrainDeptInfoCanvas.IsNullInstance()) {
                        //获取了trainPoint得canvas
                        TrainDeptInfoCanvas.instance.onChangeTrainState?.Invoke(false);
                    }
                }
            }

        }

        /// <summary>
        /// The set bar's Show with no argument loads the department's stored trainPValue.
        /// </summary>
        public void OnSetBttClick() {
            _setting = true;
            setRoot.SetActive(true);
            if (!TrainDeptInfoCanvas.IsNullInstance()) {
                //获取了trainPoint得canvas
                TrainDeptInfoCanvas.instance.onChangeTrainState?.Invoke(true);
            }
            trainingRoot.SetActive(false);
            finishedRoot.SetActive(false);
            pSetBarRoot.trainPBar = trainPBar;
            pSetBarRoot.Show();
        }

        private void Update() {
            RefreshLeftTrainP();
        }
    }
}
