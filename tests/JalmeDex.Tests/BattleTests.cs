// The battle from the start: a new player's first main-line level, entered by the battle state past the guide, and
// played to its clear by the player's own AI with auto path turned on in the menu's controls; then the rules of the
// roles' skills, AIs and states that it rests on.
using System.Linq;
using JalmeDex;
using Shimmer;
using UnityEngine;
using Xunit;

public class BattleTests
{
    [Fact]
    public void ANewPlayerEntersTheFirstMainLineLevelWithItsRoomsApartAndItsMonsters()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var level = Game_Level.rwInst;
        Assert.Equal("1", level.rData._id);
        Assert.NotNull(level.rPlayer);
        Assert.Equal(0, Game_SaveLoad.rwPlayLevel);

        // The rooms are placed side by side, joined by bridges, never over one another.
        var rooms = level.rLoadedMap.Select(m => m.rBoundCol).ToArray();
        Assert.Equal(3, rooms.Length);
        bool Overlap(BoxCollider a, BoxCollider b, int axis)
            => Mathf.Abs(a.transform.TransformPoint(a.center)[axis] - b.transform.TransformPoint(b.center)[axis]) < (a.size[axis] + b.size[axis]) / 2 - 0.01f;
        for (int i = 0; i < rooms.Length; i++)
            for (int j = i + 1; j < rooms.Length; j++)
                Assert.False(Overlap(rooms[i], rooms[j], 0) && Overlap(rooms[i], rooms[j], 2), $"rooms {i} and {j} overlap");

