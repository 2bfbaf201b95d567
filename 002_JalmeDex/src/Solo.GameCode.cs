/*
 * Routes PlayerInput button events into the game's UI. Three input classes bind EInputAction
 * buttons to delegates that open menu screens, press battle skill buttons, or, during a guide,
 * forward the key as an ENotify.KeyBoard notification. Each class builds its delegates once in its
 * constructor and keeps them in fields, so Enable can add and Disable can remove the same
 * instances from the InputButton Down, Held and Up events. Enable and Disable also switch the
 * class's named input map on PlayerInput. Outside a guide, every handler acts only when its
 * screen's game object passes Game_SaveLoad.IsLastUI. Two IFilterRule classes judge Transforms by
 * name prefix and component type, and UIAttribute attaches a path string to a class.
 */
using System;
using UnityEngine.SceneManagement;
using JsonFx.Json;
using UnityEngine;
using Shimmer;
using System.Collections.Generic;
using JalmeDex;
using Debug = UnityEngine.Debug;
using LitJson;
using System.Linq;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CommonCode;
using SuperScrollView;
using Math = System.Math;
using String = System.String;
/// <summary>
/// Input for the battle screen: opens menu screens from hotkeys and drives skill buttons from the
/// skill keys. It does nothing unless the running version is versionType.kevin.
/// </summary>
public class UIBattleInput : UIInputBase
{
	/// <summary>
	/// Set only by the constructor, and only for the kevin version. While it is null, every
	/// non-guide battle handler returns before acting.
	/// </summary>
	private JalmeDex.Ui_Battle _uiBattle;

	private System.Action _openMenu;

	private System.Action _openBDRecommendation;

	private System.Action _openPack;

	private System.Action _openSkin;

	private System.Action _openPerks;

	private System.Action _openForge;

	private System.Action _openWareHouse;

	private System.Action _openPotion;

	private System.Action _openGhost;
    private System.Action _openGuild;
    private System.Action _openSeason;
	private System.Action _openJournal;

	private System.Action _openHandBook;

	private System.Action _openTask;

	private System.Action _openEvent;

	private System.Action _openKnightProof;

	private System.Action _openShop;

	private System.Action _openHelp;

	private System.Action _openLegendPropForge;

	/// <summary>
	/// Summon slots are subscribed only to DownEvent. In PlaySkill a down on SummonSkill_1 calls
	/// onBtnAim and a down on SummonSkill_2 calls onBtnBack.
	/// </summary>
	private System.Action _summonSkill_1;

	private System.Action _summonSkill_2;

	/// <summary>
	/// Held handlers carry typ 3, which PlaySkillBtn turns into an OnDrag call on the matching
	/// skill button.
	/// </summary>
	private System.Action _skillHeld01;

	private System.Action _skillHeld02;

	private System.Action _skillHeld03;

	private System.Action _skillHeld04;

	private System.Action _skillHeld05;

	private System.Action _skillHeld06;

	private System.Action _specialSkillHeld;

	/// <summary>
	/// Down handlers carry typ 1, which PlaySkillBtn turns into OnPointerDown on the matching skill
	/// button.
	/// </summary>
	private System.Action _skillDown01;

	private System.Action _skillDown02;

	private System.Action _skillDown03;

	private System.Action _skillDown04;

	private System.Action _skillDown05;

	private System.Action _skillDown06;

	private System.Action _specialSkillDown;

	/// <summary>
	/// Up handlers carry typ 2, which PlaySkillBtn turns into OnPointerUp, ending the press begun
	/// by the matching down handler.
	/// </summary>
	private System.Action _skillUp01;

	private System.Action _skillUp02;

	private System.Action _skillUp03;

	private System.Action _skillUp04;

	private System.Action _skillUp05;

	private System.Action _skillUp06;

	private System.Action _specialSkillUp;

	/// <summary>
	/// Name of the PlayerInput map that Enable turns on and Disable turns off for battle.
	/// </summary>
	protected override string MapCategory
	{
		get
		{
			return "Default";
		}
	}

