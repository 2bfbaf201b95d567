/*
 * Runs the perk tree screen. It shows one cached category tree at a time: attack, defence, or a
 * weapon tree keyed by a weapon type name. The player selects a node, then picks, drops or resets
 * perks, paying in gold or gems. Attack, defence and in-use weapon perks are written to the live
 * perk table through Game_SaveLoad.setPerk; every other weapon tree only keeps a comma-separated
 * id list per page group in a saved table. Selection goes through setSelectPerk into showPerkDesc,
 * and refresh redraws the point counters and then calls showPerkDesc again. Refresh snapshots the
 * live perks into Game_SaveLoad._rtOldPerks, and OnDisable or a page switch removes that snapshot
 * from the player before the current perks are applied.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using FENNERA;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
	//升级界面
	public class Ui_Perks : Ui_Generic_ex, IUi_topNavBarTab
	{
		/// <summary>
		/// Multiplier on scroll input in ui_onScroll; a larger value changes the zoom target faster
		/// per wheel step.
		/// </summary>
		[SerializeField] private float _zoomSpd = 2;

		[SerializeField] private Ui_ScrollRect _scrollRect;

		[SerializeField] private Text _perkPoint;
		[SerializeField] private Text _ssnPerkPoint;
		[SerializeField] private Color _colorNormal;
		/// <summary>
		/// Indexed by _curId (0 attack, 1 defence, 2 weapon). Refresh invokes their onClick
		/// handlers to switch trees programmatically.
		/// </summary>
		[SerializeField] private Button[] _startCategoryBtns;
		/// <summary>
		/// Searched by key ("atk", "def", "weapon", "weapon_notUse"); every lookup dereferences the
		/// result, so each of these keys needs an entry.
		/// </summary>
		[SerializeField] private Ui_Perks_ColorSet[] _colorSet;
		[SerializeField] private Image _bg;
		[SerializeField] private Image _bgLight;

		[Header("panel desc")] [SerializeField]
		private GameObject _perkDescCanActive;

		[SerializeField] private GameObject _perkDescActive;
		[SerializeField] private GameObject _perkDescActiveSsn;
		[SerializeField] private GameObject _perkDescDisable;
		[SerializeField] private GameObject _perkDescShadow;
		[SerializeField] private Text[] _perkGameName;
		[SerializeField] private HyperlinkText[] _perkDesc;
		[SerializeField] private Ui_Perks_Select _fxSel_active;
		[SerializeField] private Ui_Perks_Select _fxSel_disable;
		[SerializeField] private Ui_Perks_Select _fxSel_canActive;
		/// <summary>
		/// Matched against a perk's icon name by substring; the first two entries also decide the
		/// 0/1/2 offset into the selection particle arrays.
		/// </summary>
		[SerializeField] private Ui_Perks_SelSpr[] _selSpr;
		/// <summary>
		/// Needs at least seven entries: showPerkCategory toggles indices 0 to 6 per category.
		/// </summary>
		[SerializeField] private GameObject[] _btnCategory;
		[SerializeField] private Text _dropCost;
		[SerializeField] private Text _dropSsnCost;
		[SerializeField] private GameObject _btnPerkReset;
		[SerializeField] private GameObject _btnSsnPerkReset;
		[SerializeField] private Color _colorTextException;
		[SerializeField] private Color _colorTextNormal;
		/// <summary>
		/// Lets OnEnable skip the very first activation, so Refresh runs only on later re-openings.
		/// </summary>
		private bool _firstInit = true;

		[Header("------")] [SerializeField] private ParticleSystem _fxActive;
		[SerializeField] private AnimationCurve _zoomCurve;
		[SerializeField] private AnimationCurve _zoomFixCurve;
		[SerializeField] private Ui_PageGroup _pacgGroup;
		[SerializeField] private GameObject _fxHintItem;
		[SerializeField] private Ui_WeaponType _weaponTypeView;
		[SerializeField] private Button _btnWeaponUse;
		/// <summary>
		/// Element 0 is the reset button's y position for the weapon tree in use, element 1 for any
		/// other weapon tree.
		/// </summary>
		[SerializeField] private float[] _weaponBtnPosY;
		[SerializeField] private Text _weaponBtnLv;
		[SerializeField] private Text _weaponBtnExp;
		[SerializeField] private Image _weaponBtnBar;
		[SerializeField] private Text _textBdRecommend;

		private bool _isInit = false;
		/// <summary>
		/// True while a weapon tree is shown; it switches counters, cost labels and description
		/// panels to the weapon variants.
		/// </summary>
		private bool _isWeapon;
		private Data_Perk _selectPerk;
		private Ui_Perks_Category _curCategory;
		/// <summary>
		/// Index into _startCategoryBtns of the tree shown last, kept so Refresh can reopen the
		/// same tree.
		/// </summary>
		private int _curId = 0;
		private Vector3 _frameDescInitPos;

		/// <summary>
		/// True until Refresh has once auto-picked the tree with the most used perks; the
		/// first-time guide postpones that pick to the next Refresh.
		/// </summary>
		private bool _resetPage = true;
		/// <summary>
		/// Cache of instantiated category trees keyed by category id, so each prefab is
		/// instantiated once and then only shown or hidden.
		/// </summary>
		private Dictionary<string, Ui_Perks_Category> _categoryLoaded = new Dictionary<string, Ui_Perks_Category>(4);

		/// <summary>
		/// Drop cost worked out by showPerkDesc for the selected active perk; ui_btnPerkDrop
		/// charges exactly this value.
		/// </summary>
		private DInt _dropCostVal = 0;

		private Button _curCategoryButton;
		/// <summary>
		/// Starts false, so the first press on the locked weapon button shows no tip and every
		/// later press does.
		/// </summary>
		private bool _canShowTip;

		/// <summary>
		/// Builds every category tree ahead of use, one per frame, by showing each key in turn.
		/// </summary>
		public IEnumerator preload()
		{
			//预加载
			foreach (KeyRefGameObj pair in Vals.Inst._ui_refs._uiPerksCategoryArray)
			{
				showPerkCategory(pair._key);
				yield return null;
			}

			// showPerkCategory rewrites _curId when it switches trees, so it is set back to the
			// attack tree here.
			_curId = 0;
		}

		protected override void onInit()
		{
			// Scrolling changes the zoom target and clears the selection; LateUpdate then eases
			// the viewport toward that target.
			_scrollRect._onScroll += ui_onScroll;

			Ex_GameObject.to(_fxActive.gameObject, false);
		    
		    _weaponTypeView._onClickItemEvent += ui_btnOnClickWeaponType;
		    _weaponTypeView.gameObject.SetActive(false);

            foreach (ParticleSystem fx in _fxSel_active._fxSel)
			    Ex_GameObject.to(fx.gameObject, false);
		    
		    foreach (ParticleSystem fx in _fxSel_canActive._fxSel)
			    Ex_GameObject.to(fx.gameObject, false);
		    
		    foreach (ParticleSystem fx in _fxSel_disable._fxSel)
			    Ex_GameObject.to(fx.gameObject, false);

			// On Steam both the target and the current viewport scale start at _zoomSteamVal, so
			// LateUpdate has no gap to animate on first show.
			if (Vals.Inst._versionType._curVersion == versionType.Steam)
			{
				_scrollRect.viewport.localScale = _zoomSteamVal * Vector3.one;
				_zoom = _zoomSteamVal;
			}
		}

		/// <summary>
		/// Starting zoom on Steam; other builds start at 1, the top of the 0.25 to 1 clamp used by
		/// ui_onScroll.
		/// </summary>
		[SerializeField] private float _zoomSteamVal = 0.5f;
		/// <summary>
		/// Target viewport scale; LateUpdate moves the real scale toward it.
		/// </summary>
		private float _zoom = 1;
		private Vector2 _pivot = new Vector2(0, 0.5f);

		private void OnEnable()
		{
			// The first enable returns without refreshing; every later enable calls Refresh(true).
			if (_firstInit)
			{
				_firstInit = false;
				return;
			}

			Refresh(true);
		}

		/// <summary>
		/// Rebuilds the whole screen state; the argument decides whether the page group widget is
		/// re-initialised too.
		/// </summary>
		private void Refresh(bool isRefreshPageGroup)
		{
			// A copy of the live perks is kept as the snapshot that OnDisable and the page
			// handlers remove from the player before applying new perks.
			Hashtable perks = Game_SaveLoad.getPerks(true);
			if (perks != null)
				Game_SaveLoad._rtOldPerks = new Hashtable(perks);
			// Re-clicking the remembered category button rebuilds that tree before perk state and
			// counters are checked.
			_startCategoryBtns[_curId].onClick.Invoke();
			
			Game_SaveLoad.CheckPerksState();
			bool canPick = Game_SaveLoad.getPerksState();
			// The exception colour marks that points can still be spent, as reported by
			// getPerksState after CheckPerksState.
			_perkPoint.color = canPick ? _colorTextException : _colorTextNormal;
			Ex_GameObject.to(_fxSel_active.gameObject, false);
			Ex_GameObject.to(_fxSel_disable.gameObject, false);
			Ex_GameObject.to(_fxSel_canActive.gameObject, false);
			Ex_GameObject.to(_fxActive.gameObject, false);

			if (Glb<Ui_TopNavBar>.hasInst)
				Ui_TopNavBar.Inst.CheckPerkException();
			
			Ui_TopNavBar.Inst._evtBtnEquip = ui_openUiEquipChange;
			Ui_TopNavBar.Inst._evtBtnForge = ui_openUiForge;

			// guide_perk runs first and, when it starts the guide, this block is skipped while
			// _resetPage stays true. Otherwise each tree from index 1 upward is opened and
			// compared with the starting tree; only a strictly larger used count wins, so ties
			// keep the lower index. Example: attack 3, defence 5, weapon 5 selects index 1.
			if (!guide_perk() && _resetPage)
			{
				_resetPage = false;
				int maxPerks = 0;
				if (_curCategory != null)
					maxPerks = _curCategory.getUsedPerkCount();
				int index = 0;
				for (int i = index + 1; i < _startCategoryBtns.Length; ++i)
				{
					_startCategoryBtns[i].onClick.Invoke();
					if (_curCategory != null)
					{
						if (_curCategory.getUsedPerkCount() > maxPerks)
						{
							maxPerks = _curCategory.getUsedPerkCount();
							index = i;
						}
					}
				}

				_curId = index;
				_startCategoryBtns[index].onClick.Invoke();
			}

			// While this screen is open, interrupt handlers such as the lack-of-gems shop jump
			// close it through ui_destroy.
			Ui_Generic._opOnInterrupt = ui_destroy;

			if (Game_SaveLoad.rwResetPerkCode != (int)Vals.Inst._exVals._resetPerkCode)
				Game_SaveLoad.rwResetPerkCode = (int)Vals.Inst._exVals._resetPerkCode;

			// Callers that come from the page group itself pass false, so the widget is not
			// rebuilt inside its own callback.
			if (isRefreshPageGroup)
			{
				_pacgGroup.Init(
					onSelectPageGroup, 
					onAddPageGroup, 
					Game_SaveLoad.rwCurPerksGroupIndex, 
					Game_SaveLoad.rwPerksGroupUnlockCount,
					Vals.Inst.GetPerksPackMaxCount());
			}

			InitFreeUnUse();

			// The flag passed to every category refresh is true only for weapon trees, i.e. any
			// category other than atk and def.
			_curCategory.refresh(_curCategory.rCategory != category_atk && _curCategory.rCategory != category_def);
		}

		/// <summary>
		/// With isFree fixed to false, the "btnUse" child of the active description panel is shown
		/// and "btnNoUse" hidden, when each is found.
		/// </summary>
		private void InitFreeUnUse()
		{
			bool isFree = false;

			var tran = _perkDescActive.transform.getChildComp<Transform>("btnUse");
			if (tran != null)
				Ex_GameObject.to(tran.gameObject, !isFree);
			tran = _perkDescActive.transform.getChildComp<Transform>("btnNoUse");
			if (tran != null)
				Ex_GameObject.to(tran.gameObject, isFree);
		}
		
		/// <summary>
		/// Returns true only the first time. The guide is marked complete before its coroutine
		/// starts, so it is not offered again even if it is left unfinished.
		/// </summary>
		private bool guide_perk()
		{
			if (Game_SaveLoad.isGuideComplete("_guide_perk"))
				return false;
			
			Game_SaveLoad.setGuideComplete("_guide_perk");
			Game_ExFunc.sendYbEventStatistics("custom", "guide_6");
			Glb.startCo(coGuide_perk());
			return true;
		}
		
		/// <summary>
		/// Two-step guide. It first waits, polling once per frame, until the player taps the
		/// start-perk area, then points at the perk point counter.
		/// </summary>
		private IEnumerator coGuide_perk()
		{
			RectTransform rt = Ui_Guide_PosList.getRect("perkStart");
			Vector3 opArea = new Vector3(96, 96);
			bool bOk = false;
			GuideInfos gi = new GuideInfos("ui_guide_msg_hintClickPerk");
			gi.posType = GuidePos.RightUp;
			gi.opArea = new[] { rt.position, opArea };
			gi.hintPos = new[] { rt.position };
			gi.onOpSucc = (PointerEventData eventData) =>
			{
				// The tapped start perk is the second id in the comma-separated rStartPerkId; for
				// "a,b" the perk "b" is selected, so the list needs at least two ids.
				String[] id = _curCategory.rStartPerkId.Split(',');
				Data_Perk perk = Vals.Inst.getPerk(id[1]);
				setSelectPerk(perk);
				bOk = true;
			};
			Ui_Guide.showGuide(gi, EInputAction.None);
			
			while (!bOk)
				yield return null;

			rt = Ui_Guide_PosList.getRect("perkPoint");
			opArea = new Vector3(160, 128);
			gi = new GuideInfos("ui_guide_msg_hintCostPerkPoint");
			gi.posType = GuidePos.LeftUp;
			gi.opArea = new[] { rt.position, opArea };
			Ui_Guide.showGuide(gi, EInputAction.None);
		}

		private void OnDisable()
		{
			// Nothing is applied while the application is quitting, outside a level, or when there
			// is no living player.
			if (Glb._isQuiting)
				return;

			if (!Game_Level.rIsInLevel)
				return;

			Game_Role role = Game_Level.rwInst.rPlayer;
			if (role == null || !role.rIsAlive)
				return;

			// The snapshot taken in Refresh is removed from the player first, and only then are
			// the current perks applied, so perks that were dropped here do not stay active.
			role.setPerks(Game_SaveLoad._rtOldPerks, false);
			role.setPerks(Game_SaveLoad.getPerks(false), true);
			_searchInput.text = "";
			ClearHintItemList(true);
			
			Game_SaveLoad._rtOldPerks = null;

			_selectPerk = null;
			// The task system receives the total of normal points used plus the points used by the
			// weapon tree currently in use.
			int useCount = Game_SaveLoad.rUsedNormalPerkPoint + Game_SaveLoad.rWeaponPerkPoint(Game_SaveLoad.rwUseWeaponPerk);
			Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.usePerk, 0, useCount);
		}

		/// <summary>
		/// Closes the screen and restores what it paused: time scale, music volume, tween speed and
		/// loot timing, then brings back the battle UI.
		/// </summary>
		public override void ui_destroy()
		{
			Ex_GameObject.to(this.gameObject, false);
			Game_ItemEquip_Save.clearCache();
			Game_ExFunc.timeScaleSet();
			Ex.fmod_volume("bgm", 1f);
			DOTween.timeScale = 1;
			Game_GlbRtData._gStopLootTimeCost = false;

			if (Glb<Ui_Battle>.hasInst)
			{
				Ex_GameObject.to(Ui_Battle.Inst.gameObject, true);
                Ui_Battle.Inst.slowUpdate();
            }
            Ex_GameObject.to(Ui_TopNavBar.Inst.gameObject,false);

			// Saving happens only when auto-save is allowed, after all the restores above.
			if (SaveLoad._allowAutoSave)
				Game_SaveLoad.save();
		}

		public Data_Perk rSelectPerk
		{
			get { return _selectPerk; }
		}

		/// <summary>
		/// A non-null perk plays the select sound; null is the deselect path used by
		/// ui_onDescCancel. Both paths redraw the description and the current tree.
		/// </summary>
		public void setSelectPerk(Data_Perk perk)
		{
			if (perk != null)
				Ex.fmod_play("", Vals_Audio.Inst["onPerkSelect"], default(Vector3));
            _selectPerk = perk;
            showPerkDesc();
			if (_curCategory != null)
				_curCategory.refresh(_curCategory.rCategory != category_atk && _curCategory.rCategory != category_def);
		}

		/// <summary>
		/// "atk" and "def" are the two normal trees; any other category id is a weapon tree named
		/// after an eWeaponType value.
		/// </summary>
		const string category_atk = "atk";
		const string category_def = "def";
		/// <summary>
		/// Name of the category button that opens weapon trees; ui_btnPerkCategory turns it into a
		/// concrete weapon type.
		/// </summary>
		const string category_weapon = "weapon";
		/// <summary>
		/// Name of the button shown while weapon trees are locked; pressing it only shows a tip.
		/// </summary>
		const string category_weapon_lock = "weapon_lock";

		/// <summary>
		/// Shows the tree for categoryId, instantiating and caching it on first use. Colours, side
		/// buttons and _curId change only when a different tree was showing before; the very first
		/// call skips that block.
		/// </summary>
		public void showPerkCategory(string categoryId)
		{
			if (_curCategory != null && !_curCategory.rCategory.Equals(categoryId))
			{
				Ex_GameObject.to(_curCategory.gameObject, false);
				// _curCategory is cleared before deselecting, so setSelectPerk skips the refresh
				// of the tree being hidden.
				_curCategory = null;
				ui_onDescCancel();

				Ui_Perks_ColorSet colorSet = null;
				// Colour choice: attack and defence use their own key, the weapon tree in use uses
				// "weapon", and any other weapon tree uses "weapon_notUse".
				if (categoryId == category_atk || categoryId == category_def)
				    colorSet = _colorSet.find((Ui_Perks_ColorSet val) => { return val._key == categoryId; });
				else if (categoryId == Game_SaveLoad.rwUseWeaponPerk.ToString())
				    colorSet = _colorSet.find((Ui_Perks_ColorSet val) => { return val._key == category_weapon; });
			    else
			        colorSet = _colorSet.find((Ui_Perks_ColorSet val) => { return val._key == "weapon_notUse"; });

				_bg.color = colorSet._bgColor;
				_bgLight.color = colorSet._bgLightColor;

				Check.isSeasonUnlocked();
				// Button layout per tree: attack shows entries 0 and 3, defence 1 and 2, weapon 1,
				// 3 and 4. For the two normal trees, entries 5 and 6 swap on whether the role
				// level is full.
				if (categoryId == category_atk)
				{
					_curId = 0;

					if (_isWeapon)
						_isWeapon = false;

					Ex_GameObject.to(_btnCategory[0], true);
					Ex_GameObject.to(_btnCategory[1], false);
					Ex_GameObject.to(_btnCategory[2], false);

					Ex_GameObject.to(_btnCategory[3], true);
					Ex_GameObject.to(_btnCategory[4], false);
					Ex_GameObject.to(_btnCategory[5], Game_SaveLoad.rIsRoleLvFull);
					Ex_GameObject.to(_btnCategory[6], !Game_SaveLoad.rIsRoleLvFull);

					Ex_GameObject.to(_btnPerkReset, true);
					Ex_GameObject.to(_btnSsnPerkReset, false);

					_btnWeaponUse.gameObject.SetActive(false);
				}
				else if (categoryId == category_def)
				{
					_curId = 1;

					if (_isWeapon)
						_isWeapon = false;

					Ex_GameObject.to(_btnCategory[0], false);
					Ex_GameObject.to(_btnCategory[1], true);
					Ex_GameObject.to(_btnCategory[2], true);

					Ex_GameObject.to(_btnCategory[3], false);
					Ex_GameObject.to(_btnCategory[4], false);
					Ex_GameObject.to(_btnCategory[5], Game_SaveLoad.rIsRoleLvFull);
					Ex_GameObject.to(_btnCategory[6], !Game_SaveLoad.rIsRoleLvFull);

					Ex_GameObject.to(_btnPerkReset, true);
					Ex_GameObject.to(_btnSsnPerkReset, false);

					_btnWeaponUse.gameObject.SetActive(false);
				}
				else
				{
					_curId = 2;
					
					if (!_isWeapon)
						_isWeapon = true;

					Ex_GameObject.to(_btnCategory[0], false);
					Ex_GameObject.to(_btnCategory[1], true);
					Ex_GameObject.to(_btnCategory[2], false);

					Ex_GameObject.to(_btnCategory[3], true);
					Ex_GameObject.to(_btnCategory[4], true);
					Ex_GameObject.to(_btnCategory[5], false);
					Ex_GameObject.to(_btnCategory[6], false);

					Ex_GameObject.to(_btnPerkReset, false);
					Ex_GameObject.to(_btnSsnPerkReset, true);

				    // The use-weapon button appears only on a weapon tree that is not the one in
				    // use; that tree's reset button moves to _weaponBtnPosY[1].
				    _btnWeaponUse.gameObject.SetActive(categoryId != Game_SaveLoad.rwUseWeaponPerk.ToString());
				    
				    RectTransform selfTran = _btnSsnPerkReset.transform as RectTransform;
				    Vector2 selfPos = selfTran.anchoredPosition;
				    selfPos.y = categoryId != Game_SaveLoad.rwUseWeaponPerk.ToString() ? _weaponBtnPosY[1] : _weaponBtnPosY[0];
				    selfTran.anchoredPosition = selfPos;
                }
			}

			// Cache lookup; on a miss the prefab listed under the same key in
			// _uiPerksCategoryArray is instantiated under the scroll content and keeps the
			// prefab's local position.
			_categoryLoaded.TryGetValue(categoryId, out _curCategory);
			if (_curCategory == null)
			{
				KeyRefGameObj refGameObj = Vals.Inst._ui_refs._uiPerksCategoryArray.find((KeyRefGameObj pair) => { return pair._key.Equals(categoryId); });
				CommonCode.Ex.log($"{categoryId}:{refGameObj._val}", Color.red, "");
				_curCategory = GameObject.Instantiate(refGameObj._val.loaded, _scrollRect.content).GetComponent<Ui_Perks_Category>();
				_curCategory.rRectTrans.localScale = Vector3.one;
				_curCategory.rRectTrans.localEulerAngles = Vector3.zero;
                _curCategory.rRectTrans.localPosition = refGameObj._val.loaded.transform.localPosition;
				_curCategory.init(this);
				_categoryLoaded[categoryId] = _curCategory;
				// New trees are hidden right after init and shown just below, along the same path
				// as a cached tree.
				Ex_GameObject.to(_curCategory.gameObject, false);
			}

			Ex_GameObject.to(_curCategory.gameObject, true);
			// Content size and offset are reapplied on every call, so reopening a tree also resets
			// its scroll position.
			_scrollRect.content.sizeDelta = _curCategory.rSize;
			_scrollRect.content.anchoredPosition = _curCategory.rStartOffset;
		}

		/// <summary>
		/// Redraws the point counter, and for weapon trees the level and experience readout, then
		/// the tree, description, weapon type list and recommendation text.
		/// </summary>
		public void refresh()
		{
			// On a weapon tree the point limit is the weapon's level and the used value that
			// tree's spent points; otherwise both come from the normal perk totals.
			DInt perkLimit = _isWeapon ? (DInt)Game_SaveLoad.rWeaponLv(_curCategory.rCategory.toEnum<eWeaponType>("")) : Game_SaveLoad.rTotolNormalPerkPoint;
			DInt perkUsed = _isWeapon ? Game_SaveLoad.rWeaponPerkPoint(_curCategory.rCategory.toEnum<eWeaponType>("")) : Game_SaveLoad.rUsedNormalPerkPoint;

			Text label = _isWeapon ? _ssnPerkPoint : _perkPoint;

		    if (_isWeapon)
		    {
		        if(Game_SaveLoad.rIsWeaponLvFull(_curCategory.rCategory.toEnum<eWeaponType>("")))
		            _weaponBtnLv.textSet("Lv Max", null);
		        else
		        {
		            // Shows "Lv" followed by the level wrapped in a size tag, e.g. level 7 gives
		            // "Lv<size=35>7</size>".
		            _weaponBtnLv.textSet("Lv" + string.Format("<size=35>{0}</size>",
		                                  Game_SaveLoad.rWeaponLv(_curCategory.rCategory.toEnum<eWeaponType>(""))), null);
		        }
                
		        int weaponUpgradeExp = Vals.Inst.getWeaponUpgradeExp(Game_SaveLoad.rWeaponLv(_curCategory.rCategory.toEnum<eWeaponType>("")));
		        // Float division of experience by the amount needed for the next level, capped at
		        // 0.999 so the bar never shows full. Example: 150 of 200 gives 0.75, printed with
		        // the "P1" format such as "75.0%".
		        float expStage = (float)Game_SaveLoad.rWeaponExp(_curCategory.rCategory.toEnum<eWeaponType>("")) / weaponUpgradeExp;
		        expStage = Mathf.Min(expStage, 0.999f);
		        _weaponBtnExp.textSet(expStage.ToString("P1"), null);
		        _weaponBtnBar.fillAmount = expStage;
		    }

			// Shown as "used/limit", e.g. 3 of 5 points gives "3/5".
			label.textSet(string.Format("{0}/{1}", perkUsed, perkLimit), null);

			if (_curCategory != null)
				_curCategory.refresh(_curCategory.rCategory != category_atk && _curCategory.rCategory != category_def);
			showPerkDesc();
		    _weaponTypeView.Refresh();

		    RefreshBdRecommendText();
		}

		/// <summary>
		/// All selection particles are hidden first. With a selected perk, the perk's state picks
		/// the panel and marker, and a base index plus an icon offset picks which particle plays.
		/// </summary>
		private void showPerkDesc()
		{
			foreach (ParticleSystem fx in _fxSel_active._fxSel)
				Ex_GameObject.to(fx.gameObject, false);
			
			foreach (ParticleSystem fx in _fxSel_canActive._fxSel)
				Ex_GameObject.to(fx.gameObject, false);
			
			foreach (ParticleSystem fx in _fxSel_disable._fxSel)
				Ex_GameObject.to(fx.gameObject, false);

			if (_selectPerk != null)
            {
                int screenWidth = Screen.width;
				int screenHeight = Screen.height;
				// _selectPerkScreenPos is set by OnPointerClick before the click is forwarded, so
				// the marker lands on the clicked node.
				Vector3 posTemp = _selectPerkScreenPos;
				Vector3 posDesc = Game_CamMgr.Inst.rCam.ScreenToWorldPoint(posTemp);
				foreach (Text label in _perkGameName)
				    label.textSetLocal(_selectPerk._gameName, LangPack.rFontL);
				foreach (HyperlinkText desc in _perkDesc)
				{
					// The text is emptied first, then the localized description is set and its
					// font size fitted; hyperlink clicks open a description view.
					desc.textSet("", LangPack.rFontS);
					desc.textSetLocal(_selectPerk._desc, LangPack.rFontS);
					desc.MyBestFit();//自动字体
					desc.onHyperlinkClick = (string msg, string title) =>
					{
						Shimmer.Singleton<Shimmer.UIManager>.I.Open<Ui_ExDescView>(title, msg);
					};

				}

				int selectIndex = 0;
				var item = _curCategory.getItem(_selectPerk._id);

				Ui_Perks_SelSpr spr;
				int perk = 0;

				// Attack, defence and the weapon tree in use read the live perk value; other
				// weapon trees count the perk as owned (1) only if its id is in the current page
				// group's saved list.
				if (_curCategory.rCategory == category_atk || _curCategory.rCategory == category_def)
				{
					perk = Game_SaveLoad.getPerk(_selectPerk._id);
				}
				else if (_curCategory.rCategory == Game_SaveLoad.rwUseWeaponPerk.ToString())
				{
					perk = Game_SaveLoad.getPerk(_selectPerk._id);
				}
				else
				{
					Hashtable perkTable = Game_SaveLoad.rWeaponPerkID(Game_SaveLoad.rwCurPerksGroupIndex);
					if (perkTable == null)
						perk = 0;
					else
					{
						String equipPerks = perkTable[_curCategory.rCategory] as String;
						String[] usedPerks = equipPerks.isNotNull() ? equipPerks.Split(',') : new String[] { };
						perk = usedPerks.findIndex((String val)=>{return val == _selectPerk._id;}) < 0 ? 0 : 1;
					}
				}

				// Three states. Unowned and pickable uses the can-activate panel with base 0
				// (attack), 3 (defence) or 6 (weapon). Unowned and blocked uses the disabled panel
				// with base 9. Owned uses the active panel with the attack, defence or weapon
				// base.
				if (perk == 0)
				{
					if (isPerkPickAble(_selectPerk))
					{
						Ex_GameObject.to(_fxSel_active.gameObject, false);
						Ex_GameObject.to(_fxSel_disable.gameObject, false);
						Ex_GameObject.to(_fxSel_canActive.gameObject, true);
						_fxSel_canActive.rRect.position = posDesc;
						Ex_GameObject.to(_perkDescCanActive, true);
						Ex_GameObject.to(_perkDescActive, false);
						Ex_GameObject.to(_perkDescActiveSsn, false);
						Ex_GameObject.to(_perkDescDisable, false);

						if (_curCategory.rCategory == category_atk)
							selectIndex = 0;
						else if (_curCategory.rCategory == category_def)
							selectIndex = 3;
						else
							selectIndex = 6;
					}
					else
					{
						Ex_GameObject.to(_fxSel_active.gameObject, false);
						Ex_GameObject.to(_fxSel_canActive.gameObject, false);
						Ex_GameObject.to(_fxSel_disable.gameObject, true);
						_fxSel_disable.rRect.position = posDesc;
						Ex_GameObject.to(_perkDescCanActive, false);
						Ex_GameObject.to(_perkDescActive, false);
						Ex_GameObject.to(_perkDescActiveSsn, false);
						Ex_GameObject.to(_perkDescDisable, true);
						selectIndex = 9;
					}
				}
				else
				{
					Ex_GameObject.to(_fxSel_disable.gameObject, false);
					Ex_GameObject.to(_fxSel_canActive.gameObject, false);
					Ex_GameObject.to(_fxSel_active.gameObject, true);
					_fxSel_active.rRect.position = posDesc;
					Ex_GameObject.to(_perkDescCanActive, false);
					// Owned perks on weapon trees use the weapon variant of the active panel and
					// its separate drop-cost label.
					Ex_GameObject.to(_perkDescActive, !_isWeapon);
					Ex_GameObject.to(_perkDescActiveSsn, _isWeapon);
					Ex_GameObject.to(_perkDescDisable, false);

					bool isFree = false;
					// Dropping is free below the free-reset role level or during a season battle;
					// otherwise the cost is checkIfRemoveNode's result times _dropPerkCost, e.g. 3
					// times 100 gives 300.
					if (Game_SaveLoad.rwRoleLv < (int) Vals.Inst._exVals._perkResetFreeLevels
					 || SeasonActivity.SABattleManager.rRunning)
						isFree = true;
					_dropCostVal = isFree ? 0 : _curCategory.checkIfRemoveNode(_selectPerk._id, _isWeapon) * (int) Vals.Inst._exVals._dropPerkCost;
					Text dropCost = _isWeapon ? _dropSsnCost : _dropCost;
					dropCost.textSet( _dropCostVal.ToString(), null);
					// The cost label switches colour depending on whether the cost is above the
					// player's gold.
					dropCost.color = _dropCostVal > Game_SaveLoad.rwGold?"#c8253cff".strColor():"#0a1122ff".strColor();

					if (_curCategory.rCategory == category_atk)
						selectIndex = 0;
					else if (_curCategory.rCategory == category_def)
						selectIndex = 3;
					else
						selectIndex = 6;
				}

				// The first sprite set whose key is a substring of the perk's icon name supplies
				// the icon, shadow and light sprites for all three markers.
				spr = _selSpr.find((Ui_Perks_SelSpr val) => { return _selectPerk._icon.Contains(val._key); });
				_fxSel_active._icon.SetSprite(spr._icon);
				_fxSel_active._shadow.SetSprite(spr._shadow);
				_fxSel_active._light.SetSprite(spr._light);
				_fxSel_canActive._icon.SetSprite(spr._icon);
				_fxSel_canActive._shadow.SetSprite(spr._shadow);
				_fxSel_disable._icon.SetSprite(spr._icon);
				_fxSel_disable._shadow.SetSprite(spr._shadow);

				Ui_Perks_ColorSet colorSet;
				if (_curCategory.rCategory != category_atk && _curCategory.rCategory != category_def)
                {
                    if (_curCategory.rCategory == Game_SaveLoad.rwUseWeaponPerk.ToString())
                        colorSet = _colorSet.find((Ui_Perks_ColorSet val) => { return val._key == category_weapon; });
                    else
                        colorSet = _colorSet.find((Ui_Perks_ColorSet val) => { return val._key == "weapon_notUse"; });
                }
				else
                    colorSet = _colorSet.find((Ui_Perks_ColorSet val) => { return val._key == _curCategory.rCategory; });
				_fxSel_active._light.color = colorSet._selectLightColor;

				// The offset is 0 or 1 for the first two sprite keys and 2 otherwise, so indices
				// range from 0 to 11. Each _fxSel array needs at least 12 entries; e.g. a defence
				// perk that can be activated and matches the second key uses 3 + 1 = 4.
				if (_selectPerk._icon.Contains(_selSpr[0]._key))
					selectIndex += 0;
				else if (_selectPerk._icon.Contains(_selSpr[1]._key))
					selectIndex += 1;
				else
					selectIndex += 2;

				Ex_GameObject.to(_fxSel_active._fxSel[selectIndex].gameObject, true);
				// Simulating with restart on unscaled time starts the effect fresh, even while
				// game time is paused or scaled.
				_fxSel_active._fxSel[selectIndex].Simulate(Time.unscaledDeltaTime, true, true);
				
				Ex_GameObject.to(_fxSel_canActive._fxSel[selectIndex].gameObject, true);
				_fxSel_canActive._fxSel[selectIndex].Simulate(Time.unscaledDeltaTime, true, true);
				
				Ex_GameObject.to(_fxSel_disable._fxSel[selectIndex].gameObject, true);
				_fxSel_disable._fxSel[selectIndex].Simulate(Time.unscaledDeltaTime, true, true);
			}
			else
			{
				Ex_GameObject.to(_perkDescCanActive, false);
				Ex_GameObject.to(_perkDescActive, false);
				Ex_GameObject.to(_perkDescActiveSsn, false);
				Ex_GameObject.to(_perkDescDisable, false);
				Ex_GameObject.to(_fxSel_active.gameObject, false);
				Ex_GameObject.to(_fxSel_disable.gameObject, false);
				Ex_GameObject.to(_fxSel_canActive.gameObject, false);
			}

			// The shadow behind the panels is shown only while at least one description panel is
			// active.
			Ex_GameObject.to(_perkDescShadow, _perkDescCanActive.activeSelf || _perkDescActive.activeSelf ||
				_perkDescActiveSsn.activeSelf || _perkDescDisable.activeSelf);
		}

		/// <summary>
		/// Returns false when no points are left, even before cost is considered. Otherwise returns
		/// true if any perk listed in _upgrade is already owned, or if the perk's id appears as a
		/// substring of the tree's start-perk ids.
		/// </summary>
		private bool isPerkPickAble(Data_Perk selectPerk)
		{
			DInt total = _isWeapon ? (DInt)Game_SaveLoad.rWeaponLv(_curCategory.rCategory.toEnum<eWeaponType>("")) : Game_SaveLoad.rTotolNormalPerkPoint;
			DInt used = _isWeapon ? Game_SaveLoad.rWeaponPerkPoint(_curCategory.rCategory.toEnum<eWeaponType>("")) : Game_SaveLoad.rUsedNormalPerkPoint;
			if (used >= total)
				return false;

			String[] connectPerkIds = selectPerk._upgrade;
			for (int i = 0; i < connectPerkIds.Length; ++i)
			{
				String connectPerkId = connectPerkIds[i];
				if (_curCategory.rCategory == category_atk || _curCategory.rCategory == category_def)
				{
					if (Game_SaveLoad.getPerk(connectPerkId) > 0)
						return true;
				}
				else if (_curCategory.rCategory == Game_SaveLoad.rwUseWeaponPerk.ToString())
				{
					if (Game_SaveLoad.getPerk(connectPerkId) > 0)
						return true;
				}
				else
				{
					// Weapon trees that are not in use only have the saved id list, so ownership
					// of a linked perk is checked by its position in that list.
					Hashtable perkTable = Game_SaveLoad.rWeaponPerkID(Game_SaveLoad.rwCurPerksGroupIndex);
					if (perkTable != null)
					{
						String usedPerks = perkTable[_curCategory.rCategory] as String;
						String[] usedPerkIds = usedPerks.isNotNull() ? usedPerks.Split(',') : new String[0];
						if (usedPerkIds.findIndex((String val) => {return val == connectPerkId;}) >= 0)
							return true;
					}
				}
			}

			if (_curCategory.rStartPerkId.Contains(selectPerk._id))
				return true;

			return false;
		}

		#region methods

        private Vector3 _selectPerkScreenPos;
		/// <summary>
		/// The clicked node's screen position is stored before the click is dispatched, because the
		/// selection that follows reads it in showPerkDesc.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData, GameObject sender)
		{
			_selectPerkScreenPos = Game_CamMgr.Inst.rCam.WorldToScreenPoint(sender.transform.position);
				
			UiEvt.onClick(sender);
		}

		public void ui_onScroll(float deltaY)
        {
			// Example: deltaY 1, _zoomSpd 2 and a 0.016 s frame raise the target by 0.032, clamped
			// to the range 0.25 to 1.
			_zoom += deltaY * _zoomSpd * Time.unscaledDeltaTime;
			_zoom = Mathf.Clamp(_zoom, _zoomMin, _zoomMax);
            // Zooming clears the selection, since the markers are placed in world space at
            // selection time.
            ui_onDescCancel();
        }

		const float _zoomMin = 0.25f;
		const float _zoomMax = 1f;
		const float _zoomDis = _zoomMax - _zoomMin;
		/// <summary>
		/// Each frame the scale moves 10% of the remaining gap toward _zoom and stops once within
		/// 0.01. Example: from 1 toward 0.5 it goes 0.95, then 0.905. The markers get the same
		/// scale so they stay aligned with the tree.
		/// </summary>
		void LateUpdate()
		{
			var scale = _scrollRect.viewport.localScale;
			float deltaZoom = _zoom - scale.x;

			if (deltaZoom < -0.01f || deltaZoom > 0.01f)
			{
				scale.x = scale.x + deltaZoom * 0.1f;
				scale.y = scale.x;
				scale.z = scale.x;
				_scrollRect.viewport.localScale = scale;
				_fxSel_active.rRect.localScale = scale;
				_fxSel_disable.rRect.localScale = scale;
				_fxSel_canActive.rRect.localScale = scale;
			}
		}

		/// <summary>
		/// Picks the selected perk. Attack and defence set the live value once the remaining points
		/// cover the cost. Weapon trees append the id to the page group's saved list, and the
		/// weapon tree in use also sets the live value.
		/// </summary>
		public void ui_btnPerkPick()
		{
			if (_curCategory.rCategory == category_atk || _curCategory.rCategory == category_def)
			{
				if (Game_SaveLoad.getPerk(_selectPerk._id) < 1)
				{
					// On attack and defence the remaining points are total minus used; e.g. 10
					// total, 8 used and cost 3 refuses the pick.
					if (_selectPerk._cost > (_isWeapon ? Game_SaveLoad.rWeaponLv(_curCategory.rCategory.toEnum<eWeaponType>(""))- Game_SaveLoad.rWeaponPerkPoint(_curCategory.rCategory.toEnum<eWeaponType>("")) :Game_SaveLoad.rTotolNormalPerkPoint - Game_SaveLoad.rUsedNormalPerkPoint))
                    {
						CommonCode.Ex.log("点数不足");
                        return;
                    }

					Game_SaveLoad.setPerk(_selectPerk._id, 1);
					ui_onDescCancel();
					Ex.fmod_play("", Vals_Audio.Inst["onUiPerkAdd"], default(Vector3));
				}
			}
			else
			{
				Hashtable perkTable = Game_SaveLoad.rWeaponPerkID(Game_SaveLoad.rwCurPerksGroupIndex);
				// When this page group has no saved weapon table yet, a new table is started and
				// written back below.
				if (perkTable == null)
					perkTable = CommonCode.Ex.sync(new Hashtable());
				String equipPerks = perkTable[_curCategory.rCategory] as String;
				String[] equipPerkIds = equipPerks.isNotNull() ? equipPerks.Split(',') : new String[0];
				if (equipPerkIds.findIndex((String val)=> {return val == _selectPerk._id;}) < 0)
				{
					if (((DInt)Game_SaveLoad.rWeaponLv(_curCategory.rCategory.toEnum<eWeaponType>("")) - Game_SaveLoad.rWeaponPerkPoint(_curCategory.rCategory.toEnum<eWeaponType>("")))
					    < _selectPerk._cost)
					{
						CommonCode.Ex.log("点数不足");
						return;
					}

					// The saved list stays comma-separated: an empty list becomes just the id,
					// otherwise ",id" is appended.
					if (equipPerks.isNull())
						equipPerks = _selectPerk._id;
					else
						equipPerks = equipPerks + "," + _selectPerk._id;
					perkTable[_curCategory.rCategory] = equipPerks;
					Game_SaveLoad.setNewAddedPerk(_selectPerk._id);
					Game_SaveLoad.wWeaponPerkID(Game_SaveLoad.rwCurPerksGroupIndex, perkTable);

					if (_curCategory.rCategory == Game_SaveLoad.rwUseWeaponPerk.ToString())
						Game_SaveLoad.setPerk(_selectPerk._id, 1);

					ui_onDescCancel();
					Ex.fmod_play("", Vals_Audio.Inst["onUiPerkAdd"], default(Vector3));
				}
			}

			// Reached on every path except the not-enough-points returns. Deselecting only hides
			// the can-activate marker, so its last position is still valid for placing the
			// activation effect.
			refresh();
			Ex_GameObject.to(_fxActive.gameObject, true);
			_fxActive.transform.position = _fxSel_canActive.rRect.position;
			_fxActive.Simulate(Time.unscaledDeltaTime, true, true);
		}

		/// <summary>
		/// Drops the selected active perk after charging _dropCostVal in gold, or in gems for the
		/// shortfall after confirmation.
		/// </summary>
		public void ui_btnPerkDrop()
		{
			System.Action onSucc = () =>
			{
				Ex.fmod_play("", Vals_Audio.Inst["onPerkDrop"], default(Vector3));
				Game_SaveLoad.removeNewAddedPerkHint();
				if (_curCategory.rCategory == category_atk || _curCategory.rCategory == category_def)
				{
					Game_SaveLoad.setPerk(_selectPerk._id, 0);
				}
				else
				{
					Hashtable perkTable = Game_SaveLoad.rWeaponPerkID(Game_SaveLoad.rwCurPerksGroupIndex);
					if (perkTable != null)
					{
						String equipPerks = perkTable[_curCategory.rCategory] as String;
						String[] perks = equipPerks.isNotNull()?equipPerks.Split(','):new String[0];
						String strNewPerks = "";
						// The remaining ids are joined with commas; the emptied list is stored as
						// an empty string.
						for (int i = 0; i < perks.Length; ++ i)
						{
							if (_selectPerk._id == perks[i])
								continue;
							if (strNewPerks.Length == 0)
								strNewPerks = perks[i];
							else
								strNewPerks = strNewPerks + "," + perks[i];
						}

						perkTable[_curCategory.rCategory] = strNewPerks;
						Game_SaveLoad.wWeaponPerkID(Game_SaveLoad.rwCurPerksGroupIndex, perkTable);
					}

					if (_curCategory.rCategory == Game_SaveLoad.rwUseWeaponPerk.ToString())
						Game_SaveLoad.setPerk(_selectPerk._id, 0);
				}
				// Node checks, deselection, the pick-state check and refresh run in this order
				// after the saved data has changed.
				_curCategory.checkNodes();
				ui_onDescCancel();
				bool canPick = Game_SaveLoad.CheckPerksState();
				refresh();
				// When no point can be spent anymore, the counter goes back to the normal colour
				// and the top bar re-checks its perk warning.
				if (!canPick)
				{
					_perkPoint.color = _colorTextNormal;

					if (Glb<Ui_TopNavBar>.hasInst)
						Ui_TopNavBar.Inst.CheckPerkException();
				}
				Ui_TopNavBar.Inst.showGemGold();

			};
			
			DInt cost = _dropCostVal;
			// A result of 0 means gold covers the cost and it is deducted directly; any other
			// value is the number of gems asked for in the confirmation box.
			DInt needGem = Game_ExFunc.isGoldEnough(cost);
			if (needGem == 0)
			{
				Game_SaveLoad.rwGold = Game_SaveLoad.rwGold - cost;
				onSucc.Invoke();
				return;
			}
			var msg = string.Format(CommonCode.Ex.local("ui_msgBox_msg_lackGold"),needGem);
			Game_ExFunc.popMsgBox("dropPerk", msg, "ok", false, () =>
			{
				// Without enough gems a second box leads to the gem shop, closing this screen
				// first through the interrupt handler set in Refresh.
				if(needGem > Game_SaveLoad.rwGem){
					Game_ExFunc.popMsgBox("dropPerk", "ui_msgBox_msg_lackGem", "ok", false, () => {
						if(Ui_Generic._opOnInterrupt != null){
							Ui_Generic._opOnInterrupt();
						}
						Ui_Battle.Inst.ui_btnShop((int)StoreManager.sTabID.gem);
					});
					return;
				}
				// The gem route takes all remaining gold plus the reported gem amount.
				Game_SaveLoad.rwGold = 0;
				Game_SaveLoad.rwGem = Game_SaveLoad.rwGem - needGem;
				onSucc();
				Game_ExFunc.sendGaSourceEvt(GA_source.gems,GAResourceFlowType.Sink,needGem,GA_itemType.perk,"drop");
			});
		}

		/// <summary>
		/// Resets the current tree. Attack and defence clear their live perks of that category; a
		/// weapon tree deletes its saved list for the current page group. A confirmation box with
		/// the cost comes first.
		/// </summary>
		public void ui_btnPerkReset()
		{
			Hashtable perks = Game_SaveLoad.getPerks(false);
			String[] weaponPerks = null;
			Hashtable perkTable = Game_SaveLoad.rWeaponPerkID(Game_SaveLoad.rwCurPerksGroupIndex);
			if (perkTable != null)
			{
				String equipPerks = perkTable[_curCategory.rCategory] as String;
				weaponPerks = equipPerks.isNotNull() ? equipPerks.Split(',') : new String[0];
			}

			// Nothing happens for attack or defence without live perks, or for a weapon tree with
			// an empty or missing list. Past these checks a weapon tree always has a non-null
			// perkTable, which the removal below relies on.
			if (perks == null && (_curCategory.rCategory == category_atk || _curCategory.rCategory == category_def))
				return;
			if ((weaponPerks == null || weaponPerks.Length == 0) &&
			    (_curCategory.rCategory != category_atk && _curCategory.rCategory != category_def))
				return;
			if (_curCategory == null)
				return;

			ui_onDescCancel();
			System.Action onSucc = () =>
			{
				if (_curCategory.rCategory == category_atk || _curCategory.rCategory == category_def)
				{
					// Keys are copied to an array first, so setPerk can change the perk table
					// without affecting the loop.
					String[] pNames = new String[perks.Count];
					perks.Keys.CopyTo(pNames, 0);
					foreach (String p in pNames)
					{
						Data_Perk info = Vals.Inst.getPerk(p);
						if (info._category.Equals(_curCategory.rCategory))
							Game_SaveLoad.setPerk(info._id, 0);
					}
				}
				else
				{
					// Resetting the weapon tree in use clears every live non-atk/def perk, not
					// just this tree's; any weapon tree then deletes its saved list.
					if (perks != null && _curCategory.rCategory == Game_SaveLoad.rwUseWeaponPerk.ToString())
					{
						String[] pNames = new String[perks.Count];
						perks.Keys.CopyTo(pNames, 0);
						foreach (String p in pNames)
						{
							Data_Perk info = Vals.Inst.getPerk(p);
							if (info._category.Equals(category_atk) ||
							    info._category.Equals(category_def))
								continue;
							Game_SaveLoad.setPerk(info._id, 0);
						}
					}

					perkTable.Remove(_curCategory.rCategory);
					Game_SaveLoad.wWeaponPerkID(Game_SaveLoad.rwCurPerksGroupIndex, perkTable);
				}

				bool canPick = Game_SaveLoad.CheckPerksState();
				refresh();
				if (!canPick)
				{
					_perkPoint.color = _colorTextNormal;

					if (Glb<Ui_TopNavBar>.hasInst)
						Ui_TopNavBar.Inst.CheckPerkException();
				}
				Ui_TopNavBar.Inst.showGemGold();
			};

			// A tree with no used perks returns here after the selection has already been cleared.
			int usedPerk = _curCategory.getUsedPerkCount();
			if (usedPerk == 0)
				return;
			bool isFree = false;
			// The free reset needs the role below the free level and the new-power activity open;
			// otherwise a running season battle makes it free with its own text.
			if (Game_SaveLoad.rwRoleLv < (int) Vals.Inst._exVals._perkResetFreeLevels
			    && Vals_GameActivity.Inst.rIsOpenNewPower)
				isFree = true;
			string costText = CommonCode.Ex.local("ui_msgBox_msg_resetPerksConfirm");
			if (isFree)
				costText = string.Format(CommonCode.Ex.local("ui_msgBox_msg_resetPerksConfirmFree"),
					Vals.Inst._exVals._perkResetFreeLevels);
			else if (SeasonActivity.SABattleManager.rRunning)
			{
				costText = CommonCode.Ex.local("ui_msgBox_msg_saResetPerksConfirmFree");
				isFree = true;
			}
			// Example: 4 used perks at a _dropPerkCost of 50 cost 200; a free reset costs 0.
			ObscuredInt cost = isFree ? 0 : usedPerk * (int) Vals.Inst._exVals._dropPerkCost;
			Game_ExFunc.popMsgBox("resetPerk", string.Format(costText, cost), "yes", false, () =>
			{
				DInt needGem = Game_ExFunc.isGoldEnough(cost);

				if (needGem == 0)
				{
					Game_SaveLoad.rwGold = Game_SaveLoad.rwGold - cost;
					onSucc();
					return;
				}
				var msg = string.Format(CommonCode.Ex.local("ui_msgBox_msg_lackGold"),needGem);
				Game_ExFunc.popMsgBox("resetPerk", msg, "ok", false, () =>
				{
					if(needGem > Game_SaveLoad.rwGem){
						Game_ExFunc.popMsgBox("resetPerk", "ui_msgBox_msg_lackGem", "ok", false, () => {
							if(Ui_Generic._opOnInterrupt != null){
								Ui_Generic._opOnInterrupt();
							}
							Ui_Battle.Inst.ui_btnShop((int)StoreManager.sTabID.gem);
						});
						return;
					}
					Game_SaveLoad.rwGold = 0;
					Game_SaveLoad.rwGem = Game_SaveLoad.rwGem - needGem;
					onSucc();
					Game_ExFunc.sendGaSourceEvt(GA_source.gems,GAResourceFlowType.Sink,needGem,GA_itemType.perk,"reset");
				});
			});
		}

		public void ui_onDescCancel()
		{
			setSelectPerk(null);
		}

		/// <summary>
		/// Button handler for the category tabs. Locked weapon trees only show a tip, and the
		/// weapon tab resolves to a concrete weapon type before the tree is shown.
		/// </summary>
		public void ui_btnPerkCategory(Button sender)
		{
			if (sender.name == category_weapon_lock)
			{
				if (!_canShowTip)
					_canShowTip = true;
				else
					Ex.showTip(CommonCode.Ex.local("tip_unlockWeaponPerks"), Color.yellow, true);
				
				return;
			}
			
		    if (_curCategoryButton != null)
		        (_curCategoryButton.transform as RectTransform).GetComponent<Button>().image.SetNativeSize();

		    _curCategoryButton = sender;

            string category = sender.name;
		    // The weapon tab opens the type chosen in the type list, else the weapon tree in use,
		    // else the main equipped weapon type, else prop_sword.
		    if (category == category_weapon)
		    {
		        if (_weaponTypeView._curSelectItem != null)
		            category = _weaponTypeView._curSelectItem._type.ToString();
                else if (Game_SaveLoad.rwUseWeaponPerk == eWeaponType.empty)
                {
                    if (Game_SaveLoad.rMainEquipType == eWeaponType.empty)
                        category = eWeaponType.prop_sword.ToString();
                    else
                        category = Game_SaveLoad.rMainEquipType.ToString();
                }
				else
                    category = Game_SaveLoad.rwUseWeaponPerk.ToString();
		    }
		    
		    _weaponTypeView.gameObject.SetActive(sender.name == category_weapon);

			showPerkCategory(category);
			refresh();
			// Search highlights are rebuilt for the newly shown tree while the search text is
			// kept.
			RefreshHintItemList();
		}

		/// <summary>
		/// Each of these openers refuses while the backpack cannot be opened, otherwise hides this
		/// screen and shows the target screen.
		/// </summary>
		public void ui_openUiEquipChange()
		{
			if (Check.isCantOpenBackpack())
			{
				Ex.showTip(CommonCode.Ex.local("hint_saCantBackpack"), Color.red, true);
				return;
			}
			Ex_GameObject.to(gameObject, false);
			Ex_GameObject.to(Glb.glbInst(Vals.Inst._ui_refs._uiEquipChange.loaded), true);
		}

		public void ui_openUiForge()
		{
			if (Check.isCantOpenBackpack())
			{
				Ex.showTip(CommonCode.Ex.local("hint_saCantBackpack"), Color.red, true);
				return;
			}
			Ex_GameObject.to(gameObject, false);
			Ex_GameObject.to(Glb.glbInst(Vals.Inst._ui_refs._uiForge.loaded), true);
		}

		public void ui_openUiMagicBook()
		{
			if (Check.isCantOpenBackpack())
			{
				Ex.showTip(CommonCode.Ex.local("hint_saCantBackpack"), Color.red, true);
				return;
			}
			Ex_GameObject.to(gameObject, false);
			GameObject magicBook = Glb.getGlbInst(Vals.Inst._ui_refs._uiMagicBook.loaded);
			// When no magic book instance exists yet, it is created inside a loading screen lock,
			// which is released after the instance is shown.
			if (magicBook == null)
			{
				Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_arenaLoading", () =>
				{
					Ex_GameObject.to(Glb.glbInst(Vals.Inst._ui_refs._uiMagicBook.loaded), true);
					Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink, "", null);
				});
			}
			else
				Ex_GameObject.to(Glb.glbInst(Vals.Inst._ui_refs._uiMagicBook.loaded), true);
		}

		void IUi_topNavBarTab.ShowTab()
		{
			
		}

		void IUi_topNavBarTab.HideTab()
		{
			// Unity's overloaded equality makes a destroyed component compare equal to null, so
			// hiding a destroyed tab is skipped.
			if (this == null)
				return;
			
			Ex_GameObject.to(this.gameObject, false);
		}

		/// <summary>
		/// Page group switch. The old snapshot is removed from the living player, then
		/// Refresh(false) takes a new snapshot without rebuilding the page widget that raised this
		/// call.
		/// </summary>
		private void onSelectPageGroup(int selectGroupID)
		{
			Game_SaveLoad.removeNewAddedPerkHint();
			Game_SaveLoad.rwCurPerksGroupIndex = selectGroupID;
			Game_Role role = Game_Level.rwInst.rPlayer;
			if (role != null && role.rIsAlive)
			{
				role.setPerks(Game_SaveLoad._rtOldPerks, false);
				Game_SaveLoad._rtOldPerks = null;
			}

			Refresh(false);
			// The selection is cleared directly, without setSelectPerk, so no sound plays and the
			// description is redrawn by refresh below.
			_selectPerk = null;
			if (_curCategory != null)
				_curCategory.checkNodes();
			bool canPick = Game_SaveLoad.CheckPerksState();

			Ui_Perks_ColorSet colorSet;
			if (_curCategory.rCategory != category_atk && _curCategory.rCategory != category_def)
			{
			    if (_curCategory.rCategory == Game_SaveLoad.rwUseWeaponPerk.ToString())
			        colorSet = _colorSet.find((Ui_Perks_ColorSet val) => { return val._key == category_weapon; });
                else
                    colorSet = _colorSet.find((Ui_Perks_ColorSet val) => { return val._key == "weapon_notUse"; });
            }
			else
                colorSet = _colorSet.find((Ui_Perks_ColorSet val) => { return val._key == _curCategory.rCategory; });
			_bg.color = colorSet._bgColor;
			_bgLight.color = colorSet._bgLightColor;

            // The use button and the reset button position follow the same rules as in
            // showPerkCategory, since the weapon in use may differ between page groups.
            _btnWeaponUse.gameObject.SetActive(_curCategory.rCategory != category_atk
                && _curCategory.rCategory != category_def
                && _curCategory.rCategory != Game_SaveLoad.rwUseWeaponPerk.ToString());

		    RectTransform selfTran = _btnSsnPerkReset.transform as RectTransform;
		    Vector2 selfPos = selfTran.anchoredPosition;
		    selfPos.y = _curCategory.rCategory != Game_SaveLoad.rwUseWeaponPerk.ToString() ? _weaponBtnPosY[1] : _weaponBtnPosY[0];
		    selfTran.anchoredPosition = selfPos;

			refresh();

			if (!canPick)
			{
				_perkPoint.color = _colorTextNormal;

				if (Glb<Ui_TopNavBar>.hasInst)
					Ui_TopNavBar.Inst.CheckPerkException();
			}
			
			Game_SaveLoad.save();
		}

		/// <summary>
		/// Buys another page group. Gold prices apply while the gold purchase count is below the
		/// gold cost table length, then gem prices while the gem count is below theirs; once both
		/// are used up, nothing happens.
		/// </summary>
		private void onAddPageGroup()
		{
			System.Action onGoldSucc = () =>
			{
				Game_SaveLoad.rwPerkspackGoldRow++;
				if (Ui_TopNavBar.Inst != null)
				{
					Ui_TopNavBar.Inst.showGemGold();
				}
				// The newly bought group becomes current, using index rwPerksGroupUnlockCount - 1
				// right after the purchase counter goes up.
				Game_SaveLoad.rwCurPerksGroupIndex = Game_SaveLoad.rwPerksGroupUnlockCount - 1;
				Game_SaveLoad.save();
				Game_Role role = Game_Level.rwInst.rPlayer;
				if (role != null && role.rIsAlive)
				{
					role.setPerks(Game_SaveLoad._rtOldPerks, false);
					Game_SaveLoad._rtOldPerks = null;
				}
				// Refresh(true) rebuilds the page widget so it shows the new group count.
				Refresh(true);
				_selectPerk = null;
				Game_SaveLoad.removeNewAddedPerkHint();
				if (_curCategory != null)
				{
					_curCategory.refresh(_curCategory.rCategory != category_atk && _curCategory.rCategory != category_def);
					_curCategory.checkNodes();

				}
				bool canPick = Game_SaveLoad.CheckPerksState();
				refresh();
				if (!canPick)
				{
					_perkPoint.color = _colorTextNormal;

					if (Glb<Ui_TopNavBar>.hasInst)
						Ui_TopNavBar.Inst.CheckPerkException();
				}
			};
			if (Game_SaveLoad.rwPerkspackGoldRow < Vals.Inst._exVals._perksGroupGoldCost.Length)
			{
				// Example: with two gold prices, the first two purchases cost element 0 and
				// element 1 in gold, and later ones use the gem table.
				ObscuredInt cost = Vals.Inst._exVals._perksGroupGoldCost[Game_SaveLoad.rwPerkspackGoldRow];
				var msg = string.Format(CommonCode.Ex.local("ui_msgBox_msg_perksPackConfirm"), cost);
				Game_ExFunc.popMsgBox("ui_msgBox_title_perksPackEx", msg, "ok", false,
					() =>
					{
						DInt needGem = Game_ExFunc.isGoldEnough(cost);
						if (needGem == 0)
						{
							Game_SaveLoad.rwGold = Game_SaveLoad.rwGold - cost;
							onGoldSucc();
							return;
						}

						var notice = string.Format(CommonCode.Ex.local("ui_msgBox_msg_lackGold"),needGem);
						Game_ExFunc.popMsgBox("ui_msgBox_title_perksPackEx", notice, "ok", false, () =>
						{
							if(needGem > Game_SaveLoad.rwGem){
								Game_ExFunc.popMsgBox("ui_msgBox_title_perksPackEx", "ui_msgBox_msg_lackGem", "ok", false, () => {
									if(Ui_Generic._opOnInterrupt != null){
										Ui_Generic._opOnInterrupt();
									}
									Ui_Battle.Inst.ui_btnShop((int)StoreManager.sTabID.gem);
								});
								return;
							}
							Game_SaveLoad.rwGold = 0;
							Game_SaveLoad.rwGem = Game_SaveLoad.rwGem - needGem;
							onGoldSucc();
							Game_ExFunc.sendGaSourceEvt(GA_source.gems,GAResourceFlowType.Sink,needGem,GA_itemType.unknown,"unlockPerksPack_gold");
						});
					});
			}
			else if (Game_SaveLoad.rwPerkspackGemRow < Vals.Inst._exVals._perksGroupGemCost.Length)
			{
				ObscuredInt cost = Vals.Inst._exVals._perksGroupGemCost[Game_SaveLoad.rwPerkspackGemRow];
				var msg = string.Format(CommonCode.Ex.local("ui_msgBox_msg_perksPackConfirmGem"), cost);
				Game_ExFunc.popMsgBox("ui_msgBox_title_perksPackEx", msg, "ok", false,
					() =>
					{
						// Gem-priced groups have no gold fallback: too few gems leads straight to
						// the shop box.
						if ((int)cost > Game_SaveLoad.rwGem)
						{
							Game_ExFunc.popMsgBox("ui_msgBox_title_perksPackEx", "ui_msgBox_msg_lackGem", "ok", false, () => {
								if(Ui_Generic._opOnInterrupt != null){
									Ui_Generic._opOnInterrupt();
								}
								Ui_Battle.Inst.ui_btnShop((int)StoreManager.sTabID.gem);
							});
							return;
						}
						Game_SaveLoad.rwGem = Game_SaveLoad.rwGem - cost;
						Ui_TopNavBar.Inst.showGemGold();
						Game_SaveLoad.rwPerkspackGemRow++;

						Game_SaveLoad.rwCurPerksGroupIndex = Game_SaveLoad.rwPerksGroupUnlockCount - 1;
						Game_SaveLoad.save();
						Game_Role role = Game_Level.rwInst.rPlayer;
						if (role != null && role.rIsAlive)
						{
							role.setPerks(Game_SaveLoad._rtOldPerks, false);
							Game_SaveLoad._rtOldPerks = null;
						}
						Refresh(true);
						_selectPerk = null;
						Game_SaveLoad.removeNewAddedPerkHint();
						if (_curCategory != null)
						{
							_curCategory.refresh(_curCategory.rCategory != category_atk && _curCategory.rCategory != category_def);
							_curCategory.checkNodes();

						}
						bool canPick = Game_SaveLoad.CheckPerksState();
						refresh();
						if (!canPick)
						{
							_perkPoint.color = _colorTextNormal;

							if (Glb<Ui_TopNavBar>.hasInst)
								Ui_TopNavBar.Inst.CheckPerkException();
						}
						Game_ExFunc.sendGaSourceEvt(GA_source.gems,GAResourceFlowType.Sink,cost, GA_itemType.unknown,"unlockPerksPack_gem");
					});
			}
		}

        /// <summary>
        /// 返回像素大小
        /// </summary>
        /// <param name="def">tk2dSpriteDefinition实例</param>
        /// <returns></returns>
	    private Vector2 GetPixelSize(tk2dSpriteDefinition def)
	    {
	        // Element 1 of the untrimmed bounds data, divided by the texel size, turns world units
	        // into pixels; e.g. 1.2 / 0.02 gives 60.
	        float untrimmedWidth = def.untrimmedBoundsData[1].x;
	        float untrimmedHeight = def.untrimmedBoundsData[1].y;
	        float width = untrimmedWidth / def.texelSize.x;
	        float height = untrimmedHeight / def.texelSize.y;
	        return new Vector2(width, height);
        }

	    /// <summary>
	    /// Hides every highlight effect but keeps the objects attached to their nodes for reuse,
	    /// then forgets the list; the search text is cleared only when asked.
	    /// </summary>
	    private void ClearHintItemList(bool isClearTextMsg)
	    {
		    if (_hintItemList != null && _hintItemList.Length != 0)
		    {
			    foreach (Ui_Perks_CategoryItem cateGoriItem in _hintItemList)
			    {
				    if (cateGoriItem._fxHint)
					    cateGoriItem._fxHint.gameObject.SetActive(false);
			    }
			    _hintItemList = null;
		    }

		    if (isClearTextMsg)
		    {
			    _searchInput.text = "";
		    }
            
	    }
	    /// <summary>
	    /// Searches the current tree with the input text and shows a highlight on each match,
	    /// creating the highlight once per node.
	    /// </summary>
	    private void RefreshHintItemList(bool isClearTextMsg=false)
	    {
		    ClearHintItemList(isClearTextMsg);
		    string searchText = _searchInput.text;
		    if (searchText.isNotNull())
		    {
			    _hintItemList = _curCategory.SearchDescItem(searchText);
			    if (_hintItemList != null && _hintItemList.Length != 0)
			    {
				    foreach (var cateGoriItem in _hintItemList)
				    {
					    if (cateGoriItem._fxHint == null)
					    {
						    GameObject fxhint = GameObject.Instantiate(_fxHintItem, cateGoriItem.transform);
						    RectTransform rt = fxhint.GetComponent<RectTransform>();
						    rt.anchoredPosition = Vector3.zero;
						    cateGoriItem._fxHint = fxhint;
					    }
                        
					    // The highlight scales with the node sprite's pixel width over 60, using
					    // the background sprite if it is active, else the icon; e.g. 90 px gives
					    // 1.5. With neither active the scale stays 0.
					    float scale = 0;
					    if (cateGoriItem._bg.gameObject.activeSelf)
					    {
						    scale = GetPixelSize(cateGoriItem._bg.GetCurrentSpriteDef()).x / 60;
					    }
					    else if (cateGoriItem._icon.gameObject.activeSelf)
					    {
						    scale = GetPixelSize(cateGoriItem._icon.GetCurrentSpriteDef()).x / 60;
					    }

					    cateGoriItem._fxHint.transform.localScale = new Vector3(scale, scale, scale);
					    cateGoriItem._fxHint.gameObject.SetActive(true);
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// Search box; its text drives the highlights and is cleared when the screen is disabled.
	    /// </summary>
	    [SerializeField]
	    private InputField _searchInput;
	    
	    public void ui_searchInputEnd()
	    {
		    // Empty input removes the highlights but leaves the text alone; otherwise the search
		    // runs and a tip reports the match count or no match.
		    if (_searchInput.text.isNull())
		    {
			    ClearHintItemList(false);
			    return;
		    }
		    RefreshHintItemList();
		    if (_hintItemList != null && _hintItemList.Length != 0)
		    {
			    Ex.showTip(string.Format(CommonCode.Ex.local("hint_perks_seekOut"),_hintItemList.Length),Color.green);
		    }
		    else
		    {
			    Ex.showTip(CommonCode.Ex.local("hint_perks_notFound"),Color.green);
			}
	    }

	    /// <summary>
	    /// Nodes currently highlighted by the search, or null when none.
	    /// </summary>
	    private Ui_Perks_CategoryItem[] _hintItemList;

	    /// <summary>
	    /// Choosing a type in the weapon list switches the weapon tree and clears the new-perk
	    /// hint, without changing which tab button is recorded.
	    /// </summary>
	    public void ui_btnOnClickWeaponType(eWeaponType type)
	    {
		    Game_SaveLoad.removeNewAddedPerkHint();
		    showPerkCategory(type.ToString());
		    refresh();
	    }

	    /// <summary>
	    /// Makes the shown weapon tree the one in use. All live perks outside attack and defence
	    /// are turned off, then every id saved for this tree in the current page group is turned
	    /// on.
	    /// </summary>
	    public void ui_btnUseWeapon()
	    {
		    if (_curCategory == null)
			    return;

		    ui_onDescCancel();
			
			Hashtable perks = Game_SaveLoad.getPerks(false);
			Hashtable weaponPerks = Game_SaveLoad.rWeaponPerkID(Game_SaveLoad.rwCurPerksGroupIndex);
			if (perks != null)
			{
				String[] pNames = new String[perks.Count];
				perks.Keys.CopyTo(pNames, 0);
				
				// Live weapon perks are cleared only when both the live table and the saved weapon
				// table exist.
				if (weaponPerks != null)
				{
					foreach (String p in pNames)
					{
						Data_Perk info = Vals.Inst.getPerk(p);
						if (info._category.Equals(category_atk) || info._category.Equals(category_def))
							continue;
						Game_SaveLoad.setPerk(info._id, 0);
					}
				}
			}

			if (weaponPerks != null)
			{
				String equipPerks = weaponPerks[_curCategory.rCategory] as String;
				String[] perksUse = equipPerks.isNotNull() ? equipPerks.Split(',') : new String[0];
				foreach (String p in perksUse)
				{
					Game_SaveLoad.setPerk(p, 1);
				}
			}

			// The weapon in use is changed before refresh, so the counters, colours and buttons
			// below already see the new weapon.
			Game_SaveLoad.rwUseWeaponPerk = _curCategory.rCategory.toEnum<eWeaponType>("");
			_weaponTypeView.Refresh();
			refresh();
			
			Ui_Perks_ColorSet colorSet;
			colorSet = _colorSet.find((Ui_Perks_ColorSet val) => { return val._key == category_weapon; });
			
			_bg.color = colorSet._bgColor;
			_bgLight.color = colorSet._bgLightColor;

			_btnWeaponUse.gameObject.SetActive(false);
			
			RectTransform selfTran = _btnSsnPerkReset.transform as RectTransform;
			Vector2 selfPos = selfTran.anchoredPosition;
			selfPos.y = _weaponBtnPosY[0];
			selfTran.anchoredPosition = selfPos;
		}

        /// <summary>
        /// Shows the localized name of the current build recommendation inside its caption, or
        /// empties the label when no recommendation data exists.
        /// </summary>
        public void RefreshBdRecommendText()
        {
            var recommendData = Vals_BDRecommendation.Inst.GetData(Game_SaveLoad.rwCurBDRecommendation);
            if (recommendData != null)
            {
                _textBdRecommend.textSet(string.Format(CommonCode.Ex.local("ui_curBdRecommend"), CommonCode.Ex.local(recommendData._nameLangId)), LangPack.rFontS);
                _textBdRecommend.MyBestFit();
            }
            else
                _textBdRecommend.textSet("", null);
        }

		#endregion
	}
}
