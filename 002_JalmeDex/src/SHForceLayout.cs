/*
 * Forces child transforms into stored position, rotation, scale and active states, using a
 * separate item list for the Steam version and for all other versions. The layout is applied in
 * Awake and Start. It is applied again every frame in Update, but only to items flagged IsUpdate.
 * ForceLayoutItem stores one target transform's values and can capture them from the transform or
 * push its active flag back onto it.
 */
using System;
using System.Collections.Generic;
using Shimmer;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ForceLayoutItem
{
    public Transform Transform;
    public bool IsActive = true;
    public float Scale = 1f;
    public bool IsUpdate;
    public bool IsGameObjectActiveSelf;
    public Vector2 Pos;
    public Vector3 Rotation;

    /// <summary>
    /// Copies the live anchored position, local Euler angles and x scale into the item. Only x is
    /// kept because RefreshLayout applies the scale uniformly.
    /// </summary>
    public void OnValueChangedTransform()
    {
        if (Transform == null)
        {
            return;
        }

        Pos = Transform.GetComponent<RectTransform>().anchoredPosition;
        Rotation = Transform.transform.localEulerAngles;
        Scale = Transform.localScale.x;
    }

    public void OnValueChangedIsActive()
    {
        if (Transform == null)
        {
            return;
        }

        Transform.gameObject.SetActive(IsActive);
    }
}

[Serializable]
public class SHForceLayout : MonoBehaviour
{
    public List<ForceLayoutItem> ForceLayoutItems = new List<ForceLayoutItem>();
    public List<ForceLayoutItem> NotSteamForceLayoutItems = new List<ForceLayoutItem>();
    private bool _isSteam = false;

    /// <summary>
    /// The early return checks only ForceLayoutItems, so when that list is empty even the non-Steam
    /// list is never applied.
    /// </summary>
    private void Awake()
    {
        if (ForceLayoutItems.Count == 0)
        {
            return;
        }

        RefreshLayout(false);
    }

    private void Start()
    {
        if (ForceLayoutItems.Count == 0)
        {
            return;
        }

        RefreshLayout(false);
    }

    public void Update()
    {
        if (ForceLayoutItems.Count == 0)
        {
            return;
        }

        RefreshLayout(true);
    }

    private void OnDestroy()
    {
        if (ForceLayoutItems.Count == 0)
        {
            return;
        }
    }

    private void RefreshLayout(bool isUpdate)
    {
        versionType curVersion = Vals_Version.Inst._versionType._curVersion;
        List<ForceLayoutItem> items = null;
        if (curVersion == versionType.Steam)
        {
            _isSteam = true;
            items = ForceLayoutItems;
        }
        else
        {
            _isSteam = false;
            items = NotSteamForceLayoutItems;
        }

        for (int i = 0; i < items.Count; i++)
        {
            ForceLayoutItem item = items[i];
            Transform trans = item.Transform;
            if (trans == null)
            {
                continue;
            }

            if (isUpdate && !item.IsUpdate)
            {
                continue;
            }

            if (!item.IsActive)
            {
                trans.SetActive(false);
            }
            else
            {
                // With IsGameObjectActiveSelf set, the object's own active state is kept: an
                // active object stays active and an inactive one is left inactive. Position,
                // rotation and scale are applied in both cases.
                if (!item.IsGameObjectActiveSelf)
                {
                    trans.SetActive(true);
                }
                else if (item.IsGameObjectActiveSelf && trans.gameObject.activeSelf)
                {
                    trans.SetActive(true);
                }

                trans.GetComponent<RectTransform>().anchoredPosition = item.Pos;
                trans.localEulerAngles = item.Rotation;
                trans.localScale = Vector3.one * item.Scale;
            }
        }
    }
}
