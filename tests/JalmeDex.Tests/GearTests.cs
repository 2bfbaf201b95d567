// Gear: the backpack and the equipment screen from the HUD by taps and drags, then the rules they rest on.
using System.Linq;
using JalmeDex;
using Xunit;

public class GearTests
{
    const string Slots = "Ui_EquipChange(Clone)/Slots/Slot", PackSlot = "Ui_Backpack(Clone)/Groups/Equip/Scroll/Content/Items/slot_0_0";

    // Past the guide (its bow and armour picked up and worn), the HUD's backpack button opens the equipment screen
    // over the backpack.
    static void OpenBackpack()
    {
        Start.PastGuide();
        Start.Tap("Ui_Battle(Clone)/BtnBackpack");
        Assert.True(Start.Until(() => Start.Shown<Ui_EquipChange>() && Start.Shown<Ui_Backpack>()));
    }

    static float Prop(eRolePropType type) => Game_Level.rwInst.rPlayer.getFData(true).getProp(type);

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
}
