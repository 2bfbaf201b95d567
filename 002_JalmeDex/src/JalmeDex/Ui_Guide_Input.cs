/*
 * Runs the text-entry step of a guide. SetInputActive focuses the field and stores the confirm
 * callback, OnInputChange filters typing and shows the button only for non-empty text, and
 * OnBtnCfmClick sends the filtered text to the stored callback.
 */
using System;
using System.Linq;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Guide_Input : MonoBehaviour
	{
		[SerializeField] private GameObject _placeHolder;
		[SerializeField] private GameObject _button;
		[SerializeField] private InputField _input;
		Action<string> _onConfirm;

		/// <summary>
		/// A null onConfirm keeps the earlier callback. When active, the caret is placed at the
		/// length of the placeholder text.
		/// </summary>
		public void SetInputActive(bool isActive, Action<string> onConfirm = null)
		{
			if(onConfirm != null)
			{
				_onConfirm = onConfirm;
			}

			if(_input.text.Length < 1)
			{
				_button.to(false);
			}
			_input.Select();
			_input.ActivateInputField();
			if(isActive)
			{
				_input.caretPosition = _placeHolder.GetComponent<Text>().text.Length;
				_placeHolder.to(true);
			}
			else
			{
				_input.caretPosition = _input.text.Length;
				_placeHolder.to(false);
			}
			_input.textComponent.font = LangPack.rFontL;
		}

		public void OnInputChange(string str)
		{
			// The argument is replaced by the field's own text, filtered, written back, with the
			// caret moved to the end.
			str = Game_ExFunc.FilterChar(Lang_Sensitive.getSafeStr(_input.text));
			_input.text = str;
			_input.caretPosition = str.Length;
			if(str.Length < 1)
			{
				_button.to(false);
			}
			else
			{
				_button.to(true);
			}
		}

		public void OnBtnCfmClick()
		{
			if(_onConfirm != null)
			{
				_onConfirm(Game_ExFunc.FilterChar(_input.text));
			}
		}
	}
}