	/// <summary>
	/// For any version other than kevin every field stays null. Enable and Disable check the same
	/// version, so those null fields are never subscribed.
	/// </summary>
	public UIBattleInput(JalmeDex.Ui_Battle uiBattle)
	{
		if (Vals.Inst._versionType._curVersion != versionType.kevin)
		{
			return;
		}
		this._uiBattle = uiBattle;
		// Each CreateAction call captures its own menu type and returns a distinct delegate.
		// Disable depends on getting back these exact instances.
		this._openBDRecommendation = this.CreateAction(eMenuFunctionType.bdRecommendation);
		this._openPack = this.CreateAction(eMenuFunctionType.packBack);
		this._openSkin = this.CreateAction(eMenuFunctionType.skin);
		this._openPerks = this.CreateAction(eMenuFunctionType.perks);
		this._openForge = this.CreateAction(eMenuFunctionType.forge);
		this._openWareHouse = this.CreateAction(eMenuFunctionType.wareHouse);
		this._openPotion = this.CreateAction(eMenuFunctionType.magicBook);
		this._openGhost = this.CreateAction(eMenuFunctionType.ghost);
        // Input action names and menu types differ in places: Guild opens s7, Journal opens
        // gameMode, Event opens gameActivity, KnightProof opens seasonCard, and Potion opens
        // magicBook.
        this._openGuild = this.CreateAction(eMenuFunctionType.s7);
		this._openSeason = this.CreateAction(eMenuFunctionType.season);
        this._openJournal = this.CreateAction(eMenuFunctionType.gameMode);
		this._openHandBook = this.CreateAction(eMenuFunctionType.handBook);
		this._openTask = this.CreateAction(eMenuFunctionType.task);
		this._openEvent = this.CreateAction(eMenuFunctionType.gameActivity);
		this._openKnightProof = this.CreateAction(eMenuFunctionType.seasonCard);
		this._openLegendPropForge = this.CreateAction(eMenuFunctionType.legendPropForge);
		this._openShop = this.CreateAction(eMenuFunctionType.shop);
		this._openHelp = this.CreateAction(eMenuFunctionType.help);
		this._openMenu = delegate
		{
			this.OpenMenu();
		};
		// The second argument is typ: 1 for down, 2 for up, 3 for held, as PlaySkillBtn reads it.
		this._summonSkill_1 = this.PlaySkill(EInputAction.SummonSkill_1, 1);
		this._summonSkill_2 = this.PlaySkill(EInputAction.SummonSkill_2, 1);
		this._skillHeld01 = this.PlaySkill(EInputAction.Skill_1, 3);
		this._skillHeld02 = this.PlaySkill(EInputAction.Skill_2, 3);
		this._skillHeld03 = this.PlaySkill(EInputAction.Skill_3, 3);
		this._skillHeld04 = this.PlaySkill(EInputAction.Skill_4, 3);
		this._skillHeld05 = this.PlaySkill(EInputAction.Skill_5, 3);
		this._skillHeld06 = this.PlaySkill(EInputAction.Skill_6, 3);
		this._skillDown01 = this.PlaySkill(EInputAction.Skill_1, 1);
		this._skillDown02 = this.PlaySkill(EInputAction.Skill_2, 1);
		this._skillDown03 = this.PlaySkill(EInputAction.Skill_3, 1);
		this._skillDown04 = this.PlaySkill(EInputAction.Skill_4, 1);
		this._skillDown05 = this.PlaySkill(EInputAction.Skill_5, 1);
		this._skillDown06 = this.PlaySkill(EInputAction.Skill_6, 1);
		this._skillUp01 = this.PlaySkill(EInputAction.Skill_1, 2);
		this._skillUp02 = this.PlaySkill(EInputAction.Skill_2, 2);
		this._skillUp03 = this.PlaySkill(EInputAction.Skill_3, 2);
		this._skillUp04 = this.PlaySkill(EInputAction.Skill_4, 2);
		this._skillUp05 = this.PlaySkill(EInputAction.Skill_5, 2);
		this._skillUp06 = this.PlaySkill(EInputAction.Skill_6, 2);
		this._specialSkillHeld = this.PlaySkill(EInputAction.SpecialSkill, 3);
		this._specialSkillDown = this.PlaySkill(EInputAction.SpecialSkill, 1);
		this._specialSkillUp = this.PlaySkill(EInputAction.SpecialSkill, 2);
	}

	/// <summary>
	/// Calls Disable first so that a repeated Enable removes the earlier subscriptions instead of
	/// stacking a second copy of every handler.
	/// </summary>
	public override void Enable()
	{
		this.Disable();
		if (Vals.Inst._versionType._curVersion != versionType.kevin)
		{
			return;
		}
		// base.Enable turns the map on only when PlayerInput is ready. The next line turns it on
		// again without that check, and then the "Exit" map is switched off for as long as battle
		// input is active.
		base.Enable();
		PlayerInput.I.Enable(this.MapCategory);
		PlayerInput.I.Disable("Exit");
		// Every Q call also closes any open UITips before it returns the button.
		this.Q(EInputAction.Menu).DownEvent += this._openMenu;
		this.Q(EInputAction.Pack).DownEvent += this._openPack;
		this.Q(EInputAction.Skin).DownEvent += this._openSkin;
		this.Q(EInputAction.Perk).DownEvent += this._openPerks;
		this.Q(EInputAction.Forge).DownEvent += this._openForge;
		this.Q(EInputAction.Warehouse).DownEvent += this._openWareHouse;
		this.Q(EInputAction.Potion).DownEvent += this._openPotion;
		this.Q(EInputAction.Ghost).DownEvent += this._openGhost;
        this.Q(EInputAction.Guild).DownEvent += this._openGuild;
        this.Q(EInputAction.Season).DownEvent += this._openSeason;
		this.Q(EInputAction.Journal).DownEvent += this._openJournal;
		this.Q(EInputAction.Handbook).DownEvent += this._openHandBook;
		this.Q(EInputAction.Task).DownEvent += this._openTask;
		this.Q(EInputAction.Event).DownEvent += this._openEvent;
		this.Q(EInputAction.KnightProof).DownEvent += this._openKnightProof;
		this.Q(EInputAction.LegendPropForge).DownEvent += this._openLegendPropForge;
		this.Q(EInputAction.Shop).DownEvent += this._openShop;
		this.Q(EInputAction.Help).DownEvent += this._openHelp;
		this.Q(EInputAction.BDRecommendation).DownEvent += this._openBDRecommendation;
		this.Q(EInputAction.SummonSkill_1).DownEvent += this._summonSkill_1;
		this.Q(EInputAction.SummonSkill_2).DownEvent += this._summonSkill_2;
		// Each of the six skill slots is subscribed three times: held, down and up, each with its
		// own delegate.
		this.Q(EInputAction.Skill_1).HeldEvent += this._skillHeld01;
		this.Q(EInputAction.Skill_2).HeldEvent += this._skillHeld02;
		this.Q(EInputAction.Skill_3).HeldEvent += this._skillHeld03;
		this.Q(EInputAction.Skill_4).HeldEvent += this._skillHeld04;
		this.Q(EInputAction.Skill_5).HeldEvent += this._skillHeld05;
		this.Q(EInputAction.Skill_6).HeldEvent += this._skillHeld06;
		this.Q(EInputAction.Skill_1).DownEvent += this._skillDown01;
		this.Q(EInputAction.Skill_2).DownEvent += this._skillDown02;
		this.Q(EInputAction.Skill_3).DownEvent += this._skillDown03;
		this.Q(EInputAction.Skill_4).DownEvent += this._skillDown04;
		this.Q(EInputAction.Skill_5).DownEvent += this._skillDown05;
		this.Q(EInputAction.Skill_6).DownEvent += this._skillDown06;
		this.Q(EInputAction.Skill_1).UpEvent += this._skillUp01;
		this.Q(EInputAction.Skill_2).UpEvent += this._skillUp02;
		this.Q(EInputAction.Skill_3).UpEvent += this._skillUp03;
		this.Q(EInputAction.Skill_4).UpEvent += this._skillUp04;
		this.Q(EInputAction.Skill_5).UpEvent += this._skillUp05;
		this.Q(EInputAction.Skill_6).UpEvent += this._skillUp06;
		this.Q(EInputAction.SpecialSkill).UpEvent += this._specialSkillUp;
		this.Q(EInputAction.SpecialSkill).HeldEvent += this._specialSkillHeld;
		this.Q(EInputAction.SpecialSkill).DownEvent += this._specialSkillDown;
	}

