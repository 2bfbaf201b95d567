/*
 * Money collect effect whose Show only activates its GameObject.
 */
using CommonCode;
using UnityEngine;

namespace SCompet {
    public class SCMoneyCollectEffect : MonoBehaviour {


        public void Show() {
            gameObject.SetActive(true);
        }

    }
}
