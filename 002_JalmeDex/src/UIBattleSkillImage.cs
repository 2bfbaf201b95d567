/*
 * GamePlatform subclass that hides its GameObject in Awake and Start. Only when the running build
 * does not match VersionType does it also listen for ChangeEquip to recalculate all equipment, and
 * it drops that listener when destroyed.
 */
using Shimmer;
using UnityEngine;

public class UIBattleSkillImage : GamePlatform
{
    private MessengerGroup _msgGroup;
    void Awake()
    {
        if (IsRight())
        {
            Helper.SetActive(gameObject, false);
            return;
        }
        Helper.SetActive(gameObject, false);

        _msgGroup = new MessengerGroup();
        _msgGroup.AddListener(ENotify.ChangeEquip, OnChangeEquip);
    }

    void Start()
    {
        IsRight();
        Helper.SetActive(gameObject, false);
    }

    private void OnDestroy()
    {
        // _msgGroup is null when Awake took the matching-version branch, hence the
        // null-conditional call.
        _msgGroup?.Destroy();
    }

    private void OnChangeEquip()
    {
        Helper.CalculateEquipAll();
    }
}
