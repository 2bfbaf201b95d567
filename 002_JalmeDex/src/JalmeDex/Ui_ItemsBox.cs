/*
 * Shows a titled list of composite items, reusing slot instances copied from a hidden template.
 * While visible, the box is registered as a UI item with Hide as its back action. Hiding runs the
 * caller's callback once and then releases the canvas.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
	[Season2.Path("ui/Ui_ItemsBox",true,true)]
	public class Ui_ItemsBox : Season2.AComCanvas<Ui_ItemsBox>
	{
		[SerializeField] private Ui_ItemsBox_Slot _slot;
		[SerializeField] private Text _titleText;
		
		private List<Ui_ItemsBox_Slot> _slots = new List<Ui_ItemsBox_Slot>();
		private Action _onEnd;

		private void OnEnable()
		{
			Game_SaveLoad.addUIItem(gameObject, Hide);
			Game_ExFunc.closeAllDesc();
		}

		private void OnDisable()
		{
			Game_SaveLoad.removeUIItem(gameObject);
			Game_ExFunc.closeAllDesc();
		}

		private void Start()
		{
			// The serialized slot serves only as a template for clones and is never filled itself.
			_slot.gameObject.SetActive(false);
		}

		public void Hide()
		{
			ui_destroy();
			_onEnd?.Invoke();
			Release();
		}

		public void Show(CompositeItemData[] itemsData, string title, Action onEnd = null)
		{
			_titleText.textSetLocal(title);
			_titleText.MyBestFit();
			
			_onEnd = onEnd;
			foreach (var slot in _slots)
			{
				slot.gameObject.SetActive(false);
			}
			
			for (int i = 0; i < itemsData.Length; i++)
			{
				// Clones the template only when the pool is too short for this list, so slots are
				// kept and reused across calls.
				if (_slots.Count <= i)
				{
					var newSlot = Instantiate(_slot, _slot.transform.parent);
					_slots.Add(newSlot);
				}
				
				_slots[i].Init(itemsData[i]);
				_slots[i].gameObject.SetActive(true);
			}

			gameObject.SetActive(true);
		}
	}
}
