/*
 * Side panel describing one group's leader, with separate panels for special and normal leaders.
 * Revoke and Disband each open a confirmation. On confirm, each calls GroupDao, saves, hides, and
 * reports the group index to the caller with isRevoke true or false.
 */
using UnityEngine;

namespace Season2
{
    [Path("Canvas_S2/GroupLeaderInfoCanvas", true, true)]
    public class GroupLeaderInfoCanvas : ARightFloatCanvas<GroupLeaderInfoCanvas>
    {
        public delegate void OnRemoveLeaderDelegate(int groupIndex,bool isRevoke);

        private OnRemoveLeaderDelegate _onRemoveGroupEvent;

        public CavalierInfoPanel normalInfoPanel;
        public CavalierInfoPanel specialInfoPanel;
        private int _groupIndex;

        /// <summary>
        /// groupIndex must be a valid index into Season2Data.Data.groups, or reading the leader
        /// throws; callback and index are kept for Revoke and Disband.
        /// </summary>
        public void Show(int groupIndex, OnRemoveLeaderDelegate onRemoveGroup)
        {
            Show();
            _onRemoveGroupEvent = onRemoveGroup;
            _groupIndex = groupIndex;
            gameObject.SetActive(true);
            var entity = Season2Data.Data.groups[groupIndex].leader;
            // After this, exactly one of the two panels is active, chosen by the leader's special
            // flag.
            if (entity.special)
            {
                normalInfoPanel.gameObject.SetActive(false);
                specialInfoPanel.gameObject.SetActive(true);
                specialInfoPanel.Show(entity);
            }
            else
            {
                normalInfoPanel.gameObject.SetActive(true);
                specialInfoPanel.gameObject.SetActive(false);
                normalInfoPanel.Show(entity);
            }
        }

        protected override void OnHideCanvas()
        {
            ui_close();
            gameObject.SetActive(false);
        }

        public void Revoke()
        {
            // A negative index skips the confirmation entirely.
            if (_groupIndex < 0) return;
            // 撤回二次确认弹窗
            // 点击仓库-成员预览窗，「撤回」首位幽灵时，再弹出二次确认弹窗
            AComCanvas<SureRevokeGroupLeaderCanvas>.instance.ShowRevoke(_groupIndex, (() =>
            {
                // The index is re-checked when the confirmation runs, so a list shrunk in the
                // meantime turns the confirm into a no-op instead of an out-of-range access.
                if (_groupIndex >= Season2Data.Data.groups.Count) return;
                var group = Season2Data.Data.groups[_groupIndex];
                JalmeDex.Ex.fmod_play("", "event:/ghost/ghost_leave");
                GroupDao.RevokeGroup(_groupIndex);
                // Data is saved before Hide and the callback, so listeners see the change already
                // persisted.
                Season2Dao.Save(false);
                Hide();
                // true marks a revoke; Disband passes false for the same callback.
                _onRemoveGroupEvent?.Invoke(_groupIndex, true);
            }));
        }

        /// <summary>
        /// Like Revoke, the index is checked against the group count when the confirmation
        /// runs.
        /// </summary>
        public void Disband()
        {
            if (_groupIndex < 0) return;
            AComCanvas<SureRevokeGroupLeaderCanvas>.instance.ShowDisband(_groupIndex, (() =>
            {
                if (_groupIndex >= Season2Data.Data.groups.Count) return;
                var group = Season2Data.Data.groups[_groupIndex];
                JalmeDex.Ex.fmod_play("", "event:/ghost/ghost_leave");
                GroupDao.DisbandLeader(_groupIndex);
                Season2Dao.Save(false);
                Hide();
                _onRemoveGroupEvent?.Invoke(_groupIndex, false);
            }));
        }
    }
}
