// Gear: the backpack and the equipment screen from the HUD by taps and drags, then the rules they rest on.
using System.Linq;
using JalmeDex;
using Xunit;

public class GearTests
{
    const string Slots = "Ui_EquipChange(Clone)/Slots/Slot", PackSlot = "Ui_Backpack(Clone)/Groups/Equip/Scroll/Content/Items/slot_0_0";

    // Past the guide (its bow and armour picked up and worn), the HUD's backpack button opens the equipment screen
    // over the backpack; a reach level given is set first through the save's own property (the top bar's tabs unlock
    // by it), and guides named as already seen are marked so (a guide holds other taps until its steps are done: the
    // backpack's first opening guides the player to the guide's rune, an unlocked forge tab to itself).
    static void OpenBackpack(int reachLevel = 0, params string[] guidesSeen)
    {
        Start.PastGuide();
        if (reachLevel > 0) Game_SaveLoad.rwReachLevel = reachLevel;
        foreach (var guide in guidesSeen) Game_SaveLoad.setGuideComplete(guide);
        Start.Tap("Ui_Battle(Clone)/BtnBackpack");
        Assert.True(Start.Until(() => Start.Shown<Ui_EquipChange>() && Start.Shown<Ui_Backpack>()));
    }

    static float Prop(eRolePropType type) => Game_Level.rwInst.rPlayer.getFData(true).getProp(type);

    // A top bar tab, shown as newly unlocked or as plainly unselected.
    static void Tab(string name)
    {
        string tab = "Ui_TopNavBar(Clone)/Tabs/" + name;
        Start.Tap(TouchScreen.Find(tab + "Unlock") != null ? tab + "Unlock" : tab + "UnSel");
    }

    static int Worn() => Game_SaveLoad.rEquips.Count(e => e != null);

    static void Drag(string from, string onto)
    {
        Assert.True(TouchScreen.Run($"drag {from} onto {onto}"));
        TouchScreen.Wait(5);
    }

    [Fact]
    public void ArmourTakenOffAndPutBackChangesTheComputedDefence()
    {
        using var servers = Start.Game();
        OpenBackpack();
        float worn = Prop(eRolePropType.defP);
        Drag(Slots + "2", PackSlot);
        Assert.Single(Game_SaveLoad.getGroupItems(ItemGroup.Equip));
        Assert.True(Prop(eRolePropType.defP) < worn);
        Drag(PackSlot, Slots + "2");
        Assert.Empty(Game_SaveLoad.getGroupItems(ItemGroup.Equip));
        Assert.Equal(worn, Prop(eRolePropType.defP));
    }

    [Fact]
    public void ATwoHandedBowTakenOffFreesBothHandsAndGoesBackOnce()
    {
        using var servers = Start.Game();
        OpenBackpack();
        Assert.Equal(Game_SaveLoad.rEquips[0], Game_SaveLoad.rEquips[1]);
        int worn = Worn();
        Drag(Slots + "1", PackSlot);
        Assert.Null(Game_SaveLoad.rEquips[0]);
        Assert.Null(Game_SaveLoad.rEquips[1]);
        Assert.Equal(worn - 2, Worn());
        Assert.Single(Game_SaveLoad.getGroupItems(ItemGroup.Equip));
    }

    // A worn bow taken off into the backpack, tapped there: its description shows its main property, and the
    // description's lock button locks it in the save.
    [Fact]
    public void AnItemsDescriptionShowsItsPropertiesAndItsLockButtonLocksItInTheSave()
    {
        using var servers = Start.Game();
        OpenBackpack();
        Drag(Slots + "1", PackSlot);
        Start.Tap(PackSlot);
        Assert.Contains("Ui_Desc_ItemEquip(Clone)/Main/View/Content/MainProp/name \"Attack\"", TouchScreen.Show());
        Start.Tap("Ui_Desc_ItemEquip(Clone)/Top/BtnLock");
        var bow = Game_SaveLoad.getGroupItems(ItemGroup.Equip).Single();
        Assert.True(Game_ItemEquip_Save.loadStr(bow.toItemData()[1])._isLocked);
    }

