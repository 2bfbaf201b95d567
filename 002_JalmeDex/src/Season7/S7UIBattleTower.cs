/*
 * Tower flags: ShowAsFriend shows exactly one of the friend and enemy flags, and ShowOccupiedFlag
 * toggles the occupied marker on its own.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Season7
{
    public class s7UIBattleTower : MonoBehaviour
    {
        public GameObject occupiedFlagRoot;
        public GameObject friendFlag;
        public GameObject enemyFlag;

        public void ShowAsFriend(bool value)
        {
            friendFlag.SetActive(value);
            enemyFlag.SetActive(!value);
        }

        public void ShowOccupiedFlag(bool value)
        {
            occupiedFlagRoot.SetActive(value);
        }

    }
}
