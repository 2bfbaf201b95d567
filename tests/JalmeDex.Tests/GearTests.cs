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

    // With the forge unlocked, the top bar's forge tab over the backpack: the bow as the base and the armour as its material; without gold the upgrade is refused by
    // the code's message and nothing is taken, with gold its cost and the armour are taken and the bow gains exp.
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
        Drag(Pack("equip_wp_bowWind"), "Ui_Forge(Clone)/BaseSlot");
        Drag(Pack("equip_armor_parry"), "Ui_Forge(Clone)/Smelt/Slot0");
        Game_SaveLoad.rwGold = 0;
        Start.Tap("Ui_Forge(Clone)/SmeltPanel/BtnSmelt");
        Assert.Contains("ui_msgBox_msg_lackGold", TouchScreen.Show());
        Assert.Equal(2, Game_SaveLoad.getGroupItems(ItemGroup.Equip).Length);
        Game_SaveLoad.rwGold = 25;
        System.Threading.Thread.Sleep(1100); // the smelt button takes one tap a second, in real time
        Start.Tap("Ui_Forge(Clone)/SmeltPanel/BtnSmelt");
        Assert.Equal(15, Game_SaveLoad.rwGold);
        var bow = Game_SaveLoad.getGroupItems(ItemGroup.Equip).Single();
        Assert.True(Game_ItemEquip_Save.loadStr(bow.toItemData()[1])._exp > 0);
    }
}
