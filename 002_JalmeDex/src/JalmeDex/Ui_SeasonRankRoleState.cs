using System;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Loading and empty states of the rank list's role-info panel, and its close button.
    /// </summary>
    public class Ui_SeasonRankRoleState : MonoBehaviour
    {
        [SerializeField] private GameObject[] _emptyRoleHideGos = new GameObject[0];
        [SerializeField] private GameObject _loadingGo;
        [SerializeField] private float _delayTime = 0.2f;

        public Action onHideRoleInfo;

        private int _cmdId;

        /// <summary>
        /// Shows the spinner and hides the role while loading or when there is no role. After the
        /// first call, turning either state on waits _delayTime, so a quick answer never flashes
        /// them; a later call cancels a pending one.
        /// </summary>
        public void setRole(bool isLoading = false, bool isEmpty = false)
        {
            _cmdId += 1;
            var id = _cmdId;
            if (isEmpty && id > 1)
            {
                CommonCode.Ex.delayCallAbsLite(_delayTime, () =>
                {
                    if (id == _cmdId)
                    {
                        showEmpty(true);
                    }
                });
            }
            else
            {
                showEmpty(isEmpty);
            }

            if (isLoading && id > 1)
            {
                CommonCode.Ex.delayCallAbsLite(_delayTime, () =>
                {
                    if (this != null && id == _cmdId)
                    {
                        Ex_GameObject.to(_loadingGo, true);
                    }
                });
            }
            else
            {
                Ex_GameObject.to(_loadingGo, isLoading);
            }
        }

        private void showEmpty(bool isEmpty)
        {
            if (this == null)
            {
                return;
            }
            foreach (var go in _emptyRoleHideGos)
            {
                if (go != null)
                {
                    Ex_GameObject.to(go, !isEmpty);
                }
            }
        }

        public void ui_clickHide()
        {
            onHideRoleInfo?.Invoke();
        }
    }
}
