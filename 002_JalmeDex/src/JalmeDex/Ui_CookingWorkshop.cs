/*
 * Drives the cooking workshop activity screen: a grid of gift boxes opened with ordinary or high
 * tickets, a set of goal counters, and a scrolling ladder of tier prizes. Opening happens in two
 * phases. Awarding first settles the whole result against GActivity_CookingWorkshop.rInfo: random
 * props, chained row and column openings, merged prizes, the big prize, the tier advance, the
 * ticket cost and the save. coOpen then replays that result as a chain of coroutines (hammer, prop
 * sweeps, goal flights, award windows, board reset) while UI input is off. _goalIndex, filled by
 * RefreshItems, is the goal set that FinishGoal checks throughout.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Season2;
using JalmeDex;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Event = Spine.Event;

namespace JalmeDex
{
	public class Ui_CookingWorkshop : MonoBehaviour
	{
		[SerializeField] private Text _textTime;
		[SerializeField] private Text _textTicket;
		[SerializeField] private Text _textHighTicket;
		[SerializeField] private Text _textLevel;
		[SerializeField] private CustomUiState _uiState;
		[SerializeField] private GameObject _over;
		
		[SerializeField] private SkeletonGraphic _spine;
		[SerializeField] private RectTransform _flyEndPot;

		[SerializeField]private Ui_CookingWorkshop_GoalItem[] _goalItems;
		[SerializeField] private Ui_CookingWorkshop_Item _item;
		[SerializeField] private GameObject _rulesView;
		
		[SerializeField] private CommonCode.RefGameObject _fxGoalFly;
		[SerializeField] private CommonCode.RefGameObject _fxGoalFlyEnd;
		[SerializeField] private CommonCode.RefGameObject _fxGoalFlyHighEnd;
		[SerializeField] private Animator _ani;
		[SerializeField] private float _propDelayTime = 0.5f;
		[SerializeField] private float _goalFlyDelayTime = 0.2f;
		[SerializeField] private float _aniTime = 0.6f;
		[SerializeField] private ParticleSystem _fxFinishBomb;
		[SerializeField] private RectTransform _aniHammer;
		[SerializeField] private float _hammerDelayTime = 0.4f;
		[SerializeField] private float _hammerShakeStrength = 20;
		[SerializeField] private RectTransform _rightTrans;
		[SerializeField] private int _hammerShakeVibrato = 60;
		[SerializeField] private CustomUiState _prizeState;
		[SerializeField] private Ui_CookingWorkshop_PrizeItem _prizeItem;
		[SerializeField] private float _prizeContentBeginHeight = 230;
		[SerializeField] private RectTransform _prizeContent;
		[SerializeField] private ScrollRect _prizeScrollRect;
		[SerializeField] private Vector2 _prizeItemScale = new Vector2(0.8f, 1f);
		[SerializeField] private GameObject _fxPrizeBonus;
	
		private List<Ui_CookingWorkshop_Item> _itemList = new List<Ui_CookingWorkshop_Item>();
		/// <summary>
		/// Number of goal boxes on the current board for each goal GiftData; RefreshGoalItems turns
		/// each entry into one goal counter.
		/// </summary>
		private Dictionary<Game_ActivityCookingWorkshop.GiftData, int> _dicGoal = new Dictionary<Game_ActivityCookingWorkshop.GiftData, int>();
		/// <summary>
		/// Board indices of every goal box; FinishGoal treats the goal as met once all of them
		/// appear in an open-index list.
		/// </summary>
		private List<int> _goalIndex = new List<int>();//目标序列
		
		private List<Ui_CookingWorkshop_PrizeItem> _prizeItems = new List<Ui_CookingWorkshop_PrizeItem>();//奖励格子列表
		/// <summary>
		/// Makes the first RefreshPrizeItems after enabling jump straight to the current tier;
		/// later refreshes animate the scroll instead.
		/// </summary>
		private bool _firstRefreshPrize = true;
		/// <summary>
		/// Content Y seen in the last Update; the starting value of -1 makes the first frame do the
		/// scaling pass unless the content sits exactly at -1.
		/// </summary>
		private float _lastContentY = -1;
		/// <summary>
		/// Rounded, clamped prize index seen last, so the roll sound plays once per step rather
		/// than every frame.
		/// </summary>
		private int _lastIndex = -1;
		/// <summary>
		/// Unopened neighbours highlighted around the selected box in high-ticket mode; Awarding
		/// and coOpen open these together with the selected box.
		/// </summary>
		private List<Ui_CookingWorkshop_Item> _highTicketBoxItem = new List<Ui_CookingWorkshop_Item>();
		/// <summary>
		/// Prizes merged by Awarding for the current open, shown by coShowAwardView.
		/// </summary>
		private List<CompositeItemData> _compositeItemDatas = new List<CompositeItemData>();
		private bool _isHighTicket = false;
		/// <summary>
		/// Records whether OnEnable swapped in the workshop music, so OnDisable restores the normal
		/// background music only in that case.
		/// </summary>
		private bool m_isPlayBgm;

		private void Start()
		{
			// Registers the global instance, then hides the template item and prize item, which
			// serve only as sources for Instantiate in the refresh methods.
			Glb<Ui_CookingWorkshop>.Inst = this;
			_item.gameObject.SetActive(false);
			_prizeItem.gameObject.SetActive(false);
		}

		private void OnDestroy()
		{
			Glb<Ui_CookingWorkshop>.Inst = null;
		}

		private void OnEnable()
		{
			// Resets the per-visit state; the screen can be re-enabled after a visit that ended
			// partway through.
			_isDrag = false;
			m_isPlayBgm = false;
			_firstRefreshPrize = true;
			// The workshop music is started only when the bgm volume is non-zero; m_isPlayBgm
			// remembers that choice for OnDisable.
			if (SndMgr_Fmod.getVolume("bgm") != 0)
			{
				Ex.fmod_bgmSwitch(false, true);
				Ex.fmod_eventPlay("uiCookingWorkshopBgm", "UI/ui_alchemy_enter");
				m_isPlayBgm = true;
			}
			
			_rulesView.gameObject.SetActive(false);
			_aniHammer.gameObject.SetActive(false);
			_fxPrizeBonus.gameObject.SetActive(false);
			Refresh();
		}

		private void OnDisable()
		{
			if(m_isPlayBgm)
			{
				Ex.fmod_bgmSwitch(true, true);
				Ex.fmod_stop("uiCookingWorkshopBgm");
			}
			
			_fxFinishBomb.gameObject.SetActive(false);
			// If the object is deactivated while coOpen runs, Unity stops its coroutines, so
			// coOpen never reaches its own cleanup. Clearing the guard and re-enabling input here
			// keeps the next visit from being locked.
			_coOpen = null;
			UIEventSystem.EnableInput = true;
			Game_ExFunc.closeAllDesc();
		}

		public void Refresh()
		{
			RefreshTime();
			RefreshTicket();
			RefreshTicketState();
			RefreshItems();
			RefreshLevel();
			_spine.PlayAnimation("huxi",true);
		}

		private void RefreshTime()
		{
			Ex.textSet(_textTime,GActivity_CookingWorkshop.rInfo.GetStrActivityTime());
			_textTime.MyBestFit();
		}

		private void RefreshLevel()
		{
			var isBonus = GActivity_CookingWorkshop.rInfo.IsBonus;
			var CurCfg = GActivity_CookingWorkshop.rInfo.rCurCfg;
			_prizeState.Change(isBonus ?"bonus" : "noBonus");
			// Shows the tier as "current/total", capped at total. With rwCurIndex 2 and five tiers
			// it reads "3/5"; with rwCurIndex 5 it still reads "5/5".
			Ex.textSet(_textLevel, $"{Ex.min(GActivity_CookingWorkshop.rInfo.rwCurIndex+1,CurCfg.Length)}/{CurCfg.Length}");
			_textLevel.MyBestFit();
		}

		private void RefreshTicket()
		{
			Ex.textSet(_textTicket, "x"+GActivity_CookingWorkshop.rInfo.rwTicket);
			_textTicket.MyBestFit();
			
			Ex.textSet(_textHighTicket, "x"+GActivity_CookingWorkshop.rInfo.rwHighTicket);
			_textHighTicket.MyBestFit();
		}

		private void RefreshTicketState()
		{
			_uiState.Change(_isHighTicket ? "highTicket" : "ticket");
		}
		
		/// <summary>
		/// Rebuilds the board from rwCurGiftBox. Item views are pooled, so more are instantiated
		/// only when the board grows, and the spare ones stay hidden. The goal bookkeeping is
		/// rebuilt from scratch, and the selection is dropped because its view may now show a
		/// different box.
		/// </summary>
		private void RefreshItems()
		{
			_dicGoal.Clear();
			_goalIndex.Clear();
			_curSelectItem = null;
			foreach (var item in _itemList)
			{
				item.gameObject.SetActive(false);
			}
			var giftBox = GActivity_CookingWorkshop.rInfo.rwCurGiftBox;
			for (int i = 0; i < giftBox.Length; i++)
			{
				if (_itemList.Count <= i)
				{
					var item = GameObject.Instantiate(_item,_item.transform.parent);
					_itemList.Add(item);
				}
				// Item views stay lined up with board positions: _itemList[i] shows giftBox[i].
				// The prop and high-ticket code relies on this when it indexes _itemList by grid
				// index.
				_itemList[i].Init(giftBox[i]);
				if (giftBox[i]._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.goal)
				{
					if (!_dicGoal.ContainsKey(giftBox[i]._giftData))
					{
						_dicGoal.Add(giftBox[i]._giftData,0);
					}

					_dicGoal[giftBox[i]._giftData]++;
					_goalIndex.Add(giftBox[i]._index);
				}
			}
			RefreshPrizeItems();
			RefreshGoalItems();
		}

		/// <summary>
		/// Places one prize entry per tier at beginPos + offPos * i and styles it by how it relates
		/// to rwCurIndex: the current tier is at full scale and animated, earlier tiers are
		/// finished, and later tiers are locked at the small scale.
		/// </summary>
		private void RefreshPrizeItems()
		{
			foreach (var prizeItem in _prizeItems)
			{
				prizeItem.gameObject.SetActive(false);
			}
			var curIndex = GActivity_CookingWorkshop.rInfo.rwCurIndex;
			var curCfg = GActivity_CookingWorkshop.rInfo.rCurCfg;
			var beginPos = _prizeItem._beginPosY;
			var offPos = _prizeItem._offPosY;
			for (int i = 0; i < curCfg.Length; i++)
			{
				if (_prizeItems.Count <= i)
				{
					var item = GameObject.Instantiate(_prizeItem,_prizeItem.transform.parent);
					_prizeItems.Add(item);
				}
				var pos = beginPos + offPos * i;
				(_prizeItems[i].transform as RectTransform).anchoredPosition = new Vector2(0,pos);
				var bigPrize = curCfg[i]._bigPrize;
				bigPrize.SetIcon(_prizeItems[i]._icon);
				Ex.textSet(_prizeItems[i]._textNum,"x"+bigPrize.num);
				_prizeItems[i].gameObject.SetActive(true);
				_prizeItems[i]._ani.StopPlayback();
				if (curIndex == i)
				{
					_prizeItems[i]._uiState.Change("current");
					_prizeItems[i].transform.localScale = _prizeItemScale[1] * Vector3.one;
					_prizeItems[i]._ani.Play("run");
				}
				else if (curIndex > i)
				{
					_prizeItems[i]._uiState.Change("finish");
					_prizeItems[i].transform.localScale = _prizeItemScale[0] * Vector3.one;
				}
				else
				{
					_prizeItems[i]._uiState.Change("lock");
					_prizeItems[i].transform.localScale = _prizeItemScale[0] * Vector3.one;
				}

				// bigPrize is a per-iteration local, so each entry's click shows its own tier
				// prize. Clicks that end a drag are ignored through _isDrag.
				_prizeItems[i].onClick = ev =>
				{
					if (_isDrag)
					{
						return;
					}
					bigPrize.ShowItemDesc("shop");
				};
			}
			var contentSize = _prizeContent.sizeDelta;
			// The content height covers the fixed header plus one row per tier. For example, 230 +
			// 5 × 150 = 980 for five tiers 150 apart.
			contentSize.y = _prizeContentBeginHeight + curCfg.Length * Mathf.Abs(offPos);
			_prizeContent.sizeDelta = contentSize;

			var curContentPos = _prizeContent.anchoredPosition;
			// Scrolls so the current tier sits at the reference position. With _offPosY -150 and
			// rwCurIndex 2 the content Y is 300; this matches the Y / |offPos| index math in
			// Update and PrizeDragEnd when _offPosY is negative.
			curContentPos.y = curIndex * -offPos;
			if (_firstRefreshPrize)
			{
				_prizeContent.anchoredPosition = curContentPos;
				_firstRefreshPrize = false;
				_lastIndex = curIndex;
			}
			else
			{
				// Completes any running scroll tween first, so the new tween starts from a settled
				// position.
				_prizeContent.DOKill(true);
				_prizeContent.DOAnchorPosY(curContentPos.y,0.2f).SetUpdate(true).SetEase(Ease.InBack);
			}
		}

		/// <summary>
		/// True while the prize list is being dragged; prize clicks check it so a drag does not
		/// also open an item description.
		/// </summary>
		private bool _isDrag;
		/// <summary>
		/// Snap coroutine started by PrizeDragEnd, kept so that a new drag can stop it.
		/// </summary>
		private IEnumerator dragTween;
		public void PrizeDragBegin()
		{
			_isDrag = true;
			// Stops both the tween and the snap coroutine so neither fights the user's drag.
			_prizeContent.transform.DOKill();
			if (dragTween != null)
			{
				Glb.endCo(dragTween);
			}
		}

		/// <summary>
		/// Snaps the prize list to the nearest tier row after a drag. For example, with |offPos|
		/// 150 and content Y 370, 370 / 150 ≈ 2.47 rounds to 2, so the content tweens to 300 over
		/// 0.2 s. The index is capped at the last tier.
		/// </summary>
		public void PrizeDragEnd()
		{
			_isDrag = false;
			_prizeScrollRect.StopMovement();
			var curCfg = GActivity_CookingWorkshop.rInfo.rCurCfg;
			var offPos = _prizeItem._offPosY;
			var content = _prizeContent.transform as RectTransform;
			var toIndex = Ex.min(Mathf.RoundToInt(content.anchoredPosition.y / Mathf.Abs(offPos)), curCfg.Length - 1);
			var curVal = content.anchoredPosition.y;
			// A negative Y means the list was pulled above the first row; no snap is started then.
			if (curVal < 0)
			{
				return;
			}
			dragTween = curVal.fromTo(toIndex * Mathf.Abs(offPos),val =>
			{
				// Guards against the scroll view being destroyed while the value tween is still
				// running.
				if ((_prizeScrollRect == null) || (_prizeScrollRect.content == null))
				{
					return;
				}
				_prizeScrollRect.content.anchoredPosition = new Vector2(0, val);
				_prizeScrollRect.StopMovement();
			},0.2f,Vals.Inst._curves._scrollStopCurve);
		}

		/// <summary>
		/// Scales the prize entries by how close each one is to the viewport's reference row, and
		/// plays the roll sound when the nearest row changes. The work is skipped on frames where
		/// the content has not moved.
		/// </summary>
		private void Update()
		{
			var content = _prizeContent.transform as RectTransform;
			if (_lastContentY == content.anchoredPosition.y)
			{
				return;
			}
			_lastContentY = content.anchoredPosition.y;
			var curCfg = GActivity_CookingWorkshop.rInfo.rCurCfg;
			var offPos = _prizeItem._offPosY;
			// This is a fractional row index. For example, with Y 225 and |offPos| 150 it is 1.5.
			var index = (content.anchoredPosition.y / Mathf.Abs(offPos));
			// Mathf.RoundToInt rounds halves to even, so 1.5 becomes 2, and the result is clamped
			// to the range of existing prize entries.
			if (_lastIndex != Ex.max(Ex.min(Mathf.RoundToInt(index),_prizeItems.Count - 1),0))
			{
				Ex.fmod_eventPlay("","UI/ui_alchemy_roll");
				_lastIndex  = Ex.max(Ex.min(Mathf.RoundToInt(index),_prizeItems.Count - 1),0);
			}
			// Entries more than one row away stay at the small scale. Closer ones blend toward the
			// full scale: at index 1.5, rows 1 and 2 are each 0.5 away and get Lerp(0.8, 1, 0.5) =
			// 0.9 with the default scales, while row 0 stays at 0.8. This indexes _prizeItems by
			// tier count, so RefreshPrizeItems must have created enough entries.
			for (int i = 0; i < curCfg.Length; i++)
			{
				if (Mathf.Abs(index - i) > 1)
				{
					_prizeItems[i].transform.localScale = Vector3.one * _prizeItemScale[0];
				}
				else
				{
					var curV = 1 - Mathf.Abs(index - i);
					curV = Mathf.Lerp(_prizeItemScale[0],_prizeItemScale[1],curV);
					_prizeItems[i].transform.localScale = Vector3.one * curV;
				}
			}
		}

		/// <summary>
		/// Fills goal slots in dictionary enumeration order. _goalItems must have at least as many
		/// slots as there are distinct goal GiftData keys on the board.
		/// </summary>
		private void RefreshGoalItems()
		{
			foreach (var goalItem in _goalItems)
			{
				goalItem.gameObject.SetActive(false);
			}
			int i = 0;
			foreach (var goal in _dicGoal)
			{
				_goalItems[i].Init(goal.Key._id,goal.Value);	
				_goalItems[i].gameObject.SetActive(true);
				i++;
			}

			// Counts the opened goal boxes per goal id and marks counters that are already
			// complete without animation (Finish(false)); coGoal uses Finish(true) for the
			// animated version.
			var openGoalDic = new Dictionary<int, int>();
			var giftBox = GActivity_CookingWorkshop.rInfo.rwCurGiftBox;
			var addGiftIndexList = GActivity_CookingWorkshop.rInfo.rwGiftBoxOpenIndex;
			foreach (var gift in giftBox)
			{
				if (gift._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.goal)
				{
					if (addGiftIndexList.Contains(gift._index))
					{
						if (!openGoalDic.ContainsKey(gift._giftData._id))
						{
							openGoalDic.Add(gift._giftData._id,0);
						}

						openGoalDic[gift._giftData._id]++;
					}
				}
			}
            
			foreach (var uiGoalItem in _goalItems)
			{
				if (openGoalDic.ContainsKey(uiGoalItem._goalId))
				{
					if (openGoalDic[uiGoalItem._goalId] >= uiGoalItem._num)
					{
						uiGoalItem.Finish(false);
					}
				}
			}
		}

		private Ui_CookingWorkshop_Item _curSelectItem;

		/// <summary>
		/// Handles two taps. The first tap on a box selects it. A second tap on the same box starts
		/// coOpen through the login check. Taps are ignored while an open is in progress or when
		/// the active ticket type has none left.
		/// </summary>
		public void BtnClickItem(Ui_CookingWorkshop_Item item)
		{
			if (_coOpen != null)
			{
				return;
			}
            
			//票不够
			if (_isHighTicket)
			{
				if (GActivity_CookingWorkshop.rInfo.rwHighTicket <= 0)
				{
					Ex.showTip(Ex.local("hint_cookingWorkshop_highNotOpen"),Color.red);
					return;
				}
			}
			else
			{
				if (GActivity_CookingWorkshop.rInfo.rwTicket <= 0)
				{
					Ex.showTip(Ex.local("hint_cookingWorkshop_notOpen"),Color.red);
					return;
				}
			}

			//换选择
			if (_curSelectItem != null)
			{
				// The previous selection is deselected even when it is the tapped box, so the box
				// being opened does not keep its selected look. _curSelectItem keeps pointing to
				// it for coOpen and Awarding.
				_curSelectItem.Select(false);
			}
			//使用打开
			if (_curSelectItem == item)
			{
				Ex_DataNetOp.checkIsLogin(()=>{_coOpen = StartCoroutine(coOpen());});
				return;
			}
			_curSelectItem = item;
			_curSelectItem.Select(true);
			//高级票
			if (_isHighTicket)
			{
				foreach (var ticketItem in _highTicketBoxItem)
				{
					ticketItem.ShowHighTicketBox(false);
				}
				_highTicketBoxItem.Clear();
				// Highlights the unopened boxes in the 3×3 block around the selection, clipped to
				// the grid. On a grid 5 wide, index 7 is (2,1), so columns 1–3 and rows 0–2 are
				// scanned. Index 0 is (0,0): both starts go below zero, are clamped, and the block
				// shrinks to 2×2.
				var index = _curSelectItem._giftBoxData._index;
				var indexX = index % GActivity_CookingWorkshop.rInfo._wh.x;
				var indexY = index / GActivity_CookingWorkshop.rInfo._wh.x;
				var VX = indexX - 1;
				var VY = indexY - 1;
				var addX = 3;
				var addY = 3;
				if (VX < 0)
				{
					addX--;
					VX = 0;
				}				
				if (VY < 0)
				{
					addY--;
					VY = 0;
				}

				for (int i = 0; i < addX; i++)
				{
					var curX = VX + i;
					// Left and top overflow are handled by the clamping above; right and bottom
					// overflow are skipped here.
					if (curX >= GActivity_CookingWorkshop.rInfo._wh.x)
					{
						continue;
					}
					for (int j = 0; j < addY; j++)
					{
						var curY = VY + j;
						if (VY + j >= GActivity_CookingWorkshop.rInfo._wh.y)
						{
							continue;
						}
						var itemIndex = curY * GActivity_CookingWorkshop.rInfo._wh.x + curX;
						// The centre box is opened as the selection itself, so it is not added to
						// the highlight list.
						if (itemIndex == index)
						{
							continue;
						}
						var checkItem = _itemList[itemIndex];
						if (checkItem._isOpen)
						{
							continue;
						}
						
						checkItem.ShowHighTicketBox(true);
						_highTicketBoxItem.Add(checkItem);
					}
				}

				Ex.fmod_eventPlay("", "UI/ui_alchemy_hammer_click_02");
			}
			else
			{	
				Ex.fmod_eventPlay("", "UI/ui_alchemy_hammer_click_01");
			}
		}

		/// <summary>
		/// Switching ticket type discards the selection and any 3×3 highlight, so no leftover block
		/// from high-ticket mode can be opened with an ordinary ticket.
		/// </summary>
		public void BtnChangeTicketState(bool isHigh)
		{
			_isHighTicket = isHigh;
			_uiState.Change(_isHighTicket ? "highTicket" : "ticket");
			foreach (var ticketItem in _highTicketBoxItem)
			{
				ticketItem.ShowHighTicketBox(false);
			}
			_highTicketBoxItem.Clear();
			if (_curSelectItem != null)
			{
				_curSelectItem.Select(false);
				_curSelectItem = null;
			}
			RefreshTicket();
		}

		/// <summary>
		/// Shows the current tier's big prize. The index is capped at the last tier in case
		/// rwCurIndex has run past the configured tiers.
		/// </summary>
		public void BtnBigPrize()
		{
			var curIndex = GActivity_CookingWorkshop.rInfo.rwCurIndex;
			var curCfg = GActivity_CookingWorkshop.rInfo.rCurCfg;
			if (curIndex >= curCfg.Length)
			{
				curIndex = curCfg.Length - 1;
			}
			var bigPrize = curCfg[curIndex]._bigPrize;
			bigPrize.ShowItemDesc("shop");
		}

		public void ShowRulesView(bool isShow)
		{
			Game_ExFunc.closeAllDesc();
			_rulesView.gameObject.SetActive(isShow);
		}
        
		private Coroutine _coOpen = null;
		private CompositeItemData _bigItemData;
		/// <summary>
		/// Plays one open. Input is turned off for the whole sequence and turned back on at the
		/// end.
		/// </summary>
		private IEnumerator coOpen()
		{
			UIEventSystem.EnableInput = false;
			Game_ExFunc.closeAllDesc();
            //特殊箱子打开
            foreach (var ticketItem in _highTicketBoxItem)
            {
	            ticketItem.ShowHighTicketBox(false);
            }
            //玩家选择
            var itemList = new List<Ui_CookingWorkshop_Item>();
            itemList.Add(_curSelectItem);
            if (_highTicketBoxItem.Count > 0)
            {
	            itemList.AddRange(_highTicketBoxItem);
            }
            //当前礼盒数据
            var giftBox = GActivity_CookingWorkshop.rInfo.rwCurGiftBox;
            //获取已开奖励序号
            var boxOpenIndex = GActivity_CookingWorkshop.rInfo.rwGiftBoxOpenIndex;
            //当前档位
            var curIndex = GActivity_CookingWorkshop.rInfo.rwCurIndex;
            //奖励礼包打开列表
            var awardList = Awarding();
            // The result is already settled before the first frame yields. giftBox and curIndex
            // were read before Awarding, so the later steps and the analytics event see the tier
            // that was played, not the one Awarding may advance to.
            yield return null;
            
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "烧烤打工", "开始抽奖", DataNet.LogScene.None);//游戏运转日志 
            _aniHammer.gameObject.SetActive(true);
            _aniHammer.transform.position = _curSelectItem.transform.position;
            _ani.Play("hammerOpen",0);
            if (_isHighTicket)
            {
	            Ex.fmod_eventPlay("", "UI/ui_alchemy_hammer_02");
            }
            else
            {	
	            Ex.fmod_eventPlay("", "UI/ui_alchemy_hammer_01");
            }
            yield return new WaitForSecondsRealtime(_hammerDelayTime);
            _aniHammer.gameObject.SetActive(false);

            var propOpenItems = new List<Ui_CookingWorkshop_Item>();
            var goalOpenItems = new List<Ui_CookingWorkshop_Item>();
            var prizeOpenItems = new List<Ui_CookingWorkshop_Item>();
            bool isFinishGoal = false;
            //开箱子动效
            List<Ui_CookingWorkshop_Item> itemOpenAniList = new List<Ui_CookingWorkshop_Item>();
            // Each chosen box starts its open animation at once. A completion callback removes it
            // from itemOpenAniList, and the loop below waits until every callback has run.
            foreach (var item in itemList)
            {
	            if (!boxOpenIndex.Contains(item._giftBoxData._index))
	            {
		            boxOpenIndex.Add(item._giftBoxData._index);
		            // A box can complete the goal by itself, in which case prop chains are not
		            // played and the remaining-box sweep takes over.
		            if (FinishGoal(boxOpenIndex))
		            {
			            isFinishGoal = true;
		            }

		            //记录道具开启
		            if (item._giftBoxData._propData != null)
		            {
			            propOpenItems.Add(item);
		            }

		            if (item._giftBoxData._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.goal)
		            {
			            goalOpenItems.Add(item);
		            }
		            else if (item._giftBoxData._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.prize)
		            {
			            prizeOpenItems.Add(item);
		            }

                    itemOpenAniList.Add(item);
                    item.Open(
                        () =>
                            itemOpenAniList.Remove(item),
                        true
                    );
		        }
            }
            while (itemOpenAniList.Count > 0)
            {
	            yield return null;
            }
            
            //继续打开道具一样打开的奖励
            if (propOpenItems.Count > 0 && !isFinishGoal)
            {
	            yield return coPropOpen(propOpenItems,goalOpenItems,prizeOpenItems,boxOpenIndex);
            }
            
            //目标飞入动效
            if (goalOpenItems.Count > 0)
            {
	            yield return coGoal(goalOpenItems,boxOpenIndex,giftBox);
            }
            
            // Props and goal flights can open the last missing goal box, so the goal is checked
            // again after them.
            if (!isFinishGoal)
            {
	            if (FinishGoal(boxOpenIndex))
	            {
		            isFinishGoal = true;
	            }
            }
            //开启剩余奖励箱子
            if (isFinishGoal)
            {
	            yield return coFinishGoal(prizeOpenItems,boxOpenIndex,curIndex);
            }
            
            //显示奖励框
            if (prizeOpenItems.Count > 0)
            {
	            yield return coShowAwardView(prizeOpenItems,boxOpenIndex,awardList);
            }

            //进入分支组
            if (isFinishGoal)
            {
	            yield return coResetGame();
            }
            
            //给新手引导抛一个开箱子数量消息
            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.cookingWorkshopOpenJar,0,-1,prizeOpenItems.Count + goalOpenItems.Count);
            var isHigh = _isHighTicket ? 1 : 0;
            // Reports 1 when no goal box was opened in this draw and 0 otherwise.
            var isFinish = goalOpenItems.Count > 0 ? 0 : 1;
            Game_ExFunc.sendGa("gameActivity", new string[] { "workshopGacha", $"{curIndex}_{isHigh}", isFinish.ToString() });
            
            _coOpen = null;
            UIEventSystem.EnableInput = true;
		}

		/// <summary>
		/// Shakes the right-side panel with the configured strength and vibrato, ignoring time
		/// scale.
		/// </summary>
		public void HammerShake()
		{
			_rightTrans.DOShakePosition(0.2f,_hammerShakeStrength,_hammerShakeVibrato).SetUpdate(true);
		}
		
		
		//递归打开
		private IEnumerator coPropOpen(List<Ui_CookingWorkshop_Item> propItems,List<Ui_CookingWorkshop_Item> goalItems,List<Ui_CookingWorkshop_Item> openItems,List<int> boxOpenIndex)
		{
			//来源盒子的
			var curRunList = new  List<Ui_CookingWorkshop_Item>();
			//新生产出来的
			var nextRunList = new List<Ui_CookingWorkshop_Item>();
			// Prop sweeps run at the same time. Each coRunProp removes its source from curRunList
			// when finished, and this coroutine waits for the list to empty.
			foreach (var sourceItem in propItems)
			{
				curRunList.Add(sourceItem);
				StartCoroutine(coRunProp(sourceItem,curRunList,nextRunList,goalItems,openItems,boxOpenIndex));
			}

			while (curRunList.Count > 0)
			{
				yield return null;
			}
			// Boxes with props revealed by this round's sweeps are played as the next round, until
			// none remain or the goal is met.
			if (!FinishGoal(boxOpenIndex))
			{
				if (nextRunList.Count > 0)
				{
					yield return coPropOpen(nextRunList, goalItems, openItems, boxOpenIndex);
				}
			}
		}

		/// <summary>
		/// Sweeps outward from a prop box one step per _propDelayTime. Each step opens the boxes at
		/// distance addNum along the row, and also along the column for a cross-shaped prop. Boxes
		/// opened for the first time are sorted into the shared goal, prize and next-round lists.
		/// </summary>
		private IEnumerator coRunProp(Ui_CookingWorkshop_Item curItem,List<Ui_CookingWorkshop_Item> curRunList,List<Ui_CookingWorkshop_Item> nextRunList,List<Ui_CookingWorkshop_Item> goalItems,List<Ui_CookingWorkshop_Item> openItems,List<int> boxOpenIndex)
		{
			var propData = GActivity_CookingWorkshop.rInfo._propPool.find(val=>val._propId == curItem._giftBoxData._propData._id);
			bool openHorizontal = false;
			bool openVertical = false;
			if (propData._type == Game_ActivityCookingWorkshop.eCookingWorkshopPropType.crossShaped)
			{
				openHorizontal = true;
				openVertical = true;
                Ex.fmod_eventPlay("", "UI/ui_alchemy_hit_02");
			}
			else if (propData._type == Game_ActivityCookingWorkshop.eCookingWorkshopPropType.transverseLine)
			{
				openHorizontal = true;
				Ex.fmod_eventPlay("", "UI/ui_alchemy_hit_01");
			}
			
			var index = curItem._giftBoxData._index;
			var curItemX = index % GActivity_CookingWorkshop.rInfo._wh.x;
			var curItemY = index / GActivity_CookingWorkshop.rInfo._wh.x;
			// On a grid 5 wide with the prop at x = 1, step 1 reaches x = 2 and 0, step 2 reaches
			// x = 3, step 3 reaches x = 4, and step 4 finds nothing and stops. A prop type that is
			// neither cross-shaped nor a line has no direction and stops on the first pass.
			var addNum = 1;
			while (true)
			{
				var checkList = new List<Ui_CookingWorkshop_Item>();
				if (openHorizontal)
				{
					var curGetItemX = curItemX + addNum;
					if (curGetItemX < GActivity_CookingWorkshop.rInfo._wh.x)
					{
						var checkIndex = curItemY * GActivity_CookingWorkshop.rInfo._wh.x + curGetItemX;
						var checkItem = _itemList[checkIndex];
						if (!boxOpenIndex.Contains(checkIndex))
						{
							boxOpenIndex.Add(checkIndex);
                            if (checkItem._giftBoxData._propData != null)
                            {
	                            nextRunList.Add(checkItem);
                            }
                            if (checkItem._giftBoxData._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.goal)
                            {
	                            goalItems.Add(checkItem);
                            }
                            else if (checkItem._giftBoxData._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.prize)
                            {
	                            openItems.Add(checkItem);
                            }
						}
						// Boxes that are already open still get Open() so the sweep animation
						// passes over them; only new indices are recorded.
						checkList.Add(checkItem);
					}

					curGetItemX = curItemX - addNum;
					if (curGetItemX >= 0)
					{
						var checkIndex = curItemY * GActivity_CookingWorkshop.rInfo._wh.x + curGetItemX;
						var checkItem = _itemList[checkIndex];
						if (!boxOpenIndex.Contains(checkIndex))
						{
							boxOpenIndex.Add(checkIndex);
                            if (checkItem._giftBoxData._propData != null)
                            {
	                            nextRunList.Add(checkItem);
                            }
                            if (checkItem._giftBoxData._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.goal)
                            {
	                            goalItems.Add(checkItem);
                            }
                            else if (checkItem._giftBoxData._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.prize)
                            {
	                            openItems.Add(checkItem);
                            }
						}
                        checkList.Add(checkItem);
                    }
				}

				if (openVertical)
				{
					var curGetItemY = curItemY + addNum;
					if (curGetItemY < GActivity_CookingWorkshop.rInfo._wh.y)
					{
						var checkIndex = curGetItemY * GActivity_CookingWorkshop.rInfo._wh.x + curItemX;
						var checkItem = _itemList[checkIndex];
						if (!boxOpenIndex.Contains(checkIndex))
						{
							boxOpenIndex.Add(checkIndex);
                            if (checkItem._giftBoxData._propData != null)
                            {
	                            nextRunList.Add(checkItem);
                            }
                            if (checkItem._giftBoxData._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.goal)
                            {
	                            goalItems.Add(checkItem);
                            }
                            else if (checkItem._giftBoxData._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.prize)
                            {
	                            openItems.Add(checkItem);
                            }
						}
						checkList.Add(checkItem);
					}

					curGetItemY = curItemY - addNum;
					if (curGetItemY >= 0)
					{
						var checkIndex = curGetItemY * GActivity_CookingWorkshop.rInfo._wh.x + curItemX;
						var checkItem = _itemList[checkIndex];
						if (!boxOpenIndex.Contains(checkIndex))
						{
							boxOpenIndex.Add(checkIndex);
                            if (checkItem._giftBoxData._propData != null)
                            {
	                            nextRunList.Add(checkItem);
                            }
                            if (checkItem._giftBoxData._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.goal)
                            {
	                            goalItems.Add(checkItem);
                            }
                            else if (checkItem._giftBoxData._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.prize)
                            {
	                            openItems.Add(checkItem);
                            }
						}
                        checkList.Add(checkItem);
                    }
				}

				//没格子啦
				if (checkList.Count <= 0)
				{
					break;
				}
				
				foreach (var goItem in checkList)
				{
					goItem.Open();
				}

				addNum++;
				yield return new WaitForSecondsRealtime(_propDelayTime);
			}

			// Signals coPropOpen that this sweep has ended.
			curRunList.Remove(curItem);
		}

		/// <summary>
		/// Animates the goal boxes opened in this draw. The keeper reacts according to whether the
		/// goal is now complete, finished counters are ticked, and the icons fly one by one to the
		/// pot. When the goal is complete, the coroutine also waits for the "jiaoban" Spine event
		/// before returning.
		/// </summary>
		private IEnumerator coGoal(List<Ui_CookingWorkshop_Item> goalItems,List<int> boxOpenIndex,Game_ActivityCookingWorkshop.GiftBoxData[] giftBox)
		{
			var isFinish = FinishGoal(boxOpenIndex);
			if (isFinish)
			{
				_spine.PlayAnimation("gaoxing_2",true);
				Ex.fmod_eventPlay("", "UI/ui_alchemy_uncle_02");
			}
			else
			{
				_spine.PlayAnimation("gaoxing_1",true);
				Ex.fmod_eventPlay("", "UI/ui_alchemy_uncle_01");
			}
			
			var openGoalDic = new Dictionary<int, int>();
			foreach (var gift in giftBox)
			{
				if (gift._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.goal)
				{
					if (boxOpenIndex.Contains(gift._index))
					{
						if (!openGoalDic.ContainsKey(gift._giftData._id))
						{
							openGoalDic.Add(gift._giftData._id,0);
						}

						openGoalDic[gift._giftData._id]++;
					}
				}
			}

			foreach (var uiGoalItem in _goalItems)
			{
				if (openGoalDic.ContainsKey(uiGoalItem._goalId))
				{
					if (openGoalDic[uiGoalItem._goalId] >= uiGoalItem._num)
					{
						uiGoalItem.Finish(true);
					}
				}
			}

			var flyIconList = new List<Image>();
			
			for (int i = 0; i < goalItems.Count; i++)
			{
				Action action = () =>
				{
					_spine.PlayAnimation("ruguo", true);
				};
				var flyIcon = GameObject.Instantiate(goalItems[i].rIcon,transform);
				flyIconList.Add(flyIcon);
				flyIcon.transform.position = goalItems[i].rIcon.transform.position;
				// Only the last icon of a completing draw gets the high end effect.
				FxFlyTween(flyIcon,goalItems[i].transform.position,action,isFinish && i == goalItems.Count - 1);
				if (i != goalItems.Count - 1)
				{
					yield return new WaitForSecondsRealtime(_goalFlyDelayTime);
				}
			}

			//等待飞花动画播放完毕
			while (flyIconList.Count > 0)
			{
				Game_ExFunc.removeNull(flyIconList);
				yield return null;
			}

			var isFlyEnd = false;
			//目标漂亮效果和剩余奖品效果
			if (isFinish)
			{
				_spine.PlayAnimation("jiaoban", false, () =>
				{
					_spine.PlayAnimation("huxi", true);
				}).Event += (trackEnter, e) =>
				{
					if (e.Data.Name == "jiaoban")
					{
						isFlyEnd = true;						
					}
				};
			}
			else
			{
				_spine.PlayAnimation("huxi", true);	
				isFlyEnd = true;
			}
			while (!isFlyEnd)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Shows the big prize that Awarding stored in _bigItemData, then opens every box not yet
		/// opened with the bomb effect and a shake. It waits for each open callback and a short
		/// pause.
		/// </summary>
		private IEnumerator coFinishGoal(List<Ui_CookingWorkshop_Item> openItems,List<int> boxOpenIndex,int boxIndex)
		{
			//奖励框
			var giftArray = new CompositeItemData[]
			{
				_bigItemData,
			};
			// Input is turned on while the award window is up so it can be closed; its callback
			// turns input off again for the rest of coOpen.
			UIEventSystem.EnableInput = true;
			Ex.fmod_eventPlay("", "UI/ui_alchemy_whoosh_02");
			Season2.AComCanvas<Ui_AwardWindow>.instance.Show(
				giftArray, Ui_AwardWindow.eAwardLayer.high,
				() =>
				{
					UIEventSystem.EnableInput = false;
				}, "ui_congratulationsOnGetting"
			);
			while (Season2.AComCanvas<Ui_AwardWindow>.IsShowing())
			{
				yield return null;
			}
			//当前礼盒数据
			var giftBox = GActivity_CookingWorkshop.rInfo.rwCurGiftBox;
			
			//剩余箱子开动效
			List<Ui_CookingWorkshop_Item> openItem = new List<Ui_CookingWorkshop_Item>();
			foreach (var gift in giftBox)
			{
				if (!boxOpenIndex.Contains(gift._index))
				{
					var item = _itemList[gift._index];
					openItems.Add(item);
					boxOpenIndex.Add(gift._index);
					openItem.Add(item);
					item.Open((
						() =>
						{
							openItem.Remove(item);
						}
					), false);
				}
			}
			_fxFinishBomb.gameObject.SetActive(true);
			_fxFinishBomb.Play(true);
			_rightTrans.DOShakePosition(0.2f,_hammerShakeStrength,_hammerShakeVibrato).SetUpdate(true);
			
			Ex.fmod_eventPlay("", "UI/ui_alchemy_highlight_03");

			while (openItem.Count > 0)
			{
				yield return null;
			}
			
			yield return new WaitForSecondsRealtime(0.3f);
		}

		/// <summary>
		/// Shows the merged prize list that Awarding put into _compositeItemDatas and waits until
		/// the window closes, with the same input switching as coFinishGoal.
		/// </summary>
		private IEnumerator coShowAwardView(List<Ui_CookingWorkshop_Item> openItems,List<int> boxOpenIndex,List<int> awardList)
		{
			//打开奖励框
			UIEventSystem.EnableInput = true;
			Ex.fmod_eventPlay("", "UI/ui_alchemy_whoosh_01");
			Season2.AComCanvas<Ui_AwardWindow>.instance.Show(
				_compositeItemDatas.ToArray(), Ui_AwardWindow.eAwardLayer.low,
				() =>
				{
					UIEventSystem.EnableInput = false;
				}, "ui_congratulationsOnGetting"
			);
			while (Season2.AComCanvas<Ui_AwardWindow>.IsShowing())
			{
				yield return null;
			}
		}

		/// <summary>
		/// Moves the view to the board that Awarding prepared. A board at tier 0 in bonus mode gets
		/// a longer transition that scrolls the prize ladder out by two rows and back to 0. Any
		/// other tier within range gets the plain transition. Otherwise the over panel is shown.
		/// </summary>
		private IEnumerator coResetGame()
		{
			var curCfg = GActivity_CookingWorkshop.rInfo.rCurCfg;
			var curIndex = GActivity_CookingWorkshop.rInfo.rwCurIndex;
			if (curIndex == 0 && GActivity_CookingWorkshop.rInfo.IsBonus)
			{
				Ex.fmod_eventPlay("", "UI/ui_alchemy_transition");
				_ani.Play("resetBegin",0,0);
				_prizeScrollRect.enabled = false;
				var offPos = _prizeItem._offPosY;
				var curContentPos = _prizeContent.anchoredPosition.y + (-offPos * 2);
				_prizeContent.DOAnchorPosY(curContentPos , _aniTime).SetUpdate(true).SetEase(Ease.InBack);
				yield return new WaitForSecondsRealtime(_aniTime);

				// The smoke effect and extra 0.2 s wait play only when the prize panel is still in
				// the "noBonus" state, meaning this reset is the one that enters bonus mode;
				// RefreshLevel then switches the state.
				if (GActivity_CookingWorkshop.rInfo.rwCurIndex == 0 && GActivity_CookingWorkshop.rInfo.IsBonus && _prizeState.rCurId == "noBonus")
				{
					_fxPrizeBonus.gameObject.SetActive(true);
					Ex.fmod_eventPlay("", "UI/ui_alchemy_smoke");
					yield return new WaitForSecondsRealtime(0.2f);//从原生转到bonous理应再等0.2
				}
				RefreshItems();
				RefreshLevel();
				foreach (var goalItem in _goalItems)
				{
					goalItem.PlayerResetFx();
				}
				_ani.Play("resetClose",0,0);
				// The content is placed two rows away before the tween back to 0, so the new
				// ladder slides in from the side opposite to where the old one left.
				var startVal = offPos * 2;
				var curPosYPos = _prizeContent.anchoredPosition;
				curPosYPos.y = startVal;
				_prizeContent.anchoredPosition = curPosYPos;
				yield return null;
				_prizeContent.DOAnchorPosY(0f , _aniTime).SetUpdate(true).SetEase(Ease.InOutBack);
				yield return new WaitForSecondsRealtime(_aniTime);
				_prizeScrollRect.enabled = true;
			}
			else if (curIndex < curCfg.Length)
			{
				Ex.fmod_eventPlay("", "UI/ui_alchemy_transition");
				_ani.Play("resetBegin",0,0);
				yield return new WaitForSecondsRealtime(_aniTime);
				RefreshItems();
				RefreshLevel();
				foreach (var goalItem in _goalItems)
				{
					goalItem.PlayerResetFx();
				}
				_ani.Play("resetClose",0,0);
				yield return new WaitForSecondsRealtime(_aniTime);					
			}
			else
			{
				_over.SetActive(true);
			}
		}

		/// <summary>
		/// 计算抽到的奖励
		/// </summary>
		/// <returns></returns>
		protected List<int> Awarding()
		{
			// The selected box is handled first, then the 3×3 neighbours, so the chosen box always
			// gets its prop roll and chain first.
			var awardList = new List<Ui_CookingWorkshop_Item>();
			awardList.Add(_curSelectItem);
			//奖励列表
			if (_highTicketBoxItem.Count > 0)
			{
				awardList.AddRange(_highTicketBoxItem);
			}
			//计算奖励列表
			List<int> addGiftIndexList = new List<int>();
			//获取已开奖励序号
			var boxOpenIndexList = GActivity_CookingWorkshop.rInfo.rwGiftBoxOpenIndex;
			foreach (var item in awardList)
			{
				boxOpenIndexList.Add(item._giftBoxData._index);
				//添加抽奖奖励到奖励列表，如果完成目标序列则将当前尚未打开的奖品道具加入列表
				if (!addGiftIndexList.Contains(item._giftBoxData._index))
				{
					addGiftIndexList.Add(item._giftBoxData._index);
					//随机生产道具
					Game_ActivityCookingWorkshop.eCookingWorkshopPropType retType;
					// Every newly chosen box may roll a prop. When one is rolled, it is written to
					// the view data and to rInfo, and the prop count for its type is increased.
					var propData = GActivity_CookingWorkshop.rInfo.randProp(out retType);
					if (propData != null)
					{
						item._giftBoxData._propData = propData;
						GActivity_CookingWorkshop.rInfo.SetGiftBoxProp(item._giftBoxData._index, propData);
						GActivity_CookingWorkshop.rInfo.AddPropNum(retType);
					}
				}

				// Once the goal is complete, every remaining box is collected and later choices
				// are not processed. A prop chain that completes the goal also ends the loop.
				if (FinishGoal(boxOpenIndexList))
				{
					GetRemainGift(addGiftIndexList);
					break;
				}
				else if (item._giftBoxData._propData != null)
				{
					if (GetCurOpenGift(addGiftIndexList, item))
					{
						break;
					}
				}
			}

			//奖品列表
			var giftBox = GActivity_CookingWorkshop.rInfo.rwCurGiftBox;
			var prizePool = GActivity_CookingWorkshop.rInfo._prizePool;
			List<CompositeItemData> oldCompositeItemDatas = new List<CompositeItemData>();
			// Identical prizes are merged by type, id and item data. Two boxes giving 5 of the
			// same item become one entry of 10. Cloning keeps the pool's own data from being
			// changed by the summing.
			foreach (var addIndex in addGiftIndexList)
			{
				var giftData = giftBox[addIndex];
				GActivity_CookingWorkshop.rInfo.AddGiftBoxOpen(addIndex);
				if (giftData._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.prize)
				{
					var prizeData = prizePool.find(val => val._prizeId == giftData._giftData._id);
					if (prizeData != null)
					{
						var find =  oldCompositeItemDatas.Find(val=>val.typeStr == prizeData._item.typeStr && val.itemID == prizeData._item.itemID && val.rwItemData == prizeData._item.rwItemData);
						if (find == null)
						{
							find = prizeData._item.deepClone();
							oldCompositeItemDatas.Add(find);
						}
						else
						{
							find.num += prizeData._item.num;
						}
					}
				}
			}
			//添加获取
			_compositeItemDatas.Clear();
			foreach (var compositeItemData in oldCompositeItemDatas)
			{
				AddItem(compositeItemData);
				// The log line is the type, then the id if present, then the count, joined by "+".
				var log = "" + compositeItemData.typeStr;
				if (Ex.isNotNull(compositeItemData.itemID))
				{
					log = log + "+" + compositeItemData.itemID;
				}
				log = log + "+" + compositeItemData.num;
                Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource, "烧烤打工", log);//游戏运转日志 
            }

			//开大奖
			if (FinishGoal(GActivity_CookingWorkshop.rInfo.rwGiftBoxOpenIndex))
			{
                var curCfg = GActivity_CookingWorkshop.rInfo.rCurCfg;
				var itemData = curCfg[Ex.min(GActivity_CookingWorkshop.rInfo.rwCurIndex, curCfg.Length - 1)]._bigPrize;
				Game_CompositeItem.AddItem(itemData);
				_bigItemData = itemData.deepClone();
				var log = "" + itemData.typeStr;
				if (Ex.isNotNull(itemData.itemID))
				{
					log = log + "+" + itemData.itemID;
				}
				log = log + "+" + itemData.num;
                Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource, "烧烤打工", log);//游戏运转日志 
				GActivity_CookingWorkshop.rInfo.rwCurIndex++;
				if (GActivity_CookingWorkshop.rInfo.rwCurIndex < curCfg.Length)
				{
					GActivity_CookingWorkshop.rInfo.ResetGiftBoxData();					
				}
				else
				{
					if (!GActivity_CookingWorkshop.rInfo.IsBonus)
					{
						GActivity_CookingWorkshop.rInfo.IsBonus = true;
					}
					if (GActivity_CookingWorkshop.rInfo.IsBonus)
					{
						GActivity_CookingWorkshop.rInfo.rwCurIndex = 0;
					}
					GActivity_CookingWorkshop.rInfo.ResetGiftBoxData();
				}
			}
			//票减1
			GActivity_CookingWorkshop.rInfo.AddTicket(_isHighTicket,-1);
			//存档
			Game_SaveLoad.save();
			RefreshTicket();
			return addGiftIndexList;
		}

		/// <summary>
		/// Grants the item and adds it to the list shown by coShowAwardView, merging entries with
		/// matching type, id and item data by summing num.
		/// </summary>
		private void AddItem(CompositeItemData itemData)
		{
			Game_CompositeItem.AddItem(itemData);
			var find = _compositeItemDatas.Find(val=>val.typeStr == itemData.typeStr && val.itemID == itemData.itemID && val.rwItemData == itemData.rwItemData);
			if (find == null)
			{
				var newItem = itemData.deepClone();
				_compositeItemDatas.Add(newItem);
			}
			else
			{
				find.num += itemData.num;
			}
		}

		/// <summary>
		/// 检查目标是否达成
		/// </summary>
		protected bool FinishGoal(List<int> openIndex)
		{
			// With no goal boxes on the board this returns true.
			foreach (var goal in _goalIndex)
			{
				if (!openIndex.Contains(goal))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 将剩余打开列表添加出去
		/// </summary>
		protected void GetRemainGift(List<int> addGiftIndexList)
		{
			var giftBoxData = GActivity_CookingWorkshop.rInfo.rwCurGiftBox;
			for (var i = 0; i < giftBoxData.Length; i++)
			{
				if (!GActivity_CookingWorkshop.rInfo.rwGiftBoxOpenIndex.Contains(i) &&
				    !addGiftIndexList.Contains(giftBoxData[i]._index))
				{
					addGiftIndexList.Add(giftBoxData[i]._index);
				}
			}
		}

		/// <summary>
		/// 按道具列表继续开启
		/// </summary>
		protected bool GetCurOpenGift(List<int> addGiftIndexList, Ui_CookingWorkshop_Item item)
		{
			var propData = item._giftBoxData._propData;
			if (GetPropOpenGiftItem(addGiftIndexList, propData,item._giftBoxData._index))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Follows a prop across its whole row, and also its whole column for a cross shape,
		/// through GetPropGiftItem. The walk returns true as soon as a reached goal box completes
		/// the goal.
		/// </summary>
		protected bool GetPropOpenGiftItem(List<int> addGiftIndexList, Game_ActivityCookingWorkshop.GiftData propData, int index)
		{
			var cfg = GActivity_CookingWorkshop.rInfo._propPool.find(val => val._propId == propData._id);
			bool horizontal = false;
			bool vertical = false;
			if (cfg._type == Game_ActivityCookingWorkshop.eCookingWorkshopPropType.crossShaped)
			{
				horizontal = true;
				vertical = true;
			}
			else if (cfg._type == Game_ActivityCookingWorkshop.eCookingWorkshopPropType.transverseLine)
			{
				horizontal = true;
			}
			var  x = index % GActivity_CookingWorkshop.rInfo._wh.x;
			var y = index / GActivity_CookingWorkshop.rInfo._wh.x;
			if (horizontal)
			{
				// The row scan includes the prop box itself; it is already collected, so
				// GetPropGiftItem skips it.
				for (int i = 0; i < GActivity_CookingWorkshop.rInfo._wh.x; i++)
				{
					var newIndex =  y * GActivity_CookingWorkshop.rInfo._wh.x + i;
					if (GetPropGiftItem(addGiftIndexList, newIndex))
					{
						return true;
					}
				}
			}
			if (vertical)
			{
				for (int i = 0; i < GActivity_CookingWorkshop.rInfo._wh.y; i++)
				{
					var newIndex = i * GActivity_CookingWorkshop.rInfo._wh.x + x;
					if (GetPropGiftItem(addGiftIndexList, newIndex))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Collects one box for a prop chain and returns true if that completes the goal. Each
		/// index is added before any recursion, which stops the mutual recursion with
		/// GetPropOpenGiftItem from visiting a box twice.
		/// </summary>
		protected bool GetPropGiftItem(List<int> addGiftIndexList, int index)
		{
			if (GActivity_CookingWorkshop.rInfo.rwGiftBoxOpenIndex.Contains(index))
			{
				return false;
			}

			if (addGiftIndexList.Contains(index))
			{
				return false;
			}

			addGiftIndexList.Add(index);
			var item = _itemList.Find(val => val._giftBoxData._index == index);
			if (item != null)
			{
				Game_ActivityCookingWorkshop.eCookingWorkshopPropType retType;
				var propData = GActivity_CookingWorkshop.rInfo.randProp(out retType);
				if (propData != null)
				{
					item._giftBoxData._propData = propData;
					GActivity_CookingWorkshop.rInfo.SetGiftBoxProp(item._giftBoxData._index, propData);
					GActivity_CookingWorkshop.rInfo.AddPropNum(retType);
				}
			}

			var giftBoxData = GActivity_CookingWorkshop.rInfo.rwCurGiftBox;
			// A box that rolled a prop spreads the chain along its own line; only a box without a
			// prop is checked here as a goal.
			if(giftBoxData[index]._propData != null)
			{
				if(GetPropOpenGiftItem(addGiftIndexList,giftBoxData[index]._propData,index))
				{
					return true;					
				}
			}
			else if (giftBoxData[index]._giftData._type == Game_ActivityCookingWorkshop.eGiftBoxType.goal)
			{
				// The collected indices are copied into rwGiftBoxOpenIndex so FinishGoal sees
				// them.
				var curOpenIndexList = GActivity_CookingWorkshop.rInfo.rwGiftBoxOpenIndex;
				foreach (var addGiftIndex in addGiftIndexList)
				{
					if (!curOpenIndexList.Contains(addGiftIndex))
					{
						curOpenIndexList.Add(addGiftIndex);
					}
				}
				if(FinishGoal(curOpenIndexList))
				{
					GetRemainGift(addGiftIndexList);
					return true;					
				}
			}
			return false;
		}
		
		/// <summary>
		/// Flies flyIcon from beginPos to _flyEndPot along a Catmull-Rom curve over 1 s of unscaled
		/// time. At the end it destroys the icon, together with the trail effect parented to it,
		/// spawns a burst that removes itself after 1 s, and invokes onEnd.
		/// </summary>
		public void FxFlyTween(Image flyIcon,Vector3 beginPos,Action onEnd,bool isHighFx)
		{
			var fxTrans = flyIcon.transform;
			var fxGo = GameObject.Instantiate(_fxGoalFly.loaded,flyIcon.transform);
			fxTrans.transform.position = beginPos;
			var paths = new Vector3[3];
			paths[0] = beginPos;
			paths[2] = _flyEndPot.transform.position;
			var ratio = UnityEngine.Random.Range(0.5f, 0.8f);
			// The middle point sits between the ends, weighted toward the start. With ratio 0.6 it
			// is 0.6·start + 0.4·end. It is then lifted by 0.1–0.3 × 0.45 or dropped by 0.1–0.3 ×
			// 0.55, so curves bend up or down at random.
			paths[1] = paths[0] * ratio + paths[2] * (1 - ratio) + Vector3.up * UnityEngine.Random.Range(0.1f, 0.3f) * (UnityEngine.Random.Range(0, 2) - 0.55f);
			var time = 1f;
			fxTrans.DOPath(paths, time,PathType.CatmullRom, PathMode.Full3D, 10).SetUpdate(true).SetEase(Ease.InQuad)
                .OnComplete(()=>
                {
	                fxTrans.gameObject.safeDestory();
	                CommonCode.RefGameObject endRef = null;
	                if (isHighFx)
	                {
		                endRef = _fxGoalFlyHighEnd;
		                Ex.fmod_eventPlay("", "UI/ui_alchemy_highlight_02");
	                }
	                else
	                {
		                endRef = _fxGoalFlyEnd;
		                Ex.fmod_eventPlay("", "UI/ui_alchemy_highlight_01");
	                }
		            var fxBomb = GameObject.Instantiate(endRef.loaded,transform);
		            fxBomb.transform.position = _flyEndPot.transform.position;
		            Ex.delayCallAbs(1f,()=>
		            {
			            if (fxBomb)
			            {
				            fxBomb.safeDestory();
			            }
		            });
		            onEnd?.Invoke();
	            });
		}
        
		/// <summary>
		/// Leaves for the shop's gift package page. The activity UI is destroyed and the battle UI
		/// hidden before the shop is created, and the time scale is set close to zero afterwards.
		/// </summary>
		public void BtnJumpShop()
		{ 
			if (Glb<Ui_GameActivity>.hasInst)
			{
				Glb<Ui_GameActivity>.Inst.ui_destroy();
			}

			if (Glb<Ui_Battle>.hasInst)
			{
				Glb<Ui_Battle>.Inst.gameObject.SetActive(false);
			}
			Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded).SendMessage("JumGift",
				"cookingWorkshopPackage", SendMessageOptions.DontRequireReceiver);
			Game_ExFunc.timeScaleSet(0.000001f);
		}
	}
}
