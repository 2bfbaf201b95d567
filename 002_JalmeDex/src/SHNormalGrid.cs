/*
 * Reuses the children of Content as a pool of grid items. Launch makes sure at least count
 * children exist by cloning ItemPrefab, refreshes and activates the first count children, and
 * hides the rest. Children are never destroyed.
 */
using System;
using System.Collections.Generic;
using Shimmer;
using UnityEngine;

public class SHNormalGrid : MonoBehaviour
{
    public GameObject ItemPrefab;
    public Transform Content;

    /// <summary>
    /// The prefab is hidden, so new clones start inactive and are refreshed before Launch activates
    /// them.
    /// </summary>
    private void Awake()
    {
        if (gameObject.GetComponent<UnityEngine.GridLayout>() != null)
        {
            gameObject.AddComponent<UnityEngine.GridLayout>();
        }

        if (ItemPrefab != null)
        {
            ItemPrefab.SetActive(false);
        }
    }

    /// <summary>
    /// Example: with 3 children and count 5, two clones are created and all five are refreshed. A
    /// later call with count 2 hides children 2 to 4. If ItemPrefab is null, the error return also
    /// skips the hiding loop.
    /// </summary>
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

    private List<Transform> _lsTransform = new List<Transform>();

    /// <summary>
    /// Returns the same list instance each call, cleared and refilled, inactive children included,
    /// so an earlier result changes on the next call.
    /// </summary>
    public List<Transform> GetAllItem()
    {
        _lsTransform.Clear();

        for (int i = 0; i < Content.childCount; i++)
        {
            _lsTransform.Add(Content.GetChild(i));
        }

        return _lsTransform;
    }

    public Transform GetItemByIdx(int idx)
    {
        return Content.transform.GetChild(idx);
    }
}
