/*
 * Shows a side canvas for one department of the season data, using the active or the inactive info
 * panel depending on member count and computed level. Show binds the canvas to a tree node and
 * reads the department by the node's group and dept indices. It also subscribes to member changes,
 * so RefreshShow redraws the canvas while it stays enabled. Hide listeners run once on hide and
 * are then cleared, while the delete listener runs only after the disband confirmation.
 */
using System;
using DG.Tweening;
using JalmeDex;
using Shimmer;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
    public abstract class AComDeptInfoCanvas<T> : ARightFloatCanvas<T>, IDeptInfoCanvas where T : AComCanvas<T>
    {
        public ComDeptInfoPanel activeInfoPanel;
        public ComDeptInfoPanel inActiveInfoPanel;

        protected float _deptLv;
        
        private Action<int, int> _onDeleteEvent;
        private Action<AUITreeDept> _onHideCanvas;
        
        protected AUITreeDept _linkedDept;

        /// <summary>
        /// Both indices are read live from the linked node, so they follow index changes and throw
        /// if no node has been shown yet.
        /// </summary>
        public int groupIndex => _linkedDept.groupIndex;
        public int deptIndex => _linkedDept.deptIndex;

        public void SetOnHideEvent(Action<AUITreeDept> onHide)
        {
            // Handlers accumulate with +=; OnHideCanvas invokes them all once and then drops them.
            _onHideCanvas += onHide;
        }
        
        public void Show(AUITreeDept dept)
        {
            Ex.fmod_play("", "event:/ghost/click_dept", Vector3.zero);
            _linkedDept = dept;
            
            // Removing before adding keeps a single handler when the same node is shown again.
            _linkedDept.onIndexChangeEvent -= OnDeptIndexChange;
            _linkedDept.onIndexChangeEvent += OnDeptIndexChange;
            
            gameObject.SetActive(true);
            DeptEntity deptData = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            
            ADeptDesign cfg = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptData.deptName);
            
            cfg.CalExpLv(deptData, out _deptLv, out _, out _);
           
            
            // An empty member list or a level of 0 selects the inactive panel; the active panel
            // needs members and a non-zero level.
            if (deptData.members.Count == 0 || _deptLv == 0)
            {
                activeInfoPanel.gameObject.SetActive(false);
                inActiveInfoPanel.gameObject.SetActive(true);
                
                inActiveInfoPanel.Show(groupIndex, deptIndex, false);
            }
            else
            {
                activeInfoPanel.gameObject.SetActive(true);
                inActiveInfoPanel.gameObject.SetActive(false);
                
                activeInfoPanel.Show(groupIndex, deptIndex, true);
            }
            
            
            // The member-change subscription is renewed after showing, with the same
            // remove-then-add guard, and OnDisable removes it again.
            Show();

            DeptDao.onMemberChangeEvent -= OnMemberChange;
            DeptDao.onMemberChangeEvent += OnMemberChange;
        }

        protected virtual void DoRefreshShow()
        {
        }
        
        /// <summary>
        /// Recomputes the level and the panel choice as Show does, without touching subscriptions
        /// or the linked node, then calls the DoRefreshShow hook for subclasses.
        /// </summary>
        protected void RefreshShow()
        {
            DeptEntity deptData = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            
            ADeptDesign cfg = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptData.deptName);
            cfg.CalExpLv(deptData, out _deptLv, out _, out _);
            
            if (deptData.members.Count == 0 || _deptLv == 0)
            {
                // 未激活状态显示
                activeInfoPanel.gameObject.SetActive(false);
                inActiveInfoPanel.gameObject.SetActive(true);
                
                inActiveInfoPanel.Show(groupIndex, deptIndex, false);
            }
            else
            {
                activeInfoPanel.gameObject.SetActive(true);
                inActiveInfoPanel.gameObject.SetActive(false);
                
                activeInfoPanel.Show(groupIndex, deptIndex, true);
            }
            
            DoRefreshShow();
        }

        private void OnMemberChange(int groupIndex, int deptIndex)
        {
            // Events name a department by indices, so only the one matching the linked node
            // triggers a redraw.
            if (this._linkedDept != null)
            {
                if (groupIndex == this.groupIndex && deptIndex == this.deptIndex)
                {
                    RefreshShow();
                }
            }
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            
            DeptDao.onMemberChangeEvent -= OnMemberChange;
        }
        
        protected virtual void OnDeptIndexChange(AUITreeDept dept)
        {
        }

        protected override void OnHideCanvas()
        {
            // Listeners receive the linked node and are then cleared, so a later Show starts with
            // none.
            _onHideCanvas?.Invoke(_linkedDept);
            _onHideCanvas = null;
            
            _linkedDept.onIndexChangeEvent -= OnDeptIndexChange;
            ui_close();
            
            if (gameObject)
            {
                gameObject.SetActive(false);
            }
        }
        
        public void DeleteDept()
        {
            // Nothing is deleted until the confirmation callback runs; it hides this canvas and
            // then reports the indices, still read from the linked node.
            AComCanvas<SureDisbandDeptCanvas>.instance.Show(() =>
            {
                Hide();
                _onDeleteEvent?.Invoke(groupIndex, deptIndex);
            });
        }
        
        public void SetOnDeleteEvent(Action<int, int> onDelete)
        {
            // Unlike SetOnHideEvent, this replaces any previous handler.
            _onDeleteEvent = onDelete;
        }
    }
}
