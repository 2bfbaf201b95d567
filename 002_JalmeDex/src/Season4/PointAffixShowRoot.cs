/*
 * Parent of the affix rows: Show destroys the rows from the last call and reads the point's map
 * data. OnItemExpand resizes this rect to fit the rows and notifies onHeightChangeEvent, and
 * GetHeight reports the current rect height.
 */
using CommonCode;
using JalmeDex;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class PointAffixShowRoot : MonoBehaviour
    {
        public Action onHeightChangeEvent;
        public PointAffixShow showPre;
        public float topAdd;
        public float downAdd;

        private List<PointAffixShow> _nowAffixes = new List<PointAffixShow>();

        private void Awake()
        {
            // Keeps the template row hidden in the scene.
            showPre.gameObject.SetActive(false);
        }

        public float GetHeight()
        {
            return (transform as RectTransform).sizeDelta.y;
        }

        public void Show(int gpIndex)
        {
            foreach(var ele in _nowAffixes)
            {
                if(ele != null)
                {
                    Destroy(ele.gameObject);
                }
            }
            _nowAffixes.Clear();

            MapPointData gd = Season4Data.Data.global.mapData.GetPos(gpIndex);
        }

        private void OnItemExpand(PointAffixShow item)
        {
            // Height is topAdd plus each row's GetHeight plus downAdd; rows of 100 and 60 with
            // topAdd 20 and downAdd 10 give 190.
            float height = topAdd;
            for (int i = 0; i < _nowAffixes.Count; i++)
            {
                var ele = _nowAffixes[i];
                height += ele.GetHeight();
            }
            height += downAdd;
            RectTransform rt = transform as RectTransform;
            Vector2 ds = rt.sizeDelta;
            ds.y = height;
            rt.sizeDelta = ds;
            if (onHeightChangeEvent != null)
            {
                onHeightChangeEvent();
            }
        }
    }
}
