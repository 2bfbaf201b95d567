/*
 * Full-screen picker for creating a dept in a given group. Show slides the root up from downY,
 * fades in the mask and moves the dept tree and free list aside. Hide reverses all of that and
 * deactivates the object when the drop-down tween ends. The items root reports the centred item
 * through OnSelectDept, which fills description, required properties, cost and, for skill depts,
 * three skill buttons. OkBtt checks the single-instance rule and money before handing the chosen
 * design to the callback from Show.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Season2{
    [Path("Canvas_S2/CreateDeptCanvas",true,true)]
    public class CreateDeptCanvas:AComCanvas<CreateDeptCanvas>{

        public CanvasGroup mask;

        public Transform root;
        public float downY;
        public AnimationCurve flyDownCure;

        public CreateDeptCanvasItemsRoot itemsRoot;
        public Text deptDesTxt;
        public Text deptRequirePTxt;
        public Text createCostTxt;
        

        public GameObject skillBttRoot;
        public List<CreateDeptCanvasSkillBtt> skillBtts;

        [NonSerialized]
        public int groupIndex;

        Action<ADeptDesign> _onSureCreateEvent;

        protected override void onInit(){
            base.onInit();

            // Routes every selection change from the scroll list into the text and skill-button
            // refresh below.
            itemsRoot.onSelectDeptEvent=OnSelectDept;
            GetComponent<Canvas>().planeDistance=20;
        }

        /// <summary>
        /// Turns on the sky light and hides whichever right floating canvas is open; OnDisable
        /// turns the light off and releases the skill info panel.
        /// </summary>
        void OnEnable(){
            StarSkyBg.ShowSkyLightEffect(true);
            RightFloatCanasManager.HideNowCanvas();
        }

        void OnDisable(){
            StarSkyBg.ShowSkyLightEffect(false);
            AComCanvas<CreateDeptCanvasSkillInfoPanel>.Release();
        }

        void Start()
        {
            OnSelectDept(itemsRoot.selectedItem);
        }

        public void Show(int groupIndex,Action<ADeptDesign> sureCreateCallBack){

            _onSureCreateEvent=sureCreateCallBack;

            this.groupIndex=groupIndex;
            gameObject.SetActive(true);

            var localPos=root.localPosition;
            localPos.y=downY;
            root.localPosition=localPos;


            // Kills any running tween first, so a Hide in progress cannot deactivate the canvas
            // after this Show.
            root.DOKill();
            root.DOLocalMoveY(0,0.3f).UseCustomTimeScale();
            Season2UIDeptTree.instance.MoveContentToTop();

            UIFreeList.instance.MoveToHide();

            mask.DOKill();
            mask.alpha=0;
            mask.DOFade(1f,0.3f).UseCustomTimeScale();
        }

        public void Hide(){
            ui_close();
            root.DOKill();
            root.DOLocalMoveY(downY,0.3f).SetEase(flyDownCure).OnComplete(()=>{
                gameObject.SetActive(false);
            }).UseCustomTimeScale();

            Season2UIDeptTree.instance.MoveContentToCenter();
            UIFreeList.instance.MoveToShow();

            mask.DOKill();
            mask.DOFade(0,0.3f).UseCustomTimeScale();
        }

        public void OkBtt(){

            // A single design may exist only once across all groups, compared by dept name.
            if(itemsRoot.selectedItem.design.IsSingle){
                string deptName=itemsRoot.selectedItem.design.name;
                bool hasSameDept=false;
                foreach(var group in Season2Data.Data.groups){
                    foreach(var dept in group.depts){
                        if(dept.deptName.Equals(deptName)){
                            hasSameDept=true;
                            break;
                        }
                    }
                }

                if(hasSameDept){
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s2_dept_isSingle"));
                    return;
                }
            }

            // The canvas closes before the money check. A too-expensive choice therefore shows the
            // tip with the picker already hidden, and the callback is not called.
            Hide();

            if(itemsRoot.selectedItem.design.newCost>Season2Data.Data.money){
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s2_need_more_money"));
                return;
            }

            _onSureCreateEvent?.Invoke(itemsRoot.selectedItem.design);
        }

        void OnSelectDept(CreateDeptCanvasItem item){

            deptDesTxt.text=CommonCode.Ex.local("s2_dept_des_label")+":"+item.design.GetDescription();
            deptRequirePTxt.text=CommonCode.Ex.local("s2_dept_require_properties_label")+":"+item.design.GetRequiredPropertiesDes();

            createCostTxt.text=item.design.newCost.ToString();

            if( item.design is ASkillsDeptDesign){
                skillBttRoot.SetActive(true);
                var skillDept=item.design as ASkillsDeptDesign;
                // Skill depts need a first level with exactly three skills. skillBtts is indexed
                // by the same i, so it can hold at most three buttons. On a bad setup this returns
                // with the skill root still active.
                if(skillDept.skillLvs.Length==0 || skillDept.skillLvs[0].skills.Length!=3){
                    Debug.LogError(skillDept.name+"部门技能设置不正确");
                    return;
                }
                
                for(int i=0;i<skillBtts.Count;i++){
                    var bttUI=skillBtts[i];
                    var skillH=skillDept.skillLvs[0].skills[i].loaded;
                    if(skillH==null){
                        Debug.LogError(skillDept.name+"部门技能设置不能为空");
                    }else{
                        var skillState=skillH.GetComponent<JalmeDex.Game_RoleSkill>();
                        bttUI.Show(skillState);
                    }
                }
            }else{
                skillBttRoot.SetActive(false);
            }
        }
    }
}
