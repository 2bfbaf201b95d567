/*
 * When a battle manager instance exists, turns on only the effect whose slot matches the battle's
 * ore type index and turns the others off.
 */
using Season2;
using UnityEngine;



namespace Season6
{
    public class S6TowerEffect : MonoBehaviour
    {
        public GameObject[] effects = new GameObject[4];

        void Start()
        {
            if(!ASingleton<S6BattleManager>.InstanceIsNull())
            {
                var type = (int)S6BattleManager.instance.data.oreType;
                for (int i = 0; i < effects.Length; i++)
                {
                    effects[i].SetActive(i == type);
                }
            }
        }
    }
    
}