	public override void Disable()
	{
		// Same version gate as the constructor, so the null delegates of other versions are never
		// touched.
		if (Vals.Inst._versionType._curVersion != versionType.kevin)
		{
			return;
		}
		base.Disable();
		// Mirrors Enable: the Default map goes off and the "Exit" map comes back on.
		PlayerInput.I.Disable(this.MapCategory);
		PlayerInput.I.Enable("Exit");
		// Removal only works with the same delegate instances that Enable added. A newly created
		// lambda would not match, and the old handler would stay subscribed.
		this.Q(EInputAction.Menu).DownEvent -= this._openMenu;
		this.Q(EInputAction.Pack).DownEvent -= this._openPack;
		this.Q(EInputAction.Skin).DownEvent -= this._openSkin;
		this.Q(EInputAction.Perk).DownEvent -= this._openPerks;
		this.Q(EInputAction.Forge).DownEvent -= this._openForge;
		this.Q(EInputAction.Warehouse).DownEvent -= this._openWareHouse;
		this.Q(EInputAction.Potion).DownEvent -= this._openPotion;
		this.Q(EInputAction.Ghost).DownEvent -= this._openGhost;
        this.Q(EInputAction.Guild).DownEvent -= this._openGuild;
        this.Q(EInputAction.Season).DownEvent -= this._openSeason;
		this.Q(EInputAction.Journal).DownEvent -= this._openJournal;
		this.Q(EInputAction.Handbook).DownEvent -= this._openHandBook;
		this.Q(EInputAction.Task).DownEvent -= this._openTask;
		this.Q(EInputAction.Event).DownEvent -= this._openEvent;
		this.Q(EInputAction.KnightProof).DownEvent -= this._openKnightProof;
		this.Q(EInputAction.LegendPropForge).DownEvent -= this._openLegendPropForge;
		this.Q(EInputAction.Shop).DownEvent -= this._openShop;
		this.Q(EInputAction.Help).DownEvent -= this._openHelp;
		this.Q(EInputAction.BDRecommendation).DownEvent -= this._openBDRecommendation;
		this.Q(EInputAction.SummonSkill_1).DownEvent -= this._summonSkill_1;
		this.Q(EInputAction.SummonSkill_2).DownEvent -= this._summonSkill_2;
		this.Q(EInputAction.Skill_1).HeldEvent -= this._skillHeld01;
		this.Q(EInputAction.Skill_2).HeldEvent -= this._skillHeld02;
		this.Q(EInputAction.Skill_3).HeldEvent -= this._skillHeld03;
		this.Q(EInputAction.Skill_4).HeldEvent -= this._skillHeld04;
		this.Q(EInputAction.Skill_5).HeldEvent -= this._skillHeld05;
		this.Q(EInputAction.Skill_6).HeldEvent -= this._skillHeld06;
		this.Q(EInputAction.Skill_1).DownEvent -= this._skillDown01;
		this.Q(EInputAction.Skill_2).DownEvent -= this._skillDown02;
		this.Q(EInputAction.Skill_3).DownEvent -= this._skillDown03;
		this.Q(EInputAction.Skill_4).DownEvent -= this._skillDown04;
		this.Q(EInputAction.Skill_5).DownEvent -= this._skillDown05;
		this.Q(EInputAction.Skill_6).DownEvent -= this._skillDown06;
		this.Q(EInputAction.Skill_1).UpEvent -= this._skillUp01;
		this.Q(EInputAction.Skill_2).UpEvent -= this._skillUp02;
		this.Q(EInputAction.Skill_3).UpEvent -= this._skillUp03;
		this.Q(EInputAction.Skill_4).UpEvent -= this._skillUp04;
		this.Q(EInputAction.Skill_5).UpEvent -= this._skillUp05;
		this.Q(EInputAction.Skill_6).UpEvent -= this._skillUp06;
		this.Q(EInputAction.SpecialSkill).UpEvent -= this._specialSkillUp;
		this.Q(EInputAction.SpecialSkill).HeldEvent -= this._specialSkillHeld;
		this.Q(EInputAction.SpecialSkill).DownEvent -= this._specialSkillDown;
	}

