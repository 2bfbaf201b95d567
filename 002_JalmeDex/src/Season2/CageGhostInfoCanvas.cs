/*
 * Shows one cage ghost at a time from a list the caller passes in, letting the player step through
 * it with PreGhost and NextGhost, refresh the current entry once, and then confirm or close.
 * ShowCageGhostInfo stores the list, the refresh allowance and the finish callback, then renders
 * index 0. Every move re-renders through Show, recolours the arrows and reports the new index
 * through onSelectEvent. The refresh button only raises onRefreshEvent with the current index; the
 * new entity comes back through RefreshGhost. Hide and OnOk both close the canvas, reporting false
 * or true to the finish callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season2{
    [Path("Canvas_S2/CageGhostInfoCanvas",true,true)]
    public class CageGhostInfoCanvas:AOutComCanvas<CageGhostInfoCanvas>{
		public Action<int> onSelectEvent;
		public Action<int> onRefreshEvent;
        public RectTransform root;
        
        public Text normalAliasTxt;
        public Text specialAliasTxt;
        public Text normalLvTxt;
        public Text specialLvTxt;

        public GameObject normalRoot;
        public GameObject specailRoot;
        
        public Image leftArrowBtt;
        public Image rightArrowBtt;
        public Color validArrowColor;
        public Color invalidArrowColor;
        
        public GameObject refreshBtt;

        /// <summary>
        /// Filled lazily on first access from child components in hierarchy order. Show indexes it
        /// 0 to 5, so at least six bars must exist under this canvas.
        /// </summary>
        CavalierPropertyBar[] _pBars;

        CavalierPropertyBar[] pBars{
            get{
                if(_pBars==null){
                    _pBars=GetComponentsInChildren<CavalierPropertyBar>();
                }
                return _pBars;
            }
        }

        List<CavalierEntity> _ghosts;
        int _nowSelectIndex;
        Action<bool> _onFinish;

        /// <summary>
        /// Starts as the value given to ShowCageGhostInfo and becomes false after the first
        /// RefreshGhost, so later Pre/Next calls keep the refresh button hidden.
        /// </summary>
        bool _canRefresh;

        void Show(CavalierEntity cavalier,bool canRefresh){
            refreshBtt.SetActive(canRefresh);
            float maxBarValue=SingletonConfig<Season2Config>.instance.data.cavalierSet.propertyBarMaxValue;
            // Special ghosts show a localized label in place of a level number; normal ones join
            // the prefix and suffix alias with a space.
            if(cavalier.special){
                specialAliasTxt.text=cavalier.GetLocalName("");
                normalRoot.SetActive(false);
                specailRoot.SetActive(true);

                var design=SingletonConfig<Season2Config>.instance.GetSpecialDesignByName(cavalier.name);
                string flagTxt=CommonCode.Ex.local("s2_ui_specialLv");
                specialLvTxt.text=$"LV<size=40>{flagTxt}</size>";
            }else{
                normalAliasTxt.text=cavalier.nameSet.GetPrefixAlias()+" "+cavalier.nameSet.GetSuffixAlias();
                normalRoot.SetActive(true);
                specailRoot.SetActive(false);

                var lvSet=SingletonConfig<Season2Config>.instance.data.cavalierSet.GetLvSet(cavalier.lv);

                normalLvTxt.text=$"LV<size=40>{cavalier.lv}</size>";
            }

            // Casts 0..5 to CavalierPropertyType, so bar i always shows property i, scaled against
            // the config-wide bar maximum.
            for(int i=0;i<6;i++){
                CavalierPropertyType type=((CavalierPropertyType)i);
                string label=CommonCode.Ex.local(CavalierPropertyTypeUtil.GetLocalKey(type));
                pBars[i].Show(label,cavalier.property.GetValue(type),maxBarValue);
            }
        }

        public void ShowCageGhostInfo(Vector3 wPos,List<CavalierEntity> ghosts,bool canRefresh,Action<bool> onFinish){
			JalmeDex.Ex.fmod_play("","event:/ghost/click_cage");
            _canRefresh=canRefresh;
            _ghosts=ghosts;

            _onFinish=onFinish;

            _nowSelectIndex=0;
            // ghosts must hold at least one entry, or this index throws.
            Show(ghosts[_nowSelectIndex],canRefresh);

            RefreshArrow();
            TriggerSeleEvent();

            gameObject.SetActive(true);
            OnUIOpen();
        }

        public void RefreshGhost(CavalierEntity newEntity){
            // Writes into the caller's own list object, so whoever passed it in sees the
            // replacement.
            _ghosts[_nowSelectIndex]=newEntity;
            //刷新啊请只一次
            _canRefresh=false;
            Show(_ghosts[_nowSelectIndex],_canRefresh);
        }

        void RefreshArrow(){
            // Arrows are only recoloured, not disabled; PreGhost and NextGhost do their own bounds
            // checks. With three ghosts at index 0, left is invalid and right is valid; with one
            // ghost both are invalid.
            if(_nowSelectIndex<=0){
                leftArrowBtt.color=invalidArrowColor;
            }else{
                leftArrowBtt.color=validArrowColor;
            }
            if(_nowSelectIndex<_ghosts.Count-1){
                rightArrowBtt.color=validArrowColor;
            }else{
                rightArrowBtt.color=invalidArrowColor;
            }
        }

        void TriggerSeleEvent(){
			onSelectEvent?.Invoke(_nowSelectIndex);
        }

        public void PreGhost(){
            if(_nowSelectIndex>0){
                JalmeDex.Ex.fmod_play("","event:/ghost/click_cage");
                _nowSelectIndex--;
                Show(_ghosts[_nowSelectIndex],_canRefresh);

                RefreshArrow();

                TriggerSeleEvent();
            }
            
        }
        public void NextGhost(){
            if(_nowSelectIndex<_ghosts.Count-1){
                JalmeDex.Ex.fmod_play("","event:/ghost/click_cage");

                _nowSelectIndex++;
                Show(_ghosts[_nowSelectIndex],_canRefresh);

                RefreshArrow();

                TriggerSeleEvent();
            }
            
        }
        public void Hide(){

            DoHide();

            // Closing reports false after the canvas is already hidden, while OnOk reports true
            // before hiding.
            if(_onFinish!=null){
                _onFinish(false);
            }
        }

        void DoHide(){
            gameObject.SetActive(false);
            OnUIClose();
        }

        public void OnOk(){
            if(_onFinish!=null){
                _onFinish(true);
            }
            DoHide();
        }

        public void UI_RefreshBttClick(){
			onRefreshEvent?.Invoke(_nowSelectIndex);
        }
    }
}
