/*
 * Readiness panel: the ghost bar shows the training member's property, and TrainPSetBar edits the
 * points to accumulate, forwarding its OK value to onOkBttClickEvent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Season2 {
    public class TrainPBarReady: MonoBehaviour {
        //准备状态下，显示应该累计的训练力
        public TrainPSetBar pSetBar;
        public CavalierPropertyBar ghostPBar;

        [System.NonSerialized]
        public TrainDeptCavalierPropertyBar trainPBar;

        public Action<int> onOkBttClickEvent;

        public void Show() {
            var cavalier = trainPBar.GetDeptEntity().trainingMember;
            ghostPBar.Show(cavalier, trainPBar.property, true);
            pSetBar.trainPBar = trainPBar;
            // The check runs before SetActive(true). If the panel is already visible, the value
            // being edited is kept; a newly opened panel starts at 1.
            if (gameObject.activeInHierarchy) {
                pSetBar.Show(pSetBar.trainPValue);
            } else {
                pSetBar.Show(1);
            }
            gameObject.SetActive(true);
            pSetBar.onOkBttClickEvent = (value) => {
                if (onOkBttClickEvent != null) {
                    onOkBttClickEvent(value);
                }
            };
        }

        public void Hide() {
            gameObject.SetActive(false);
        }
    }
}
