/*
 * Fills a two-column stats card for one monster and places it at a given point. SetPropertiesShow
 * first adds cell clones when the columns hold fewer children than there are property types, then
 * writes the name header. For each entry in _MonTypes it writes a localized label and a formatted
 * value into that entry's cell and shows the cell. reCalSize then sizes each column to its visible
 * children.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
	public class S4LvPropertiesShowPanel : MonoBehaviour
	{
		/// <summary>
		/// The two columns of cells; only indexes 0 and 1 are read.
		/// </summary>
		[SerializeField]
		private RectTransform[] _monFrame;/*_monFrame0为技能或属性标签A，_monFrame1为技能或属性标签B*/

		//怪物标签属性
		[SerializeField]
		private JalmeDex.eRolePropType[] _MonTypes;/*用于带入定值属性*/

		[SerializeField]
		private RectTransform _monCell;
		[SerializeField]
		private RectTransform _monType;
		/// <summary>
		/// Extra height added once to each column after its children and spacing.
		/// </summary>
		[SerializeField]
		private float _exHeight = 16f;

		/// <summary>
		/// 怪物属性版本
		/// </summary>
		/// <param name="_data">关卡数据</param>
		/// <param name="roleData">角色属性指标</param>
		/// <param name="name">名字</param>
		/// <param name="endP">定位坐标</param>
		public void SetPropertiesShow(JalmeDex.Data_Level _data, JalmeDex.Game_Role_Property[] roleData, string name, Vector3 endP)
		{
			this.gameObject.SetActive(true);
			//如果属性書數需要補充
			if ((_monFrame[0].childCount + _monFrame[1].childCount) < _MonTypes.Length)
			{
				//合成数字
				int diff = _MonTypes.Length - (_monFrame[0].childCount + _monFrame[1].childCount - 1);
				// Example with _monCell under column 0: 10 types, 2 children in column 0 and none
				// in column 1 give diff 10−(2+0−1) = 9. Six clones bring column 0 to 8 children
				// and diff to 3, then three cells go to column 1 for indexes 7 to 9.
				CommonCode.Ex_GameObject.to(_monCell.gameObject, false);
				//先補充A框
				while (_monFrame[0].childCount < 8)
				{
					var ref0 = GameObject.Instantiate<GameObject>(_monCell.gameObject, _monCell.parent);
					diff -= 1;
				}
				for (int i = 0; i < diff; i++)
				{
					var ref1 = GameObject.Instantiate<GameObject>(_monCell.gameObject, this._monFrame[1].transform);
				}
			}
			CommonCode.Ex.textSet(CommonCode.Ex.uiText(_monType, "name"), CommonCode.Ex.local(name), CommonCode.LangPack.rFontS);
			CommonCode.Ex.uiUpdateGeometry(CommonCode.Ex.uiText(_monType, "name"));

			for (int i = 0; i < _MonTypes.Length; i++)
			{
				JalmeDex.eRolePropType type = _MonTypes[i];
				float val = JalmeDex.Ex.getProp(roleData, type, JalmeDex.GetPropType.noLimit);
				string temp = Vals.Inst.getPropTypeName(type.ToString());
				// A type with no name entry is logged and skipped, so its cell keeps its previous
				// contents and visibility.
				if (CommonCode.Ex.isNull(temp))
				{
					CommonCode.Ex.log(type.ToString());
					continue;
				}
				//字串切割
				string[] ref0 = CommonCode.Ex.local(temp).Split('$');
				//判定源组件
				Component ref1 = i < 7 ? this._monFrame[0].GetChild(i + 1) : this._monFrame[1].GetChild(i - 7);
				CommonCode.Ex.textSet(CommonCode.Ex.uiText(ref1, "name"), ref0[0], CommonCode.LangPack.rFontS);
				// The localized text is split on '$': part 0 is the label and part 1 the value
				// format, with "{0:#0}" passed as the fallback; under that format, 12.6 shows as
				// "13".
				CommonCode.Ex.textSet(CommonCode.Ex.uiText(ref1, "val"), string.Format(CommonCode.Ex.getVal(ref0, 1, "{0:#0}"), val), CommonCode.LangPack.rFontS);
				CommonCode.Ex.uiUpdateGeometry(CommonCode.Ex.uiText(ref1, "name"));
				CommonCode.Ex.uiUpdateGeometry(CommonCode.Ex.uiText(ref1, "val"));
				ref1.gameObject.SetActive(true);
			}

			// Columns are resized after the cells are filled, since their heights depend on the
			// new text.
			reCalSize(this._monFrame[0]);
			reCalSize(this._monFrame[1]);
			//放置定位于出现地
			this._monType.transform.position = endP;
			this._monType.gameObject.SetActive(true);
		}

		/// <summary>
		/// 用于角色详细属性显示重新计算高度用
		/// </summary>
		/// <param name="frame">框版</param>
		private void reCalSize(RectTransform frame)
		{
			// Example: three active children 30 tall with spacing 4 and _exHeight 16 give
			// 3×(30+4)+16 = 118; inactive children add nothing.
			VerticalLayoutGroup ref0 = frame.GetComponent<VerticalLayoutGroup>();
			Vector2 ref1 = frame.sizeDelta;
			ref1.y = 0;
			for (int i = 0; i < frame.transform.childCount; i++)
			{
				RectTransform e = frame.GetChild(i).GetComponent<RectTransform>();
				if (e.gameObject.activeSelf)
				{
					// Calls any LateUpdate on the child's components before its sizeDelta is read,
					// so a size they set there is counted.
					e.SendMessage("LateUpdate", SendMessageOptions.DontRequireReceiver);
					ref1.y += e.sizeDelta.y;
					ref1.y += ref0.spacing;
				}
			}
			ref1.y += _exHeight;
			frame.sizeDelta = ref1;
		}
	}
}
