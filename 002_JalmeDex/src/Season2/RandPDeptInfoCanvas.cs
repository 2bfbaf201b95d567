/*
 * Lets the player choose a department's equipment type and then an affix for that type. On show,
 * five type buttons are cloned once from a hidden template and reused afterwards. The affix panel
 * lists the affixes for the type being browsed and preselects the stored pId when that type
 * matches the stored one. Picking a type only changes _curSelect locally; picking an affix writes
 * both the type and the affix through DeptDao and saves. ResetPos restacks the visible children of
 * the buttons' parent with tweens.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Season2
{
    [Path("Canvas_S2/RandPDeptInfoCanvas")]
    public class RandPDeptInfoCanvas : AComDeptInfoCanvas<RandPDeptInfoCanvas>
    {
        public AffixPanel affixPanel;
        public ReadyEquipTypeBtt item;
        /// <summary>
        /// Visible only while the department has no equipment type. It also shifts the starting
        /// offset of the stack.
        /// </summary>
        public GameObject _hint;

        private List<ReadyEquipTypeBtt> _items = new List<ReadyEquipTypeBtt>();
        /// <summary>
        /// The type being browsed. It can differ from the stored type until an affix is chosen.
        /// </summary>
        private EquipType _curSelect = EquipType.Empty;

        /// <summary>
        /// Holds the running stack tweens so they can be killed on disable and before each restack.
        /// </summary>
        private List<Tweener> tweenList=new List<Tweener>();
        /// <summary>
        /// Panel colour from the department design, passed to the buttons and the affix panel.
        /// </summary>
        private Color _color;
        private void OnDisable()
        {
            foreach (var tweener in tweenList)
                tweener.Kill();
            tweenList.Clear();
        }

        protected override void OnShowCanvas()
        {
            base.OnShowCanvas();
            // The template stays hidden; clones are made from it and placed under the same parent.
            item.gameObject.SetActive(false);

            var deptEntity = Season2Data.Data.groups[this.groupIndex].depts[this.deptIndex];
            _hint.gameObject.SetActive(deptEntity.equipType == EquipType.Empty);
            var deptDesign = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptEntity.deptName);
            _color = deptDesign.GetPanelTopBgColor();

            _curSelect = deptEntity.equipType;

            for (int i = 0; i < 5; ++i)
            {
                if (_items.Count <= i)
                {
                    ReadyEquipTypeBtt btt = GameObject.Instantiate(item, item.transform.parent);
                    _items.Add(btt);
                }

                // On show, both flags match, because _curSelect was just copied from the stored
                // type.
                _items[i].Init((EquipType) i, (int) _curSelect == i, (int) deptEntity.equipType == i, false,_color);
                _items[i].onSelect = this.OnSelectEquipType;
                _items[i].gameObject.SetActive(true);
            }

            if (_curSelect == EquipType.Empty)
            {
                affixPanel.gameObject.SetActive(false);
            }
            else
            {
                affixPanel.gameObject.SetActive(true);
                affixPanel.Show(_curSelect, _color);

                string pId = deptEntity.pId;
                // Preselects only when the stored type equals the browsed type and the stored pId
                // is in the listed affixes.
                if (deptEntity.equipType == _curSelect && affixPanel.pIds.Contains(pId))
                {
                    int ppIndex = affixPanel.pIds.IndexOf(pId);
                    affixPanel.Select(ppIndex, true);
                }
            }

            this.ResetPos();
        }

        private void Start()
        {
            affixPanel.onSelectAffixEvent = this.OnSelectAffix;
        }

        private void OnSelectAffix(AffixBar affixBar)
        {
            var entity = Season2Data.Data.groups[this.groupIndex].depts[this.deptIndex];

            string pId = affixBar.affixId;
            EquipType equipType = _curSelect;

            // Writes and saves only when the affix or the type actually differs.
            if (entity.pId != pId || entity.equipType != equipType)
            {
                DeptDao.SetRandProperyId(this.groupIndex, this.deptIndex, equipType, pId);
                Season2Dao.Save();
            }

            for (int i = 0; i < 5; ++i)
            {
                // The buttons are re-initialised after the write so their flags follow the current
                // data.
                _items[i].Init((EquipType) i, (int) _curSelect == i, (int) entity.equipType == i, false,_color);
            }

            this.ResetPos();
        }

        private void OnSelectEquipType(EquipType eType)
        {
            _curSelect = eType;
            affixPanel.gameObject.SetActive(true);
            affixPanel.Show(eType, _color);

            var entity = Season2Data.Data.groups[this.groupIndex].depts[this.deptIndex];
            string pId = entity.pId;

            if (entity.equipType == eType && affixPanel.pIds.Contains(pId))
            {
                int ppIndex = affixPanel.pIds.IndexOf(pId);
                affixPanel.Select(ppIndex, true);
            }

            // The hint is hidden once any type is browsed, which changes the stack offset in
            // ResetPos.
            _hint.gameObject.SetActive(false);

            for (int i = 0; i < 5; ++i)
            {
                _items[i].Init((EquipType) i, (int) _curSelect == i, (int) entity.equipType == i, false, _color);
            }

            this.ResetPos();
        }

        private void ResetPos()
        {
            foreach (var tweener in tweenList)
                tweener.Kill();
            tweenList.Clear();

            // Stacks every child under the template's parent, in sibling order, skipping inactive
            // ones.
            var lockRoot = item.transform.parent;
            float yPos = 0;
            // Starts at -20 when the hint is hidden. If child 0 is active, its y replaces this
            // value and child 0 itself is never moved.
            if (_hint.activeSelf == false)
                yPos -= 20;

            for (int i = 0; i < lockRoot.childCount; ++i)
            {
                RectTransform rt = lockRoot.GetChild(i) as RectTransform;
                if (rt.gameObject.activeSelf)
                {
                    if (i == 0)
                    {
                        yPos = rt.anchoredPosition.y;
                    }
                    else
                    {
                        Vector2 v2 = rt.anchoredPosition;

                        float last = v2.y;
                        v2.y = yPos;

                        if (yPos != last)
                        {
                           // Only children whose y actually changes get a tween. SetUpdate(true)
                           // runs the tween independently of time scale.
                           tweenList.Add(rt.DOAnchorPos(v2, 0.3f).SetUpdate(true));
                        }
                           
                    }

                    // The next child goes directly below this one. For example, y -10 with height
                    // 80 puts the next child at -90.
                    yPos -= rt.sizeDelta.y;
                }

            }
        }
    }
}
