/*
 * A stepper for training points. It holds _trainP, clamps it each frame to 0…(max − current) of
 * the training member, and shows "trainP/left". It switches the plus and minus buttons between
 * valid and invalid, and on OK hands the value to onOkBttClickEvent. The value is reloaded from
 * the department's trainPValue on enable, on Show with a negative argument, and when DeptDao
 * reports a training member change for the department open in TrainDeptInfoCanvas.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Season2 {
    public class TrainPSetBar: MonoBehaviour {

        public Action<int> onOkBttClickEvent;

        public Text trainPValueTxt;

        public GameObject minusValidBtt;
        public GameObject minusInValidBtt;

        public GameObject addValidBtt;
        public GameObject addInValidBtt;

        [NonSerialized]
        public TrainDeptCavalierPropertyBar trainPBar;

        //角色当前剩余得总训练点数
        private int _leftTotalP;

        //当前设置得训练点数
        private int _trainP;

        private CavalierEntity _cavalierEntity;

        public int trainPValue {
            get {
                return _trainP;
            }
            set {
                _trainP = value;
            }
        }

        /// <summary>
        /// A negative argument loads the department's stored value. Any other value is taken as
        /// given and clamped at the next refresh.
        /// </summary>
        public void Show(int trainPValue = -1) {
            var cavalierData = trainPBar.GetDeptEntity();
            _cavalierEntity = cavalierData.trainingMember;
            if (trainPValue < 0) {
                _trainP = cavalierData.trainPValue;
            } else {
                _trainP = trainPValue;
            }
            // All buttons are reset to valid, then RefreshTrainP corrects them.
            minusValidBtt.SetActive(true);
            minusInValidBtt.SetActive(false);
            addValidBtt.SetActive(true);
            addInValidBtt.SetActive(false);
            RefreshTrainP();
        }

        /// <summary>
        /// Needs a TrainDeptInfoCanvas instance. _cavalierEntity is not set here, so refreshes do
        /// nothing until Show runs.
        /// </summary>
        private void OnEnable() {
            int groupIndex = TrainDeptInfoCanvas.instance.groupIndex;
            int deptIndex = TrainDeptInfoCanvas.instance.deptIndex;
            var deptEn = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            _trainP = deptEn.trainPValue;
            DeptDao.onTrainingMemberChangeEvent += OnDeptChange;
        }

        private void OnDisable() {
            DeptDao.onTrainingMemberChangeEvent -= OnDeptChange;
        }

        private void OnDeptChange(int groupIndex, int deptIndex) {
            if (groupIndex == TrainDeptInfoCanvas.instance.groupIndex && deptIndex == TrainDeptInfoCanvas.instance.deptIndex) {
                var deptEn = Season2Data.Data.groups[TrainDeptInfoCanvas.instance.groupIndex].depts[TrainDeptInfoCanvas.instance.deptIndex];
                _trainP = deptEn.trainPValue;
                RefreshTrainP();
            }
        }


        private void RefreshTrainP() {
            if (_cavalierEntity == null) {
                return;
            }
            int nowP = _cavalierEntity.GetNowTotalPropertyValue();
            int maxP = _cavalierEntity.GetMaxPropertyValue();
            // Example: max 100, current 95 gives left 5. A trainP of 8 becomes 5, shown as "5/5";
            // plus turns invalid and minus stays valid.
            _leftTotalP = maxP - nowP;
            _leftTotalP = Mathf.Max(0, _leftTotalP);
            _trainP = Mathf.Min(_trainP, _leftTotalP);
            _trainP = Mathf.Max(0, _trainP);
            trainPValueTxt.text = _trainP.ToString() + "/" + _leftTotalP.ToString();
            // Minus is valid only above 1, so the buttons never step below 1, though the clamp can
            // still reach 0 when nothing is left.
            minusValidBtt.SetActive(_trainP > 1);
            minusInValidBtt.SetActive(_trainP <= 1);
            addValidBtt.SetActive(_trainP < _leftTotalP);
            addInValidBtt.SetActive(_trainP >= _leftTotalP);
        }

        public void MinusP() {
            if (_trainP > 1) {
                _trainP -= 1;
                RefreshTrainP();
            }
        }

        public void AddP() {
            if (_trainP < _leftTotalP) {
                _trainP += 1;
                RefreshTrainP();
            }
        }
        public void OnOkBttClick() {
            if (onOkBttClickEvent != null) {
                onOkBttClickEvent(trainPValue);
            }
        }

        /// <summary>
        /// Clamping every frame keeps the value within what the member can still take as its
        /// properties change.
        /// </summary>
        private void Update() {
            RefreshTrainP();
        }
    }
}