	/// <summary>
	/// Builds the hotkey handler for one menu type. Inside a guide the key is forwarded as a
	/// notification. Otherwise the screen is opened through UIOpenHelper, and the battle UI is
	/// hidden when that succeeds.
	/// </summary>
	private System.Action CreateAction(eMenuFunctionType type)
	{
		return delegate
		{
			// The guide path needs the type in DicMapAction, which has eight entries. A Warehouse
			// press during a guide, for example, maps to wareHouse, finds no entry, logs an error,
			// and opens nothing.
			if (Ui_Guide.isInGuide())
			{
				if (this.DicMapAction.ContainsKey(type))
				{
					NotifyManager.I.Call(ENotify.KeyBoard, this.DicMapAction[type]);
				}
				else
				{
					UnityEngine.Debug.LogError(" 没有做这个的映射: " + type.ToString());
				}
			}
			else
			{
				if (this._uiBattle == null)
				{
					return;
				}
				// The hotkey is ignored unless the battle UI's game object passes IsLastUI.
				if (!Game_SaveLoad.IsLastUI(this._uiBattle.gameObject))
				{
					return;
				}
				// OpenUI returns a bool. Only when it is true does the battle UI's game object get
				// to(false). On false the battle UI is left as it was.
				if (UIOpenHelper.OpenUI(type))
				{
					this._uiBattle.gameObject.to(false);
				}
			}
		};
	}

	/// <summary>
	/// Handles the Menu key. Inside a guide it always forwards EInputAction.Menu, without
	/// consulting DicMapAction.
	/// </summary>
	private void OpenMenu()
	{
		if (Ui_Guide.isInGuide())
		{
			NotifyManager.I.Call(ENotify.KeyBoard, EInputAction.Menu);
		}
		else
		{
			if (this._uiBattle == null)
			{
				return;
			}
			if (!Game_SaveLoad.IsLastUI(this._uiBattle.gameObject))
			{
				return;
			}
			// The menu also stays closed while a Ui_OfflineRes instance exists.
			if (Glb<Ui_OfflineRes>.Inst != null)
			{
				return;
			}
			this._uiBattle.ui_btnMenu();
		}
	}

	/// <summary>
	/// Builds a PointerEventData at the current mouse position and feeds it to the skill button as
	/// if the pointer had acted on it. typ 1 calls OnPointerDown, 2 calls OnPointerUp, 3 calls
	/// OnDrag with 2 as its middle argument, and any other value does nothing.
	/// </summary>
	private void PlaySkillBtn(Ui_Battle_SkillBtn btnSkill, int typ, int idx)
	{
		PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
		pointerEventData.position = Input.mousePosition;
		if (typ == 1)
		{
			btnSkill.OnPointerDown(pointerEventData, idx);
		}
		else if (typ == 2)
		{
			btnSkill.OnPointerUp(pointerEventData, idx);
		}
		else if (typ == 3)
		{
			btnSkill.OnDrag(pointerEventData, 2, idx);
		}
	}

