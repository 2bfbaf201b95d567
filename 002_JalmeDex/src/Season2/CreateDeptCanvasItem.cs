/*
 * One dept entry in the creation scroll list. Init fills both the normal and selected look from a
 * design. Select swaps them and attaches a pooled glow effect matching the design's colour type,
 * and a click is forwarded to onClickEvent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Season2{
    public class CreateDeptCanvasItem:MonoBehaviour,IPointerClickHandler{

        public Action<CreateDeptCanvasItem> onClickEvent;

		public Text normalAliasTxt;
		public SpriteRenderer normalIcon;
		public SpriteRenderer normalIconBg;

		public Text selectAliasTxt;
		public SpriteRenderer selectIcon;
		public SpriteRenderer selectIconBg;

		public GameObject normalRoot;
		public GameObject selectRoot;

        private ADeptDesign _design;
        public ADeptDesign design{
            get{
                return _design;
            }
        }

        public void Init(ADeptDesign design){
            _design=design;

            string deptName=Season2Util.GetDeptNameLangeuage(design.name);
            
            normalAliasTxt.text=deptName;
            // Both labels must also be MyText components, since the casts that follow set
            // fitByRect on them.
            selectAliasTxt.text=deptName;

			(normalAliasTxt as MyText).fitByRect=false;
			(selectAliasTxt as MyText).fitByRect=false;

            // Without an icon the sprites keep whatever the prefab had.
            if(design.icon != null){
                normalIcon.sprite=design.icon;
                selectIcon.sprite=design.icon;
                normalIconBg.sprite=design.iconBg;
                selectIconBg.sprite=design.iconBg;
            }

            normalRoot.SetActive(true);
            selectRoot.SetActive(false);

            Color outlineColor=design.GetCreateDeptOutLineColor();
            normalIconBg.color=outlineColor;
			normalAliasTxt.GetComponent<CustomOutline>().effectColor=outlineColor;
        }
		private CommonPoolObj _selectEffect;
		private DeptColorType _nowColorType;
		public void Select(bool value){
			if(value){
				selectRoot.SetActive(true);
				normalRoot.SetActive(false);

				// A pooled effect of another colour type is returned and replaced; one of the same
				// colour is reused.
				if(_selectEffect!=null && _nowColorType!=design.colorType){
					_selectEffect.Release();
					_selectEffect=null;
				}
				if(_selectEffect==null){
					_nowColorType=design.colorType;
					_selectEffect=CreateDeptSelectEffectPool.instance.GetFromPool(design.colorType);
					// Parented to this item at the selected root's local position, so it moves and
					// scales with the item.
					_selectEffect.transform.SetParent(transform);
					_selectEffect.transform.localPosition=selectRoot.transform.localPosition;
					_selectEffect.transform.localScale=Vector3.one;
				}
				
				_selectEffect.gameObject.SetActive(true);

			}else{
				selectRoot.SetActive(false);
				normalRoot.SetActive(true);
				// Deselecting returns the effect to the pool.
				if(_selectEffect!=null){
					_selectEffect.Release();
					_selectEffect=null;
				}
			}
		}

        void OnDestroy(){
            // Stops the position and scale tweens that the items root starts on this transform.
            transform.DOKill();
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
        }
    }
}
