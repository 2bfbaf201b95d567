/*
 * Button that names one skill while creating a department. Pressing it opens the shared skill info
 * popup at this button, and releasing hides it, so the details show only while it is held.
 */
using CommonCode;
using DG.Tweening;
using JalmeDex;
using Shimmer;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Season2
{
    public class CreateDeptCanvasSkillBtt : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public Text skillNameTxt;

        private Game_RoleSkill _skillPre;

        public void Show(Game_RoleSkill skillPre)
        {
            // The skill is kept for the press handler, which passes it to the popup.
            _skillPre = skillPre;

            string name = skillPre.rGameName;
            
            skillNameTxt.text = name.local();
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            AComCanvas<CreateDeptCanvasSkillInfoPanel>.instance.ShowSkillInfo(transform, _skillPre);
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            AComCanvas<CreateDeptCanvasSkillInfoPanel>.instance.Hide();
        }
    }
}