	/// <summary>
	/// Builds the handler for one skill key and one event kind (typ). Summon and special keys get
	/// shortcuts on down. Skill_1 to Skill_6 are routed to the first skill button whose mark index
	/// equals the slot number.
	/// </summary>
	private System.Action PlaySkill(EInputAction skillType, int typ)
	{
		return delegate
		{
			if (Ui_Guide.isInGuide())
			{
				// During a guide only the down event is forwarded, so one press sends one
				// notification. Held and up events are dropped.
				if (typ == 1)
				{
					NotifyManager.I.Call(ENotify.KeyBoard, skillType);
				}
			}
			else
			{
				if (this._uiBattle == null)
				{
					return;
				}
				if (!Game_SaveLoad.IsLastUI(this._uiBattle.gameObject))
				{
					return;
				}
				// The skills panel must exist and its game object must be active; otherwise the
				// key is ignored.
				Ui_Battle_Skills inst = Glb<Ui_Battle_Skills>.Inst;
				if (inst == null)
				{
					return;
				}
				if (!inst.gameObject.activeSelf)
				{
					return;
				}
				// These shortcuts apply only to down. Up and held events for SummonSkill and
				// SpecialSkill reach the loop below, where no Skill_n test matches them, so they
				// have no effect.
				if (typ == 1)
				{
					if (skillType == EInputAction.SummonSkill_1)
					{
						this._uiBattle.ui_battle_summonAI_ex.onBtnAim();
						return;
					}
					if (skillType == EInputAction.SummonSkill_2)
					{
						this._uiBattle.ui_battle_summonAI_ex.onBtnBack();
						return;
					}
					if (skillType == EInputAction.SpecialSkill)
					{
						this._uiBattle.UseSpecialSkill();
						return;
					}
				}
				// The buttons are searched in array order, and the first one whose GetMarkIndex
				// equals the pressed slot is handled. For example, Skill_3 with buttons marked 2
				// then 3 skips the first and calls PlaySkillBtn on the second with idx 3.
				Ui_Battle_SkillBtn[] btnSkillList = inst._btnSkillList;
				for (int i = 0; i < btnSkillList.Length; i++)
				{
					Ui_Battle_SkillBtn ui_Battle_SkillBtn = btnSkillList[i];
					int markIndex = ui_Battle_SkillBtn.GetMarkIndex();
					// After a Skill_1 match, control leaves the if/else and reaches the return
					// below, so at most one button is ever pressed.
					if (skillType == EInputAction.Skill_1 && markIndex == 1)
					{
						this.PlaySkillBtn(ui_Battle_SkillBtn, typ, 1);
					}
					else
					{
						if (skillType == EInputAction.Skill_2 && markIndex == 2)
						{
							this.PlaySkillBtn(ui_Battle_SkillBtn, typ, 2);
							return;
						}
						if (skillType == EInputAction.Skill_3 && markIndex == 3)
						{
							this.PlaySkillBtn(ui_Battle_SkillBtn, typ, 3);
							return;
						}
						if (skillType == EInputAction.Skill_4 && markIndex == 4)
						{
							this.PlaySkillBtn(ui_Battle_SkillBtn, typ, 4);
							return;
						}
						if (skillType == EInputAction.Skill_5 && markIndex == 5)
						{
							this.PlaySkillBtn(ui_Battle_SkillBtn, typ, 5);
							return;
						}
						if (skillType == EInputAction.Skill_6 && markIndex == 6)
						{
							this.PlaySkillBtn(ui_Battle_SkillBtn, typ, 6);
							return;
						}
						// A button that does not match moves the search on to the next one.
						continue;
					}
					return;
				}
			}
		};
	}
}
/// <summary>
/// Base for the screen input classes. A subclass names its PlayerInput map, and Enable and Disable
/// toggle that map only once PlayerInput reports IsReady.
/// </summary>
public abstract class UIInputBase
{
	protected abstract string MapCategory { get; }

	/// <summary>
	/// When PlayerInput is not ready this does nothing. Overrides that subscribe events afterwards
	/// still run their own code.
	/// </summary>
	public virtual void Enable()
	{
		if (!PlayerInput.I.IsReady)
		{
			return;
		}
		PlayerInput.I.Enable(this.MapCategory);
	}

	public virtual void Disable()
	{
		if (!PlayerInput.I.IsReady)
		{
			return;
		}
		PlayerInput.I.Disable(this.MapCategory);
	}

	/// <summary>
	/// Looks up the InputButton for an action. As a side effect it closes any UITips, and this
	/// happens on every lookup, including each subscribe and unsubscribe.
	/// </summary>
	protected InputButton Q(EInputAction action)
	{
		Shimmer.Singleton<Shimmer.UIManager>.I.Close<UITips>();
		return PlayerInput.I.Q(action);
	}

	/// <summary>
	/// Menu type to input action, used only on the guide path to forward a key. There are eight
	/// entries. Types not listed here, such as wareHouse, shop, task or season, log an error during
	/// a guide. Each instance gets its own dictionary.
	/// </summary>
	public Dictionary<eMenuFunctionType, EInputAction> DicMapAction = new Dictionary<eMenuFunctionType, EInputAction>
	{
		{
			eMenuFunctionType.bdRecommendation,
			EInputAction.BDRecommendation
		},
		{
			eMenuFunctionType.packBack,
			EInputAction.Pack
		},
		{
			eMenuFunctionType.perks,
			EInputAction.Perk
		},
		{
			eMenuFunctionType.forge,
			EInputAction.Forge
		},
		{
			eMenuFunctionType.magicBook,
			EInputAction.Potion
		},
		{
			eMenuFunctionType.ghost,
			EInputAction.Ghost
		},
		{
			eMenuFunctionType.help,
			EInputAction.Help
		},
		{
			eMenuFunctionType.skin,
			EInputAction.Skin
		}
	};
}
/// <summary>
/// Input for the menu screen. It opens the same screens as battle by hotkey and routes Help to the
/// menu's own help view. It works only in the kevin version.
/// </summary>
public class UIMenuUIInput : UIInputBase
{
	private JalmeDex.Ui_Menu _uiMenu;

	private System.Action _openBDRecommendation;

	private System.Action _openPack;

	private System.Action _openSkin;

	private System.Action _openPerks;

	private System.Action _openForge;

	private System.Action _openWareHouse;

	private System.Action _openPotion;

	private System.Action _openGhost;
    private System.Action _openGuild;
    private System.Action _openSeason;
	private System.Action _openJournal;

	private System.Action _openHandBook;

	private System.Action _openTask;

	private System.Action _openEvent;

	private System.Action _openKnightProof;

	private System.Action _openLegendPropForge;

	private System.Action _openShop;

	private System.Action _openHelp;

	/// <summary>
	/// The "Menu" map is shared with UIPackInput, so disabling either one turns the map off for
	/// both.
	/// </summary>
	protected override string MapCategory
	{
		get
		{
			return "Menu";
		}
	}

