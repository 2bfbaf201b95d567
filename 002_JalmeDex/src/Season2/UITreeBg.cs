/*
 * Background drop target of the tree, acting on the type of the object UITreeDragTool is dragging.
 * A free-list item creates a new group (blocked during the guide), and a department dropped in the
 * middle band of the screen is inserted into the group whose span covers the pointer's x. A
 * department member or a training member goes back to the free list. Data changes go through
 * GroupDao or DeptDao before the UI follows, and hasDrop tells the drag tool the drop was taken.
 * Pointer enter and exit toggle the free list's highlight while a member is dragged.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2{
    public class UITreeBg : MonoBehaviour, IDropHandler,IPointerEnterHandler,IPointerExitHandler {
		private Canvas _canvas;

		void Start(){
			_canvas = transform.root.GetComponent<Canvas>();
		}
		void IDropHandler.OnDrop(PointerEventData eventData)
        {
			var dragObj = UITreeDragTool.instance.dragingObj;
            if (dragObj != null)
            {
                if(dragObj is UIFreeListItem)
                {
                    if (Season2Canvas.instance.isInGuide)
                    {
						return;
                    }
					//自由成员=>新建部门
					GroupDao.CreateByFreeMember(((UIFreeListItem)dragObj).index);
					Season2Dao.Save();
					UITreeDragTool.instance.hasDrop = true;
				} else if(dragObj is AUITreeDept)
                {
					Vector2 screenPos = eventData.position;
					//先看下是否超出2/3，或者小于1/3
					float heightFactor = screenPos.y / Screen.height;
					// Only drops between 20% and 70% of screen height count. Example: y 750 on a
					// 1000 px screen gives 0.75, which is rejected.
					if (heightFactor > 0.7f || heightFactor < 0.2f)
                    {
						return;
                    }
					//点
					UITreeGroup newGroup = null;
					int deptChildIndex = 0;
					// Groups are scanned left to right. A pointer left of a group's first
					// department ends the search with no match, and one right of its add button
					// moves on to the next group.
					for (int i = 0; i < Season2UIDeptTree.instance.nowGroups.Count; i++)
					{
						UITreeGroup nowGroup = Season2UIDeptTree.instance.nowGroups[i];
						//算出每个的middle中点,与点击点进行比较 如果nowGroup的每个部门的中点 比这个点大，则跳出
						//先获取第一个的位置，如果此点比第一个部门的中点大，则终止
						if (nowGroup.nowDepts.Count > 0)
						{
							var firstDept = nowGroup.nowDepts[0];
							Vector3 firstPos = firstDept.transform.position;
							if (_canvas.worldCamera.WorldToScreenPoint(firstPos).x >= screenPos.x)
							{
								break;
							}
							else
                            {
								//跟整个组最后一个小部门比较，如果比它还大，则继续
								Vector3 endPos = nowGroup.addBtt.position;
								if(_canvas.worldCamera.WorldToScreenPoint(endPos).x <= screenPos.x)
                                {
									continue;
                                }
								//能到这一步，一定是一个group，只不过可以不包括任何小部门，所以firstPos就作为group部门的结束
								newGroup = nowGroup;
								//默认部门最靠前
								deptChildIndex = 0;
								//遍历每个部门
								for (int j = 1; j < nowGroup.nowDepts.Count; j++)
                                {
									var tmpDept = nowGroup.nowDepts[j];									
									Vector3 tmpPos = tmpDept.transform.position;
                                    //判断它的位置是否大于它的下一个
                                    if (_canvas.worldCamera.WorldToScreenPoint(tmpPos).x >= screenPos.x)
									{
										break;
									}
									deptChildIndex = j;
								}												
								//记录位置
								deptChildIndex = deptChildIndex + 1;
								break;
							}
						} else { //独自一个
							// A group with no departments matches when the pointer lies between
							// its leader and its add button; the department goes in at 0.
							Vector3 firstPos = nowGroup.leader.transform.position;							
							if (_canvas.worldCamera.WorldToScreenPoint(firstPos).x < screenPos.x)
							{
								//也需要判断，它是不是最后部门								
								Vector3 lastPos = nowGroup.addBtt.position;
                                if (_canvas.worldCamera.WorldToScreenPoint(lastPos).x > screenPos.x)
                                {
									//记录位置
									newGroup = nowGroup;
									deptChildIndex = 0;
									break;
								}
                                
							} 							
						}
					}
					//找到位置了
					if (newGroup != null)
					{
						//移动位置
						var beMovedDept = (AUITreeDept)dragObj;
						if (beMovedDept.group != newGroup)
						{
                            //转到新组
                            GroupDao.MoveDeptBetweenGroup(beMovedDept.groupIndex, beMovedDept.deptIndex, newGroup.groupIndex, deptChildIndex);
                            UITreeGroup.MoveDeptToGroup(beMovedDept, newGroup, deptChildIndex);
                        } else {
                            //如果是自己前面的，下面那个函数不会在计算一次，所以我们在这里提前-1
                            if (deptChildIndex > beMovedDept.deptIndex)
                            {
                                deptChildIndex--;
                            }
                            //移动update
                            GroupDao.MoveDeptInSameGroup(newGroup.groupIndex, beMovedDept.deptIndex, deptChildIndex);
                            //组内移动
                            newGroup.MoveDeptToPos(beMovedDept, deptChildIndex);
                        }
					}
				} else if(dragObj is UITreeCavalier)
                {
					//从部门的格子中移到自由列表
					var tree = (UITreeCavalier)dragObj;
                    // The data is updated and saved first, then the highlight is hidden and the
                    // free list builds an entry for the member.
                    DeptDao.DeleteMemberToFreeList(tree.groupIndex, tree.deptIndex, tree.memberIndex);
					Season2Dao.Save();					

                    UIFreeList.instance._highLight.SetActive(false);
					UITreeDragTool.instance.hasDrop = true;
					UIFreeList.instance.CreateNewAddMember();
				} else if(dragObj is TrainingCavalier)
                {
					//从训练的格子中移到自由列表
					var tree = (TrainingCavalier)dragObj;
					// Unlike a department member, a training member leads to a full free-list
					// refresh.
					DeptDao.DeleteTrainingMemberToFreeList(tree.groupIndex, tree.deptIndex);
					Season2Dao.Save();
					UITreeDragTool.instance.hasDrop = true;
					UIFreeList.instance.Refresh();
				}
			}
		}

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
			var dragObj = UITreeDragTool.instance.dragingObj;
            if (dragObj != null)
            {
                // The highlight only reacts to department members being dragged, and only if a
                // free list exists.
                if (dragObj is UITreeCavalier)
                {
                    if (UIFreeList.instance != null)
                    {
						UIFreeList.instance._highLight.SetActive(true);
					}
				}
            }
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
			var dragObj = UITreeDragTool.instance.dragingObj;
			if (dragObj != null)
			{
				if (dragObj is UITreeCavalier)
				{
					if (UIFreeList.instance != null)
					{
						UIFreeList.instance._highLight.SetActive(false);
					}
				}
			}
		}
    }
}
