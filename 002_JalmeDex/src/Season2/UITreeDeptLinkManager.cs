/*
 * Holds the star slots and link lines under a department view. The department places member i on
 * star i and calls ShowStar with one more than its member count, which shows the first stars and
 * the lines between them. Init colors every line and star from the design's color set and points
 * each one back at the department.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Season2
{
    public class UITreeDeptLinkManager : MonoBehaviour
    {
        private UITreeLinkStar[] _stars;
        public UITreeLinkStar[] stars
        {
            get
            {
                if (_stars == null)
                {
                    // Called with no argument, GetComponentsInChildren skips inactive children.
                    // The result is cached, so a star that was inactive on first access is never
                    // included later.
                    _stars = GetComponentsInChildren<UITreeLinkStar>();
                }
                return _stars;
            }
        }


        private AUITreeLinkLine[] _lines;
        private List<AUITreeLinkLine> _useLines = new List<AUITreeLinkLine>();
        private AUITreeDept _treeDept;
        private AUITreeDept treeDept
        {
            get
            {
                if (_treeDept == null)
                {
                    _treeDept = GetComponent<AUITreeDept>();
                }

                return _treeDept;
            }
        }
        private void InitLines()
        {
            // Runs once. _useLines starts as a copy of every line found, and both line getters
            // call this first.
            if (_lines != null)
            {
                return;
            }

            _lines = GetComponentsInChildren<AUITreeLinkLine>();
            _useLines.Clear();
            for (int i = 0; i < _lines.Length; i++)
            {
                AUITreeLinkLine line = _lines[i];
                _useLines.Add(line);
            }
        }

        public AUITreeLinkLine[] allLines
        {
            get
            {
                InitLines();
                return _lines;
            }
        }

        public List<AUITreeLinkLine> useLines
        {
            get
            {
                InitLines();
                return _useLines;
            }
        }

        public void ShowStar(int count)
        {
            for (int i = 0; i < stars.Length; i++)
            {
                var star = stars[i];
                // Star i is shown when i < count, and it gets an icon when i >= count - 1,
                // including stars that are hidden. For example, an empty department passes 1, so
                // only star 0 shows, it has an icon, and no line is shown.
                star.Show(i<count);

                if (i < count - 1)
                {
                    star.ShowIcon(false);
                }
                else
                {
                    star.ShowIcon(true);
                }
            }

            for (int i = 0; i < useLines.Count; i++)
            {
                AUITreeLinkLine l =  useLines[i];
                // Line i joins two shown stars, so only count - 1 lines are shown.
                l.Show(i<count-1);
            }
        }

        public void Init(ADeptDesign design)
        {
            DeptColorSetDomain setDomain = SingletonConfig<Season2Config>.instance.deptColorSet.GetColor(design.colorType);
            // 连线颜色
            foreach (AUITreeLinkLine line in allLines)
            {
                // Each line is treated as a sprite link line. It gets the set's material and
                // color, keeps that color as its normal color, and is bound to this department
                // before Check runs.
                var lineComponent = line.GetComponentInChildren<SpriteRenderer>();
                var uiLine = line as UITreeSpriteLinkLine;
                uiLine.alwaysCheck = false;
                lineComponent.sharedMaterial = setDomain.treeLinkMat;
                lineComponent.color = setDomain.treeLineColor;
                uiLine.normalColor = setDomain.treeLineColor;
                uiLine.checkBan = true;
                uiLine.treeDept = treeDept;
                
                uiLine.Check();
            }

            // 成员位置的颜色
            foreach (var star in stars)
            {
                // Each star's background gets the set's material and color, stores that color as
                // its normal color, and is bound to this department before Check runs.
                SpriteRenderer bgRenderer = star.bg;
                bgRenderer.sharedMaterial = setDomain.starBgMat;
                bgRenderer.color = setDomain.starBgColor;
                star.normalBgColor = setDomain.starBgColor;
                star.treeDept = treeDept;
                star.Check();
            }
        }

    }
}
