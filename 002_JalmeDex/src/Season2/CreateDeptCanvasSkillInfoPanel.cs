/*
 * Popup canvas that shows a skill's translated name and description over a target on screen. The
 * main camera turns the target's world position into a screen point. The canvas camera then turns
 * that point back into world space at the canvas plane distance, which onInit sets to 20.
 */
using CommonCode;
using DG.Tweening;
using JalmeDex;
using Shimmer;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
    [Path("Canvas_S2/CreateDeptCanvasSkillInfoPanel", true, true)]
    public class CreateDeptCanvasSkillInfoPanel : AComCanvas<CreateDeptCanvasSkillInfoPanel>
    {
        public Transform root;
        public Text skillNameTxt;
        public Text skillDesTxt;

        private Transform _target;

        private Canvas _canvas;
        private Canvas canvas
        {
            get
            {
                // The Canvas component is looked up once and cached.
                if (_canvas == null)
                {
                    _canvas = GetComponent<Canvas>();
                }

                return _canvas;
            }
        }

        protected override void onInit()
        {
            base.onInit();

            canvas.planeDistance = 20;
        }

        public void ShowSkillInfo(Transform target, Game_RoleSkill skillPre)
        {
            gameObject.SetActive(true);
            _target = target;
            
            Vector3 viewportPos = Camera.main.WorldToScreenPoint(_target.position);
            // The depth is replaced with the plane distance so the converted point lands on the
            // canvas plane rather than at the target's depth.
            viewportPos.z = canvas.planeDistance;
            
            var worldPos = canvas.worldCamera.ScreenToWorldPoint(viewportPos);
            root.position = worldPos;
            
            string name = skillPre.rGameName;
            string desc = skillPre.rDesc;
            
            skillDesTxt.text = desc.local();
            skillNameTxt.text = name.local();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