    // The equipment screen's props button: the player's properties, computed from what is worn; the armour taken off,
    // the view opened again shows the lower defence.
    [Fact]
    public void ThePropsViewShowsThePlayersPropertiesRecomputedWhenArmourIsTakenOff()
    {
        using var servers = Start.Game();
        OpenBackpack();
        string Defence()
        {
            Start.Tap("Ui_EquipChange(Clone)/BtnProps");
            TouchScreen.Wait(2);
            string row = TouchScreen.Show().Split('\n').First(l => l.EndsWith("/name \"Defence\"")).Replace("/name \"Defence\"", "/val \"");
            string val = TouchScreen.Show().Split('\n').First(l => l.StartsWith(row)).Substring(row.Length).TrimEnd('"');
            Start.Tap("Ui_PlayerProps(Clone)/BtnClose");
            TouchScreen.Wait(2);
            return val;
        }
        string worn = Defence();
        Assert.Equal($"{Prop(eRolePropType.defP):0}", worn);
        Drag(Slots + "2", PackSlot);
        string off = Defence();
        Assert.Equal($"{Prop(eRolePropType.defP):0}", off);
        Assert.NotEqual(worn, off);
    }

    // With the forge unlocked, the top bar's forge tab over the backpack: the bow as the base and the armour as its material; without gold the upgrade is refused by
    // the code's message and nothing is taken, with gold its cost and the armour are taken and the bow gains exp.
    // The base and its material dragged into the forge: without gold the smelt is refused by the code's message and
    // both stay; with 25 gold its cost of 10 is taken.
    static void SmeltRefusedWithoutGoldThenPaid(System.Func<string> basePath, System.Func<string> materialPath, ItemGroup group)
    {
        Drag(basePath(), "Ui_Forge(Clone)/BaseSlot");
        Drag(materialPath(), "Ui_Forge(Clone)/Smelt/Slot0");
        Game_SaveLoad.rwGold = 0;
        Start.Tap("Ui_Forge(Clone)/SmeltPanel/BtnSmelt");
        Assert.Contains("ui_msgBox_msg_lackGold", TouchScreen.Show());
        Assert.Equal(2, Game_SaveLoad.getGroupItems(group).Length);
        Game_SaveLoad.rwGold = 25;
        TouchScreen.Wait(66); // the smelt button takes one tap a second, in real time
        Start.Tap("Ui_Forge(Clone)/SmeltPanel/BtnSmelt");
        Assert.Equal(15, Game_SaveLoad.rwGold);
    }

    [Fact]
    public void AForgeUpgradeTakesItsCostFromTheSaveAndIsRefusedWithoutIt()
    {
        using var servers = Start.Game();
        OpenBackpack((int)Vals.Inst._exVals._unlockSmeltOnClear - 1);
        Drag(Slots + "1", PackSlot);
        Drag(Slots + "2", PackSlot);
        Tab("Forge");
        Assert.True(Start.Until(Start.Shown<Ui_Forge>));
        TouchScreen.Wait(5);
        string Pack(string name) => TouchScreen.PathOf(UnityEngine.Object.FindObjectsOfType<Ui_Backpack_Slot>().First(s => (s._userData as string)?.StartsWith(name) == true).transform);
        SmeltRefusedWithoutGoldThenPaid(() => Pack("equip_wp_bowWind"), () => Pack("equip_armor_parry"), ItemGroup.Equip);
        var bow = Game_SaveLoad.getGroupItems(ItemGroup.Equip).Single();
        Assert.True(Game_ItemEquip_Save.loadStr(bow.toItemData()[1])._exp > 0);
        Assert.True(Start.Until(() => Start.Shown<Ui_ForgeDetail>() && Start.Shown<Ui_Desc_ItemEquip>()));
    }

