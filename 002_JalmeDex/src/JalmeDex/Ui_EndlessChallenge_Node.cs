/*
 * Draws one level node on the endless challenge path and toggles its selection. Init paints the
 * node from scratch in locked, unlocked or selected style. BtnSelect animates a change of
 * selection, refuses locked nodes, and tells the parent panel through BtnNode when the node
 * becomes selected.
 */
using CommonCode;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	/// <summary>
	/// 无尽挑战- 挑战模式中的模式节点
	/// </summary>
	///
	public class Ui_EndlessChallenge_Node : MonoBehaviour
	{
		[SerializeField] private Ui_EndlessChallenge _root;
		[SerializeField] Text _textLevel;
		[SerializeField] Image _line;
		[SerializeField] Image _node;
		[SerializeField] GameObject _fxSelect;

		/// <summary>
		/// Text scale for unselected and selected nodes.
		/// </summary>
		[SerializeField] private float _textScale;
		[SerializeField] private float _textSelectScale;
		[SerializeField] private Color _textUnlockColor;
		[SerializeField] private Color _textLockColor;
		[SerializeField] private Color _textUnlockOutline;
		[SerializeField] private Color _textLockOutline;
		[SerializeField] private Color _textSelectOutline;
		[SerializeField] private Color _lineColor;
		[SerializeField] private Color _lockLineColor;
		[SerializeField] private Color _nodeColor;
		[SerializeField] private Color _lockNodeColor;

		[SerializeField] private SkeletonAnimation _ani;

		/// <summary>
		/// Zero-based level; the label shows it plus one, so 0 displays "1".
		/// </summary>
		[HideInInspector] public int _level;
		bool _isUnlock;
		bool _isSelect;

		public void Init(int level, bool isUnlock, bool isSelect)
		{
			_level = level;
			_isUnlock = isUnlock;
			_isSelect = isSelect;

			Ex.textSet(_textLevel, (level + 1).ToString());
			_textLevel.MyBestFit();
			_ani.gameObject.SetActive(isSelect);
			// The Spine skeleton is initialized on first use so that its state exists before
			// animations are set.
			if (_ani.state == null)
			{
				_ani.Initialize(true);
			}

			float scale = isSelect ? _textSelectScale : _textScale;
			_textLevel.transform.localScale = new Vector3(scale, scale, 1);

			_fxSelect.gameObject.SetActive(isSelect);
			if (isSelect)
			{
				_textLevel.color = _textUnlockColor;
				_textLevel.GetComponent<OutlineWx>().OutlineColor = _textSelectOutline;
				// The connecting line is optional and is recolored only when assigned.
				if(_line)
				{
					_line.color = _lineColor;
				}
				
				_node.color = _nodeColor;

				// Selection plays the "RC" animation once, then loops "XH" when it completes.
				_ani.state.SetAnimation(0, "RC", false).Complete += delegate (Spine.TrackEntry e)
				{
					_ani.state.SetAnimation(0, "XH", true);
				};
			}
			else
			{
				_textLevel.color = isUnlock ? _textUnlockColor : _textLockColor;
				_textLevel.GetComponent<OutlineWx>().OutlineColor = isUnlock ? _textUnlockOutline : _textLockOutline;
				if (_line)
				{
					_line.color = isUnlock ? _lineColor : _lockLineColor;
				}
				_node.color = isUnlock ? _nodeColor : _lockNodeColor;
			}
		}

		public void BtnSelect(bool isSelect)
		{
			// Setting the current state again does nothing, and locked nodes show a tip and keep
			// their look.
			if (_isSelect == isSelect)
				return;

			if (!_isUnlock)
			{
				Ex.showTip(Ex.local("ui_tip_endlessLevelLocked"), Color.yellow);
				return;
			}

			if (_isSelect)
			{
				// Deselecting plays "TC" once and hides the animation object afterwards.
				_ani.state.SetAnimation(0, "TC", false).Complete += delegate (Spine.TrackEntry e)
				{
					_ani.gameObject.SetActive(false);
				};
			}
			else
			{
				_ani.gameObject.SetActive(true);
				_ani.state.SetAnimation(0, "RC", false).Complete += delegate (Spine.TrackEntry e)
				{
					_ani.state.SetAnimation(0, "XH", true);
				};
			}

			_textLevel.GetComponent<OutlineWx>().OutlineColor = isSelect ? _textSelectOutline : _textUnlockOutline;

			float scale = isSelect ? _textSelectScale : _textScale;
			_textLevel.transform.localScale = new Vector3(scale, scale, 1);

			_isSelect = isSelect;

			_fxSelect.gameObject.SetActive(isSelect);
			// Only selection is reported to the parent; deselection is silent.
			if (isSelect)
			{
				_root.BtnNode(this);
			}
		}
	}
}
