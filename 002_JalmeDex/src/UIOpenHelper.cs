/*
 * Routes menu function types to their panels. OpenUI checks the unlock state, then whether other
 * gameplay may be entered, then whether the backpack may be opened; any failure shows a red
 * localized tip and returns false. Otherwise it drops the time scale close to zero and dispatches
 * to a Show method, which opens the panel and in most cases hides the main menu. The public Open
 * wrappers each pass one fixed type to OpenUI. A static map converts function types to input
 * actions. Unlock checks and unlock levels sit in two separate switches, so a new type needs an
 * entry in each.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using System.Collections.Generic;
using Season7;
using Ex = JalmeDex.Ex;

public static class UIOpenHelper
{
    /// <summary>
    /// Maps each function type to one input action. Some names differ: gameMode maps to Journal,
    /// magicBook to Potion, s7 to Guild and seasonCard to KnightProof. A type missing here takes
    /// the fallback in FuncTypeToInputAction.
    /// </summary>
    private static Dictionary<eMenuFunctionType, EInputAction> _dict = new Dictionary<eMenuFunctionType, EInputAction>()
    {
        { eMenuFunctionType.bdRecommendation , EInputAction.BDRecommendation },
        { eMenuFunctionType.packBack , EInputAction.Pack },
        { eMenuFunctionType.skin , EInputAction.Skin },
        { eMenuFunctionType.perks , EInputAction.Perk },
        { eMenuFunctionType.forge , EInputAction.Forge },
        { eMenuFunctionType.wareHouse , EInputAction.Warehouse },
        { eMenuFunctionType.magicBook , EInputAction.Potion },
        { eMenuFunctionType.ghost , EInputAction.Ghost },
        { eMenuFunctionType.s7 , EInputAction.Guild },
        { eMenuFunctionType.season , EInputAction.Season },
        { eMenuFunctionType.gameMode , EInputAction.Journal },
        { eMenuFunctionType.handBook , EInputAction.Handbook },
        { eMenuFunctionType.task , EInputAction.Task },
        { eMenuFunctionType.gameActivity , EInputAction.Event },
        { eMenuFunctionType.seasonCard , EInputAction.KnightProof },
        { eMenuFunctionType.shop , EInputAction.Shop },
        { eMenuFunctionType.help , EInputAction.Help },
        { eMenuFunctionType.legendPropForge , EInputAction.LegendPropForge },

    };

    /// <summary>
    /// False when no Ui_Battle instance exists; otherwise true only if its object is the last UI
    /// recorded by Game_SaveLoad.
    /// </summary>
    private static bool UIBattleIsTop()
    {
        if(!Glb<Ui_Battle>.hasInst)
        {
            return false;
        }

        return Game_SaveLoad.IsLastUI(Ui_Battle.Inst.gameObject);
    }

    public static void OpenMenu()
    {
    }

    public static void OpenPerk()
    {
        OpenUI(eMenuFunctionType.perks);
    }

    public static void OpenBDRecommendation()
    {
        OpenUI(eMenuFunctionType.bdRecommendation);
    }

    public static void OpenPack()
    {
        OpenUI(eMenuFunctionType.packBack);
    }

    public static void OpenSkin()
    {
        OpenUI(eMenuFunctionType.skin);
    }

    public static void OpenForge()
    {
        OpenUI(eMenuFunctionType.forge);
    }

    public static void OpenWareHouse()
    {
        OpenUI(eMenuFunctionType.wareHouse);
    }

    public static void OpenPotion()
    {
        OpenUI(eMenuFunctionType.magicBook);
    }

    public static void OpenGhost()
    {
        OpenUI(eMenuFunctionType.ghost);
    }

    public static void OpenGuild()
    {
        OpenUI(eMenuFunctionType.s7);
    }

    public static void OpenSeason()
    {
        OpenUI(eMenuFunctionType.season);
    }

    public static void OpenJournal()
    {
    }

    public static void OpenHandBook()
    {
        OpenUI(eMenuFunctionType.handBook);
    }

    public static void OpenTask()
    {
        OpenUI(eMenuFunctionType.task);
    }

    public static void OpenEvent()
    {
        OpenUI(eMenuFunctionType.gameActivity);
    }

    public static void OpenKnightProof()
    {
    }

    public static void OpenShop()
    {
        OpenUI(eMenuFunctionType.shop);
    }

    public static void OpenHelp()
    {
        OpenUI(eMenuFunctionType.help);
    }

    /// <summary>
    /// An unmapped type logs an error and falls back to EInputAction.Event, so callers always get a
    /// value.
    /// </summary>
    public static EInputAction FuncTypeToInputAction(eMenuFunctionType funcType)
    {
        EInputAction val;
        if (_dict.TryGetValue(funcType, out val))
        {
            return val;
        }

        Ex.logError($"没有 {funcType} 对应的InputAction");
        return EInputAction.Event;
    }

    #region UI打开
    public static bool OpenUI(eMenuFunctionType funcType)
    {
        // legendPropForge has its own lock message. Every other type fills the generic message
        // with a localized name keyed ui_functionName_ plus the enum name (for perks,
        // ui_functionName_perks) and with the level from GetUnlockLevel, which is 0 for types it
        // doesn't list.
        if (!CheckUnlockState(funcType))
        {
            if (funcType == eMenuFunctionType.legendPropForge)
            {
                Ex.showTip(Ex.local("hint_menu_functionLock_legendPropForge"), Color.red);
            }
            else
            {
                Ex.showTip(string.Format(Ex.local("hint_menu_functionLock"), Ex.local($"ui_functionName_{funcType}"), GetUnlockLevel(funcType)), Color.red);
            }
            return false;
        }

        // Guild and journal are refused whenever Check.isCanEnterOtherGameplay is false.
        if (funcType == eMenuFunctionType.s7 || funcType == eMenuFunctionType.gameMode)
        {
            if (!JalmeDex.Check.isCanEnterOtherGameplay())
            {
                Ex.showTip(Ex.local("hint_InSpecialNotEnter"), Color.red);
                return false;
            }
        }

        // Six backpack-style panels are refused while isCantOpenBackpack holds, and each of their
        // Show methods repeats the same check.
        if ((funcType == eMenuFunctionType.packBack || funcType == eMenuFunctionType.perks || funcType == eMenuFunctionType.forge
            || funcType == eMenuFunctionType.magicBook || funcType == eMenuFunctionType.ghost || funcType == eMenuFunctionType.wareHouse)
            && Check.isCantOpenBackpack())
        {
            Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
            return false;
        }

        // Set before dispatch, so the scale stays near zero whichever Show method runs. The only
        // code here that sets it back to 1 is the handbook's close callback.
        Game_ExFunc.timeScaleSet(0.000001f);

        switch (funcType)
        {
            case eMenuFunctionType.packBack:
                return ShowPackBack();

            case eMenuFunctionType.skin:
                return ShowSkin();

            case eMenuFunctionType.perks:
                return ShowPerks();

            case eMenuFunctionType.forge:
                return ShowForge();

            case eMenuFunctionType.magicBook:
                return ShowMagicBook();

            case eMenuFunctionType.ghost:
                return ShowGhost();

            case eMenuFunctionType.gameMode:
                return ShowGameMode();

            case eMenuFunctionType.s7:
                return ShowS7();

            case eMenuFunctionType.handBook:
                return ShowHandBook();

            case eMenuFunctionType.task:
                return ShowTask();

            case eMenuFunctionType.season:
                return ShowSeason();

            case eMenuFunctionType.shop:
                return ShowShop();

            case eMenuFunctionType.gameActivity:
                return ShowGameActivity();

            case eMenuFunctionType.help:
                return ShowHelp();

            case eMenuFunctionType.wareHouse:
                return ShowWarehouse();

            case eMenuFunctionType.seasonCard:
                return ShowSeasonCard();
            case eMenuFunctionType.legendPropForge:
                return ShowLegendPropForge();
            case eMenuFunctionType.bdRecommendation:
                return ShowBDRecommendation();
        }

        // Reached only by a type with no case, and CheckUnlockState already returns false for such
        // types, so OpenUI would have stopped earlier.
        return false;
    }

    /// <summary>
    /// Gives the level shown in the lock tip, read from config and cast to int. Unlisted types get
    /// 0.
    /// </summary>
    public static int GetUnlockLevel(eMenuFunctionType functionType)
    {
        switch (functionType)
        {
            case eMenuFunctionType.perks:
                return (int)Vals.Inst._exVals._unlockPerkOnClear;

            case eMenuFunctionType.forge:
                return (int)Vals.Inst._exVals._unlockSmeltOnClear;

            case eMenuFunctionType.magicBook:
                return (int)Vals.Inst._exVals._unlockAgentiaOnClear;

            case eMenuFunctionType.ghost:
                return (int)Vals.Inst._exVals._unlockGhostOnClear;

            case eMenuFunctionType.s7:
                return (int)Vals.Inst._exVals._unlockS7OnClear;

            case eMenuFunctionType.wareHouse:
                return (int)Vals.Inst._exVals._unlockWarehouseClear;

            case eMenuFunctionType.seasonCard:
                return (int)Vals.Inst._exVals._unlockSeasonCardClear;
        }

        return 0;
    }

    /// <summary>
    /// Nine types are always open and nine ask Check. A type not listed counts as locked.
    /// </summary>
    public static bool CheckUnlockState(eMenuFunctionType functionType)
    {
        switch (functionType)
        {
            case eMenuFunctionType.packBack:
                return true;

            case eMenuFunctionType.skin:
                return true;

            case eMenuFunctionType.perks:
                return Check.isPerkUnlocked();

            case eMenuFunctionType.forge:
                return Check.isSmeltUnlocked();

            case eMenuFunctionType.magicBook:
                return Check.isAgentiaUnlocked();

            case eMenuFunctionType.ghost:
                return Check.isGhostUnlocked();

            case eMenuFunctionType.gameMode:
                return true;

            case eMenuFunctionType.s7:
                return Check.isS7Unlocked();

            case eMenuFunctionType.handBook:
                return true;

            case eMenuFunctionType.task:
                return true;

            case eMenuFunctionType.season:
                return true;

            case eMenuFunctionType.shop:
                return true;

            case eMenuFunctionType.gameActivity:
                return true;

            case eMenuFunctionType.help:
                return true;

            case eMenuFunctionType.seasonCard:
                return Check.isNewSeasonCardUnlocked();
            case eMenuFunctionType.wareHouse:
                return Check.isWareHouseUnlocked();
            case eMenuFunctionType.legendPropForge:
                return Check.isLegendPropForgeUnlock();
            case eMenuFunctionType.bdRecommendation:
                return Check.isBDRecommendationUnlocked();
        }

        return false;
    }

    private static bool ShowPackBack()
    {
        if (Check.isCantOpenBackpack())
        {
            Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
            return false;
        }

        Game_ExFunc.checkEquipUpgrade(true);

        if (Glb<Ui_Menu>.hasInst)
        {
            Glb<Ui_Menu>.Inst.HideMenu();
        }

        Glb.glbInst(Vals.Inst._ui_refs._uiEquipChange.loaded);
        return true;
    }

    private static bool ShowSkin()
    {
        Glb.glbInst(Vals_Skins.Inst._uiSkinChange.loaded);
        Game_ExFunc.checkEquipUpgrade(true);

        if (Glb<Ui_Menu>.hasInst)
        {
            Glb<Ui_Menu>.Inst.HideMenu();
        }

        return true;
    }

    private static bool ShowWarehouse()
    {
        if (Check.isCantOpenBackpack())
        {
            Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
            return false;
        }

        Game_ExFunc.checkEquipUpgrade(true);
        // Warehouse, perks, forge and ghost are reached through Ui_TopNavBar: its object is
        // activated, then the matching button handler is called as if the button had been clicked.
        Ui_TopNavBar.Inst.gameObject.SetActive(true);
        Ui_TopNavBar.Inst.ui_btnWarehouse();

        if (Glb<Ui_Menu>.hasInst)
        {
            Glb<Ui_Menu>.Inst.HideMenu();
        }

        return true;
    }

    private static bool ShowSeasonCard()
    {
        Game_ExFunc.checkEquipUpgrade(true);
        Glb.glbInst(JalmeDex.SeasonCardConfig.instance._ui.loaded);
        return true;
    }

    private static bool ShowPerks()
    {
        if (Check.isCantOpenBackpack())
        {
            Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
            return false;
        }

        Game_ExFunc.checkEquipUpgrade(true);

        Ui_TopNavBar.Inst.gameObject.SetActive(true);
        Ui_TopNavBar.Inst.ui_btnPerk();

        if (Glb<Ui_Menu>.hasInst)
        {
            Glb<Ui_Menu>.Inst.HideMenu();
        }
        return true;
    }

    private static bool ShowForge()
    {
        if (Check.isCantOpenBackpack())
        {
            Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
            return false;
        }

        Ui_TopNavBar.Inst.gameObject.SetActive(true);
        Ui_TopNavBar.Inst.ui_btnForge();

        if (Glb<Ui_Menu>.hasInst)
        {
            Glb<Ui_Menu>.Inst.HideMenu();
        }
        return true;
    }

    private static bool ShowMagicBook()
    {
        if (Check.isCantOpenBackpack())
        {
            Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
            return false;
        }

        // The first time the book opens, the agentia unlock hint is marked as seen.
        if (!Game_SaveLoad.isGuideComplete("_hint_unlockAgentia", false))
        {
            Game_SaveLoad.setGuideComplete("_hint_unlockAgentia");
        }

        Glb<Game_CamMgr>.Inst.setCull(false);

        // With no instance yet, the book is created behind a loading screen lock, and the lock is
        // released in the callback; an existing instance is shown straight away.
        if (Glb.getGlbInst(Vals.Inst._ui_refs._uiMagicBook.loaded) == null)
        {
            Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_arenaLoading", () =>
            {
                Glb.glbInst(Vals.Inst._ui_refs._uiMagicBook.loaded).to(true);
                Game_GlbFunc.screenLock("ui_loading", false);
            });
        }
        else
        {
            Glb.glbInst(Vals.Inst._ui_refs._uiMagicBook.loaded).to(true);
        }

        if (Glb<Ui_Menu>.hasInst)
        {
            // Magic book, game mode and S7 deactivate the menu object instead of calling HideMenu,
            // as the other panels do.
            Glb<Ui_Menu>.Inst.gameObject.SetActive(false);
        }

        return true;
    }

    private static bool ShowGhost()
    {
        if (Check.isCantOpenBackpack())
        {
            Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
            return false;
        }

        Ui_TopNavBar.Inst.gameObject.SetActive(true);
        Ui_TopNavBar.Inst.ui_btnGhost();

        if (Glb<Ui_Menu>.hasInst)
        {
            Glb<Ui_Menu>.Inst.HideMenu();
        }
        return true;
    }

    private static bool ShowGameMode()
    {
        Glb.glbInst(Vals.Inst._ui_refs._uiGameMode.loaded).gameObject.SetActive(true);

        if (Glb<Ui_Menu>.hasInst)
        {
            Glb<Ui_Menu>.Inst.gameObject.SetActive(false);
        }

        return true;
    }

    private static bool ShowS7()
    {
        S7Canvas.instance.Show();

        if (Glb<Ui_Menu>.hasInst)
        {
            Glb<Ui_Menu>.Inst.gameObject.SetActive(false);
        }

        return true;
    }

    private static bool ShowHandBook()
    {
        Glb.glbInst(Vals.Inst._ui_refs._uiHandbook.loaded);
        // The close callback restores normal time and reactivates the battle UI only if the
        // handbook is the last recorded UI; otherwise it does nothing.
        Ui_HandBook.Inst.showHandnook(HandbookType.Main, -1, -1, () =>
        {
            if (Game_SaveLoad.IsLastUI(Ui_HandBook.Inst.gameObject))
            {
                Game_ExFunc.timeScaleSet(1);
                Ui_Battle.Inst.gameObject.SetActive(true);
            }
        });

        return true;
    }

    private static bool ShowTask()
    {
        Glb.glbInst(Vals.Inst._ui_refs._uiTask.loaded);
        return true;
    }

    private static bool ShowSeason()
    {
        Glb.glbInst(Vals_Season.Inst._uiSeasonView.loaded);
        return true;
    }

    private static bool ShowShop()
    {
        // changeTab with argument 1 is sent by name; DontRequireReceiver avoids an error if no
        // component handles it. Each shop open also sends two statistics events.
        Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded).SendMessage("changeTab", 1, SendMessageOptions.DontRequireReceiver);
        Game_ExFunc.sendYbEventStatistics("custom", "shop");
        Game_ExFunc.sendYbEventStatistics("custom", "event_1");

        if (Glb<Ui_Menu>.hasInst)
        {
            Glb<Ui_Menu>.Inst.HideMenu();
        }
        return true;
    }

    private static bool ShowGameActivity()
    {
        // The battle UI is activated before the activity panel opens.
        Ui_Battle.Inst.gameObject.SetActive(true);

        Glb.glbInst(Vals.Inst._ui_refs._uiGameActivity.loaded);

        if (Glb<Ui_Menu>.hasInst)
        {
            Glb<Ui_Menu>.Inst.HideMenu();
        }

        return true;
    }

    private static bool ShowHelp()
    {
        return true;
    }

    private static bool ShowLegendPropForge()
    {
        Glb.glbInst(Vals_LegendProp.Inst._uiLegendPropForge.loaded);
        return true;
    }

    private static bool ShowBDRecommendation()
    {
        // The panel prefab is expected to carry Ui_BDRecommendation; its list is shown with an
        // empty string.
        Glb.glbInst(Vals.Inst._ui_refs._uiBDRecommendation.loaded).GetComponent<Ui_BDRecommendation>().ShowList("");
        return true;
    }
    #endregion
}
