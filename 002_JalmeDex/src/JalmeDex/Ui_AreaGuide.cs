/*
 * Shows one page at a time from _viewList, where each entry carries an area and an index. Show
 * activates the first page of the requested area and stores its area and index; the arrow handlers
 * then move that index by one within the area and re-toggle the arrows by checking the next
 * neighbour.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace JalmeDex
{
	public class Ui_AreaGuide : Ui_Generic_ex
	{
		
		[SerializeField] private Ui_AreaGuideView[] _viewList;
		[SerializeField] private GameObject _btnRight;
		[SerializeField] private GameObject _BtnLeft;

		private int _curIndex;
		private int _curArea;
        protected override void onInit()
		{
			base.onInit();
		}
		
		
		private void OnDestroy()
		{
			
		}
		
		public void Show(int area)
		{
			_curArea = area;
			var flag = false;
			for (var i = 0; i < _viewList.Length; ++i)
			{
				// flag keeps only the first matching entry active, so an area with several pages
				// opens on its earliest one in list order.
				if (area!=_viewList[i].area || flag)
				{
					_viewList[i].view.SetActive(false);
				}
				else
				{
					flag = true;
					_viewList[i].view.SetActive(true);
					_curIndex = _viewList[i].index;
                }
			}
			var listArea = _viewList.findAll(val => val.area == area); 
			// The left arrow starts hidden because the area's first page is shown; the right arrow
			// appears only if the area has another page.
			if (listArea.Count > 1)
			{
				_btnRight.SetActive(true);
				_BtnLeft.SetActive(false);
			}
			else
			{
				_btnRight.SetActive(false);
				_BtnLeft.SetActive(false);
			}
        }

		public void ui_btnClickLeft()
		{
			// Index 1 is the lowest page the left arrow can reach.
			if (_curIndex - 1 < 1)
				return;
			var nextIndex = _curIndex - 1;
			var viewData = _viewList.find(val => val.index == nextIndex);
			if (viewData.area != _curArea)
				return;
			var curShow = _viewList.find(val => val.index == _curIndex);
			var ready = _viewList.find(val => val.index == nextIndex);
			curShow.view.gameObject.SetActive(false);
			ready.view.gameObject.SetActive(true);
			_curIndex -= 1;
			viewData = _viewList.find(val => val.index == nextIndex - 1);
			if (viewData == null||viewData.area != _curArea)
			{
				_BtnLeft.SetActive(false);
			}
			
			_btnRight.SetActive(true);
		}
		public void ui_btnClickRight()
		{
			if (_curIndex + 1 > _viewList.Length)
				return;
			var nextIndex = _curIndex + 1;
			var viewData = _viewList.find(val => val.index == nextIndex);
			if (viewData.area != _curArea)
				return;
			var curShow = _viewList.find(val => val.index == _curIndex);
			var ready = _viewList.find(val => val.index == nextIndex);
			curShow.view.gameObject.SetActive(false);
			ready.view.gameObject.SetActive(true);
			_curIndex += 1;
			// Example: with pages 4 and 5 in this area, a right click at 4 shows 5; index 6 is
			// absent or in another area, so the right arrow hides.
			viewData = _viewList.find(val => val.index == nextIndex + 1);
			if (viewData == null||viewData.area != _curArea)
			{
				_btnRight.SetActive(false);
			}
			_BtnLeft.SetActive(true);
        }
	}
}
