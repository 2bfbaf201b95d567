/*
 * A single background tile that can only switch its optional light-effect object on or off.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Season2 {
	public class StarSkyBgPage : MonoBehaviour {       
		//光效
		public GameObject lightEfftct;
		public void ShowLightEffect(bool value)
        {
            if (lightEfftct != null)
            {
				lightEfftct.SetActive(value);
			}
        }
	}
}
