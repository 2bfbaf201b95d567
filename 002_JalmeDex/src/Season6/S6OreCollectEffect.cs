/*
 * Activates the object and shows only the child in ores whose index equals the ore type value,
 * hiding the rest.
 */
using Season2;
using UnityEngine;
using UnityEngine.Events;

namespace Season6
{
    public class S6OreCollectEffect : MonoBehaviour
    {
        public GameObject[] ores = new GameObject[4];
        public void Show(S6OreType oreType)
        {
            this.gameObject.SetActive(true);
            int oreInt = ((int)oreType);
            for (int i = 0; i < ores.Length; i++)
            {
                ores[i].SetActive(i == oreInt);
            }
        }
    }
}
