/*
 * Acts as the drop target for a department's single training slot, and keeps the slot's cavalier
 * placed beside the property bar currently selected on the owning canvas. A drop accepts either a
 * free-list item or a department member taken from UITreeDragTool. Either way it refuses members
 * already at max property, moves the data through DeptDao, saves, and then animates. If the slot
 * was occupied, the two items appear to swap places with 0.3 second tweens; if it was empty, the
 * cavalier flies in from where the item was released. deptCanvas must be assigned before Refresh,
 * Update or any drop, because each of them reads its indices.
 */
using System;
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using Ex = JalmeDex.Ex;

namespace Season2
{
    public class DeptTrainPoint : MonoBehaviour, IDropHandler
    {
        public TrainingCavalier cavalier;
        public GameObject border;

        /// <summary>
        /// Offset, in this transform's local space, added to the selected property bar's position
        /// to place the cavalier.
        /// </summary>
        public Vector2 pbOffSet;

        [NonSerialized]
        public TrainDeptInfoCanvas deptCanvas;

        private void Start()
        {
            // Deleting the trainee re-runs the whole canvas refresh, so the slot and the bars
            // reflect the removal.
            cavalier.onDeleteEvent = this.OnDeleteCavalier;
        }

        private void OnDeleteCavalier(TrainingCavalier temp)
        {
            this.deptCanvas.Refresh();
        }

        public void ShowBorder(bool value)
        {
            border.SetActive(value);
        }

        /// <summary>
        /// The border marks an empty slot and the cavalier an occupied one; only one of them is
        /// shown.
        /// </summary>
        public void Refresh()
        {
            if (Season2Data.Data.groups[deptCanvas.groupIndex].depts[deptCanvas.deptIndex].trainingMember == null)
            {
                cavalier.gameObject.SetActive(false);
                border.SetActive(true);
            }
            else
            {
                cavalier.gameObject.SetActive(true);
                border.SetActive(false);

                cavalier.Init(deptCanvas.groupIndex, deptCanvas.deptIndex);

                RefreshCavalierPos();
            }
        }

        private void RefreshCavalierPos()
        {
            // Skipped while the cavalier is being dragged so it can follow the pointer. With no
            // bar selected, the cavalier keeps its last position.
            if (cavalier.gameObject.activeSelf && !cavalier.dragging)
            {
                if (this.deptCanvas.propertiesRoot.nowSelectPropertyBar != null)
                {
                    var proPos = this.deptCanvas.propertiesRoot.nowSelectPropertyBar.transform.position;
                    // Converts the bar's world position into this transform's local space, then
                    // applies the offset.
                    var tempPos = (Vector2) transform.InverseTransformPoint(proPos) + pbOffSet;

                    cavalier.transform.localPosition = tempPos;
                }
            }
        }

        private void Update()
        {
            RefreshCavalierPos();
        }

        public void OnDrop(PointerEventData eventData)
        {
            // Dragged objects of any other type are ignored.
            var dragObj = UITreeDragTool.instance.dragingObj;
            if (dragObj != null)
            {
                if (dragObj is UIFreeListItem)
                {
                    OnDropFreeMember();
                }
                else if (dragObj is UITreeCavalier)
                {
                    OnDropDeptMember();
                }
            }
        }

        private void OnDropFreeMember()
        {
            var uiFreeItem=(UIFreeListItem) (UITreeDragTool.instance.dragingObj);
            // A member already at max property is refused with a tip, and no data is changed.
            if (Season2Data.Data.freeMembers[uiFreeItem.index].IsMaxProperty())
            {
                Ex.showTip(Ex.local("s2_drag_ghost_propertyValueFull"), default(Color));
                return;
            }

            // Occupancy must be read before the DAO call changes the slot, because it chooses
            // between the swap animation and the fly-in animation.
            bool haveCavalier= false;
            if (Season2Data.Data.groups[deptCanvas.groupIndex].depts[deptCanvas.deptIndex].trainingMember != null)
            {
                haveCavalier = true;
            }

            DeptDao.MoveFreeMemberToTraining(uiFreeItem.index, deptCanvas.groupIndex, deptCanvas.deptIndex);
            Season2Dao.Save();

            if (haveCavalier)
            {
                border.SetActive(false);
                cavalier.gameObject.SetActive(true);

                UITreeDragTool.instance.restoreLocation = false;
                uiFreeItem.RefreshShow();
                cavalier.RefreshShow();

                // The dragged item's position is sampled before and after RestoreDragRootLocation,
                // which gives its path back to the list.
                var from1 = uiFreeItem.transform.position;
                UITreeDragTool.instance.RestoreDragRootLocation();
                var to1 = uiFreeItem.transform.position;

                var from2 = cavalier.transform.position;
                // The slot cavalier's end point is its current spot. The swap is shown by
                // teleporting each item to the other's position and tweening it back to its own.
                var to2 = from2;

                // The target keeps the moving item's own z, then is re-projected onto that item's
                // canvas plane at the same screen point.
                var tempV = to2;
                tempV.z = to1.z;
                uiFreeItem.transform.position = ChangePosWithSameScreenPos(tempV, uiFreeItem.transform);

                tempV = from1;
                tempV.z = to2.z;
                cavalier.transform.position = ChangePosWithSameScreenPos(tempV, cavalier.transform);

                // Killing earlier tweens first stops them from fighting the new moves.
                uiFreeItem.transform.DOKill();
                uiFreeItem.transform.DOMove(to1, 0.3f).UseCustomTimeScale();
                cavalier.transform.DOKill();
                cavalier.transform.DOMove(from2, 0.3f).UseCustomTimeScale();

                if (UIFreeList.instance != null)
                {
                    UIFreeList.instance.Refresh();
                }
            }
            else
            {
                // hasDrop is set only in the empty-slot case; the swap case handles restoring the
                // dragged item itself.
                UITreeDragTool.instance.hasDrop = true;

                border.SetActive(false);
                cavalier.gameObject.SetActive(true);

                cavalier.Init(deptCanvas.groupIndex, deptCanvas.deptIndex);
                cavalier.RefreshShow();

                var to2 = cavalier.transform.position;
                // Start point is the release position mapped onto this point's canvas plane, so
                // the cavalier appears to fly from where it was dropped.
                var from2 = ChangePosWithSameScreenPos(uiFreeItem.transform.position, this.transform);

                cavalier.transform.position = from2;
                cavalier.transform.DOKill();
                cavalier.transform.DOMove(to2, 0.3f).UseCustomTimeScale();
            }

            // Plays at the cavalier's position at this moment, which is where its tween starts.
            GhostGoToDeptEffectPool.instance.PlayEffectAtPos(cavalier.transform.position, this.transform);
        }