    // With the warehouse unlocked (its guide and the forge's and perks' seen: a guide shown holds the slots' taps), the
    // top bar's warehouse tab over the backpack: the bow taken off is dragged in, then with quick access on a tap on its
    // warehouse slot takes it back out into the backpack, kept in the save.
    [Fact]
    public void AnItemPutIntoTheWarehouseAndTakenOutIsKept()
    {
        using var servers = Start.Game();
        OpenBackpack((int)Vals.Inst._exVals._unlockWarehouseClear - 1, "_hint_unlockWareHouse", "_guide_smelt", "_guide_perk", "_hint_unlockGhost");
        Drag(Slots + "1", PackSlot);
        string bow = Game_SaveLoad.getGroupItems(ItemGroup.Equip).Single();
        Tab("WareHouse");
        Assert.True(Start.Until(Start.Shown<Ui_WareHouse>));
        TouchScreen.Wait(5);
        Drag(PackSlot, "Ui_WareHouse(Clone)");
        Assert.Empty(Game_SaveLoad.getGroupItems(ItemGroup.Equip));
        Start.Tap("Ui_WareHouse(Clone)/BtnQuickAccess");
        TouchScreen.Wait(10); // a slot takes no click within 0.1 s of a drag, in real time
        Start.Tap(TouchScreen.PathOf(UnityEngine.Object.FindObjectsOfType<Ui_WareHouse_Slot>().First(s => s.rUserData == bow).transform));
        Assert.Equal(bow, Game_SaveLoad.getGroupItems(ItemGroup.Equip).Single());
        Assert.Empty(WarehouseSave.instance.GetItems(ItemGroup.Equip, 0));
    }

    // With the perks unlocked (the save's reach level given, their guides seen), the top bar's perk tab: a start perk
    // tapped and picked spends the one point of level 1, kept in the save; the reset, confirmed, takes its gold and frees it.
    [Fact]
    public void APerkPickedSpendsItsPointAndTheResetTakesItsGoldAndFreesIt()
    {
        using var servers = Start.Game();
        OpenBackpack((int)Vals.Inst._exVals._unlockPerkOnClear - 1, "_guide_smelt", "_guide_perk");
        Tab("Perk");
        Assert.True(Start.Until(Start.Shown<Ui_Perks>));
        const string Perks = "Ui_Perks(Clone)/";
        Start.Tap(Perks + "ScrollRect/Viewport/Content/Ui_Perks_Atk(Clone)/perk_atk_2");
        Start.Tap(Perks + "Desc/CanActive/BtnPick");
        Assert.Equal(1, Game_SaveLoad.getPerk("perk_atk_2"));
        Assert.Contains(Perks + "PerkPoint \"1/1\"", TouchScreen.Show());
        Game_SaveLoad.rwGold = 100;
        Start.Tap(Perks + "BtnReset");
        Start.Tap("Ui_MsgBox(Clone)/BtnOk");
        Assert.Equal(0, Game_SaveLoad.getPerk("perk_atk_2"));
        Assert.Equal(0, Game_SaveLoad.rwGold);
    }