        // The second room's monsters come.
        Assert.True(Start.Until(() => GameRolesManager.rTeam_1_Count > 0));
        Assert.All(GameRolesManager.rTeam_1, m => Assert.Contains(m.name, level.rData._monPreload));
    }

    // The HUD's hit points, as the player's status sends them: full at the start, lowered once a monster's hit lands.
    [Fact]
    public void ThePlayerStruckInTheFirstLevelShowsItsLoweredHitPointsOnTheHud()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        float Hp(eRolePropType t) => player.getFData().getProp(t);
        string Shown() => TouchScreen.Show().Split('\n').FirstOrDefault(l => l.StartsWith("Ui_Battle(Clone)/PlayerState/txt_prop/hp/txt_hp "));
        string Computed() => $"Ui_Battle(Clone)/PlayerState/txt_prop/hp/txt_hp \"{Helper.ConvertNumberToSuffix(Hp(eRolePropType.rtHp))}/{Helper.ConvertNumberToSuffix(Hp(eRolePropType.hp))}\"";
        float full = Hp(eRolePropType.hp);
        Assert.True(Start.Until(() => Shown() == Computed()), Shown());

        AutoPathOn();
        Assert.True(PlayUntil(() => Hp(eRolePropType.rtHp) < full - 1));
        Assert.True(Start.Until(() => Shown() == Computed() && Hp(eRolePropType.rtHp) < full - 1), Shown());
    }

    // The player's idle wander (from the third play level on), asked from its start spot in the middle of the first
    // room with every room loaded: each ground spot of the first room lies within the 9 units the wander asks for, and
    // past its two bridges' turns the wander gives up with no spot, rather than rolling for ever (on a thread of its
    // own, so that a hang fails the test).
    [Fact]
    public void ThePlayersWanderFromTheMiddleOfTheFirstRoomGivesUpWhenNoGroundIsFarEnough()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var level = Game_Level.rwInst;
        Game_SaveLoad.rwPlayLevel = 3;
        level.rLoadedMap[2].delayLoadOrGen();
        var wander = new System.Threading.Thread(() => { for (int i = 0; i < 5; i++) level.findStayMovePos(); }) { IsBackground = true };
        wander.Start();
        Assert.True(wander.Join(10000), "the wander never returned");
        Assert.Equal(Vector3.zero, level._stayMovePos);
    }

    // A hit of a skill of radius 4 (the first level's attack has none: set here) whose caster has the radius-to-damage
    // bonus (as a rune's passive gives it): the bonus counts for that hit alone, so hit after hit the skill's damage
    // stays where it was.
    [Fact]
    public void TheRadiusToDamageBonusCountsForEachHitAloneAndLeavesTheSkillsDamageAsItWas()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        var monster = AMonster();
        System.Func<float> bonus = () => 0.05f;
        player.addGlbRoleConditionData(bonus, "skillRadiusToDmgX");
        try
        {
            var skill = player.rBaseSkill;
            skill.rRunData.setProp(eRoleSkillPropType.radius, 4);
            float damage = skill.rRunData.getProp(eRoleSkillPropType.damage_x, false);
            for (int i = 0; i < 3; i++)
            {
                Ex.setProp(monster.getFData(), eRolePropType.rtHp, Ex.getProp(monster.getFData(), eRolePropType.hp, monster)); // kept up for the next hit
                Game_RoleSkill.onHit(player, monster, skill);
            }
            Assert.Equal(damage, skill.rRunData.getProp(eRoleSkillPropType.damage_x, false));
        }
        finally { player.removeGlbRoleConditionData(bonus, "skillRadiusToDmgX"); }
    }

    // The menu's controls page: auto path on, so the player's AI walks on from room to room.
    public static void AutoPathOn()
    {
        const string Menu = "Ui_Menu(Clone)/";
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnMenu") && Start.Shown<Ui_Menu>()));
        Start.Tap(Menu + "BtnSettings");
        Start.Tap(Menu + "Settings/BtnOperation");
        Assert.True(Start.Until(() => TouchScreen.Tap(Menu + "Settings/Operation/AutoPath/Off") && Game_SaveLoad.autoFindPath));
        Start.Tap(Menu + "BtnClose");
    }

    // The condition, the player kept at full hit points meanwhile, as by potions: a player weaker than the endless floors' monsters.
    public static bool KeptUp(bool done)
    {
        var player = Game_Level.rwInst == null ? null : Game_Level.rwInst.rPlayer;
        if (player != null && player.rIsAlive) Ex.setProp(player.getFData(), eRolePropType.rtHp, Ex.getProp(player.getFData(), eRolePropType.hp, player));
        return done;
    }

    // The player plays on until the condition: the boss's guide messages tapped away, the boss chest opened and its
    // screens closed, the day's pop-ups closed.
    public static bool PlayUntil(System.Func<bool> condition)
    {
        int frame = 0;
        return Start.Until(() =>
        {
            if (++frame % 30 != 0) return condition();
            if (Start.Shown<Ui_Guide>() && !Game_GlbFunc.isScreenLocked() && !TouchScreen.Tap("Ui_Guide(Clone)/Block/Light")) TouchScreen.Tap("Ui_Guide(Clone)");
            // Felled, the player revives for the gems a test gave, as a player would.
            if (Game_SaveLoad.rwGem >= Vals.Inst._exVals._reviveConsumeGem && TouchScreen.Find("Ui_Revive(Clone)/View/BtnRevive") != null) TouchScreen.Tap("Ui_Revive(Clone)/View/BtnRevive");
            foreach (var button in new[] { "Ui_BossTreasure(Clone)/BtnBox", "Ui_BossTreasure(Clone)/BtnOk", "Ui_BossTreasure(Clone)/AllClear/BtnOk", "GActivityCapsuleToysAD(Clone)/BtnClose",
                "GActivityCookingWorkshopAD(Clone)/BtnClose", "GActivityWheelDiscContestAD(Clone)/BtnClose" })
                if (TouchScreen.Find(button) != null) TouchScreen.Tap(button);
            return condition();
        });
    }

    // The first level played to its clear goes on to the next; its drops are saved, a gold bonus running (as a level's
    // feature adds it) added to the dropped gold only, never to the gold already held.
    [Fact]
    public void TheFirstLevelClearedByThePlayerSavesItsDropsAndGoesOnToTheNextLevel()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        AutoPathOn();
        Game_SaveLoad.rwGold = 1000;
        Game_GlbRtData._addDropGold.addGlbRtData(1); // drops doubled
        try
        {
            Assert.True(PlayUntil(() => Game_Level.rwInst != null && Game_Level.rwInst.rData._id == "2" && !Game_Level.isInLoading()));
        }
        finally
        {
            Game_GlbRtData._addDropGold.addGlbRtData(-1);
        }
        Assert.True(Season2.ASingleton<Season4.S4BattleManager>.InstanceIsNull()); // the boss's drop made no season 4 battle manager

        // The save holds the next level, the gold picked up (the boss's 50 to 80 doubled, the monsters' few) and the boss chest's gear.
        Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
        Assert.Equal(1, Game_SaveLoad.rwPlayLevel);
        Assert.InRange(Game_SaveLoad.rwGold, 1100, 1999); // the gold held doubled too would be 2100 at least
        Assert.NotEmpty(Game_SaveLoad.getGroupItems(ItemGroup.Equip).Concat(Game_SaveLoad.getGroupItems(ItemGroup.Rune)));
    }

    // A main-line level not yet cleared holds a chest in its second room where its floor's chest rate says so (the
    // shipped Config_SBox/SBoxConfig holds none: the rate set here): the player walking in meets it (its first guide kept
    // in the save), its OK starts its fight, its monsters beaten it goes to the HUD's chest bar, and at the level's clear
    // it is opened: its reward shown and kept in the save.
    [Fact]
    public void AChestInTheFirstLevelIsMetFoughtForAndOpenedAtTheClearWithItsRewardSaved()
    {
        using var servers = Start.Game();
        _ = SBox.SBoxMapGenLisenter.instance; // a new process's listener (the last test's went with its engine)
        var floor = SingletonConfig<SBox.SBoxConfig>.instance.data.GetFloor(1);
        floor.boxRate = 1;
        try
        {
            Start.PastGuide();
            AutoPathOn();
            Assert.True(PlayUntil(() => TouchScreen.Find("SBoxOpenSureCanvas(Clone)/BtnOk") != null && SBox.SBoxData.Data.guides.Contains("meet")));
            Start.Tap("SBoxOpenSureCanvas(Clone)/BtnOk");
            Assert.IsType<SBox.SBoxTower>(Game_Level.SpecialEventProxy);
            Assert.True(PlayUntil(() => SBox.SBoxData.Data.GetBoxTotalCount() == 1 && Game_Level.SpecialEventProxy == null));

            Assert.True(PlayUntil(() => TouchScreen.Find("SBoxRewardCanvas(Clone)/BtnOk") != null), TouchScreen.Show());
            int gold = Game_SaveLoad.rwGold;
            Start.Tap("SBoxRewardCanvas(Clone)/BtnOk");
            Assert.True(Start.Until(() => TouchScreen.Find("SBoxRewardCanvas(Clone)/List/BtnOk") != null));
            Assert.Contains("SBoxRewardCanvas(Clone)/List/Content/Item(Clone)/Other/Count \"30\"", TouchScreen.Show());
            Start.Tap("SBoxRewardCanvas(Clone)/List/BtnOk");
            Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
            Assert.True(Game_SaveLoad.rwGold >= gold + 30, $"gold {gold} -> {Game_SaveLoad.rwGold}");
            Assert.Equal(0, SBox.SBoxData.Data.GetBoxTotalCount());
            Assert.Contains("meet", SBox.SBoxData.Data.guides);
        }
        finally { floor.boxRate = 0; }
    }

    // A combo dungeon's chain ends when no kill follows within its expiry time (5 seconds in the shipped mode shard):
    // a player's kill long after the first starts a new chain, so the HUD shows no combo.
    [Fact]
    public void AKillLongAfterTheFirstInAComboDungeonStartsANewChain()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        foreach (var id in new[] { "T1_mode_combo", "T1_room_a", "T1_feature_gold" }) Game_SaveLoad.addDungeonShard(id);
        Assert.True(Start.Until(() => TouchScreen.Tap("GActivityCapsuleToysAD(Clone)/BtnClose") || TouchScreen.Find("Ui_Battle(Clone)/BtnGameMode") != null));
        Start.Tap("Ui_Battle(Clone)/BtnGameMode");
        Assert.True(Start.Until(() => TouchScreen.Find("Ui_GameMode(Clone)/Content/ModeDungeon/NotSelect") != null));
        Start.Tap("Ui_GameMode(Clone)/Content/ModeDungeon/NotSelect");
        Start.Tap("Ui_GameMode(Clone)/Content/ModeDungeon/Select/BtnGo");
        int idle = 0;
        Assert.True(Start.Until(() => Ui_Guide.isInGuide()
            ? (TouchScreen.Tap("Ui_Guide(Clone)/Block/Light") || TouchScreen.Tap("Ui_Guide(Clone)")) && (idle = 0) > 0
            : ++idle > 60 && TouchScreen.Find("Ui_Dungeon(Clone)/BtnGo") != null));
        Start.Tap("Ui_Dungeon(Clone)/BtnGo");
        Assert.True(Start.Until(() => Game_Level.rwInst is Game_Level_Combo && !Game_Level.isInLoading()));

        // Two kills of the player's, as its kill reaches the level, eight seconds apart (its own AI kept from others).
        var level = Game_Level.rwInst;
        level.rPlayer.rAi.to(false);
        level.onMsg("msg_on_kill", level.rPlayer, null);
        float first = Time.time;
        Assert.True(Start.Until(() => KeptUp(Time.time - first >= 8f)));
        level.onMsg("msg_on_kill", level.rPlayer, null);
        Assert.Contains("levelInfo_combo/Score \"2/4\"", TouchScreen.Show());
        Assert.DoesNotContain("levelInfo_combo/Combo/Count", TouchScreen.Show());
    }

    // A monster of the command AI whose one group is "stay-4": each time the group runs to its end (the stay done, the
    // base attack used as the fallback) a group is drawn anew and starts at its first command, so the monster stays 4
    // seconds between its attacks (its attack's own cooldown is 1.5).
    [Fact]
    public void ACommandMonsterStartsEachNewGroupAtItsFirstCommand()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        var mon = AMonster();
        player.rAi.to(false);
        mon.rAi.to(false);
        mon.rTrans.position = player.rTrans.position + new Vector3(1.5f, 0, 0);
        var ai = mon.gameObject.AddComponent<Game_RoleAi_MonAdv>();
        JsonUtility.FromJsonOverwrite("{\"_aiCmd\":[{\"_key\":\"stay-4\",\"_val\":1}]}", ai);
        mon.wAi = ai;
        ai.init(mon);

        var attacks = new System.Collections.Generic.List<float>();
        bool attacking = false;
        Assert.True(Start.Until(() =>
        {
            bool now = mon.rActionSkill != null && mon.rActionSkill == mon.rBaseSkill;
            if (now && !attacking) attacks.Add(Time.time);
            attacking = now;
            return KeptUp(attacks.Count == 2);
        }));
        Assert.True(attacks[1] - attacks[0] >= 4f, $"attacks at {string.Join(", ", attacks)}");
    }

    // The spider's and the mole's command AIs keep the same rule, each on a monster of its own whose one group is
    // "stay-4" (the spider kept to where it stands, having spun no web; the mole given its hole): each new group starts
    // at its first command, so each monster stays 4 seconds between its attacks.
    [Fact]
    public void ASpiderAndAMoleStartEachNewGroupAtItsFirstCommand()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        player.rAi.to(false);
        Game_Role[] mons = null;
        Assert.True(Start.Until(() => (mons = GameRolesManager.rTeam_1.Where(m => m != null && m.rIsAlive).Take(2).ToArray()).Length == 2));
        var attacks = new System.Collections.Generic.List<float>[2];
        var attacking = new bool[2];
        for (int k = 0; k < 2; k++)
        {
            var mon = mons[k];
            mon.rAi.to(false);
            mon.rTrans.position = player.rTrans.position + new Vector3(k == 0 ? 1.5f : -1.5f, 0, 0);
            IGame_RoleAi ai;
            if (k == 0)
            {
                var webs = new GameObject("webs");
                webs.transform.parent = mon.rTrans;
                Filled(webs.AddComponent<Game_RoleSkill_AddArea>());
                ai = mon.gameObject.AddComponent<Game_RoleAi_MonAdv_Spider>();
            }
            else
                ai = Filled(mon.gameObject.AddComponent<Game_RoleAi_MonAdv_Mole>(), ("_holePfb", new GameObject("hole")),
                    ("_clipAppear", "stand"), ("_clipDisappear", "stand"));
            JsonUtility.FromJsonOverwrite("{\"_aiCmd\":[{\"_key\":\"stay-4\",\"_val\":1}]}", ai);
            mon.wAi = ai;
            ai.init(mon);
            attacks[k] = new System.Collections.Generic.List<float>();
        }

        Assert.True(Start.Until(() =>
        {
            for (int k = 0; k < 2; k++)
            {
                bool now = mons[k].rActionSkill != null && mons[k].rActionSkill == mons[k].rBaseSkill;
                if (now && !attacking[k]) attacks[k].Add(Time.time);
                attacking[k] = now;
            }
            return KeptUp(attacks.All(a => a.Count >= 2));
        }));
        foreach (var a in attacks)
            Assert.True(a[1] - a[0] >= 4f, $"attacks at {string.Join(", ", a)}");
    }

    // A trap (here a monster given the trap's AI), handed its summoning skill as a skill's summon hands it over, fires
    // when a foe comes within its range: it plays its attack, then its death, and is gone.
    [Fact]
    public void ATrapFiresWhenAFoeComesNearAndIsThenGone()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        var trap = AMonster();
        player.rAi.to(false);
        trap.rAi.to(false);
        trap.rTrans.position = player.rTrans.position + new Vector3(0.5f, 0, 0);
        var ai = trap.gameObject.AddComponent<Game_RoleAi_Trap>();
        JsonUtility.FromJsonOverwrite("{\"_fxActive\":{\"_assetPath\":\"pfb/fx/fx_hit\"},\"_fxEnter\":{\"_assetPath\":\"pfb/fx/fx_mon_enter\"},"
            + "\"_fxStay\":{\"_assetPath\":\"pfb/fx/fx_hit\"},\"_rolePropAllowedList\":[]}", ai);
        trap.wAi = ai;
        ai.init(trap);
        ai.exInit(trap.rBaseSkill);
        ai.to(true);

        Assert.True(Start.Until(() => !GameRolesManager.rTeam_1.Contains(trap)));
    }

    // A component as its prefab holds it: its serialized lists and classes made (never null once loaded, as in Unity),
    // and the fields named set.
    internal static T Filled<T>(T made, params (string field, object value)[] fields) where T : Component
    {
        typeof(GameObject).Assembly.GetType("UnityEngine.FieldJson").GetMethod("FillNulls").Invoke(null, new object[] { made, 0 });
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(made, value);
        return made;
    }

    // Two monsters that change form below half their hit points (as a boss's state does, its status bar shown), the
    // second crossing while the first's change clip still plays: each comes back from its own change, seen and hurt
    // again, its AI on.
    [Fact]
    public void TwoMonstersChangingFormAtOnceBothComeBackFromTheirChange()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Game_Role[] mons = null;
        Assert.True(Start.Until(() => (mons = GameRolesManager.rTeam_1.Where(m => m != null && m.rIsAlive).Take(2).ToArray()).Length == 2));
        Object.Instantiate(CommonCode.ResLoader.Load<GameObject>("ui/Ui_BossStatus"));
        foreach (var m in mons)
        {
            Filled(m.gameObject.AddComponent<Game_RoleState>(), ("_changeOnHpRateBelow", 0.5f), ("_playChange", true), ("_changeAni", "stand"));
            var adv = Filled(m.GetComponent<Game_RoleAi_MonAdv>());
            adv.enabled = false; // the monster's own AI plays on
            adv.init(m);
        }
        UnityStandIn.Player.RunFrames(2);
        void Low(Game_Role m) => Ex.setProp(m.getFData(), eRolePropType.rtHp, Ex.getProp(m.getFData(), eRolePropType.hp, m) * 0.4f);
        Low(mons[0]);
        float start = Time.time;
        Assert.True(UnityStandIn.Player.RunUntil(() => Time.time - start >= 0.3f, 600));
        Assert.True(mons[0].rwStealth); // its change clip plays
        Low(mons[1]);
        Assert.True(UnityStandIn.Player.RunUntil(() => Time.time - start >= 2f, 600));
        Assert.All(mons, m => Assert.False(m.rwStealth || m.rwIgnoreDamage));
        Assert.All(mons, m => Assert.True(m.rAi.enabled));
        Assert.False(Game_GlbRtData._gStopManaCost || Game_GlbRtData._gStopCalDamage);
    }

    // A skill whose buff mods count its runes, given a rune that names no rune (or no item): its mods are reckoned
    // without it.
    [Fact]
    public void ASkillsBuffModsAreReckonedPastARuneThatNamesNoRune()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var skill = Game_Level.rwInst.rPlayer.rBaseSkill;
        typeof(Game_RoleSkill).GetField("_glbBuffMod", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(skill, new[] { new Game_RoleBuff_Mod { _tag = "fire", _power_x = 0.1f, _checkConditions = false } });
        skill.setRuneData(new object[] { "no_such_rune+0+1" });
        Game_RoleBuff_Mod mod = null;
        Assert.Null(Record.Exception(() => mod = skill.GetRtSkillBuffMod("fire")));
        Assert.True(mod._power_x > 0);
    }

    // An AI's change asked for again, or asked to stop, before the first (started a hundredth of a second later) has
    // started: only the last asked for runs.
    [Fact]
    public void AnAiChangeAskedAgainBeforeTheFirstStartsRunsOnlyTheLast()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var ai = Game_Level.rwInst.rPlayer.rAi;
        int first = 0, second = 0, third = 0;
        System.Collections.IEnumerator Count(System.Action step) { while (true) { step(); yield return null; } }
        ai.changeAi(Count(() => first++));
        ai.changeAi(Count(() => second++));
        Assert.True(UnityStandIn.Player.RunUntil(() => second > 3, 600));
        Assert.Equal(0, first);

        ai.changeAi(null);
        ai.changeAi(Count(() => third++));
        ai.changeAi(null);
        UnityStandIn.Player.RunFrames(10);
        Assert.Equal(0, third);
    }

    // An area skill that checks around its target, started with none (as a cast with nothing chosen): it takes the
    // target its caster's AI finds for it and goes on checking.
    [Fact]
    public void AnAreaSkillStartedWithNoTargetTakesTheOneItsCasterFinds()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        Assert.True(Start.Until(() => GameRolesManager.rTeam_1.Any(m => m != null && m.rIsAlive)));
        var area = Filled(new GameObject("DamageArea").AddComponent<Game_RoleSkill_DamageArea>(), ("_clipName", "atk"));
        area.init(player);
        area.transform.parent = player.transform;
        var faults = new System.Collections.Generic.List<string>();
        Application.LogCallback record = (msg, stack, type) => { if (type == LogType.Exception) faults.Add(msg + stack); };
        Application.logMessageReceived += record;
        try
        {
            Assert.True(player.action(area, null, true));
            UnityStandIn.Player.RunFrames(10);
        }
        finally { Application.logMessageReceived -= record; }
        Assert.DoesNotContain(faults, f => f.Contains(nameof(Game_RoleSkill_DamageArea)));
        Assert.Equal(area, player.rActionSkill);
    }

    // An area check of no radius fired with no target (as a skill fires its events at its start and end) hits no one,
    // and the skill's event goes on.
    [Fact]
    public void ACheckAreaOfNoRadiusFiredWithNoTargetHitsNoOneAndGoesOn()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        var skill = player.rBaseSkill;
        Assert.Equal(0f, Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true));
        var check = Filled(skill.gameObject.AddComponent<Game_RoleSkillEvt_CheckArea>(), ("_isKill", true));
        Assert.Null(Record.Exception(() => check.fire(Game_RoleSkillEvt._key_end, player, null, skill)));
        Assert.True(player.rIsAlive);
    }

    // Three summons of the player's attack made, and the summons' merge (with the fields named) fired on them until it
    // starts; the summons in the order made.
    static Game_Role[] MergeStarted(out Game_RoleSkillEvt_SummonTogether merge, params (string field, object value)[] fields)
    {
        var player = Game_Level.rwInst.rPlayer;
        var skill = player.rBaseSkill;
        merge = Filled(skill.gameObject.AddComponent<Game_RoleSkillEvt_SummonTogether>(), fields.Concat(new (string, object)[] { ("_scaleTime", 0.3f), ("_flyTime", 0.3f) }).ToArray());
        var pfb = CommonCode.ResLoader.Load<GameObject>("pfb/role/mon_slime");
        var summons = Enumerable.Range(1, 3).Select(i => pfb.generateSummon(player.rTrans.position + Vector3.right * i, player, skill)).ToArray();
        UnityStandIn.Player.RunFrames(2);
        merge.fire(Game_RoleSkillEvt._key_start, player, null, skill); // the summons gathered
        merge.fire(Game_RoleSkillEvt._key_start, player, null, skill); // three of a kind: the merge starts
        return summons;
    }

    // Three summons of a kind merged into one: the two that are not kept shrink away and are deleted, and the third,
    // kept, becomes the merged one.
    [Fact]
    public void ThreeSummonsMergedLeaveOnlyTheOneKept()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var summons = MergeStarted(out _);
        Assert.True(PlayUntil(() => summons[2].isMergeRole));
        Assert.True(summons[2].rIsAlive);
        Assert.All(summons.Take(2), s => Assert.True(s == null || !s.rIsAlive));
    }

    // What a role hears of its skills' events.
    class SkillEvtsHeard : CommonCode.Game_Cell
    {
        public readonly System.Collections.Generic.List<object[]> Heard = new();
        public override object onMsg(params object[] rawData)
        {
            if ("msg_on_skillEvt".Equals(rawData[0])) Heard.Add(rawData);
            return null;
        }
    }

    // The player's spirit flying to the merged summon comes back when that summon is killed on the way, and its skill
    // ends once.
    [Fact]
    public void TheSpiritFlyingToAMergedSummonKilledOnTheWayEndsOnce()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        var scale = player.rTrans.localScale;
        var heard = player.gameObject.AddComponent<SkillEvtsHeard>();
        player.addCell(heard);
        var fly = new CommonCode.RefGameObject();
        typeof(CommonCode.RefRes<GameObject>).GetField("_res", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(fly, CommonCode.ResLoader.Load<GameObject>("pfb/fx/fx_hint_select"));
        var summons = MergeStarted(out var merge, ("_fxPfbFly", fly));
        Assert.True(PlayUntil(() => player.rTrans.localScale == Vector3.zero)); // the spirit is off
        summons[2].kill(Vector3.up);
        float killed = Time.time;
        Assert.True(PlayUntil(() => Time.time - killed > 1)); // past the spirit's flight
        Assert.Equal(scale, player.rTrans.localScale);
        Assert.Single(heard.Heard, m => m[3] == (object)merge && Game_RoleSkillEvt._key_end.Equals(m[4]));
    }

    // A hold skill whose ready and end clips the role does not have goes on to its hold all the same, and ends when its
    // key is let go.
    [Fact]
    public void AHoldSkillWhoseClipsTheRoleLacksEndsWhenItsKeyIsLetGo()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        var hold = Filled(new GameObject("HoldSkill").AddComponent<Game_RoleSkill_HoldSkillGeneric>(), ("_clipReady", "noSuchClip"), ("_clipEnd", "noSuchClip"));
        hold.init(player);
        hold.transform.parent = player.transform;
        Assert.True(player.action(hold, null, true));
        UnityStandIn.Player.RunFrames(10);
        hold.use(false);
        Assert.True(UnityStandIn.Player.RunUntil(() => player.rActionSkill != hold, 600));
    }

    // A revive skill on a role that no summoner made (the player itself) starts up without fault.
    [Fact]
    public void AReviveSkillOnARoleWithNoSummonerStartsUpWithoutFault()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        Assert.Null(player.rwSummoner);
        var faults = new System.Collections.Generic.List<string>();
        Application.LogCallback record = (msg, stack, type) => { if (type == LogType.Exception) faults.Add(msg + stack); };
        Application.logMessageReceived += record;
        try
        {
            var revive = Filled(new GameObject("Revive").AddComponent<Game_RoleSkill_Revive>());
            revive.init(player);
            revive.transform.parent = player.transform;
            UnityStandIn.Player.RunFrames(2);
        }
        finally { Application.logMessageReceived -= record; }
        Assert.DoesNotContain(faults, f => f.Contains(nameof(Game_RoleSkill_Revive)));
    }

    // A buff that leaves with the main line, made in a level and destroyed once that level is gone (as going back to
    // the menu does): the level loads after it no longer call it.
    [Fact]
    public void ABuffLeavingWithTheMainLineDestroyedAfterItsLevelIsNoLongerCalled()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var buff = new GameObject("buff").AddComponent<Game_RoleBuff_LeaveMainLevelDestroy>();
        UnityStandIn.Player.RunFrames(2); // its start, in the level
        Game_Level.unload();
        UnityStandIn.Player.RunFrames(1);
        Assert.False(Game_Level.rIsInLevel);
        Object.Destroy(buff.gameObject);
        UnityStandIn.Player.RunFrames(1);
        var handlers = (System.Delegate)typeof(Game_Level).GetField("onAfterLoadLevelEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Assert.DoesNotContain(handlers?.GetInvocationList() ?? new System.Delegate[0], d => ReferenceEquals(d.Target, buff));
    }

    // An escape skill with a start clip and no end clip: the role hidden at its start is seen again once it has escaped.
    [Fact]
    public void AnEscapeWithNoEndClipShowsTheRoleAgainAtItsEnd()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        player.rAi.to(false);
        var escape = Filled(new GameObject("Escape").AddComponent<Game_RoleSkill_Escape>(), ("_clipStart", "stand"), ("_escapeSpeed", 5f));
        escape.init(player);
        escape.transform.parent = player.transform;
        Vector3 from = player.rTrans.position;
        Assert.True(player.action(escape, null, true));
        Assert.True(UnityStandIn.Player.RunUntil(() => player.rwStealth, 600)); // hidden
        Assert.True(UnityStandIn.Player.RunUntil(() => player.rActionSkill != escape, 6000));
        Assert.NotEqual(from, player.rTrans.position); // it escaped
        Assert.False(player.rwStealth);
    }

    // A cast's hit 10 units from where it was cast, its caster holding the flight-distance magic crit buff (0.01 a
    // unit, as a rune's passive gives it): the skill's magic crit rises by 0.1, its physical crit stays.
    [Fact]
    public void ACastsHitRaisesTheMagicCritByItsFlightUnderTheMagicCritBuff()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        var monster = AMonster();
        var skill = player.rBaseSkill;
        var cast = Filled(skill.gameObject.AddComponent<Game_RoleSkillEvt_Cast>());
        var fly = new GameObject("fly").AddComponent<Game_CastObj>();
        UnityStandIn.Player.RunFrames(1);
        System.Func<float> perUnit = () => 0.01f;
        player.addGlbRoleConditionData(perUnit, "flyLenthFatalPowerUp");
        try
        {
            float rate = Ex.getProp(skill.rRunData, eRoleSkillPropType.fatalRate), power = Ex.getProp(skill.rRunData, eRoleSkillPropType.fatalPower);
            var at = monster.rTrans.position;
            typeof(Game_RoleSkillEvt_Cast).GetMethod("makeHit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(cast, new object[] { "hit", fly, at, monster, null, 0f, at - Vector3.right * 10, Vector3.right });
            Assert.Equal(power + 0.1f, Ex.getProp(skill.rRunData, eRoleSkillPropType.fatalPower), 3);
            Assert.Equal(rate, Ex.getProp(skill.rRunData, eRoleSkillPropType.fatalRate), 3);
        }
        finally { player.removeGlbRoleConditionData(perUnit, "flyLenthFatalPowerUp"); }
    }

    // A faint buff given with no caster, as the buff's add allows, to a role immune to faint, then to one that resists
    // it: refused each time, without fault.
    [Fact]
    public void AFaintBuffWithNoCasterIsRefusedByAnImmuneOrResistingRole()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        var faint = new GameObject("buff_faint");
        faint.SetActive(false); // as a prefab
        Filled(faint.AddComponent<Game_RoleBuff>(), ("_resistType", eBuffResistType.faint));
        Ex.setProp(player.getFData(), eRolePropType.immuneToFaint, 1);
        Assert.Null(player.addBuffWithEffectMul(faint, null, null));
        Ex.setProp(player.getFData(), eRolePropType.immuneToFaint, 0);
        Ex.setProp(player.getFData(), eRolePropType.resistFaint, 2);
        Assert.Null(player.addBuffWithEffectMul(faint, null, null));
    }

    // The level's first live monster, once the second room's monsters have come.
    static Game_Role AMonster()
    {
        Game_Role monster = null;
        Assert.True(Start.Until(() => (monster = GameRolesManager.rTeam_1.FirstOrDefault(m => m != null && m.rIsAlive)) != null));
        return monster;
    }

    // A buff's prefab (none ships): active itself under an inactive holder, as in no scene, so that its copy on a role
    // starts up as a loaded prefab's does.
    static GameObject BuffPrefab(string name)
    {
        var holder = new GameObject("prefabs");
        holder.SetActive(false);
        var pfb = new GameObject(name);
        pfb.transform.parent = holder.transform;
        Filled(pfb.AddComponent<Game_RoleBuff>());
        return pfb;
    }

    // A cast that falls on its target (risen, hovering over the target, then dropped): once it has landed and dealt its
    // hit, the cast object ends and is gone.
    [Fact]
    public void AFallingCastEndsOnceItHasLanded()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        var monster = AMonster();
        var fall = Filled(new GameObject("fall").AddComponent<Game_CastObj_FallTarget>(), ("_flyTime", 0.2f), ("_delayTime", 0.2f), ("_fallTime", 0.2f));
        float start = Time.time;
        fall.init(player, monster, player.rBaseSkill);
        Assert.True(PlayUntil(() => fall == null || Time.time - start > 3)); // the day's pop-ups closed, as they stop the time
        Assert.True(fall == null, "the cast is still there long after its landing");
        Assert.True(Time.time - start >= 0.6f, $"gone after {Time.time - start}s, before its landing");
    }

    // A role given a timed death (added to its object, then set with its time and role): alive until the time is up,
    // then dead.
    [Fact]
    public void ATimedDeathKillsItsRoleOnceItsTimeIsUp()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Game_Level.rwInst.rPlayer.rAi.to(false);
        var monster = AMonster();
        monster.gameObject.AddComponent<CommonCode.Ex_timeDead>().init(1f, monster);
        float start = Time.time;
        Assert.True(PlayUntil(() => Time.time - start >= 0.8f));
        Assert.True(monster.rIsAlive);
        Assert.True(PlayUntil(() => Time.time - start >= 1.2f));
        Assert.False(monster.rIsAlive);
    }

    // A role changed into a monster of the level's pack (hidden at a tiny scale while the monster shows): when the
    // change's buff ends, the role is back to the scale it had before, not to one.
    [Fact]
    public void ARoleChangedIntoAMonsterGetsBackItsOwnScaleWhenTheChangeEnds()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var level = Game_Level.rwInst;
        var player = level.rPlayer;
        player.rTrans.localScale = Vector3.one * 1.3f;
        var change = BuffPrefab("buff_changeRole");
        Filled(change.AddComponent<Game_RoleBuff_SpChangeRole>(), ("_roleCfgList", level.rData._rLevelMonList[0]));
        Assert.NotNull(player.addBuffWithEffectMul(change, null, null));
        Assert.Equal(Vector3.one * 0.01f, player.rTrans.localScale);
        player.delBuff(change.name);
        UnityStandIn.Player.RunFrames(1);
        Assert.Equal(Vector3.one * 1.3f, player.rTrans.localScale);
    }

    // A monster of the command AI that widens the camera's far clip while it lives (as a boss does), made with no
    // skills, so that its AI never starts nor widens the clip: removed, it leaves the camera's far clip as it was.
    [Fact]
    public void AMonsterWithNoSkillsThatWouldWidenTheCameraLeavesItsFarClipAsItWasWhenRemoved()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var cam = CommonCode.Glb<Game_CamMgr>.Inst.rCam;
        float far = cam.farClipPlane;
        var mon = Object.Instantiate(CommonCode.ResLoader.Load<GameObject>("pfb/role/mon_slime"),
            Game_Level.rwInst.rPlayer.rTrans.position + Vector3.right * 3, Quaternion.identity).GetComponent<Game_Role>();
        Object.DestroyImmediate(mon.GetComponent<IGame_RoleAi>());
        Filled(mon.gameObject.AddComponent<Game_RoleAi_MonAdv>(), ("_cameraFar", 200f));
        mon._skills = new CommonCode.RefGameObject[0];
        mon.initSkills();
        UnityStandIn.Player.RunFrames(2); // its start: its AI's init
        Assert.IsType<Game_RoleAi_MonAdv>(mon.rAi);
        mon.del();
        Assert.True(UnityStandIn.Player.RunUntil(() => mon == null, 600));
        Assert.Equal(far, cam.farClipPlane);
    }

    // The element charges buff changes the charge limits of the player alone: a monster given it twice (as a second
    // hit gives it again, its buff affected anew) and then rid of it is left alone, without fault (a monster holds no
    // charges).
    [Fact]
    public void AMonsterGivenTheElementChargesBuffTwiceIsLeftAlone()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var mon = AMonster();
        var pfb = BuffPrefab("buff_elemCharges");
        Filled(pfb.AddComponent<Game_RoleBuff_SpElemCharges>(), ("_changeMaxCharges", 2));
        var player = Game_Level.rwInst.rPlayer;
        Assert.NotNull(mon.addBuffWithEffectMul(pfb, player, null));
        var log = GameCoreTests.Logged(() =>
        {
            mon.addBuffWithEffectMul(pfb, player, null);
            mon.delBuff(pfb.name);
            UnityStandIn.Player.RunFrames(1);
        });
        Assert.DoesNotContain(LogType.Exception, log);
        Assert.Null(mon.rRoleElemChargesMgr);
    }

    // A summon around the foes that makes all its summons at once: one cast makes as many as the skill's summon limit
    // (4 here), cycling over the foes in range (two here).
    [Fact]
    public void ASummonAroundTheFoesAllAtOnceMakesTheSkillsSummonLimitInOneCast()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        player.rAi.to(false);
        Game_Role[] mons = null;
        Assert.True(Start.Until(() => (mons = GameRolesManager.rTeam_1.Where(m => m != null && m.rIsAlive).Take(2).ToArray()).Length == 2));
        for (int k = 0; k < 2; k++)
        {
            mons[k].rAi.to(false);
            mons[k].rTrans.position = player.rTrans.position + new Vector3(k == 0 ? 1.5f : -1.5f, 0, 0);
        }
        var skill = player.rBaseSkill;
        skill.rBaseData.setProp(eRoleSkillPropType.summon, 4);
        skill.rBaseData.setProp(eRoleSkillPropType.radius, 5);
        var summon = Filled(skill.gameObject.AddComponent<Game_RoleSkillEvt_Summon_WithEnermy>(), ("_summonAllCast", true));
        JsonUtility.FromJsonOverwrite("{\"fhu\":{\"_refList\":[{\"_objType\":{\"_assetPath\":\"pfb/role/mon_slime\"},\"_rate\":1}]}}", summon);
        UnityStandIn.Player.RunFrames(1);
        summon.fire(Game_RoleSkillEvt._key_start, player, null, skill);
        UnityStandIn.Player.RunFrames(5);
        Assert.Equal(4, summon.rSummonList.Count(s => s != null && s.rIsAlive));
    }
}