	/// <summary>
	/// Outside the kevin version every field stays null, matching the gates in Enable and Disable.
	/// Help is not built by CreateAction, because it calls the menu's own ShowHelp.
	/// </summary>
	public UIMenuUIInput(JalmeDex.Ui_Menu menu)
	{
		if (Vals.Inst._versionType._curVersion != versionType.kevin)
		{
			return;
		}
		this._uiMenu = menu;
		this._openBDRecommendation = this.CreateAction(eMenuFunctionType.bdRecommendation);
		this._openPack = this.CreateAction(eMenuFunctionType.packBack);
		this._openSkin = this.CreateAction(eMenuFunctionType.skin);
		this._openPerks = this.CreateAction(eMenuFunctionType.perks);
		this._openForge = this.CreateAction(eMenuFunctionType.forge);
		this._openWareHouse = this.CreateAction(eMenuFunctionType.wareHouse);
		this._openPotion = this.CreateAction(eMenuFunctionType.magicBook);
		this._openGhost = this.CreateAction(eMenuFunctionType.ghost);
        this._openGuild = this.CreateAction(eMenuFunctionType.s7);
        this._openSeason = this.CreateAction(eMenuFunctionType.season);
		this._openJournal = this.CreateAction(eMenuFunctionType.gameMode);
		this._openHandBook = this.CreateAction(eMenuFunctionType.handBook);
		this._openTask = this.CreateAction(eMenuFunctionType.task);
		this._openEvent = this.CreateAction(eMenuFunctionType.gameActivity);
		this._openKnightProof = this.CreateAction(eMenuFunctionType.seasonCard);
		this._openLegendPropForge = this.CreateAction(eMenuFunctionType.legendPropForge);
		this._openShop = this.CreateAction(eMenuFunctionType.shop);
		this._openHelp = delegate
		{
			this.OpenHelp();
		};
	}

	/// <summary>
	/// Unlike UIBattleInput.Enable, this does not call Disable first, so each Enable must be paired
	/// with a Disable to avoid duplicate handlers. Neither the Menu key nor the "Exit" map is
	/// handled here.
	/// </summary>
	public override void Enable()
	{
		if (Vals.Inst._versionType._curVersion != versionType.kevin)
		{
			return;
		}
		base.Enable();
		this.Q(EInputAction.Pack).DownEvent += this._openPack;
		this.Q(EInputAction.Skin).DownEvent += this._openSkin;
		this.Q(EInputAction.Perk).DownEvent += this._openPerks;
		this.Q(EInputAction.Forge).DownEvent += this._openForge;
		this.Q(EInputAction.Warehouse).DownEvent += this._openWareHouse;
		this.Q(EInputAction.Potion).DownEvent += this._openPotion;
		this.Q(EInputAction.Ghost).DownEvent += this._openGhost;
        this.Q(EInputAction.Guild).DownEvent += this._openGuild;
        this.Q(EInputAction.Season).DownEvent += this._openSeason;
		this.Q(EInputAction.Journal).DownEvent += this._openJournal;
		this.Q(EInputAction.Handbook).DownEvent += this._openHandBook;
		this.Q(EInputAction.Task).DownEvent += this._openTask;
		this.Q(EInputAction.Event).DownEvent += this._openEvent;
		this.Q(EInputAction.KnightProof).DownEvent += this._openKnightProof;
		this.Q(EInputAction.LegendPropForge).DownEvent += this._openLegendPropForge;
		this.Q(EInputAction.BDRecommendation).DownEvent += this._openBDRecommendation;
		this.Q(EInputAction.Shop).DownEvent += this._openShop;
		this.Q(EInputAction.Help).DownEvent += this._openHelp;
	}

	public override void Disable()
	{
		if (Vals.Inst._versionType._curVersion != versionType.kevin)
		{
			return;
		}
		base.Disable();
		this.Q(EInputAction.Pack).DownEvent -= this._openPack;
		this.Q(EInputAction.Skin).DownEvent -= this._openSkin;
		this.Q(EInputAction.Perk).DownEvent -= this._openPerks;
		this.Q(EInputAction.Forge).DownEvent -= this._openForge;
		this.Q(EInputAction.Warehouse).DownEvent -= this._openWareHouse;
		this.Q(EInputAction.Potion).DownEvent -= this._openPotion;
		this.Q(EInputAction.Ghost).DownEvent -= this._openGhost;
        this.Q(EInputAction.Guild).DownEvent -= this._openGuild;
        this.Q(EInputAction.Season).DownEvent -= this._openSeason;
		this.Q(EInputAction.Journal).DownEvent -= this._openJournal;
		this.Q(EInputAction.Handbook).DownEvent -= this._openHandBook;
		this.Q(EInputAction.Task).DownEvent -= this._openTask;
		this.Q(EInputAction.Event).DownEvent -= this._openEvent;
		this.Q(EInputAction.KnightProof).DownEvent -= this._openKnightProof;
		this.Q(EInputAction.LegendPropForge).DownEvent -= this._openLegendPropForge;
		this.Q(EInputAction.BDRecommendation).DownEvent -= this._openBDRecommendation;
		this.Q(EInputAction.Shop).DownEvent -= this._openShop;
		this.Q(EInputAction.Help).DownEvent -= this._openHelp;
	}

