/*
 * One star that shows exactly one of its two roots: validRoot when valid, invalidRoot otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Season7
{
    /// <summary>
    /// 据点星
    /// </summary>
    public class S7UIBattlePStar : MonoBehaviour
    {
        public GameObject validRoot;
        public GameObject invalidRoot;

        public void Show(bool valid)
        {
            validRoot.SetActive(valid);
            invalidRoot.SetActive(!valid);
        }
    }
}
