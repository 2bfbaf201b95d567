/*
 * Drives the break-up screen: it shows the player's coin total, the per-equipment-slot reward
 * stones for the selected break key, and a progress bar when the key is legendEssence. initUI must
 * run first, because it records the slot positions, registers the singleton, restores the last key
 * and builds one tag per breakKey value. After a break, breakupRefresh runs three coroutines: the
 * coin counter, the essence bar, and doStoneAdd. doStoneAdd lights the slots, then plays a fly-in,
 * gift-box sequence for each key whose stones are full, switching keys as it goes. The selected
 * key is saved again when the screen is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Action = System.Action;
using Application = UnityEngine.Application;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Image = UnityEngine.UI.Image;

namespace JalmeDex
{
	public class Ui_ItemBreakup : Ui_Generic_ex
	{
		public static Ui_ItemBreakup Inst { get { return Glb<Ui_ItemBreakup>.Inst; } }
		public static bool hasInst { get { return Glb<Ui_ItemBreakup>.hasInst; } }
		[SerializeField] private Text _textCoin;
		private ObscuredInt _curCoin = 0;
		private Action _onClose;
		
		[SerializeField] private Button _infoBtn_break;
		[SerializeField] private Button _infoBtn_reward;
		[SerializeField] private Button _infoBtn_legendEssenceReward;
		[SerializeField] private Color _colorInfoTitle;
		[SerializeField] private RefGameObject _fxOnCoinAdd;
		[SerializeField] private RefGameObject _fxOnStoneAdd;
		
		[SerializeField] private GameObject _smeltPanel;
		[SerializeField] private GameObject  _legendPropView;
		[SerializeField] private Transform _coinBgRect;

		#region 传奇精华对象

		[Header("——传奇精华——")]
		[SerializeField] private RectTransform _legendProgressRoot;
		[SerializeField] private Image        _legendProgress;
		[SerializeField] private Text         _legendProgressText;
		
		[SerializeField] private GameObject   _legendAddPanel;
		[SerializeField] private Text         _legendAddText;
		
		private ObscuredFloat _curLegendProgress = 0.0f;
		///当前传奇精华掉落以增加的比例
		public ObscuredFloat _addLegendProgress = 0.0f;
		#endregion

		#region 熔炼石对象
		[Header("——熔炼石奖励——")]
		[SerializeField] private Image[] _slots;
		[SerializeField] private Sprite[] _sprLocks;
		[SerializeField] private Sprite[] _sprActives;
		[SerializeField] private Image _rewardImg;
		[SerializeField] private Text _rewardCount;

		[SerializeField] private Image _btnLeft;
		[SerializeField] private Image _btnRight;
		
		[SerializeField] private Color[] _btnColors;
		
		[SerializeField] private Image _tag;
		[SerializeField] private Color[] _tagColors;
		private List<Image> _tags = new List<Image>();

		[SerializeField] private Color _lockColor = Color.grey;
		[SerializeField] private Color _activeColor = Color.white;

		[SerializeField] private float _scaleLock = 0.75f;
		[SerializeField] private float _scaleActive = 1f;
		#endregion

		#region 熔炼石奖励弹窗
		[Header("——熔炼石奖励弹窗——")]
		[SerializeField] private GameObject _rewardInfoBox;
		[SerializeField] private Text _textTitle;
		[SerializeField] private Text _textDesc;
		[SerializeField] private Text _textContent;

		[SerializeField] private Ui_Desc_ItemRune _descItem;

		[SerializeField] private GameObject[] _rewardBtns;
		[SerializeField] private UnityEngine.UI.Text[] _rewardNames;
		[SerializeField] private Image[] _rewardIcons;
		[SerializeField] private Text[] _rewardCounts;
		#endregion
		
		public void refreshFill()
		{
			// Reads the saved coin total and essence progress into the displayed copies, with no
			// animation; the coroutines below later count these copies up toward the saved values.
			_curCoin = Game_SaveLoad.rwCoin;
			_curLegendProgress = Game_SaveLoad.GetBreakRewardProgress(breakKey.legendEssence);
			refreshScore();
		}

		private void refreshScore()
		{
			Ex.textSet(_textCoin, _curCoin.ToString());
		}
		
		#region 熔炼结果相关
		public void breakupRefresh(List<breakKey> fullKeys, float[] refreshStoneDelay)
		{
			// Stopping first keeps a second break from leaving an older counter or stone sequence
			// running beside the new ones.
			StopAllCoroutines();
			StartCoroutine(doStoneAdd(fullKeys, refreshStoneDelay));
			StartCoroutine(doCoinAdd());
			StartCoroutine(doLegendProgressAdd(1.5f));
		}

		private IEnumerator doCoinAdd()
		{
			if (_fxOnCoinAdd.loaded != null)
			{
				Instantiate(_fxOnCoinAdd.loaded, _textCoin.transform.parent.position, Quaternion.identity);
			}

			// The whole gap is taken once, so each frame adds about step times the fixed timestep,
			// and at least 1. For example, going from 100 to 400 with a 0.02 timestep adds 6 per
			// frame.
			int step = Game_SaveLoad.rwCoin - _curCoin;
			while (_curCoin < Game_SaveLoad.rwCoin)
			{
				yield return null;
				// The int cast truncates, and the final add can pass the target; the assignment
				// after the loop snaps the display back to the exact saved value.
				_curCoin += (int)Ex.max(step * Time.fixedUnscaledDeltaTime, 1f);
				refreshScore();
			}
			_curCoin = Game_SaveLoad.rwCoin;
			refreshScore();
		}
		
		private IEnumerator doLegendProgressAdd(float time)
		{
			// On any other key the bar is hidden, so only the stored progress is refreshed, with
			// no animation.
			if(rCurKey != breakKey.legendEssence)
			{
				_curLegendProgress = Game_SaveLoad.GetBreakRewardProgress(breakKey.legendEssence);
				yield break;
			}
			
			float addProgress = _addLegendProgress;
			float  step     = 0;
			
			float endProgress = 0f;
			// Caps the animation at a full bar. With 0.8 current and 0.3 added, the sum is 1.1, so
			// step becomes 0.2 and the bar stops at 1.
			if ((float)_addLegendProgress + (float)_curLegendProgress > 1f)
			{
				step = 1-_curLegendProgress;
				endProgress = 1f;
			}
			else
			{
				step = addProgress;
				endProgress = addProgress + _curLegendProgress;
			}
			
			float curTime = 0f;
			while (curTime < time)
			{
				yield return null;
				curTime += Time.fixedUnscaledDeltaTime;
				// Linear fill from the old progress toward endProgress over the given time; the
				// last frame may pass slightly, and the lines after the loop correct that.
				float progress = curTime / time * step + _curLegendProgress;
				_legendProgress.fillAmount = progress;
				Ex.textSet(_legendProgressText, (progress*100).ToString("f1") + "%");
			}
			
			_legendProgress.fillAmount = endProgress;
			Ex.textSet(_legendProgressText, (endProgress*100).ToString("f1") + "%");
			
			// Reloads from the save so the next animation starts from the stored value rather than
			// from the capped display value.
			_curLegendProgress = Game_SaveLoad.GetBreakRewardProgress(breakKey.legendEssence);
		}
		#endregion
		
		private Vector2[] _slotLocalPoses;
		
		public void initUI(Action onClose)
		{
			// Saves the layout positions, because doStoneAdd moves every slot to the zero anchor
			// and refreshStoneReward puts them back from this array.
			_slotLocalPoses = new Vector2[_slots.Length];
			for (int i = 0; i < _slots.Length; i++)
			{
				_slotLocalPoses[i] = _slots[i].rectTransform.anchoredPosition;
			}
			
			Glb<Ui_ItemBreakup>.Inst = this;
			_curKey = Game_SaveLoad.rwlastBreakKey;
			_onClose = onClose;

			// The template tag counts as the first tag. The loops below clone it, or destroy the
			// surplus, until there is exactly one tag per breakKey value.
			if (!_tags.Contains(_tag))
			{
				_tags.Add(_tag);
			}

			for (int i = _tags.Count; i < Game_ExFunc.getEnumTypeCount(breakKey.randAdd.GetType()); i++)
			{
				_tags.Add(Instantiate(_tag, _tag.transform.parent));
			}
			while (_tags.Count > Game_ExFunc.getEnumTypeCount(breakKey.randAdd.GetType()))
			{
				var tag = _tags[_tags.Count - 1];
				_tags.Remove(tag);
				Destroy(tag.gameObject);
			}
			
			refreshFill();
			refreshStoneReward();

			// Holding a button shows its info popup, and releasing it closes the popup again.
			_infoBtn_break.AddListener(EventTriggerType.PointerDown, onBreakInfoClick);
			_infoBtn_reward.AddListener(EventTriggerType.PointerDown, onRewardInfoClick);
			_infoBtn_legendEssenceReward.AddListener(EventTriggerType.PointerDown, onRewardInfoClick);

			_infoBtn_break.AddListener(EventTriggerType.PointerUp, closeInfo);
			_infoBtn_reward.AddListener(EventTriggerType.PointerUp, closeInfo);
			_infoBtn_legendEssenceReward.AddListener(EventTriggerType.PointerUp, closeInfo);
		}

		private void onBreakInfoClick()
		{
			Game_ExFunc.popInfo("ui_title_breakupCoin", "ui_desc_breakupCoin", _infoBtn_break.transform, _colorInfoTitle);
		}

		private void onRewardInfoClick()
		{
			// The two reward buttons share this handler, so the text is chosen from the current
			// key, not from which button was pressed.
			if (rCurKey != breakKey.legendEssence)
			{
				Game_ExFunc.popInfo("ui_title_breakupReward", "ui_desc_breakupReward", _infoBtn_reward.transform, _colorInfoTitle);
			}
			else
			{
				Game_ExFunc.popInfo("ui_title_breakup_legendEssenceReward", "ui_desc_breakupLegendEssenceReward", 
									_infoBtn_legendEssenceReward.transform, _colorInfoTitle);
			}
		}
		
		private void closeInfo()
		{
			Game_ExFunc.closePopInfo();
		}
		
		public void OnDisable()
		{
			// Runs the caller's close callback and kills the shake and move tweens, so no tween
			// keeps driving a disabled slot.
			StopAllCoroutines();
			_onClose?.Invoke();
			for (var index = 0; index < _slots.Length; index++)
			{
				var slot = _slots[index];
				slot.transform.DOKill();
				slot.rectTransform.DOKill();
			}
		}

		private void OnEnable()
		{
			_rewardInfoBox.to(false);
			_descItem.gameObject.to(false);
			checkGuide();
		}

		private void OnDestroy()
		{
			// Saves the selected key, which initUI reads back the next time the screen opens.
			Game_SaveLoad.rwlastBreakKey = _curKey;
			if (Glb<Ui_ItemBreakup>.hasInst)
			{
				Glb<Ui_ItemBreakup>.Inst = null;
			}
		}
		
		public void ui_btnGoHandbook()
		{
			CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiHandbook.loaded);
			Ui_HandBook.Inst.showHandnook(HandbookType.Main);
			
			ui_destroy();
		}
		
		public Vector3 getCoinPos()
		{
			return _textCoin.transform.parent.position;
		}
		
		private void checkGuide()
		{
			// The guide runs only once break-up is unlocked and its guide has not been marked
			// complete.
			if (Check.isBreakupUnlocked() && !Game_SaveLoad.isGuideComplete("_guide_breakup", false))
			{
				StartCoroutine(coGuideBreakUp());
			}
		}

		private IEnumerator coGuideBreakUp()
		{
			// Waits one frame, so the layout has settled before _coinBgRect.position is read.
			yield return null;
			
			bool isOk = false;

			Vector3 coinTransPos = _coinBgRect.position;
			Vector3 coinTransSize = new Vector3(345f, 175f);
			
			Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_breakup_4") 
			{
				posType = GuidePos.RightDown,
				opArea = new []{coinTransPos, coinTransSize}, 
				onOpSucc = (eventData)=> { isOk = true; }
			});
			
			
			// Polls until the player taps the highlighted coin area; only then is the second step
			// shown.
			while (!isOk)
			{
				yield return null;
			}

			var transPos = Ui_Guide_PosList.getRect("breakSmelt").position;
			var transSize = new Vector3(338, 332f);
			
			Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_breakup_5") 
			{
				opType = GuideOpType.NonOpArea,
				posType = GuidePos.RightUp,
				opArea = new[] {transPos, transSize},
				onOpSucc = eventData =>
					{
						// Finishing the second step opens the handbook, which also destroys this
						// screen.
						ui_btnGoHandbook();
					}
			});
		}

		#region 熔炼奖励相关
		public breakKey rCurKey => _curKey;
		private breakKey _curKey;

		public void refreshStoneReward(bool forceFull = false)
		{
			// An arrow gets color 0 when the key is already at that end of the enum and color 1
			// otherwise; ui_btnChangeKey uses the same bounds.
			_btnLeft.color = _btnColors[(int)_curKey <= 0 ? 0 : 1];
			_btnRight.color = _btnColors[(int)_curKey >= Game_ExFunc.getEnumTypeCount(breakKey.randAdd.GetType()) - 1 ? 0 : 1];

			DOTween.timeScale = 1;
			
			// 传奇精华特殊处理
			if (_curKey == breakKey.legendEssence)
			{
				_smeltPanel.SetActive(false);
				_legendPropView.gameObject.SetActive(true);
				RefreshLegendPanle();
			}
			else
			{
				_smeltPanel.SetActive(true);
				_legendPropView.gameObject.SetActive(false);
			
				for (int i = 0; i < _slots.Length; i++)
				{
					var stone = _slots[i];
					// Slot index i is read as equipment type i, so _slots, _sprLocks, _sprActives
					// and _slotLocalPoses must all follow that order.
					var reward = Game_SaveLoad.GetBreakRewardNum(_curKey, (eItemEquipType)i);

					stone.to(true);
					// Puts back any position left by an interrupted fly-in animation.
					stone.rectTransform.anchoredPosition = _slotLocalPoses[i];
					
					var isLock = reward <= 0;
					stone.color = isLock ? _lockColor : _activeColor;
					stone.sprite = isLock ? _sprLocks[i] : _sprActives[i];
					stone.transform.localScale = Vector3.one * (isLock ? _scaleLock : _scaleActive);
					stone.SetNativeSize();
					
					if (!isLock)
					{
						stone.transform.DOShakePosition(1f, 10, 10)
							.SetUpdate(true);
					}

					var textCount = stone.uiText("Text");
					textCount.gameObject.SetActive(!isLock);
					if (!isLock)
					{
						Ex.textSet(textCount, reward.ToString());
					}
				}

				var rewards = Vals_Breakup.Inst.getStoneRewards(_curKey);
				_rewardImg.sprite = Vals_Breakup.Inst._stoneIcons.find(val => val._key == _curKey.ToString())._val;
				_rewardImg.SetNativeSize();
				ObscuredInt c = rewards[0]._count;
				// The count label appears only when the first configured reward gives more than
				// one item.
				_rewardCount.gameObject.to(c > 1);

				if (c > 1)
				{
					Ex.textSet(_rewardCount, $"x{c}");
				}
			}

			for (int i = 0; i < _tags.Count; i++)
			{
				// Highlights only the tag whose index equals the current key.
				_tags[i].color = _tagColors[(int)_curKey == i ? 1 : 0];
			}
		}
		
		///刷新传奇精华面板
		public void RefreshLegendPanle(bool isShake = true)
		{
			if (isShake)
			{
				_legendProgressRoot.transform.DOShakePosition(1f, 10, 10)
					.SetUpdate(true);
			}
			float progress = _curLegendProgress;
			_legendProgress.fillAmount = progress;
			Ex.textSet(_legendProgressText, (progress*100).ToString("f1")+"%");
			_legendProgressText.gameObject.SetActive(true);

			// The pending essence gain shown here comes from the backpack screen, and only while
			// that screen exists.
			if (Ui_Backpack.hasInst)
			{
				var addLegendProgress = Ui_Backpack.Inst.GetLegendEssence();
				_legendAddPanel.SetActive(addLegendProgress > 0);
				if(addLegendProgress > 0)
				{
					Ex.textSet(_legendAddText, (addLegendProgress*100).ToString("f1")+"%");
				}
				
			}
		}

		public void ui_btnChangeKey(int temp)
		{
			// Ignored while the "changeKey" lock is held. temp is a step: from key 0, a step of -1
			// gives index -1 and nothing changes.
			if (Ex.isLocked("changeKey")) return;
			
			int index = (int)_curKey + temp;
			if (index < 0 || index >= Game_ExFunc.getEnumTypeCount(breakKey.randAdd.GetType()))
			{
				return;
			}
			
			changeKey((breakKey)((int)_curKey + temp));
		}

		public void changeKey(breakKey newKey, bool keepCoroutines = false)
		{
			_curKey = newKey;
			
			// doStoneAdd passes true here, because stopping all coroutines would also end the
			// sequence that is switching the key.
			if (!keepCoroutines)
			{
				StopAllCoroutines();
			}

			refreshStoneReward();
		}

		public void showRewardInfoBox(bool isShow)
		{
			_rewardInfoBox.to(isShow);
			if (isShow)
			{
				// While the box is open, the back action closes only the box; hiding it below sets
				// the back action to close the whole screen again.
				Game_SaveLoad.addUIItem(gameObject, () =>
				                                    {
					                                    showRewardInfoBox(false);
				                                    });
				Ex.textSetLocal(_textTitle, $"ui_breakup_typeTitle_{_curKey}");
				var rewards = Vals_Breakup.Inst.getStoneRewards(_curKey);
				var sb = new StringBuilder();

				// A single reward uses button 0. With two or more, button 0 is hidden and rewards
				// fill buttons 1, 2, and so on, which is why i shifts by one below.
				bool isOnlyOne = rewards.Length < 2;
				for (int i = 0; i < _rewardBtns.Length; i++)
				{
					_rewardBtns[i].to(isOnlyOne? i==0 : i!=0);
				}
				
				for (var index = 0; index < rewards.Length; index++)
				{
					var reward = rewards[index];
					var pfb = Game_Item.getPfb(reward._rewardID);
					// Rewards with no prefab are left out of both the text and the icons, but
					// their button stays in the layout.
					if (pfb == null)
						continue;

					if (index > 0)
					{
						sb.Append("+");
					}

					sb.Append(pfb.rGameName.local()).Append("×").Append((int)reward._count);

					int i = index + (isOnlyOne ? 0 : 1);
					_rewardIcons[i].sprite = pfb.rIcon;
					_rewardIcons[i].SetNativeSize();
					Ex.textSet(_rewardCounts[i], $"×{reward._count}");
					Ex.textSetLocal(_rewardNames[i], pfb.rGameName, LangPack.rFontS);
				}

				Ex.textSet(_textDesc, string.Format("ui_breakupReward_desc".local(), $"ui_breakup_typeDesc_{_curKey}".local(), sb.ToString()), LangPack.rFontS);
				_textDesc.MyBestFit();
				
				Ex.textSet(_textContent, "ui_breakup_desc_oneSuit".local(), LangPack.rFontS);
				_textContent.MyBestFit();
			}
			else
			{
				Game_SaveLoad.addUIItem(gameObject, ui_destroy);
			}
		}

		public void showRewardItem(int id)
		{
			var rewards = Vals_Breakup.Inst.getStoneRewards(_curKey);
			// id is a reward index; an index past the configured rewards is only logged.
			if (id < rewards.Length)
			{
				var val = rewards[id];
				_descItem.gameObject.to(true);
				_descItem.init(val._rewardID, () =>
				                              {
					                              _descItem.gameObject.to(false);
				                              });
			}
			else
			{
				Ex.log($"配置错误？ {_curKey} 没有对应奖品", Color.red);
			}
		}

		public Vector3 getStonePos(eItemEquipType type)
		{
			//传奇精华
			if (rCurKey == breakKey.legendEssence)
			{
				// The essence bar is the fly-to target for every equipment type under this key.
				return _legendProgress.transform.position;
			}
			// The modulo maps any type value onto the six slots.
			return _slots[(int)type % 6].transform.position;
		}

		public void CloseSlotText()
		{
			for (int i = 0; i < _slots.Length; i++)
			{
				var textCount = _slots[i].uiText("Text");
				textCount.gameObject.SetActive(false);
			}
		}
		public void refreshSlot(int i, bool isLock = false, bool isShowText = true)
		{
			// Unity reports a destroyed component as null, and delayed calls from doStoneAdd can
			// fire after the screen is gone.
			if (this == null)
				return;
			
			_slots[i].color = isLock ? _lockColor : _activeColor;
			_slots[i].sprite = isLock ? _sprLocks[i] : _sprActives[i];
			_slots[i].transform.localScale = Vector3.one * (isLock ? _scaleLock : _scaleActive);
			_slots[i].SetNativeSize();

			if (!isLock)
			{
				_slots[i].transform.DOShakePosition(1f, 10, 10)
					.SetUpdate(true);
			}
			
			// The count is read from the save again, so it matches stones added since the screen
			// was built.
			var reward = Game_SaveLoad.GetBreakRewardNum(_curKey, (eItemEquipType)i);
			var textCount = _slots[i].uiText("Text");
			if (isShowText)
			{
				textCount.gameObject.SetActive(!isLock);
				if (!isLock)
				{
					Ex.textSet(textCount, reward.ToString());
				}
			}
			else
			{
				textCount.gameObject.SetActive(false);
			}
			
		}

		private IEnumerator doStoneAdd(List<breakKey> fullKeys, float[] refreshStoneDelay)
		{
			float delay = 0f;
			
			// Each positive entry is the delay before slot i lights up. The longest delay sets how
			// long to wait before the full-key sequence starts.
			for (int i = 0; i < refreshStoneDelay.Length; i++)
			{
				if (refreshStoneDelay[i] > 0)
				{
					var id = i;
					delay = Ex.max(delay, refreshStoneDelay[i]);
					if (_curKey != breakKey.legendEssence)
					{
						CommonCode.Ex.delayCallAbsLite(refreshStoneDelay[i], () =>
						{ refreshSlot(id); });
					}
				}
			}

			// The sequence needs a delay above zero and at least one full key.
			if (delay <= 0 || fullKeys.Count < 1)
			{
				yield break;
			}

			yield return new WaitForSecondsRealtime(delay);

			// If the shown key is full, it goes first; otherwise the first full key in the list
			// does. The list passed in is consumed: each key is removed after its gift box.
			var key = fullKeys.Contains(_curKey) ? _curKey : fullKeys[0];
			while (true)
			{
				// The screen is locked during the animation and unlocked just before the gift box
				// opens.
				Game_GlbFunc.screenLock("", true, eScreenLock.none, "", null);

				if (key != _curKey)
				{
					changeKey(key, true);
					if (_curKey != breakKey.legendEssence)
					{
						// Shows all six slots lit, with counts hidden, for the key that was
						// switched in.
						for (int i = 0; i < 6; i++)
						{
							refreshSlot(i, false, false);
						}
					}
					else
					{ 
						_legendProgress.fillAmount = 1;
						_legendProgressText.gameObject.SetActive(false);
					}
				}
				
				if (_fxOnStoneAdd.loaded != null)
				{
					Instantiate(_fxOnStoneAdd.loaded, _rewardImg.transform.position, Quaternion.identity);
				}
				
				Ex.fmod_play("breakReward", Vals_Audio.Inst["onBreakUpReward"]);

				yield return new WaitForSecondsRealtime(0.2f);

				CloseSlotText();

				for (int i = 0; i < 6; i++)
				{
					var i1 = i;
					// Each slot flies to the zero anchor for a random 0.4 to 0.6 seconds; on
					// completion it is hidden and put back at its saved position.
					_slots[i].rectTransform.DOAnchorPos(Vector2.zero, CommonCode.Ex.rand(0.4f, 0.6f))
					         .SetEase(Ease.InBack)
					         .SetUpdate(true)
					         .OnComplete(() =>
					                     {
						                     if(this != null)
						                     {
							                     _slots[i1].to(false);
							                     _slots[i1].rectTransform.anchoredPosition = _slotLocalPoses[i1];
						                     }
					                     });
				}

				// The wait is longer than the slowest fly-in, so every slot is gone before the
				// gift box opens.
				yield return new WaitForSecondsRealtime(0.8f);

				var rewards = Vals_Breakup.Inst.getStoneRewards(_curKey);
				var giftBoxData = new List<string[]>(2);
				foreach (var r in rewards)
				{
					var pfb = Game_Item.getPfb(r._rewardID);
					if (pfb == null)
						continue;
					
					ObscuredInt c = r._count;
					// Adds one gift-box entry per unit, so a reward with count 3 appears as three
					// items.
					while (c > 0)
					{
						c--;
						giftBoxData.Add(new string[] { "item", pfb.name });
					}
				}

				bool isInGiftBox = true;
				Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
				Game_ExFunc.popGiftBox("ui_title_breakupGift", "ok", giftBoxData, () =>
				                                                                  {
					                                                                  isInGiftBox = false;
				                                                                  }, false);
				// Waits until the gift box is closed before moving to the next full key.
				while (isInGiftBox)
				{
					yield return null;
				}

				fullKeys.Remove(_curKey);
				if (fullKeys.Count <= 0)
				{
					break;
				}
				
				key = fullKeys[0];
			}
			
			// Rebuilds the panel for whichever key is now selected, restoring the slots that the
			// fly-in hid.
			refreshStoneReward();
		}

		#endregion
	}
}