	/// <summary>
	/// Checks for a null menu before the guide test, so even guide forwarding needs a menu.
	/// UIOpenHelper.OpenUI's result is ignored, and the menu stays as it is whether or not the
	/// screen opens.
	/// </summary>
	private System.Action CreateAction(eMenuFunctionType type)
	{
		return delegate
		{
			if (this._uiMenu == null)
			{
				return;
			}
			if (Ui_Guide.isInGuide())
			{
				if (this.DicMapAction.ContainsKey(type))
				{
					NotifyManager.I.Call(ENotify.KeyBoard, this.DicMapAction[type]);
				}
				else
				{
					UnityEngine.Debug.LogError(" 没有做这个的映射: " + type.ToString());
				}
			}
			else
			{
				if (!Game_SaveLoad.IsLastUI(this._uiMenu.gameObject))
				{
					return;
				}
				UIOpenHelper.OpenUI(type);
			}
		};
	}

	/// <summary>
	/// Inside a guide this forwards EInputAction.Help directly. Otherwise it shows the menu's help,
	/// provided the menu passes IsLastUI.
	/// </summary>
	private void OpenHelp()
	{
		if (Ui_Guide.isInGuide())
		{
			NotifyManager.I.Call(ENotify.KeyBoard, EInputAction.Help);
		}
		else
		{
			if (!Game_SaveLoad.IsLastUI(this._uiMenu.gameObject))
			{
				return;
			}
			this._uiMenu.ShowHelp();
		}
	}

	/// <summary>
	/// Destroys the menu through ui_destroy, but only outside a guide and only when the menu passes
	/// IsLastUI.
	/// </summary>
	private void CloseUIMenu()
	{
		if (Ui_Guide.isInGuide())
		{
			return;
		}
		if (!Game_SaveLoad.IsLastUI(this._uiMenu.gameObject))
		{
			return;
		}
		this._uiMenu.ui_destroy();
	}
}
/// <summary>
/// Input for the equipment change screen, covering the eight menu hotkeys. It has no version gate,
/// and the only precondition it checks is PlayerInput.IsReady.
/// </summary>
public class UIPackInput : UIInputBase
{
	private JalmeDex.Ui_EquipChange _uiPack;

	private System.Action _openBDRecommendation;

	private System.Action _openPack;

	private System.Action _openSkin;

	private System.Action _openPerks;

	private System.Action _openForge;

	private System.Action _openWareHouse;

	private System.Action _openPotion;

	private System.Action _openGhost;

	private System.Action _openHandBook;

	protected override string MapCategory
	{
		get
		{
			return "Menu";
		}
	}

	public UIPackInput(JalmeDex.Ui_EquipChange equip)
	{
		this._uiPack = equip;
		this._openBDRecommendation = this.CreateAction(eMenuFunctionType.bdRecommendation);
		this._openPack = this.CreateAction(eMenuFunctionType.packBack);
		this._openSkin = this.CreateAction(eMenuFunctionType.skin);
		this._openPerks = this.CreateAction(eMenuFunctionType.perks);
		this._openForge = this.CreateAction(eMenuFunctionType.forge);
		this._openWareHouse = this.CreateAction(eMenuFunctionType.wareHouse);
		this._openPotion = this.CreateAction(eMenuFunctionType.magicBook);
		this._openGhost = this.CreateAction(eMenuFunctionType.ghost);
		this._openHandBook = this.CreateAction(eMenuFunctionType.handBook);
	}

	/// <summary>
	/// Checks IsReady itself, so when PlayerInput is not ready no handler is subscribed at all. The
	/// base class would skip only the map toggle.
	/// </summary>
	public override void Enable()
	{
		if (!PlayerInput.I.IsReady)
		{
			return;
		}
		base.Enable();
		this.Q(EInputAction.Pack).DownEvent += this._openPack;
		this.Q(EInputAction.Skin).DownEvent += this._openSkin;
		this.Q(EInputAction.Perk).DownEvent += this._openPerks;
		this.Q(EInputAction.Forge).DownEvent += this._openForge;
		this.Q(EInputAction.Warehouse).DownEvent += this._openWareHouse;
		this.Q(EInputAction.Potion).DownEvent += this._openPotion;
		this.Q(EInputAction.Ghost).DownEvent += this._openGhost;
		this.Q(EInputAction.Handbook).DownEvent += this._openHandBook;
	}

	/// <summary>
	/// Returns early under the same IsReady condition as Enable. Handlers added while ready are
	/// therefore removed only once PlayerInput is ready again.
	/// </summary>
	public override void Disable()
	{
		if (!PlayerInput.I.IsReady)
		{
			return;
		}
		base.Disable();
		this.Q(EInputAction.Pack).DownEvent -= this._openPack;
		this.Q(EInputAction.Skin).DownEvent -= this._openSkin;
		this.Q(EInputAction.Perk).DownEvent -= this._openPerks;
		this.Q(EInputAction.Forge).DownEvent -= this._openForge;
		this.Q(EInputAction.Warehouse).DownEvent -= this._openWareHouse;
		this.Q(EInputAction.Potion).DownEvent -= this._openPotion;
		this.Q(EInputAction.Ghost).DownEvent -= this._openGhost;
		this.Q(EInputAction.Handbook).DownEvent -= this._openHandBook;
	}

