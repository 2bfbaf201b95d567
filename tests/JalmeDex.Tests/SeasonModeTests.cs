// The season modes from the start as the player takes them: the season competition (SCompet), entered from the season
// view's race tab, its rogue-like floor played in battle and its progress saved; the trial (SCTrial) from the same tab,
// its first floor played and saved, a try ended by a death with its result saved; season 6's mine from the game-mode
// screen; season 3's bosses from the game-mode screen, one fought and its ticket saved; the floor chest (SBox) from the
// endless challenge screen's floor chest mode.
using System.Linq;
using JalmeDex;
using SCompet;
using UnityEngine;
using Xunit;

public class SeasonModeTests
{
    static Game_Role Player => Game_Level.rwInst == null ? null : Game_Level.rwInst.rPlayer;

    // A player past the level that unlocks the competition, who has had its guides (but its rank's, if so), opens the season view from the menu.
    static void OpenSeasonViewUnlocked(bool rankGuideLeft = false)
    {
        Start.PastGuide();
        Game_SaveLoad.rwReachLevel = (int)Vals.Inst._exVals._unlockSeasonRaceOnClear - 1;
        foreach (var guide in new[] { SCGuideEnter.GUIDE_KEY, "mainUI", "floorAffix", "bag" }.Skip(rankGuideLeft ? 2 : 0)) SCData.Data.setGuideComplete(guide);
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnMenu") && Start.Shown<Ui_Menu>()));
        var tile = TouchScreen.Show().Split('\n').First(l => l.EndsWith("/Name \"Season\""));
        Start.Tap(tile.Substring(0, tile.LastIndexOf("/Name")));
        Assert.True(Start.Shown<Ui_SeasonView>());
    }

    [Fact]
    public void TheCompetitionIsEnteredFromTheRaceTabAndAFloorClearedIsSaved()
    {
        using var servers = Start.Game();
        OpenSeasonViewUnlocked();
        Start.Tap("Ui_SeasonView(Clone)/Bottom/BtnRace");
        Assert.True(Start.Until(() => TouchScreen.Find("SCEEnterCanvas(Clone)/Normal/BtnBattle") != null));
        Start.Tap("SCEEnterCanvas(Clone)/Normal/BtnBattle");
        Assert.True(Start.Until(() => Game_Level.rwInst is Game_Level_SC_Endless && !Game_Level.isInLoading() && GameRolesManager.rTeam_1_Count > 0));
        Assert.Equal(1, SCEndlessBHandler.nowFloor);

        // The floor's monsters felled by the player's hits: the floor is saved and the next one entered.
        Assert.True(Start.Until(() =>
        {
            foreach (var m in GameRolesManager.rTeam_1.Where(m => m != null && m.rIsAlive).ToList())
                Game_Event.onHit(Player, m, Player.rBaseSkill, 100000f, Vector3.zero, null);
            return SCEndlessBHandler.nowFloor == 2;
        }));
        Game_SaveLoad.loadLocal();
        Assert.Equal(1, (int)SCData.Data.endlessData.normal.floor);
        Assert.Equal(1, (int)SCData.Data.endlessData.normal.maxFloorRecord);
    }

    // The competition's first guide opens its rank: the roles by their best scores on the game server (another role's, and
    // the player's own as a cleared floor sends it), the player's own row marked.
    [Fact]
    public void TheCompetitionsGuideOpensItsRankOfTheRolesBestScoresWithThePlayersOwnRow()
    {
        using var servers = Start.Game();
        OpenSeasonViewUnlocked(rankGuideLeft: true);
        int slot = Game_SaveLoad.rwNetSaveSlot, sent = 0;
        DataNet.SeasonCompetDao.SetUserRankData(slot + 1, 1, 7, "Sword", _ => sent++);
        DataNet.SeasonCompetDao.SetUserRankData(slot, 1, 3, Game_SaveLoad.rMainEquipType.ToString(), _ => sent++);
        Assert.True(Start.Until(() => sent == 2));
        Start.Tap("Ui_SeasonView(Clone)/Bottom/BtnRace");
        const string Row = "SeasonRankUI(Clone)/List/Proto(Clone)";
        Assert.True(Start.Until(() => TouchScreen.Find(Row + "[1]/Self") != null ||
            Start.Shown<Ui_Guide>() && !Game_GlbFunc.isScreenLocked() && !TouchScreen.Tap("Ui_Guide(Clone)/Block/Light") && TouchScreen.Tap("Ui_Guide(Clone)") && false), TouchScreen.Show());
        Assert.Contains(Row + "[0]/Score \"7\"", TouchScreen.Show());
        Assert.Contains(Row + "[1]/Score \"3\"", TouchScreen.Show());
        Assert.Null(TouchScreen.Find(Row + "[0]/Self"));
    }

