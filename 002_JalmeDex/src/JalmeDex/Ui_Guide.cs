/*
 * Shows one guide overlay at a time: the static calls create it from the "ui/Ui_Guide" prefab on
 * demand and forward to that single instance. init reads a GuideInfos and sets up, in this order,
 * the corner frame and message, the character's Spine data and position, the clickable blocks and
 * highlight, the tap or drag hand hint, the dim mask and a short screen lock. Pointer, block, drag
 * and keyboard handlers pass the interaction to the caller's onOpSucc and then, unless a
 * text-input step is pending, call moveOut. moveOut plays the exit animation, fades the groups and
 * destroys the object. _isMoveOut stops late Spine callbacks from acting after that. changeId
 * cancels old speech chains, and lockKey lets only the newest lock release the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Shimmer;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Event = Spine.Event;

namespace JalmeDex{
	//新手提示优化，个性模块引导提示
	public class Ui_Guide : Ui_Generic, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		/// <summary>
		/// The single live overlay; Unity's overloaded equality makes it compare to null once its
		/// GameObject is destroyed, so isInGuide turns false after moveOut finishes too.
		/// </summary>
		private static Ui_Guide _inst;
		public static bool isInGuide() => _inst!=null;
		/// <summary>
		/// The caller's animDataId is always overwritten: 0 when the season check passes, otherwise
		/// 1. init runs before Listener, so every call also rebinds the keyboard action.
		/// </summary>
		public static void showGuide(GuideInfos info, EInputAction input = EInputAction.None)
		{
			if(_inst == null)
			{
				var go = UnityEngine.Object.Instantiate(ResLoader.Load<GameObject>("ui/Ui_Guide"));
				_inst = go.GetComponent<Ui_Guide>();
			}

			if(Check.isSeasonUnlocked()){
				info.animDataId = 0;
			}else{
				info.animDataId = 1;
			}
			
			_inst.init(info);
			_inst.Listener(input);
		}

		/// <summary>
		/// Reading this alone instantiates the overlay without calling init.
		/// </summary>
		public static Transform rTransform{ 
			get{
				if(_inst == null)
				{
					var go = UnityEngine.Object.Instantiate(ResLoader.Load<GameObject>("ui/Ui_Guide"));
					_inst = go.GetComponent<Ui_Guide>();
				}
				return _inst.transform;
			}
		}
		public static void hideGuide()
		{
			if(_inst == null)
			{
				return;
			}
			_inst.moveOut();
		}

		/// <summary>
		/// Destroys at once instead of playing the exit animation; setting _isMoveOut makes any
		/// Spine Complete callbacks still queued return early.
		/// </summary>
		public static void forceDestroy()
		{
			if(_inst == null){
				return;
			}

			GameObject.DestroyImmediate(_inst.gameObject);
			_inst._isMoveOut = true;
			_inst = null;
		}

		public static void shakeGuideMan()
		{
			if(_inst == null){
				return;
			}
			_inst.shakeMan();
		}

		[SerializeField] private SkeletonGraphic _spineHand;
		[SerializeField] private RectTransform _fxRect;
		[SerializeField] private RectTransform _rectLight;
		[SerializeField] private AnimationCurve _dragCuve;
		[SerializeField] private RectTransform _toolRect;
		[SerializeField] private GameObject _mask;
		[SerializeField] private GameObject[] _styles;
		[SerializeField] private GameObject[] _arrowStyles;
		[SerializeField] private RectTransform[] _opBlocks;
		[SerializeField] private Ui_tool_mask _uiMask;
		[SerializeField] private CanvasGroup _blockAlpha;
		[SerializeField] private CanvasGroup _blockAlpha2;
		[SerializeField] private CanvasGroup _msgAlpha;
		[SerializeField] private CanvasGroup _maskAlpha;
		[SerializeField] private ParticleSystem _fxClick;
		[SerializeField] private ParticleSystem _fxDrag;
		[SerializeField] private Ui_Guide_Input _inputPart;

		/// <summary>
		/// Loops while isHinting, after a one-second realtime delay. Each pass plays an entry
		/// animation, then a looping one while _fxRect slides from start to end over dragTime along
		/// _dragCuve, then an exit animation. isHinting is checked after every wait, so init or a
		/// successful drag stops it part way through.
		/// </summary>
		IEnumerator coDragHint(Vector2 posStart, Vector2 posEnd, float dragTime)
		{
			yield return new WaitForSecondsRealtime(1f);
			_spineHand.gameObject.to(true);
			while(isHinting)
			{
				_fxRect.anchoredPosition = posStart;
				var track = _spineHand.AnimationState.SetAnimation(0, "RC", false);
				yield return CommonCode.Ex.waitAbs(track.Animation.Duration);
				if(!isHinting)
				{
					yield break;
				}

				_spineHand.AnimationState.SetAnimation(0, "XH", true);
				_fxDrag.gameObject.to(true);
				_fxDrag.Simulate(Time.unscaledDeltaTime, restart: true);
				// The tween may outlive this object, so the callback checks for destruction and a
				// stopped hint before moving. Example: val 0.5 with start (0,0) and end (200,100)
				// places the effect at (100,50).
				CommonCode.Ex.fromTo(0f, 1f, (float val)=>{
					if(this == null || !isHinting || _fxRect == null)
					{
						return;
					}
					
					_fxRect.anchoredPosition = posStart + (posEnd - posStart) * val;
				}, dragTime, _dragCuve);
				yield return CommonCode.Ex.waitAbs(dragTime);
				if(!isHinting)
				{
					yield break;
				}

				track = _spineHand.AnimationState.SetAnimation(0, "TC", false);
				yield return CommonCode.Ex.waitAbs(track.Animation.Duration);
				if(!isHinting)
				{
					yield break;
				}
				_fxDrag.gameObject.to(false);
				yield return null;
			}
		}

		/// <summary>
		/// True only when hintPos has two or more points; click handling then defers to
		/// ui_onDraging.
		/// </summary>
		bool _isDrag;
		/// <summary>
		/// Set by init only when there is no hint, enabling ui_onBlockClick.
		/// </summary>
		bool _blockClick;
		/// <summary>
		/// True while a text-input step follows the operation; handlers then skip moveOut, and
		/// confirming the text closes the guide.
		/// </summary>
		bool _isInput;
		/// <summary>
		/// When set, completion goes through press and release handlers instead of clicks.
		/// </summary>
		Action _onPress;
		Action<PointerEventData> _onOpSucc;
		/// <summary>
		/// Also called by OnKeyBoard with null data. The key binding is cleared first, so a key
		/// completes a step once. Drag and press modes return here because their own handlers
		/// finish the step.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData)
		{	
			_nowInput = EInputAction.None;
			_msgGroup?.Destroy();

			if(_isDrag)
			{
				return;
			}

			if(_onPress != null)
			{
				return;
			}

			Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
			
			_onOpSucc?.Invoke(eventData);
			
			if(!_isInput)
			{
				moveOut();
			}
		}

		/// <summary>
		/// Hides the blocks and hand effect before running the caller's press action.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{	
			if(_onPress == null)
			{
				return;
			}

			foreach (var item in _opBlocks)
			{
				item.gameObject.to(false);
			}
			_fxRect.gameObject.to(false);

			_onPress();
		}

		/// <summary>
		/// In press mode the release completes the step.
		/// </summary>
		public void OnPointerUp(PointerEventData eventData)
		{	
			if(_onPress == null)
			{
				return;
			}

			_onOpSucc?.Invoke(eventData);
			
			if(!_isInput)
			{
				moveOut();
			}
		}

		public void ui_onBlockClick(BaseEventData eventData)
		{
			if(!_blockClick)
			{
				return;
			}

			_onOpSucc?.Invoke(eventData as PointerEventData);

			if(!_isInput)
			{
				moveOut();
			}
		}

		/// <summary>
		/// Ignored while the drag hint loop is running.
		/// </summary>
		public void ui_onHintClick(BaseEventData eventData)
		{
			if(isHinting)
			{
				return;
			}

			_onOpSucc?.Invoke(eventData as PointerEventData);
			
			if(!_isInput)
			{
				moveOut();
			}
		}

		bool isHinting;
		/// <summary>
		/// Requires drag mode and a dragged object. Drags whose object sits two levels under
		/// "blockArea" are ignored. The event is stored in Game_ExFunc.rwLastEvtData before the
		/// callback runs.
		/// </summary>
		public void ui_onDraging(BaseEventData eventData)
		{
			if(!_isDrag)
			{
				return;
			}

			var data = eventData as PointerEventData;
			if(data.pointerDrag == null)
			{
				return;
			}
			
			if(data.pointerDrag.transform.parent.parent.name == "blockArea")
			{
				return;
			}

			Game_ExFunc.rwLastEvtData = data;

			_onOpSucc?.Invoke(data);

			if(!_isInput)
			{
				moveOut();
				// Clearing isHinting also ends coDragHint at its next check.
				isHinting = false;
			}
		}

		/// <summary>
		/// Fades the block groups rather than hiding the op blocks, unlike OnPointerDown.
		/// </summary>
		public void ui_onPointDown(BaseEventData eventData)
		{	
			if(_onPress == null)
			{
				return;
			}

			fadeGroup(_blockAlpha, 0);
			fadeGroup(_blockAlpha2, 0);
			_fxRect.gameObject.to(false);

			_onPress();
		}

		public void ui_onPointUp(BaseEventData eventData)
		{	
			if(_onPress == null)
			{
				return;
			}

			foreach (var item in _opBlocks)
			{
				item.gameObject.to(false);
			}
			
			_onOpSucc(eventData as PointerEventData);
			
			if(!_isInput)
			{
				moveOut();
			}
		}

		float _oldTime;
		MessengerGroup _msgGroup;
		EInputAction _nowInput;
		/// <summary>
		/// Debounced to 0.2 s of unscaled time: keys at 10.00 s and 10.15 s handle only the first.
		/// _oldTime updates before the action check, so a non-matching key also restarts the
		/// window.
		/// </summary>
		public void OnKeyBoard(EInputAction input)
		{
			if(!isInGuide())
			{
				return;
			}

			if(Time.unscaledTime - _oldTime < 0.2f)
			{
				return;
			}
			_oldTime = Time.unscaledTime;

			if(_nowInput == EInputAction.None)
			{
				return;
			}

			if(_nowInput == input)
			{
				OnPointerClick(null);
			}
		}

		/// <summary>
		/// Drops the previous listeners and reuses the same MessengerGroup instance; a None action
		/// leaves no key bound.
		/// </summary>
		void Listener(EInputAction input)
		{
			_nowInput = input;
			_msgGroup?.Destroy();
			if(_nowInput != EInputAction.None)
			{
				if(_msgGroup == null)
				{
					_msgGroup = new MessengerGroup();
				}
				_msgGroup.AddListener<EInputAction>(ENotify.KeyBoard, OnKeyBoard);
			}
		}

		public override void ui_destroy()
		{
			_msgGroup?.Destroy();
			base.ui_destroy();
		}

		/// <summary>
		/// The lock coroutine stops with the object, so a lock it took is released here.
		/// </summary>
		public void OnDestroy()
		{
			_nowInput = EInputAction.None;
			_msgGroup?.Destroy();
			if(_isLocked)
			{
				_isLocked = false;
				Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "");
			}
		}

		GameObject _curFrame;
		int _curAnimID;
		Coroutine _dragHintCo;
		/// <summary>
		/// _curStyle must be chosen before refreshManPos and the frame lookup. If posType matches
		/// none of the eight values, the previous style stays.
		/// </summary>
		public void init(GuideInfos info)
		{
			_isDrag = false;
			_blockClick = false;
			_isInput = false;
			_isMoveOut = false;

			_inputPart.gameObject.to(false);
			foreach (var item in _styles)
			{
				item.gameObject.to(false);
			}

			if(!info.isMask)
			{
				_maskAlpha.alpha = 0;
			}
			else
			{
				fadeGroup(_maskAlpha, 0.6f);
			}

			var pos = info.posType;
			if(pos == GuidePos.LeftUp || pos == GuidePos.LeftCenter_Up)
			{
				_curStyle = "tl";
			}
			else if(pos == GuidePos.LeftDown || pos == GuidePos.LeftCenter_Down)
			{
				_curStyle = "bl";
			}
			else if(pos == GuidePos.RightUp || pos == GuidePos.RightCenter_Up)
			{
				_curStyle = "tr";
			}
			else if(pos == GuidePos.RightDown || pos == GuidePos.RightCenter_Down)
			{
				_curStyle = "br";
			}

			_curMsg = info.msg;
			_curFrame = _styles.find((val)=>{
				return val.name == _curStyle;
			});

			// For input steps, onOpSucc is replaced, before it is copied below, so the operation
			// reveals the text field. moveOut is appended to OnInputCfm so confirming closes the
			// guide.
			if(info.OnInputCfm != null)
			{
				fadeGroup(_maskAlpha, 0.6f);
				_isInput = true;

				info.onOpSucc = (PointerEventData data)=>{
					_curFrame.to(false);
					_inputPart.gameObject.to(true);
					_inputPart.SetInputActive(true, info.OnInputCfm);
				};

				info.OnInputCfm += new Action<string>((str)=>{
					moveOut();
				});
			}
			
			_curFrame.uiText("msg").textSetLocal(info.msg, LangPack.rFontS);
			
			// The skeleton reloads only when the id changes; _curAnimID starts at 0, so a first
			// call with 0 keeps the current data.
			if(_curAnimID != info.animDataId)
			{
				_curAnimID = info.animDataId;
				setData(_curAnimID);
			}
			refreshManPos();

			//设置可操作区域
			{
				// NoOp hides blocks 4 and 6 and leaves the rest as the previous guide set them.
				// Indexes 4 to 6 are used, so the array needs at least seven entries.
				if(info.opType == GuideOpType.NoOp)
				{
					_opBlocks[4].gameObject.to(false);
					_opBlocks[6].gameObject.to(false);
				}
				else
				{
					for (int i = 0; i < _opBlocks.Length; ++i)
					{
						// Only the first five blocks have their raycast state switched.
						if(i < 5)
						{
							_opBlocks[i].GetComponent<Image>().raycastTarget = true;
						}
						_opBlocks[i].gameObject.to(true);
					}

					//不可操作
					if(info.opType == GuideOpType.NonOpArea)
					{
						_opBlocks[4].GetComponent<Image>().raycastTarget = false;
					}

					if(info.opArea != null)
					{
						foreach (var item in _arrowStyles)
						{
							item.to(false);
						}

						// opArea[0] is a world centre turned into anchored coordinates through
						// _toolRect, and opArea[1] is a half-size; both are truncated to whole
						// units. Example: a half-size of (100,50) gives blocks 4 and 5 a size of
						// (260,160), the light (230,130) and the mask hole (248,148).
						_toolRect.position = info.opArea[0];
						Vector2 opPos = new Vector2((int)_toolRect.anchoredPosition.x, (int)_toolRect.anchoredPosition.y);
						Vector2 opArea = new Vector2((int)info.opArea[1].x, (int)info.opArea[1].y);
						
						//点击操作区域外无效
						int sizeFix = 60;
						_opBlocks[4].anchoredPosition = opPos;
						_opBlocks[4].sizeDelta = opArea * 2 + Vector2.one * sizeFix;
						_opBlocks[5].sizeDelta = opArea * 2 + Vector2.one * sizeFix;

						{//高亮区域可点击
							// The arrow is the child named exactly like the posType enum value.
							_arrowStyles.find((val)=>{
								return val.name == info.posType.ToString();
							}).to(true);

							_rectLight.sizeDelta = opArea * 2 + Vector2.one * sizeFix * 0.5f;
							
							_uiMask.setMask(opPos, opArea * 2 + Vector2.one * sizeFix * 0.8f);
						}
					}
				}
			}

			_spineHand.gameObject.to(false);
			isHinting = false;
			if(_dragHintCo != null)
			{
				StopCoroutine(_dragHintCo);
				_dragHintCo = null;
			}
			if(_fxDrag.gameObject.activeInHierarchy)
			{
				_fxDrag.gameObject.to(false);
			}

			// One hint point plays a tap loop, with a click effect on each Spine event, and keeps
			// block 4 clickable; isHinting is cleared so ui_onHintClick works. Two or more points
			// start the one-second drag loop and make block 4 let events pass.
			if(info.hintPos != null)
			{
				_spineHand.gameObject.to(false);
				isHinting = true;
				_toolRect.position = info.hintPos[0];
				Vector2 startPos = _toolRect.anchoredPosition;
				_fxRect.anchoredPosition = startPos;
				
				_fxDrag.gameObject.to(false);

				if(info.hintPos.Length < 2)
				{
					isHinting = false;
					_opBlocks[4].GetComponent<Image>().raycastTarget = true;
					_spineHand.AnimationState.SetAnimation(0, "RC", false);
					_spineHand.AnimationState.AddAnimation(0, "DJ", true, 0).Event += (track, e)=>{
						_fxClick.gameObject.to(true);
						_fxClick.Simulate(Time.unscaledDeltaTime, restart: true);
					};
				}
				else
				{
					//这个放开无法点击
					_opBlocks[4].GetComponent<Image>().raycastTarget = false;

					_toolRect.position = info.hintPos[1];
					Vector2 endPos = _toolRect.anchoredPosition;
					_dragHintCo = StartCoroutine(coDragHint(startPos, endPos, 1));
				}
			}
			else
			{
				//最后设置控制台位置，规避误差
				if(info.opArea != null)
				{
					// Placed last so the hand effect sits on the op area centre computed after the
					// block layout.
					_toolRect.position = info.opArea[0];
					Vector2 opPos = _toolRect.anchoredPosition;
					_fxRect.anchoredPosition = opPos;
				}

				_blockClick = true;
			}

			_isDrag = info.hintPos != null && info.hintPos.Length > 1;
			_onPress = info.onPress;
			_onOpSucc = info.onOpSucc;

			// The dim mask shows only when a success callback exists and the step is not a drag.
			if(_onOpSucc == null || _isDrag)
			{
				_mask.to(false);
			}
			else
			{
				_mask.to(true);
			}

			lockScreen();
		}

		[Header("---小老头---")]
		[SerializeField] private SkeletonAnimation _spineGuideMan;
		[SerializeField] private RectTransform[] _poses;
		[SerializeField] private SkeletonDataAsset[] _animDatas;
		[SerializeField] private AnimationCurve _moveCurve;
		/// <summary>
		/// id indexes _animDatas; showGuide only passes 0 or 1.
		/// </summary>
		public void setData(int id = 0)
		{
			_spineGuideMan.skeletonDataAsset = _animDatas[id];
			_spineGuideMan.Initialize(true);
		}

		/// <summary>
		/// _lastStyle, which OnDisable clears, decides between entering and switching. The same
		/// style replays the switch animation. The same second letter, as in "tl" to "bl", moves
		/// the character to the new pose over the switch duration. Otherwise, as in "tl" to "tr",
		/// it snaps and turns to face the other way.
		/// </summary>
		public void refreshManPos()
		{
			float animDelay = 0;
			_spineGuideMan.transform.DOKill();
			if(_lastStyle != string.Empty)
			{
				if(_curStyle == _lastStyle)//不变
				{
					anim_change();
				}
				else if(_curStyle[1] == _lastStyle[1])//换侧
				{
					animDelay = anim_change();
					_spineGuideMan.transform.DOKill();
					_spineGuideMan.transform.DOMove(_poses.find((val)=>{
						return val.name == "pos_" + _curStyle;
					}).position, animDelay).OnComplete(()=>{
						_spineGuideMan.transform.position = _poses.find((val)=>{
							return val.name == "pos_" + _curStyle;
						}).position;
					}).SetUpdate(true);
					DOTween.timeScale = 1;
				}
				else
				{
					CommonCode.Ex.log("不同侧直接刷新（不应出现这种情况）", Color.red);
					_spineGuideMan.transform.position = _poses.find((val)=>{
						return val.name == "pos_" + _curStyle;
					}).position;
					_spineGuideMan.transform.localRotation = _curStyle.Contains("l") ? Quaternion.identity : Quaternion.Euler(0, 180, 0);
					anim_change();
				}
			}
			else
			{//入场
				_spineGuideMan.state.ClearTracks();
				var track = _spineGuideMan.state.SetAnimation(0, "xinshou_rc", false);
				// Alpha stays at 0 for 0.1 s of unscaled time, so the first frame of the entry
				// pose is not seen.
				_spineGuideMan.skeleton.A = 0;
				CommonCode.Ex.delayCallAbsLite(0.1f, () => {
					if(_spineGuideMan != null && _spineGuideMan.isActiveAndEnabled)
					{
						_spineGuideMan.skeleton.A = 1;
					}
				});
				animDelay = track.Animation.Duration;
				_curFrame.to(true);
				track.Complete += (t)=>{
					if(_isMoveOut)
					{
						return;
					}
					
					// One speech loop per 40 units of message height: 130 gives 3 loops.
					int count = (int)_curFrame.uiText("msg").preferredHeight / 40;
					_curFrame.to(true);
					fadeGroup(_msgAlpha, 1, 0.3f);
					anim_speek(count, changeId, () => {
						_spineGuideMan.state.SetAnimation(0, "xinshou_xh", true);
					});
				};
				
				_spineGuideMan.transform.position = _poses.find((val)=>{
					return val.name == "pos_" + _curStyle;
				}).position;
				_spineGuideMan.transform.localRotation = _curStyle.Contains("l") ? Quaternion.identity : Quaternion.Euler(0, 180, 0);
				_blockAlpha.alpha = 0;
				_blockAlpha2.alpha = 0;
				_msgAlpha.alpha = 0;
			}

			_lastStyle = _curStyle;
			{
				fadeGroup(_blockAlpha, 1);
				fadeGroup(_blockAlpha2, 1);
			}
		}

		int changeId = 0;
		/// <summary>
		/// Incrementing changeId makes earlier Complete callbacks and speech chains stop. The
		/// returned duration times the move tween.
		/// </summary>
		float anim_change()
		{
			int animChangeId = ++changeId;
			var trackChange = _spineGuideMan.state.SetAnimation(0, "xinshou_qh", false);
			trackChange.Complete += (track) => {
				if(_isMoveOut)
				{
					return;
				}

				if(animChangeId != changeId)//防止换侧时同时播放入场会多次喊话
				{
					return;
				}

				int count = (int)_curFrame.uiText("msg").preferredHeight / 40;
				_curFrame.to(true);
				fadeGroup(_msgAlpha, 1, 0.3f);
				anim_speek(count, changeId, () => {
					_spineGuideMan.state.SetAnimation(0, "xinshou_xh", true);
				});
			};

			return trackChange.Animation.Duration;
		}
		
		bool _isMoveOut;
		/// <summary>
		/// Plays the speech animation count times by recursion, with audio only on the first pass,
		/// then endCall. A count of 0 calls endCall at once, and a stale id aborts.
		/// </summary>
		void anim_speek(int count = 0, int id = 0, Action endCall = null, bool isPlayAudio = true)
		{
			if(id != changeId)
			{
				return;
			}

			if(count <= 0)
			{
				if(endCall != null)
				{
					endCall();
				}
				return;
			}

			if(isPlayAudio)
			Ex.fmod_play("", Vals_Audio.Inst["onPlayerGuide"]);
			_spineGuideMan.state.SetAnimation(0, "xinshou_sh", false).Complete += (t)=>{
				if(_isMoveOut)
				{
					return;
				}
				if(count  > 0)
				{
					anim_speek(--count, id, endCall, false);
				}
			};
		}

		void shakeMan()
		{
			_spineGuideMan.transform.DOShakePosition(0.5f, 50, 30, 90,false,true).SetUpdate(true);
			_msgAlpha.transform.DOShakePosition(0.5f, 50, 30, 90,false,true).SetUpdate(true);
			DOTween.timeScale = 1;
		}
		
		/// <summary>
		/// Runs once per guide. It turns off the raycast on the first five blocks, fades the groups
		/// over the exit animation, fading the message in 60% of that time, and destroys the object
		/// when the animation completes.
		/// </summary>
		void moveOut()
		{
			if(_isMoveOut)
			{
				return;
			}
			
			_isMoveOut = true;

			for (int i = 0; i < _opBlocks.Length; ++i)
			{
				if(i < 5)
				{
					_opBlocks[i].GetComponent<Image>().raycastTarget = false;
				}
			}
			
			var t = _spineGuideMan.state.SetAnimation(0, "xinshou_tc", false);
			t.TimeScale = 1;
			t.Complete += (track) => {
				if(!_isMoveOut)
				{
					return;
				}
				Ex_GameObject.safeDestory(gameObject);
				_isMoveOut = false;
			};
			
			fadeGroup(_blockAlpha, 0, t.Animation.Duration);
			fadeGroup(_blockAlpha2, 0, t.Animation.Duration);
			fadeGroup(_msgAlpha, 0, t.Animation.Duration * 0.6f);

			if(_maskAlpha.alpha != 0)
			{
				fadeGroup(_maskAlpha, 0, t.Animation.Duration);
			}
			
			if(_fxClick.gameObject.activeInHierarchy)
			{
				_fxClick.gameObject.to(false);
			}
		}

		/// <summary>
		/// Clearing _lastStyle makes the next refreshManPos play the entry animation.
		/// </summary>
		void OnDisable()
		{
			DOTween.Kill(_spineGuideMan);
			DOTween.Kill(_blockAlpha);
			DOTween.Kill(_blockAlpha2);
			DOTween.Kill(_msgAlpha);
			DOTween.Kill(_maskAlpha);

			_lastStyle = string.Empty;
		}

		/// <summary>
		/// Kills any running fade on the group so two fades never compete; it runs on unscaled
		/// time.
		/// </summary>
		void fadeGroup(CanvasGroup group, float endValue, float duration = 0.5f)
		{
			group.DOKill();
			group.DOFade(endValue, duration).SetEase(_moveCurve).SetUpdate(true);
			DOTween.timeScale = 1;
		}

		string _curStyle = string.Empty;
		string _lastStyle = String.Empty;
		string _curMsg = string.Empty;
		int _PosYOffsetRC = 600;

		/// <summary>
		/// Started by name, so the string overload of StopCoroutine can cancel the previous run.
		/// </summary>
		void lockScreen()
		{
			StopCoroutine("guideLocks");
			StartCoroutine("guideLocks");
		}

		int lockKey;
		bool _isLocked;
		/// <summary>
		/// Locks the screen for one realtime second. Only the run whose key is still current
		/// unlocks, so an older lock cannot release a newer one.
		/// </summary>
		IEnumerator guideLocks()
		{
			//伪提示加锁
			float time = 1;
			lockKey++;
			int key = lockKey;
			
			_isLocked = true;
			Game_GlbFunc.screenLock("", true, eScreenLock.none, "");
			yield return new WaitForSecondsRealtime(time);
			if(key == lockKey)
			{
				_isLocked = false;
				Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "");
			}
		}
	}

	/// <summary>
	/// opArea[0] holds the op area centre and opArea[1] its half-size; hintPos[0] is the hint start
	/// and hintPos[1] the drag end.
	/// </summary>
	public class GuideInfos
	{
		public GuidePos posType;
		public Vector3[] opArea;
		public Vector3[] hintPos;
		public Action<PointerEventData> onOpSucc;
		public Action onPress;
		public Action<string> OnInputCfm;
		public string msg = "This is a guide!";
		public bool isMask;
		public GuideOpType opType = GuideOpType.OpArea;
		public int animDataId = 1;
		public GuideInfos(string guideMsg)
		{
			msg = guideMsg;
		}
	}
}