	/// <summary>
	/// Same guide forwarding as the other screens. Outside a guide it opens the screen when the
	/// pack UI passes IsLastUI and leaves the pack UI unchanged.
	/// </summary>
	private System.Action CreateAction(eMenuFunctionType type)
	{
		return delegate
		{
			if (Ui_Guide.isInGuide())
			{
				if (this.DicMapAction.ContainsKey(type))
				{
					NotifyManager.I.Call(ENotify.KeyBoard, this.DicMapAction[type]);
				}
				else
				{
					UnityEngine.Debug.LogError(" 没有做这个的映射: " + type.ToString());
				}
			}
			else
			{
				if (!Game_SaveLoad.IsLastUI(this._uiPack.gameObject))
				{
					return;
				}
				UIOpenHelper.OpenUI(type);
			}
		};
	}
}
/// <summary>
/// Filter rule. FilterChildren flags Transforms whose children are excluded, and FilterSelf flags a
/// Transform/component pair that is excluded. Returning false means collected, which is Rule_2's
/// answer for everything.
/// </summary>
public class Rule_1 : IFilterRule
{
	/// <summary>
	/// Component types that FilterSelf keeps when no earlier name rule has already decided. The
	/// list is filled once by the static constructor.
	/// </summary>
	public static readonly List<Type> DefaultCollectType;

	/// <summary>
	/// Name prefix paired with the exact component type that is kept for it: "tr_" with
	/// RectTransform and "img_" with Image.
	/// </summary>
	public static readonly Dictionary<string, Type> PrefixCollectList;

	/// <summary>
	/// Component types whose presence on a Transform excludes its children. This is a public
	/// per-instance list set by the constructor and can be changed by callers.
	/// </summary>
	public List<Type> FilterTypes;

	public string Name
	{
		get
		{
			return "Rule_1:部分类型不收集子节点";
		}
	}

	/// <summary>
	/// Returns true for names starting with "1_", or for any Transform carrying one of FilterTypes.
	/// For example, a node holding a LoopListView2 is filtered at the child level.
	/// </summary>
	public bool FilterChildren(Transform trans)
	{
		if (trans.name.StartsWith("1_"))
		{
			return true;
		}
		foreach (Type type in this.FilterTypes)
		{
			if (trans.GetComponent(type))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The rules are tried in order and the first one that decides wins. A "NODE_" prefix keeps the
	/// node before any other test, so "NODE_x" is kept. After that, the name "tmpText" and a "0_"
	/// prefix exclude the node.
	/// </summary>
	public bool FilterSelf(Transform trans, Component comp = null)
	{
		if (trans.name.StartsWith("NODE_"))
		{
			return false;
		}
		if (trans.name == "tmpText")
		{
			return true;
		}
		if (trans.name.StartsWith("0_"))
		{
			return true;
		}
		foreach (KeyValuePair<string, Type> keyValuePair in Rule_1.PrefixCollectList)
		{
			// Compares exact runtime types, so a subclass of Image under an "img_" name does not
			// match here and falls to the later tests.
			if (trans.name.StartsWith(keyValuePair.Key) && comp != null && comp.GetType() == keyValuePair.Value)
			{
				return false;
			}
		}
		// Type.ToString gives the namespace-qualified type name, so this keeps a node only when
		// the object's name equals that full name and the node also carries UIPrefab_Node.
		if (comp != null && comp.GetType().ToString() == trans.name && trans.GetComponent<UIPrefab_Node>() != null)
		{
			return false;
		}
		// A null component is excluded. Otherwise the node is kept only when its exact type is in
		// DefaultCollectType. For example, "btn_ok" with a Button is kept, while "btn_ok" with an
		// Image is excluded. Unity's overloaded != also treats a destroyed component as null.
		return !(comp != null) || !Rule_1.DefaultCollectType.Contains(comp.GetType());
	}

	/// <summary>
	/// Gives each instance its own FilterTypes list with three entries: LoopListView2, LoopGridView
	/// and UIPrefab_Node.
	/// </summary>
	public Rule_1()
	{
		List<Type> list = new List<Type>();
		list.Add(typeof(LoopListView2));
		list.Add(typeof(LoopGridView));
		list.Add(typeof(UIPrefab_Node));
		this.FilterTypes = list;
	}

	/// <summary>
	/// Runs once per type, before first use, and fills the shared DefaultCollectType (nine types)
	/// and PrefixCollectList (two prefixes).
	/// </summary>
	static Rule_1()
	{
		List<Type> list = new List<Type>();
		list.Add(typeof(Text));
		list.Add(typeof(InputField));
		list.Add(typeof(Toggle));
		list.Add(typeof(Slider));
		list.Add(typeof(Button));
		list.Add(typeof(ToggleGroup));
		list.Add(typeof(Dropdown));
		list.Add(typeof(LoopListView2));
		list.Add(typeof(LoopGridView));
		Rule_1.DefaultCollectType = list;
		Rule_1.PrefixCollectList = new Dictionary<string, Type>
		{
			{
				"tr_",
				typeof(RectTransform)
			},
			{
				"img_",
				typeof(Image)
			}
		};
	}
}
/// <summary>
/// Filter rule that excludes nothing: both filter methods return false for every input.
/// </summary>
public class Rule_2 : IFilterRule
{
	public string Name
	{
		get
		{
			return "Rule_2: 全收集";
		}
	}

	public bool FilterChildren(Transform trans)
	{
		return false;
	}

	public bool FilterSelf(Transform trans, Component comp = null)
	{
		return false;
	}
}
/// <summary>
/// Marks a class with a path string. It can be applied only to classes, and Path holds whatever the
/// constructor received.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UIAttribute : Attribute
{
	public string Path = "";

	public UIAttribute(string path = "")
	{
		this.Path = path;
	}
}
