/*
 * Pools list items under Content. Launch clones ItemPrefab until count children exist, refreshes
 * and activates the first count children through refreshAction, and deactivates the extras without
 * destroying them. For example, 4 existing children and count 2 leaves children 2 and 3 hidden.
 * The prefab is deactivated in Awake, so new clones start inactive until refreshed.
 */
using System;
using Shimmer;
using UnityEngine;
using UnityEngine.UI;

public class SHNormalList : MonoBehaviour
{
    public GameObject ItemPrefab;
    public Transform Content;

    private void Awake()
    {
        if (ItemPrefab != null)
        {
            ItemPrefab.SetActive(false);
        }
    }

    public void Launch(int count, Action<int, GameObject> refreshAction)
    {
        for (int i = 0; i < count; i++)
        {
            if (Content.childCount <= i)
            {
                if (ItemPrefab == null)
                {
                    Debug.LogError($"{gameObject.name} 预制体为空");
                    return;
                }

                Instantiate(ItemPrefab, Content).name = ItemPrefab.name;
            }

            Transform obj = Content.GetChild(i);
            refreshAction?.Invoke(i, obj.gameObject);
            obj.SetActive(true);
        }

        for (int i = count; i < Content.childCount; i++)
        {
            Content.GetChild(i).SetActive(false);
        }
    }
}