    // The menu's handbook tile: a chapter a main-line level, the first one shown with the gear its boss drops.
    [Fact]
    public void TheHandbookFromTheMenuListsTheLevelsAndTheGearTheirBossDrops()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        Game_SaveLoad.setGuideComplete("_guide_firstPlay");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnMenu") && Start.Shown<Ui_Menu>()));
        Start.Tap(TouchScreen.PathOf(UnityEngine.Object.FindObjectsOfType<Ui_Menu_FunctionItem>().First(i => i.rFunctionType == eMenuFunctionType.handBook).transform));
        Assert.True(Start.Until(Start.Shown<Ui_HandBook>));
        TouchScreen.Wait(10);
        Assert.Equal(new[] { "level_1", "level_2" }, UnityEngine.Object.FindObjectsOfType<Ui_HandBook_Levels>().Select(l => l.GetComponentInChildren<UnityEngine.UI.Text>().text).OrderBy(n => n));
        Assert.Contains("Ui_HandBook(Clone)/Dropdown/Label \"level_1\"", TouchScreen.Show());
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Ui_DropEquip_Slot>().Length);
    }

    // With the forge unlocked, the top bar's forge tab over the backpack's runes: two runes (as drops give them), one
    // the material of the other; without gold the upgrade is refused by the code's message, with gold its cost is taken,
    // the material rune is used up and the forge's detail view shows the upgraded rune, its exp kept in the save.
    [Fact]
    public void ARuneUpgradeTakesItsCostAndTheOtherRuneAndIsRefusedWithoutGold()
    {
        using var servers = Start.Game();
        OpenBackpack((int)Vals.Inst._exVals._unlockSmeltOnClear - 1, "_guide_smelt", "_guide_perk");
        Game_SaveLoad.addItem(Game_ItemRune.genNewRune("rune_power", 1));
        Game_SaveLoad.addItem(Game_ItemRune.genNewRune("rune_power", 1));
        Tab("Forge");
        Assert.True(Start.Until(Start.Shown<Ui_Forge>));
        TouchScreen.Wait(5);
        Start.Tap("Ui_Backpack(Clone)/Groups/Tabs/Rune");
        TouchScreen.Wait(5);
        string[] runes = Game_SaveLoad.getGroupItems(ItemGroup.Rune);
        string Pack(string rune) => TouchScreen.PathOf(UnityEngine.Object.FindObjectsOfType<Ui_Backpack_Slot>().First(s => s._userData as string == rune).transform);
        SmeltRefusedWithoutGoldThenPaid(() => Pack(runes[0]), () => Pack(runes[1]), ItemGroup.Rune);
        Assert.True(Start.Until(Start.Shown<Ui_ForgeDetail>));
        Assert.True(Start.Until(Start.Shown<Ui_Desc_ItemRune>));
        var rune = Game_SaveLoad.getGroupItems(ItemGroup.Rune).Single();
        Assert.Equal(runes[0].Split('+')[1], rune.Split('+')[1]);
        Assert.Equal("10", rune.Split('+')[3]);
    }

    // A rune in the backpack's rune group, tapped: its description shows its name, level and tag, and its lock
    // button locks it in the save (a rune keeps its lock in its own string).
    [Fact]
    public void ARunesDescriptionShowsItsPropertiesAndItsLockButtonLocksIt()
    {
        using var servers = Start.Game();
        OpenBackpack();
        Game_SaveLoad.addItem(Game_ItemRune.genNewRune("rune_power", 1));
        Start.Tap("Ui_Backpack(Clone)/Groups/Tabs/Rune");
        TouchScreen.Wait(5);
        string rune = Game_SaveLoad.getGroupItems(ItemGroup.Rune).Last();
        Start.Tap(TouchScreen.PathOf(UnityEngine.Object.FindObjectsOfType<Ui_Backpack_Slot>().First(s => s._userData as string == rune).transform));
        string shown = TouchScreen.Show();
        Assert.Contains("Ui_Desc_ItemRune(Clone)/Lv \"Lv1\"", shown);
        Assert.Contains("Ui_Desc_ItemRune(Clone)/Name \"power\"", shown);
        Start.Tap("Ui_Desc_ItemRune(Clone)/BtnLock");
        Assert.True(new Game_ItemRune_Save(Game_SaveLoad.getGroupItems(ItemGroup.Rune).Last())._isLocked);
    }

    // With the legend forge unlocked (the save's first clear of the endless boss 500), the menu's legend forge tile: the
    // bow taken off is dragged into its slot; without a legend essence the forge is refused by the code's message, with
    // one it is confirmed, takes the essence and gives the bow its legend property, kept in the save.
    [Fact]
    public void ALegendForgeTakesItsEssenceAndIsRefusedWithoutIt()
    {
        using var servers = Start.Game();
        OpenBackpack();
        Drag(Slots + "1", PackSlot);
        Start.Tap("Ui_EquipChange(Clone)/BtnClose");
        Game_SaveLoad.addEndlessBossCompleteTime(500);
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnMenu") && Start.Shown<Ui_Menu>()));
        Start.Tap(TouchScreen.PathOf(UnityEngine.Object.FindObjectsOfType<Ui_Menu_FunctionItem>().First(i => i.rFunctionType == eMenuFunctionType.legendPropForge).transform));
        Assert.True(Start.Until(Start.Shown<Ui_LegendPropForge>));
        TouchScreen.Wait(5);
        string bow = Game_SaveLoad.getGroupItems(ItemGroup.Equip).Single();
        Drag(TouchScreen.PathOf(UnityEngine.Object.FindObjectsOfType<Ui_Backpack_Slot>().First(s => s._userData as string == bow).transform), "Ui_LegendPropForge(Clone)/EquipSlot");
        Start.Tap("Ui_LegendPropForge(Clone)/BtnOk");
        Assert.Contains("hint_legendPropForge_smeltDeficiency", TouchScreen.Show());
        Game_SaveLoad.addItem("equip_smelt_legendEssence", 1);
        Start.Tap("Ui_LegendPropForge(Clone)/BtnOk");
        Start.Tap("Ui_MsgBox(Clone)/BtnOk");
        Assert.True(Start.Until(() => Game_SaveLoad.getItemNumInAnyGroup("equip_smelt_legendEssence") == 0));
        Assert.Equal("legend_atk", Game_ItemEquip_Save.loadStr(Game_SaveLoad.getGroupItems(ItemGroup.Equip).Single().toItemData()[1]).rRandPropLegend);
    }

    static void MenuTile(eMenuFunctionType type)
    {
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnMenu") && Start.Shown<Ui_Menu>()));
        Start.Tap(TouchScreen.PathOf(UnityEngine.Object.FindObjectsOfType<Ui_Menu_FunctionItem>().First(i => i.rFunctionType == type).transform));
    }

    // A skin the player was given (as a gift code's skin reward is added), the menu's skin tile: the skin dragged from
    // its pack onto the body slot is worn, kept in the save and taken by the player's skin changer.
    [Fact]
    public void ASkinDraggedOntoItsSlotIsWornAndKeptInTheSave()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Game_SaveLoad.addItem("skin_robeRed", 1, true);
        MenuTile(eMenuFunctionType.skin);
        Assert.True(Start.Until(Start.Shown<Ui_SkinChange>));
        TouchScreen.Wait(5);
        var pack = UnityEngine.Object.FindObjectsOfType<Ui_Skinpack_Slot>().Single(s => s._userData != null);
        Drag(TouchScreen.PathOf(pack.transform), "Ui_SkinChange(Clone)/Slots/Body");
        string worn = Game_SaveLoad.rSkins[(int)eSkinEquipType.body] as string;
        Assert.StartsWith("skin_robeRed+", worn);
        Assert.Empty(Game_SaveLoad.GetSkinPackItems());
        Assert.Equal(worn, Game_Level.rwInst.rPlayer.rSkins[(int)eSkinEquipType.body]);
        Assert.True(Game_Level.rwInst.rPlayer.rAniComp.skinChange.HasReplace(eItemEquipType.body));
    }

    const string Book = "MagicBook(Clone)/Books/";

    // The magic book's next-page button (the book turns no page before its pages are set up), the page then turned.
    static void NextPage()
    {
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_MagicBook(Clone)/BtnNext") && Season1.MagicBookUI.Instance.isPageFliping()));
        Assert.True(Start.Until(() => !Season1.MagicBookUI.Instance.isPageFliping()));
    }

    static Season1.ItemProto BookItem(string id)
        => UnityEngine.Object.FindObjectsOfType<Season1.ItemProto>().FirstOrDefault(i => i.CurItemData?.ID == id && i.isActiveAndEnabled);

    // With the magic book unlocked, a new player's first opening of the menu's magic book tile: the preface's uncle guide
    // tapped through opens his gift, whose button flies the reality potion into the book's item bar. A page on, the potion
    // dragged onto the gray pot is poured over it, its cover measured on the pot's art, and the pot is unlocked, kept in
    // the season's save.
    [Fact]
    public void TheUnclesRealityPotionPouredOverTheGrayPotUnlocksIt()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Game_SaveLoad.rwReachLevel = (int)Vals.Inst._exVals._unlockAgentiaOnClear - 1;
        MenuTile(eMenuFunctionType.magicBook);
        const string Gift = "Ui_S1_Uncle_Gifts(Clone)/BtnObtain";
        Assert.True(Start.Until(() => TouchScreen.Find(Gift) != null || Ui_Guide.isInGuide() && !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap("Ui_Guide(Clone)") && false));
        Start.Tap(Gift);
        Assert.True(Start.Until(() => BookItem("potion_reality") != null));
        NextPage();
        Drag(TouchScreen.PathOf(BookItem("potion_reality").transform), Book + "Page2L/Page/PotGray");
        Assert.True(Start.Until(() => Season.SeasonDataOp.getS1Data("pot1_statu", 0) == (int)Season1.ePotStatus.Reality));
        Assert.Null(TouchScreen.Find(Book + "Page2L/Page/PotGray"));
        Assert.Equal(0, Season.SeasonDataOp.getItemNum("potion_reality"));
    }

    // The book's pharmacy, two pages on: moon grass dragged onto it, refined and reaped, gives its recipe's potion.
    [Fact]
    public void GrassRefinedInThePharmacyGivesItsPotion()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Game_SaveLoad.isSkipGuide = true;
        Game_SaveLoad.rwReachLevel = (int)Vals.Inst._exVals._unlockAgentiaOnClear - 1;
        Season.SeasonDataOp.addItem("plant_moonGrass", 2, true, false, true);
        MenuTile(eMenuFunctionType.magicBook);
        Assert.True(Start.Until(() => BookItem("plant_moonGrass") != null));
        NextPage();
        NextPage();
        const string Ph = Book + "Page3R/Page/";
        Drag(TouchScreen.PathOf(BookItem("plant_moonGrass").transform), Ph + "PharmacyCollider");
        Assert.True(Start.Until(() => TouchScreen.Tap(Ph + "RefineBtn")));
        Assert.True(Start.Until(() => TouchScreen.Find(Ph + "ReapBtn") != null && TouchScreen.Tap(Ph + "ReapBtn")));
        Assert.True(Start.Until(() => Season.SeasonDataOp.getItemNum("potion_reality") == 1));
        Assert.Equal(1, Season.SeasonDataOp.getItemNum("plant_moonGrass"));
    }

    // A brew of two moon grass finished in the pharmacy and not yet reaped, kept in the season's save as its finish
    // writes it (the status, the result and the count, the material already cleared): the book opened again, the
    // pharmacy shows the brewed count and its reap gives both potions.
    [Fact]
    public void AFinishedBrewKeptInTheSaveIsReapedWithItsCount()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Game_SaveLoad.isSkipGuide = true;
        Game_SaveLoad.rwReachLevel = (int)Vals.Inst._exVals._unlockAgentiaOnClear - 1;
        Season.SeasonDataOp.saveS1Data("pot10_statu", (int)Season1.ePotStatus.Finish);
        Season.SeasonDataOp.saveS1Data("pot10_result", "potion_reality");
        Season.SeasonDataOp.saveS1Data("Pha_matCount", "2");
        MenuTile(eMenuFunctionType.magicBook);
        Assert.True(Start.Until(() => TouchScreen.Find("Ui_MagicBook(Clone)/BtnNext") != null));
        NextPage();
        NextPage();
        const string Ph = Book + "Page3R/Page/";
        Assert.True(Start.Until(() => TouchScreen.Find(Ph + "ReapBtn") != null && TouchScreen.Tap(Ph + "ReapBtn")));
        Assert.True(Start.Until(() => Season.SeasonDataOp.getItemNum("potion_reality") > 0));
        TouchScreen.Wait(30);
        Assert.Equal(2, Season.SeasonDataOp.getItemNum("potion_reality"));
    }

    // With the magic book unlocked (the save's reach level given, as level 1's clear gives it), a monster felled in play
    // drops its season material, moon grass. Its first pot unlocked (kept in the season's save, as the reality potion's
    // pour leaves it), the menu's magic book tile, a page on: the grass dragged from the book's item bar into the pot, the
    // stir and the fire scrolled to clockwise and medium, refined and reaped: the potion is in the book's items and the
    // save, and the recipe it matched is learned, listed beside the pot.
    [Fact]
    public void AMaterialDroppedInPlayIsBrewedFreelyInThePotAndTeachesItsRecipe()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        BattleTests.AutoPathOn();
        Game_SaveLoad.isSkipGuide = true; // the settings' skip-guides switch on: the season guides that open with the book lead elsewhere
        Game_SaveLoad.rwReachLevel = (int)Vals.Inst._exVals._unlockAgentiaOnClear - 1;
        Vals.Inst._exVals._rateAgentiaItem = 1; // every kill drops its material (the shipped rate is the code's 0.1)
        const string Compet = "SCEEnterPopCanvas(Clone)/BtnClose"; // the season competition's pop-up, closed as it comes
        Assert.True(BattleTests.PlayUntil(() => TouchScreen.Find(Compet) != null && TouchScreen.Tap(Compet) && false || Season.SeasonDataOp.getItemNum("plant_moonGrass") > 0));
        Season.SeasonDataOp.saveS1Data("pot1_statu", (int)Season1.ePotStatus.Reality);
        const string Pot = Book + "Page2R/Page/";
        MenuTile(eMenuFunctionType.magicBook);
        Assert.True(Start.Until(() => BookItem("plant_moonGrass") != null));
        NextPage();
        int grass = Season.SeasonDataOp.getItemNum("plant_moonGrass");
        TouchScreen.Drag(TouchScreen.PathOf(BookItem("plant_moonGrass").transform), 0, 100, 30, TouchScreen.Find(Pot + "PotCollider")); // the grass used up, its slot gone
        Assert.Equal(grass - 1, Season.SeasonDataOp.getItemNum("plant_moonGrass"));
        Season1.ScrollBtn Scroll(string name) => TouchScreen.Find(Pot + name).GetComponent<Season1.ScrollBtn>();
        Assert.True(TouchScreen.Drag(Pot + "Stir", -100, 0, 10) && TouchScreen.Drag(Pot + "Fire", -100, 0, 10));
        Assert.True(Start.Until(() => Scroll("Stir").CurIndex == (int)Season1.eStirType.CW && Scroll("Fire").CurIndex == (int)Season1.eFireType.Medium));
        Assert.True(Start.Until(() => TouchScreen.Tap(Pot + "RefineBtn")));
        Assert.True(Start.Until(() => TouchScreen.Tap(Pot + "ReapBtn")));
        Assert.True(Start.Until(() => Season.SeasonDataOp.getItemNum("potion_buff_atk") == 1));
        Assert.Equal("formula_potion_buff_atk", Season.SeasonDataOp.getS1Data("pot1_Formula", ""));
        Assert.NotNull(TouchScreen.Find(Book + "Page2L/Page/Formula/Item(Clone)"));
    }

    // The book's pharmacy spread: turned to, the pharmacy opens (its put tip shown once the page has settled); turned
    // back from, it closes (its tip hidden).
    [Fact]
    public void ThePharmacyOpensWithItsPageAndClosesWhenThePageIsTurnedBack()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Game_SaveLoad.isSkipGuide = true;
        Game_SaveLoad.rwReachLevel = (int)Vals.Inst._exVals._unlockAgentiaOnClear - 1;
        MenuTile(eMenuFunctionType.magicBook);
        Assert.True(Start.Until(() => TouchScreen.Find("Ui_MagicBook(Clone)/BtnNext") != null));
        NextPage();
        NextPage();
        var tip = TouchScreen.Find(Book + "Page3R/Page/PutTip").GetComponent<UnityEngine.CanvasGroup>();
        Assert.True(Start.Until(() => tip.alpha == 1));
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_MagicBook(Clone)/BtnPre") && Season1.MagicBookUI.Instance.isPageFliping()));
        Assert.True(Start.Until(() => tip.alpha == 0));
    }

    // A rune (as drops give it) dragged from the backpack's rune group into the worn bow's first rune slot on the bow's
    // description: the bow's attack skill takes it, and the bow keeps it in the save.
    [Fact]
    public void ARuneDraggedIntoTheBowsRuneSlotIsKeptInTheSave()
    {
        using var servers = Start.Game();
        OpenBackpack(0, "_guide_rune");
        Game_SaveLoad.addItem(Game_ItemRune.genNewRune("rune_power", 1));
        string rune = Game_SaveLoad.getGroupItems(ItemGroup.Rune).Single();
        Start.Tap(Slots + "1");
        Start.Tap("Ui_Backpack(Clone)/Groups/Tabs/Rune");
        TouchScreen.Wait(5);
        Drag(TouchScreen.PathOf(UnityEngine.Object.FindObjectsOfType<Ui_Backpack_Slot>().First(s => s._userData as string == rune).transform), "Ui_Desc_ItemEquip(Clone)/Main/View/Content/Runes/Slot0");
        Assert.Empty(Game_SaveLoad.getGroupItems(ItemGroup.Rune));
        Assert.StartsWith("rune_power", Game_ItemEquip_Save.loadStr((Game_SaveLoad.rEquips[1] as string).toItemData()[1])._rune[0]);
    }

    // The armour taken off into the backpack, tapped: its description shows it, and its lock button locks it in the save.
    [Fact]
    public void TheArmoursDescriptionFromTheBackpackLocksIt()
    {
        using var servers = Start.Game();
        OpenBackpack();
        Drag(Slots + "2", PackSlot);
        Start.Tap(PackSlot);
        Assert.Contains("Ui_Desc_ItemEquip(Clone)/Top/Name \"parry\"", TouchScreen.Show());
        Start.Tap("Ui_Desc_ItemEquip(Clone)/Top/BtnLock");
        Assert.True(Game_ItemEquip_Save.loadStr(Game_SaveLoad.getGroupItems(ItemGroup.Equip).Single().toItemData()[1])._isLocked);
    }
}