        private void OnDropDeptMember()
        {
            // This local variable shadows the field: cavalier is the dragged tree item, and
            // this.cavalier is the slot's trainee.
            var cavalier = ((UITreeCavalier) (UITreeDragTool.instance.dragingObj));

            // Indexing uses the dragged item's own group, department and member indices, not the
            // canvas ones.
            if (Season2Data.Data.groups[cavalier.groupIndex].depts[cavalier.deptIndex].members[cavalier.memberIndex].IsMaxProperty())
            {
                Ex.showTip(Ex.local("s2_drag_ghost_propertyValueFull"), default(Color));
                return;
            }

            bool haveCavalier = false;
            if (Season2Data.Data.groups[deptCanvas.groupIndex].depts[deptCanvas.deptIndex].trainingMember != null)
            {
                haveCavalier = true;
            }

            // Takes the target slot indices first, then the source member's group, department and
            // member indices.
            DeptDao.SwitchTrainingAndDeptMember(deptCanvas.groupIndex, deptCanvas.deptIndex, cavalier.groupIndex,
                cavalier.deptIndex, cavalier.memberIndex);
            Season2Dao.Save();


            if (haveCavalier)
            {
                border.SetActive(false);
                this.cavalier.gameObject.SetActive(true);

                UITreeDragTool.instance.restoreLocation = false;
                cavalier.RefreshShow();
                this.cavalier.RefreshShow();

                var from1 = cavalier.transform.position;

                UITreeDragTool.instance.RestoreDragRootLocation();
                var to1 = cavalier.transform.position;

                var from2 = this.cavalier.transform.position;
                var to2 = from2;

                var tempV = to2;
                tempV.z = to1.z;
                cavalier.transform.position =  ChangePosWithSameScreenPos(tempV, cavalier.transform);

                tempV = from1;
                tempV.z = to2.z;
                this.cavalier.transform.position = ChangePosWithSameScreenPos(tempV, this.cavalier.transform);

                cavalier.transform.DOKill();
                cavalier.transform.DOMove(to1, 0.3f).UseCustomTimeScale();
                this.cavalier.transform.DOKill();
                this.cavalier.transform.DOMove(from2, 0.3f).UseCustomTimeScale();
            }
            else
            {
                UITreeDragTool.instance.hasDrop = true;
                border.SetActive(false);
                this.cavalier.gameObject.SetActive(true);

                this.cavalier.Init(deptCanvas.groupIndex, deptCanvas.deptIndex);
                this.cavalier.RefreshShow();

                var to2 = this.cavalier.transform.position;
                var from2 = ChangePosWithSameScreenPos(cavalier.transform.position, this.transform);

                this.cavalier.transform.position = from2; 

                this.cavalier.transform.DOKill();
                this.cavalier.transform.DOMove(to2, 0.3f).UseCustomTimeScale();
            }
            
            // Plays at the slot cavalier's current position, which is the start point of its
            // tween.
            GhostGoToDeptEffectPool.instance.PlayEffectAtPos(this.cavalier.transform.position, this.transform);
        }

        /// <summary>
        /// Projects a world point to the screen with the camera of the root Canvas of to, then back
        /// to world at that canvas's planeDistance. The result lands on that canvas plane under the
        /// same screen point. The root must carry a Canvas with a worldCamera.
        /// </summary>
        static Vector3 ChangePosWithSameScreenPos(Vector3 wFromPos, Transform to)
        {
            Canvas c = to.root.GetComponent<Canvas>();
            var screenPos = c.worldCamera.WorldToScreenPoint(wFromPos);
            screenPos.z = c.planeDistance;
            return c.worldCamera.ScreenToWorldPoint(screenPos);
        }
    }
}
