/*
 * Hides a privilege-package shop entry while its feature is locked or once its privilege level has
 * reached rMaxLv. OnEnable first applies the season or dungeon unlock check for those two types,
 * then applies the max-level check to any type.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace JalmeDex
{
    public class Ui_Shop_PrivilegePackage : MonoBehaviour
    {
        [SerializeField] PrivilegePackageIapConfig.ePrivilegePackageType _type;

        void OnEnable()
        {
            switch (_type)
            {
                case PrivilegePackageIapConfig.ePrivilegePackageType.seasonLevel:
                    gameObject.SetActive(Check.isSeasonUnlocked());
                    break;
                case PrivilegePackageIapConfig.ePrivilegePackageType.dungeon:
                    gameObject.SetActive(Check.isDungeonUnlocked());
                    break;
            }

            // Runs after the switch, so a maxed package stays hidden even when its feature is
            // unlocked.
            if (PrivilegePackageIapConfig.instance.GetPrivilegeLv(_type) >= PrivilegePackageIapConfig.instance.rMaxLv)
            {
                gameObject.SetActive(false);
                return;
            }
        }
    }
}
