/*
 * Lets a pointer press on a child object pick its parent Game_Role as the player AI's selected
 * target. The role is cached in Awake, and OnPointerDown reads the level's player through
 * Game_Level.rwInst and writes rwSelectTarget. The other pointer and drag handlers do nothing,
 * except OnDrop, which logs.
 */
using CommonCode;
using UnityEngine;
using Rewired;

using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace JalmeDex
{
    public class Game_Role_Select : MonoBehaviour, IGuiHandler, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler, UnityEngine.EventSystems.IPointerClickHandler
    {
        Game_Role _role;
        private void Awake()
        {
            // Expects this object to sit directly under the Game_Role; if the parent has none,
            // _role stays null and every press is ignored.
            _role = transform.parent.GetComponent<Game_Role>();
        }
        public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (_role == null || (!_role.rIsAlive))
                return;
            if (Game_Level.rwInst.rPlayer == null)
                return;
            if (Game_Level.rwInst.rPlayer.rAi == null)
                return;
            // Only roles on the team_1 layer can be selected here.
            if (Game_Level.rwInst.rPlayer != this
                && _role.gameObject.layer == Ex.toInt(eLayer.team_1)
                )
            {

                var x = Game_Level.rwInst.rPlayer.rAi.rwLockTarget;
                // A living lock target with time left blocks reselection: the role shows the
                // hint_angry message at its hit position and the selection is left unchanged.
                if (x != null && x.rIsAlive && Game_Level.rwInst.rPlayer.rAi.rwLockTargetTimeLeft > 0)
                {

                    Game_ExFunc.popHintMsg("hint_angry", _role.rHitPos, default, default, _role);
                    return;
                }
                Game_Level.rwInst.rPlayer.rAi.rwSelectTarget = _role;
            }

        }
        public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
        {

        }
        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {

        }
        public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {

        }

        public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {

        }

        public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
}

        public void OnDrop(UnityEngine.EventSystems.PointerEventData eventData)
        {
            Ex.log("drop");
        }
    }







}
