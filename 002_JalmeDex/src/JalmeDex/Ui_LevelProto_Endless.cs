/*
 * Lays out one level card in the endless-mode strip. initLevel places the card in a fixed
 * horizontal slot and picks its locked or open look. refresh takes the current focus position and
 * hides, scales, tints, shifts and tilts the card by its distance from that focus. Locked cards
 * skip the scale and colour steps, so only their offset and tilt change.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex{
	public class Ui_LevelProto_Endless : MonoBehaviour{
		public Text _levelName;
		public int _index;
		[SerializeField] int _startPosX = 450;
		[SerializeField] float _maxOffset = 3.5f;
		[SerializeField] int _maxPosX = 300;
		[SerializeField] float _maxRotY = 90;
		[SerializeField] RectTransform _rect, _rectBg;
		[SerializeField] Image _img_bg, _img_boss, _img_lock;
		[SerializeField] Sprite[] _bossIcons;
		[SerializeField] Text _textBoss, _textCount;
		bool isLock;

		[SerializeField] Color _color_stand, _color_wait, _color_lock; //站立状态底色，待命状态底色
		[SerializeField] ui_tool_groupChange _starState;
		[SerializeField] AnimationCurve _curve_scale, _curve_color, _curve_posx, _curve_roty;

		public void initLevel(int index, int levelID, int curLevel, bool isFinalBoss = false){
			_index = index;
			// Slots are 190 units apart from _startPosX; with the default 450, index 2 lands at x
			// 1030.
			_rect.anchoredPosition = Vector2.right * (_startPosX + _index * 190);
			var level = levelID + 1;
			Ex_GameObject.to(_img_boss.gameObject, isFinalBoss);
			Ex_GameObject.to(_textBoss.gameObject, isFinalBoss);
			Ex_GameObject.to(_levelName.gameObject, !isFinalBoss);
			Ex_GameObject.to(_starState.gameObject, false);
			Ex_GameObject.to(_textCount.gameObject, false);
			if(isFinalBoss){
				_textCount.textSet($"{Game_SaveLoad.getEndlessBossCardNum(level)}/{Vals.Inst._levels_endLessBoss.getNeeds(level)}");
			}

			// levelID is zero-based, so with curLevel 3 levels 1 to 4 are open and level 5 shows
			// the lock.
			if(level <= curLevel + 1){
				isLock = false;
				_rectBg.transform.localScale = Vector2.one;
				_img_bg.color = _color_wait;
				Ex_GameObject.to(_img_lock.gameObject, false);
				_levelName.textSet(level.ToString());
				_img_boss.sprite = _bossIcons[1];
			} else{
				isLock = true;
				transform.localScale = Vector2.one;
				_rectBg.transform.localScale = Vector2.one * .7f;
				_img_bg.color = _color_lock;
				Ex_GameObject.to(_levelName.gameObject, false);
				Ex_GameObject.to(_img_lock.gameObject, true);
				_img_boss.sprite = _bossIcons[0];
				Ex_GameObject.to(_textBoss.gameObject, false);
			}
		}

		public void SetTextCount(bool isActive){
			Ex_GameObject.to(_textCount.gameObject, isActive);
		}

		/// <summary>
		/// standId may be fractional while scrolling. isRight holds when the card's index is below
		/// standId, and its sign mirrors both the offset and the tilt.
		/// </summary>
		public void refresh(float standId){
			var d = _index - standId; //差距
			var isRight = d < 0;
			d = isRight ? -d : d;
			// With the default 3.5, a card more than three and a half slots away is deactivated.
			if(d > _maxOffset){
				Ex_GameObject.to(gameObject, false);
				return;
			}

			Ex_GameObject.to(gameObject, true);
			if(!isLock){
				var scale = 1f;
				if(d < 1){
					scale = _curve_scale.Evaluate(d);
				}

				transform.localScale = Vector2.one * scale;
				var c = _color_wait;
				if(d < 1){
					// Inside one slot, the colour blends from the stand colour toward the wait
					// colour along the curve.
					c = Color.Lerp(_color_stand, _color_wait, _curve_color.Evaluate(d));
				} else if(d > 2){
					// From d 2 to _maxOffset the colour dims linearly to half. For example, d 2.75
					// with 3.5 gives 1 - 0.5*0.75/1.5 = 0.75. Alpha is set back to 1 because the
					// multiply also scaled it.
					c *= 1 - .5f * (d - 2) / (_maxOffset - 2);
					c.a = 1;
				}

				_img_bg.color = c;
			}

			var posx = 0f;
			if(d > 1f){
				// The shift starts past one slot. For example, d 2.25 with the defaults evaluates
				// the curve at 1.25/2.5 = 0.5, then scales it by _maxPosX 300.
				posx = _curve_posx.Evaluate((d - 1f) / (_maxOffset - 1f)) * _maxPosX;
			}

			_rectBg.anchoredPosition = Vector2.right * posx * (isRight ? 1 : -1);
			var roty = 0f;
			if(d > 2f){
				// The tilt starts past two slots and reaches the curve's end value times _maxRotY
				// at _maxOffset.
				roty = _curve_roty.Evaluate((d - 2f) / (_maxOffset - 2f)) * _maxRotY;
			}

			_rectBg.localRotation = Quaternion.Euler(0, roty * (isRight ? 1 : -1), 0);
		}
	}
}