    [Fact]
    public void TheMineIsEnteredFromTheGameModeScreenAndItsGuideAndCompensationAreSaved()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        // The mine opens at level 200; this build has two main-line levels, so it opens after the first here.
        var exVals = Vals.Inst._exVals;
        int unlockOn = exVals._unlockS6OnClear;
        exVals._unlockS6OnClear = 2;
        try
        {
            Game_SaveLoad.rwReachLevel = 1;
            Start.Tap("Ui_Battle(Clone)/BtnGameMode");
            Assert.True(Start.Until(() => TouchScreen.Find("Ui_GameMode(Clone)/Content/ModeS6/NotSelect") != null));
            Start.Tap("Ui_GameMode(Clone)/Content/ModeS6/NotSelect");
            Start.Tap("Ui_GameMode(Clone)/Content/ModeS6/Select/BtnGo");
            // The mine's four guide steps, each tapped where it points, then the one-time compensation.
            Assert.True(Start.Until(() => TouchScreen.Find("S6CompensateCanvas(Clone)/Count") != null
                || TouchScreen.Find("Ui_Guide(Clone)/Block/Light") != null && !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap("Ui_Guide(Clone)/Block/Light") && false));
        }
        finally
        {
            exVals._unlockS6OnClear = unlockOn;
        }
        Assert.True(Start.Shown<Season6.S6MapGridCanvas>());
        int granted = Season6.S6Config.instance.data.compensateNum;
        Assert.Contains("S6CompensateCanvas(Clone)/Count \"" + granted + "\"", TouchScreen.Show());
        var saved = Season6.S6Dao.LoadData();
        Assert.True(saved.finishGuid);
        Assert.Equal(granted, saved.cpNum2);
    }

    // The trial's first try, paid from the race tab while the competition runs in Trial, entered and its monsters come.
    static void IntoTheTrial(StartServers servers)
    {
        servers.Game.CompetMode = "Trial";
        OpenSeasonViewUnlocked();
        foreach (var guide in new[] { SCTrial.SCTrialEnterGuide.GUIDE_KEY, "scTrial_pass", "scTrial_shield" }) SCData.Data.setGuideComplete(guide);
        Game_SaveLoad.rwGold = 500; // the first try's price, as the player would have earned it
        Start.Tap("Ui_SeasonView(Clone)/Bottom/BtnRace");
        Assert.True(Start.Until(() => TouchScreen.Find("SCTrialEnterCanvas(Clone)/BtnBattle") != null));
        Assert.Contains("SCTrialEnterCanvas(Clone)/BtnBattle/Gold \"500\"", TouchScreen.Show());
        Start.Tap("SCTrialEnterCanvas(Clone)/BtnBattle");
        Assert.True(Start.Until(() => Game_Level.rwInst is SCTrial.Game_Level_SC_Trial && !Game_Level.isInLoading() && GameRolesManager.rTeam_1_Count > 0));
    }

    [Fact]
    public void TheTrialIsEnteredFromTheRaceTabAndItsPaidFirstFloorIsPlayedAndSaved()
    {
        using var servers = Start.Game();
        IntoTheTrial(servers);
        Assert.Contains("SCTrialBattleUI(Clone)/Bar/Floor \"1\"", TouchScreen.Show());

        // The floor's monsters felled by the player's hits: the floor is finished and saved, and the next one entered.
        Assert.True(Start.Until(() =>
        {
            foreach (var m in GameRolesManager.rTeam_1.Where(m => m != null && m.rIsAlive).ToList())
                Game_Event.onHit(Player, m, Player.rBaseSkill, 100000f, Vector3.zero, null);
            return SCTrial.SCTrialBHandler.nowFloor == 2;
        }));
        Assert.Contains("SCTrialBattleUI(Clone)/Bar/Floor \"2\"", TouchScreen.Show());
        Game_SaveLoad.loadLocal();
        Assert.Equal(1, Game_SaveLoad.rwDayTrialTimes);
        Assert.Equal(2, (int)SCData.Data.trialData.floor);
        Assert.Equal(2, SCData.Data.trialData.maxFloorRecord);
    }

    // A trial floor whose strengthen chance is whole and elite chance none brings its ordinary monsters strengthened.
    [Fact]
    public void ATrialFloorsOrdinaryMonstersComeStrengthenedByItsOwnStrengthenChance()
    {
        using var servers = Start.Game();
        var floor = SCTrial.SCTrialConfig.instance.data.floors[0];
        var rate = floor.strengthRate;
        floor.strengthRate = new Vector2(1, 1);
        try
        {
            IntoTheTrial(servers);
            Game_Role[] ordinary = null;
            Assert.True(Start.Until(() => (ordinary = SCTrial.SCTrialMonsterCreator.instance.monsters.Where(m => m != null && m.rIsAlive && m.rwMonType != MonType.Elite).ToArray()).Length > 0));
            Assert.All(ordinary, m => Assert.Equal(MonType.Strengthen, m.rwMonType));
        }
        finally
        {
            floor.strengthRate = rate;
        }
    }

    // A player felled by a monster's hits in the trial gives up the revive: the result's chest is opened, its floor's
    // rewards listed, and its button takes the player back to the main line with the race tab open; the try is cleared and
    // the rewards kept in the save.
    [Fact]
    public void APlayerFelledInTheTrialSeesItsResultWhoseRewardsAreSavedAndWhoseButtonGoesBack()
    {
        using var servers = Start.Game();
        IntoTheTrial(servers);
        var player = Player;
        var monster = GameRolesManager.rTeam_1.First(m => m != null && m.rIsAlive && m.rBaseSkill != null);
        Assert.True(Start.Until(() =>
        {
            if (player.rIsAlive) Game_Event.onHit(monster, player, monster.rBaseSkill, 100f, Vector3.zero, null);
            return !player.rIsAlive;
        }));
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Revive(Clone)/View/BtnGiveUp")));
        Assert.True(Start.Until(() => TouchScreen.Tap("SCTrialResultCanvas(Clone)/BtnOk")));
        Assert.True(Start.Until(() => TouchScreen.Find("SCTrialResultCanvas(Clone)/List/BtnOk") != null));
        Assert.Contains("SCTrialResultCanvas(Clone)/List/Content/Item(Clone)[1]/Other/Count \"Lv.1\"", TouchScreen.Show());
        Start.Tap("SCTrialResultCanvas(Clone)/List/BtnOk");
        Assert.True(Start.Until(() => TouchScreen.Find("SCTrialEnterCanvas(Clone)/BtnBattle") != null && !(Game_Level.rwInst is SCTrial.Game_Level_SC_Trial)));
        Assert.Null(TouchScreen.Find("SCTrialResultCanvas(Clone)"));

        Game_SaveLoad.loadLocal();
        Assert.Equal(0, (int)SCData.Data.trialData.floor);
        Assert.Equal(1, Game_SaveLoad.getItemNumInAnyGroup("equip_smelt_legendEssence"));
        Assert.Single(Game_SaveLoad.getGroupItems(ItemGroup.Rune));
    }

    [Fact]
    public void ASeason3BossIsFoughtFromTheGameModeScreenAndItsTicketIsSaved()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Game_SaveLoad.rwReachLevel = (int)Vals.Inst._exVals._unlockS3OnClear - 1;
        Season.SeasonDataOp.setGuideComplete("_season1_CG"); // the magic book's intro, seen when it unlocked on the way here
        Game_SaveLoad.addItem("s3_ticket"); // a season ticket, as the season's drops give it
        Start.Tap("Ui_Battle(Clone)/BtnGameMode");
        Assert.True(Start.Until(() => TouchScreen.Find("Ui_GameMode(Clone)/Content/ModeS3/NotSelect") != null));
        Start.Tap("Ui_GameMode(Clone)/Content/ModeS3/NotSelect");
        Start.Tap("Ui_GameMode(Clone)/Content/ModeS3/Select/BtnGo");
        const string box = "Season3Canvas(Clone)/BossTree/Root/Layer1/Box";
        // The tree's layers are laid out a frame after it shows: the boss's box answers from then on.
        Assert.True(Start.Until(() => TouchScreen.Tap(box) && TouchScreen.Find("BossInfoCanvas(Clone)/BossPanel") != null));
        Assert.Contains("BossInfoCanvas(Clone)/BossPanel/Needs/Ticket(Clone)/HasNum \"1/1\"", TouchScreen.Show());
        Start.Tap("BossInfoCanvas(Clone)/BossPanel/Needs/BtnChallenge");
        Assert.True(Start.Until(() => Season3.S3SpaceManager.IsBattleBoss && GameRolesManager.rTeam_1.Any(m => m != null && m.rIsAlive)));
        Assert.Equal(0, (int)Season3.Season3Data.Data.ticket);

        Assert.True(Start.Until(() =>
        {
            foreach (var m in GameRolesManager.rTeam_1.Where(m => m != null && m.rIsAlive).ToList())
                Game_Event.onHit(Player, m, Player.rBaseSkill, 100000f, Vector3.zero, null);
            if (TouchScreen.Find("Ui_Guide(Clone)") != null && !Game_GlbFunc.isScreenLocked()) TouchScreen.Tap("Ui_Guide(Clone)");
            return Season3.Season3Dao.GetBossTicketCount("s3_boss_ogre") == 1;
        }));
        // The boss's chest opened by taps once the kill's slow motion is over and a moment has passed (the level's clear reads
        // the chest's loot then; with this build's boss falling at once, no death flight, a chest taken sooner races it); the
        // ticket is kept in the season's save.
        Assert.True(Start.Until(() => Time.timeScale == 1f));
        TouchScreen.Wait(60);
        Assert.True(Start.Until(() => (TouchScreen.Tap("Ui_BossTreasure(Clone)/BtnOk") || TouchScreen.Tap("Ui_BossTreasure(Clone)/BtnBox")) && false || Season3.Season3Dao.LoadData()?.GetBossTicketCount("s3_boss_ogre") == 1));
    }

    // A player past the main line adds the floor chest mode on the endless challenge screen (from the last main-line level's
    // endless button) for its gold, and goes: on the endless floor a chest is met, fought for, and opened at the
    // floor's clear, its reward kept in the save.
    [Fact]
    public void TheEndlessChallengesFloorChestModeBringsAChestThatIsMetFoughtForAndOpenedWithItsRewardSaved()
    {
        using var servers = Start.Game();
        _ = SBox.SBoxMapGenLisenter.instance; // a new process's listener (the last test's went with its engine)
        Start.PastGuide();
        BattleTests.AutoPathOn();
        Game_SaveLoad.isSkipGuide = true;
        Game_SaveLoad.rwGem = 100; // revives, should a floor's monsters fell the player
        bool At(string id) => Game_Level.rwInst != null && Game_Level.rwInst.rData._id == id && !Game_Level.isInLoading();
        Assert.True(BattleTests.PlayUntil(() => TouchScreen.Tap("SCEEnterPopCanvas(Clone)/BtnClose") && false || At("3")));
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnQuitEndless") && TouchScreen.Find("Ui_MsgBox(Clone)/BtnOk") != null));
        Start.Tap("Ui_MsgBox(Clone)/BtnOk");
        Assert.True(BattleTests.PlayUntil(() => At("2") && TouchScreen.Find("Ui_Battle(Clone)/BtnNextEndless") != null));
        Start.Tap("Ui_Battle(Clone)/BtnNextEndless");
        const string Screen = "Ui_EndlessChallenge(Clone)/";
        Assert.True(Start.Until(() => TouchScreen.Tap(Screen + "Events/BtnAdd")));
        Start.Tap(Screen + "EventPanel/List/Item(Clone)[5]/BtnAdd");
        Start.Tap(Screen + "EventPanel/BtnClose");
        Assert.Equal(new[] { EndlessEventMod.FloorChest }, Game_SaveLoad.rwEndlessEventModes);
        Start.Tap(Screen + "BtnFreeGo");
        Start.Tap(Screen + "MsgBox/BtnOk");
        Assert.True(Start.Until(() => Check.isInEndlessLevel && !Game_Level.isInLoading()));
        // The player, weaker than the endless floor's boss, is kept at full hit points as by potions.
        Assert.True(BattleTests.PlayUntil(() => BattleTests.KeptUp(TouchScreen.Find("SBoxOpenSureCanvas(Clone)/BtnOk") != null)), TouchScreen.Show());
        Start.Tap("SBoxOpenSureCanvas(Clone)/BtnOk");
        Assert.IsType<SBox.SBoxTower>(Game_Level.SpecialEventProxy);
        Assert.True(BattleTests.PlayUntil(() => BattleTests.KeptUp(SBox.SBoxData.Data.GetBoxTotalCount() == 1 && Game_Level.SpecialEventProxy == null)));
        Assert.True(BattleTests.PlayUntil(() => BattleTests.KeptUp(TouchScreen.Find("SBoxRewardCanvas(Clone)/BtnOk") != null)), TouchScreen.Show());
        int gold = Game_SaveLoad.rwGold;
        Start.Tap("SBoxRewardCanvas(Clone)/BtnOk");
        Assert.True(Start.Until(() => TouchScreen.Find("SBoxRewardCanvas(Clone)/List/BtnOk") != null));
        Start.Tap("SBoxRewardCanvas(Clone)/List/BtnOk");
        Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
        Assert.True(Game_SaveLoad.rwGold >= gold + 30, $"gold {gold} -> {Game_SaveLoad.rwGold}");
        Assert.Equal(0, SBox.SBoxData.Data.GetBoxTotalCount());
    }
}
