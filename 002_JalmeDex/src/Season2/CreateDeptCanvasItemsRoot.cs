/*
 * Builds the horizontal scroll list of all dept designs from config and keeps the item nearest the
 * view centre selected. Init lays items out alternately at evenY and oddY and widens the content
 * so the first and last items can reach the centre. It also selects a start item and links
 * neighbours with lines. Update derives the centred index from the content offset each frame; when
 * it changes, it swaps selection, re-tweens positions and scales, raises onSelectDeptEvent and
 * plays a sound. Clicks and drag ends only tween the content, and the selection follows through
 * Update. The sky root is kept horizontally aligned with the content.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Season2{
    public class CreateDeptCanvasItemsRoot:MonoBehaviour,IBeginDragHandler,IEndDragHandler{
        public Action<CreateDeptCanvasItem> onSelectDeptEvent;
        public AUITreeLinkLine linePre;
        public CreateDeptCanvasItem itemPre;

        public ScrollRect scroll;
        public RectTransform content;
        public float oddY;
        public float evenY;

        public float scroolRtWidth=1580;
        public float itemWidth=200;
        public float itemSpace=50;
        public float selectScale=1.3f;

        List<CreateDeptCanvasItem> _nowItems=new List<CreateDeptCanvasItem>();
        List<AUITreeLinkLine> _nowLines=new List<AUITreeLinkLine>();

        float _leftPadding;

        /// <summary>
        /// Pivot x of the item prefab. Update adds it, so the index switches part-way between items
        /// rather than at an item's edge.
        /// </summary>
        float _itemPivot;

        int _itemCount;
        int _selectIndex;

        public bool debugRefresh;

        public CreateDeptCanvasItem selectedItem{
            get{
                // Valid only after Init has created at least one item.
                return _nowItems[_selectIndex];
            }
        }
        
        public CreateDeptCanvasItem FindDept(string name){
            return _nowItems.Find((val)=>{
                return val.design.name==name;
            });
        }

        void Awake()
        {
            itemPre.gameObject.SetActive(false);
            linePre.gameObject.SetActive(false);
        }

        Vector2 GetPosByIndex(int index){
            Vector2 pos=Vector2.zero;

            // Example with padding 790, width 200, space 50, scale 1.3 and selected index 2: index
            // 3 lands at 790+750+30=1570 and index 1 at 790+250-30=1010, leaving room for the
            // enlarged selected item.
            pos.x=_leftPadding+index*(itemSpace+itemWidth);

            if(index<_selectIndex){
                pos.x-=itemWidth*(selectScale-1f)*0.5f;
            }else if(index>_selectIndex){
                pos.x+=itemWidth*(selectScale-1f)*0.5f;
            }

            if(index%2==0){
                pos.y=evenY;
            }else{
                pos.y=oddY;
            }

            return pos;
        }
        
        void CreateLines(){
            foreach(var val in _nowLines){
                if(val!=null){
                    Destroy(val.gameObject);
                }
            }
            _nowLines.Clear();

            // One line per neighbouring pair, coloured by the later item's design.
            for(int i=1;i<_nowItems.Count;i++){
                var newLine=Instantiate(linePre,linePre.transform.parent);
                newLine.gameObject.SetActive(true);
                newLine.startP=_nowItems[i-1].transform;
                newLine.endP=_nowItems[i].transform;
                newLine.RefreshPos();
                newLine.GetComponent<SpriteRenderer>().color=_nowItems[i].design.GetCreateDeptOutLineColor();
                _nowLines.Add(newLine);
            }

        }

        public void Init(){

            foreach(var val in _nowItems){
                if(val!=null){
                    Destroy(val.gameObject);
                }
            }
            _nowItems.Clear();

            //itemWidth挂脚本本体的尺寸
            var itemRectT=(RectTransform)itemPre.transform;
            _itemPivot=itemRectT.pivot.x;
            _itemCount=SingletonConfig<Season2Config>.instance.depts.Count;

            _selectIndex=0;

			// With more than four depts the list opens on the third one; otherwise it opens on the
			// first.
			if(_itemCount>4){
				_selectIndex=2;
			}

            //hack算法，根据宽高比设置，避免宽屏时放不下

            var rootT=transform.root;
			var scrollT=scroll.transform;
            float ratio=1920f/1080f;
            float nowRatio= Screen.width / (Screen.height+0f);
            // Only screens wider than 16:9 widen the scroll width. For example, 2560x1080 gives
            // about 2.37, so the width becomes about 2560.
            if(nowRatio>ratio){
                float newWidth=nowRatio*1080f;
                scroolRtWidth=newWidth;//里面旋转了所以是高
            }
            _leftPadding=scroolRtWidth*0.5f;

            for(int i=0;i<SingletonConfig<Season2Config>.instance.depts.Count;i++){
                var design=SingletonConfig<Season2Config>.instance.depts[i];
                var item=Instantiate(itemPre,content);
                item.onClickEvent=OnItemClick;
                item.gameObject.SetActive(true);
                item.Init(design);
                ((RectTransform)item.transform).anchoredPosition=GetPosByIndex(i);

                _nowItems.Add(item);
            }

            //创建后计算content的尺寸让边缘可以滚动到最中间
            var contentSize=content.sizeDelta;
            //加滑动左右的padding, 添加缩放的padding
            contentSize.x=_itemCount*itemWidth+itemSpace*(_itemCount-1)+scroolRtWidth;
            contentSize.x+=itemWidth*(selectScale-1);
            
            content.sizeDelta=contentSize;

            _nowItems[_selectIndex].Select(true);
            onSelectDeptEvent?.Invoke(_nowItems[_selectIndex]);

            SmoothItems();

            SetContentAtPos(_selectIndex);

            CreateLines();
        }

        void SetContentAtPos(int index){
            scroll.StopMovement();//只有这样设置位置才准

            // Example: selected index 2 with width 200 and space 50 puts the content at -500.
            float posX=(itemWidth+itemSpace)*_selectIndex;
            //积累误差不能用距离，就设置滚动位置的最终值
            content.anchoredPosition=new Vector2(-posX,0);
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            scroll.StopMovement();//只有这样设置位置才准
            float posX=(itemWidth+itemSpace)*_selectIndex;
            content.DOKill();
            // Snaps the content back onto the selected item after a drag instead of leaving it
            // between items.
            content.DOAnchorPosX(-posX,0.3f).UseCustomTimeScale();
		}

        void SmoothItems(){
            for(int i=0;i<_nowItems.Count;i++){
                var item=_nowItems[i];
                if(item==null){
                    continue;
                }
                var itemT=item.transform as RectTransform;////不能用Rect
                var pos=GetPosByIndex(i);
                itemT.DOKill();
                itemT.DOAnchorPos(pos,0.3f).UseCustomTimeScale();
                
                if(_selectIndex==i){
                    itemT.DOScale(selectScale,0.3f).UseCustomTimeScale();
                }else{
                    itemT.DOScale(1f,0.3f).UseCustomTimeScale();
                }
            }
        }
		private Vector3 _skyOffset;
		void OnEnable(){
			Init();
			// Temporarily zeroes the sky root so the stored offset is measured from its rest
			// position, then restores it.
			var backPos=Season2UIDeptTree.instance.skyRoot.anchoredPosition;
			Season2UIDeptTree.instance.skyRoot.anchoredPosition=Vector2.zero;

			var localPos=content.sizeDelta;
			var localContentPos=new Vector3(-localPos.x*0.5f,0,0);
			var wPos=content.parent.TransformPoint(localContentPos);

			_skyOffset=wPos-Season2UIDeptTree.instance.skyRoot.position;

			Season2UIDeptTree.instance.skyRoot.anchoredPosition=backPos;
		}

		void OnItemClick(CreateDeptCanvasItem item){
			// Example with pivot 0.5, width 200 and space 50: item 3 gives -(2.5*250+100)=-725,
			// which Update turns into 725/250+0.5=3.4, truncated to index 3.
			float posX=-(
					(_nowItems.IndexOf(item)-_itemPivot)*(itemWidth+itemSpace)
					+itemWidth*0.5f
				);

			content.DOKill();
			content.DOAnchorPosX(posX,0.3f).UseCustomTimeScale();
		}

        void Update(){
            Vector2 p=content.anchoredPosition;
            float fullWidth=itemWidth+itemSpace;
            // Example with pivot 0.5: offset -500 gives 500/250+0.5=2.5, truncated to 2. The clamp
            // keeps overscroll at either end within the list.
            int index=(int)(-p.x/fullWidth+_itemPivot);
            index=Mathf.Clamp(index,0,_itemCount-1);
            
            if(index!=_selectIndex){
                _nowItems[index].Select(true);
                _nowItems[_selectIndex].Select(false);
                
                _selectIndex=index;

                SmoothItems();

                var nowItem=_nowItems[index];
                onSelectDeptEvent?.Invoke(nowItem);
				JalmeDex.Ex.fmod_play("","event:/ghost/drag_dept_list");
            }

            //挪动天空特效
            if(debugRefresh){
                // Setting debugRefresh in the inspector rebuilds the list once.
                debugRefresh=false;
                Init();
            }
            var dePos=Season2UIDeptTree.instance.skyRoot.position;
            // Follows the content on x only; y and z stay at the sky root's current values.
            var nPos=content.transform.position-_skyOffset;
            nPos.z=dePos.z;
            nPos.y=dePos.y;
            Season2UIDeptTree.instance.skyRoot.position=nPos;
        }
    }
}
