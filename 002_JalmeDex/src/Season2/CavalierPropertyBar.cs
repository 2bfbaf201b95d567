/*
 * Draws one labelled property bar: the fill is the value over the maximum, capped at full, and the
 * value label slides with the fill. An optional lock/unlock state follows TrainDeptInfoCanvas
 * while that canvas is open.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season2{
    public class CavalierPropertyBar:MonoBehaviour{
        public Text labelTxt;
        public Text valueTxt;

        public Image bar;
        public float barFullWidth=240;

        public bool valueFollowBar=true;

        public bool zeroCloseShadow=true;

		public CustomUiState _uiState;

        private float _value;

		/// <summary>
		/// Subscribes only if the training canvas is showing at enable time and a state object is
		/// set; OnDisable unsubscribes whenever the instance exists.
		/// </summary>
		void OnEnable(){
			if(TrainDeptInfoCanvas.IsShowing() && _uiState!=null){
				AComCanvas<TrainDeptInfoCanvas>.instance.onChangeTrainState+=RefreshUnlockState;
			}
		}

		void OnDisable(){
			if(!AComCanvas<TrainDeptInfoCanvas>.IsNullInstance() && _uiState!=null){
				AComCanvas<TrainDeptInfoCanvas>.instance.onChangeTrainState-=RefreshUnlockState;
			}
		}

        public void Show(CavalierEntity ghost,CavalierPropertyType property,bool isUnlock=true){
            string label=CommonCode.Ex.local(CavalierPropertyTypeUtil.GetLocalKey(property));
			if(ghost==null){
				// A missing ghost is drawn as zero out of ten.
				Show(label,0,10f);
			}else{
				Show(label,ghost.property.GetValue(property),ghost.GetMaxPropertyValue());
			}
			
			RefreshUnlockState(isUnlock);
        }

        public virtual void Show(string lableStr,float value,float maxValue){
            _value=value;
            labelTxt.text=lableStr;
            TextBestFitExtention.MyBestFit(labelTxt);
            valueTxt.text=_value.ToString();

            float fillAmount=value/maxValue;

            // Only the upper end is capped, e.g. value 15 of max 10 gives 1.5, shown as 1.
            fillAmount=fillAmount>1f?1f:fillAmount;
            bar.fillAmount=fillAmount;

            if(valueFollowBar){
                RectTransform rt=valueTxt.rectTransform;
                var p=rt.anchoredPosition;
                //40是数字的宽 也就是cham的空间
                p.x=barFullWidth*fillAmount-40;
                if(p.x<20){
                    p.x=20;
                }else if(p.x>barFullWidth-70){
                    p.x=barFullWidth-70;
                }

                rt.anchoredPosition=p;
            }

            if(zeroCloseShadow){
                Shadow shadow=valueTxt.GetComponent<Shadow>();
                if(shadow!=null){
                    // Zero values are drawn without shadow or outline.
                    shadow.enabled=value!=0;
                }
                var outline=valueTxt.GetComponent<CustomOutline>();
                if(outline!=null){
                    outline.enabled=value!=0;
                }
            }
        }

		public void RefreshUnlockState(bool isUnlock){
			if(_uiState){
				_uiState.Change(isUnlock?"unlock":"lock");
			}
		}
    }
}
