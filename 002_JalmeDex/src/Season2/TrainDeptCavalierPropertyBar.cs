/*
 * Represents one selectable property row of the training panel, shown in one of three looks:
 * default, ready (selected but not confirmed), or select (confirmed). Two static fields shared by
 * all instances track the highlighted row and the confirmed row. Clicks are ignored while the row
 * is locked. The lock is read from the department on enable and then updated by the canvas's
 * onChangeTrainState event. Pressing OK on a child bar writes the training value, raises
 * onCompleteSelectEvent and saves.
 */
using System;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Season2;
using DG.Tweening;
using Ex = JalmeDex.Ex;

namespace Season2
{
    public class TrainDeptCavalierPropertyBar : MonoBehaviour, IPointerClickHandler
    {
        public System.Action<TrainDeptCavalierPropertyBar> onSelectEvent;
        public System.Action<TrainDeptCavalierPropertyBar> onCompleteSelectEvent;

        /// <summary>
        /// Shared across all rows: the confirmed row and the currently highlighted row.
        /// </summary>
        private static TrainDeptCavalierPropertyBar _nowCompleteSelecProperty;
        private static TrainDeptCavalierPropertyBar _nowSelecProperty;

        public TrainPBarNormal defaultBar;
        public TrainPBarSelect selectBar;
        public TrainPBarReady readySelectBar;

        [NonSerialized]
        public CavalierPropertyType property;
        [NonSerialized]
        public TrainDeptPropertiesRoot propertiesRoot;
        /// <summary>
        /// Starts unlocked, so clicks are accepted until OnEnable or the canvas event says
        /// otherwise.
        /// </summary>
        private bool _isUnlock=true;

        public static TrainDeptCavalierPropertyBar nowSelectProperty
        {
            get { return _nowSelecProperty; }
            
        }

        public static TrainDeptCavalierPropertyBar nowCompleteSelecProperty
        {
            get { return _nowCompleteSelecProperty; }
            set { _nowCompleteSelecProperty = value; }
        }

        private void Awake()
        {
            defaultBar.gameObject.SetActive(true);
            selectBar.gameObject.SetActive(false);
            readySelectBar.gameObject.SetActive(false);
        }

        private void Start()
        {
            selectBar.onOkBttClickEvent = this.OnOkBttClick;
            readySelectBar.onOkBttClickEvent = this.OnOkBttClick;
        }

        private void OnEnable()
        {
            if (propertiesRoot != null)
            {
                var dept= this.GetDeptEntity();
                // The row is unlocked when the department is inactive or has no last calculation
                // time.
                _isUnlock = !dept.active || dept.lastCalTime.isNull();

            }

            // Subscribes only while the canvas is showing; OnDisable unsubscribes whenever an
            // instance exists.
            if (TrainDeptInfoCanvas.IsShowing())
            {
                AComCanvas<TrainDeptInfoCanvas>.instance.onChangeTrainState+=RefreshUnlockState;
            }
        }

        private void OnDisable()
        {
            if (AComCanvas<TrainDeptInfoCanvas>.IsNullInstance() == false)
            {
                AComCanvas<TrainDeptInfoCanvas>.instance.onChangeTrainState -= RefreshUnlockState;
            }

        }

        private void RefreshUnlockState(bool isUnlock)
        {
            _isUnlock = isUnlock;
        }

        public DeptEntity GetDeptEntity()
        {
            return Season2Data.Data.groups[propertiesRoot.groupIndex].depts[propertiesRoot.deptIndex];
        }

        /// <summary>
        /// Points the three child bars back to this row and resets it to the default look.
        /// </summary>
        public void Show(string lableStr, float value, float maxValue)
        {
            defaultBar.trainPBar = this;
            selectBar.trainPBar = this;
            readySelectBar.trainPBar = this;

            defaultBar.Show();
            selectBar.Hide();
            readySelectBar.Hide();
        }

        public void CompleteSelect()
        {
            _nowCompleteSelecProperty = this;
            this.Select(true);
        }

        public void Select(bool value)
        {
            if (_nowSelecProperty != null && _nowSelecProperty != this)
            {
                _nowSelecProperty.HighLight(false);
            }

            _nowSelecProperty = this;
            this.HighLight(true);
        }

        private void HighLight(bool value)
        {
            if (value)
            {
                // The confirmed look is used when this row is the confirmed one, or when the
                // trainee has no room left. For example, now 30 and max 30 gives 0, which is at
                // most 0, so complete.
                bool complete = (_nowCompleteSelecProperty == this);
                var cavalier = this.GetDeptEntity().trainingMember;
                if (cavalier != null)
                {
                    int nowTotal = cavalier.GetNowTotalPropertyValue();
                    int maxTotal = cavalier.GetMaxPropertyValue();
                    complete = complete || (maxTotal - nowTotal <= 0);
                }

                defaultBar.Hide();
                if (complete)
                {
                    readySelectBar.Hide();
                    selectBar.Show();
                }
                else
                {
                    readySelectBar.Show();
                    selectBar.Hide();
                }

            }
            else
            {
                defaultBar.Show();
                readySelectBar.Hide();
                selectBar.Hide();
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if(!_isUnlock)
                return;

            this.Select(true);
            onSelectEvent?.Invoke(this);
        }

        private void OnOkBttClick(int value)
        {
            var groupIndex = AComCanvas<TrainDeptInfoCanvas>.instance.groupIndex;
            var deptIndex = AComCanvas<TrainDeptInfoCanvas>.instance.deptIndex;

            // The sound and effect play only when confirmation moves here from another row; a
            // first confirmation or a repeat on the same row is silent.
            if (_nowCompleteSelecProperty != null && _nowCompleteSelecProperty != this)
            {

                Ex.fmod_play("", "event:/ghost/dept_effect_confirmed");
                TrainDepPItemSelectEffect.instance.PlayEffectAtPos(this.transform.position,this.transform);
            }
                

            // The confirmed row must be set before Select, so that HighLight picks the select
            // look.
            _nowCompleteSelecProperty = this;
            this.Select(true);

            // The value comes from the child bar whose OK button was pressed.
            DeptDao.SetTrainPValue(groupIndex, deptIndex, value);
            this.onCompleteSelectEvent?.Invoke(this);
            Season2Dao.Save();

            var traningMember = Season2Data.Data.groups[groupIndex].depts[deptIndex].trainingMember;
            if (traningMember != null)
            {
                // Warns after saving when the trainee has reached max property.
                if (traningMember.IsMaxProperty())
                {
                    Ex.showTip(Ex.local("s2_train_propertyValueFull"), default(Color));
                }
            }
        }
    }
}
