/*
 * One selectable avatar slot. Init stores the head id and click callback and shows that head's
 * icon, falling back to the base portrait when no data exists. SetSelect switches between
 * enlarged-upright and normal-tilted with the marker, and ui_btnClick passes the slot itself to
 * the owner's callback.
 */
namespace JalmeDex
{
	using System;
	using CommonCode;
	using DG.Tweening;
	using UnityEngine;
	using UnityEngine.UI;

	public class Ui_headChange_HeadSlot : MonoBehaviour
	{
		public GameObject    _sel;
		[SerializeField] public Image _img_icon;
		public bool          isSelect => mIsSelect;
		public string        headid   => mheadStr;

		private Action<Ui_headChange_HeadSlot> _onClick;

		private  string                   mheadStr;
		private  bool                     mIsSelect;
		private  Vals_HeadPortrait.HeadPortraitData _data;

		/// <summary>
		/// 定义Init方法，传入头像字符串和点击事件回调方法
		/// </summary>
		public void Init(string _headstr, Action<Ui_headChange_HeadSlot> onClick)
		{
			mheadStr = _headstr;
			_onClick = onClick;

			var s = Vals_HeadPortrait.Inst;
			_data     = Vals_HeadPortrait.Inst.GetData(mheadStr);
			if (_data == null)
			{
				_data     = Vals_HeadPortrait.Inst.mBaseProtrait;
			}
			_img_icon.sprite = _data._spriteIcon;
		}

		/// <summary>
		/// 定义SetSelect方法，传入一个bool值，用于改变头像的选中状态。如果传入真，则头像会变大，角度会变为0度，并显示选中图标；如果传入假，则头像会恢复原状，角度会变为2度，并隐藏选中图标
		/// </summary>
		public void SetSelect(bool isChoose)
		{
			if (isChoose)
			{
				this.gameObject.transform.localScale    = Vector3.one * 1.2f;
				this.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 0);
				_sel.to(true);
			}
			else
			{
				this.gameObject.transform.localScale = Vector3.one;
				this.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 2);
				_sel.to(false);
			}
			// isSelect reports this value and stays false until SetSelect is first called.
			mIsSelect = isChoose;
		}

		/// <summary>
		/// 定义ui_btnClick方法，用于触发点击事件回调方法
		/// </summary>
		public void ui_btnClick()
		{
			_onClick?.Invoke(this);
		}
	}
}
