/*
 * Places a selection marker at a local position and activates only the child effect whose slot
 * matches oreIndex, hiding the rest. An index outside the array hides every effect.
 */
using DG.Tweening;
using Season2;
using UnityEngine;

namespace Season6
{
    public class S6GridOreSelectEffect : UnityEngine.MonoBehaviour
    {
        public GameObject[] oreEffects = new GameObject[4];
        public void Show(Vector3 pos, int oreIndex)
        {
            transform.localPosition = pos;
            gameObject.SetActive(true);
            for (int i = 0; i < oreEffects.Length; i++)
            {
                oreEffects[i].SetActive(i == oreIndex);
            }
        }
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
