/*
 * Shows or hides a panel whose ghost bar displays the training member's value for trainPBar's
 * property; trainPBar must be set before Show.
 */
using UnityEngine;

namespace Season2 {
    public class TrainPBarNormal: MonoBehaviour {
        public CavalierPropertyBar ghostPBar;

        [System.NonSerialized]
        public TrainDeptCavalierPropertyBar trainPBar;



        public void Show() {
            gameObject.SetActive(true);
            var cavalier = trainPBar.GetDeptEntity().trainingMember;
            ghostPBar.Show(cavalier, trainPBar.property, true);
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

    }
}
