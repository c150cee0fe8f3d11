using UsurperRemake.Procedural;
using UsurperRemake.Systems;
using UsurperRemake.UI;

namespace UsurperRemake.Locations;

/// <summary>
/// The room events that have no handler of their own elsewhere: a quiet resting place, a
/// mystery, a library of lore, a flash of memory, a secret boss, a settlement, a beggar, and
/// finding a seal or a companion in the deep.
/// </summary>
public partial class DungeonLocation
{
    private static readonly string[] SecretBossNameKeys =
    {
        "dungeon.secret_boss_first_wave", "dungeon.secret_boss_forgotten_eighth", "dungeon.secret_boss_echo_of_self", "dungeon.secret_boss_ocean_speaks",
    };

    /// <summary>A room whose event is a trap or nothing in particular meets one of the dungeon's special events.</summary>
    private Task RandomDungeonEvent(DungeonRoom room) => SpecialEventEncounter();

    /// <summary>A sheltered nook: a short rest restores a third of health and stamina.</summary>
    private async Task RestSpotEncounter()
    {
        var player = GetCurrentPlayer();
        WriteSectionHeader(Loc.Get("dungeon.restspot_header"), "bright_green");
        UIHelper.WriteWrapped(gms, Loc.Get("dungeon.restspot_desc"), "  ", 79);
        long healed = Math.Min(player.MaxHP - player.HP, player.MaxHP / 3);
        player.HP += healed;
        player.CurrentCombatStamina = Math.Min(player.MaxCombatStamina, player.CurrentCombatStamina + player.MaxCombatStamina / 3);
        gms.WriteLine(Loc.Get("dungeon.restspot_healed", healed), "green");
        await gms.PressAnyKey();
    }

    /// <summary>Something strange in the dark: a glimmer of gold, a surge of insight, or a chill that drains the body.</summary>
    private async Task MysteryEventEncounter()
    {
        var player = GetCurrentPlayer();
        WriteSectionHeader(Loc.Get("dungeon.mystery_header"), "bright_magenta");
        gms.WriteLine(Loc.Get("dungeon.mystery_desc"), "magenta");
        switch (dungeonRandom.Next(3))
        {
            case 0:
                long gold = currentDungeonLevel * 40L;
                player.Gold += gold;
                gms.WriteLine(Loc.Get("dungeon.mystery_gold", gold), "bright_yellow");
                break;
            case 1:
                long experience = currentDungeonLevel * 30L;
                player.Experience += experience;
                gms.WriteLine(Loc.Get("dungeon.mystery_insight", experience), "bright_cyan");
                break;
            default:
                long damage = Math.Min(player.HP - 1, player.MaxHP / 10);
                player.HP -= damage;
                gms.WriteLine(Loc.Get("dungeon.mystery_chill", damage), "red");
                break;
        }
        await gms.PressAnyKey();
    }

    /// <summary>Old books of the ocean's story: the first fragment the player has not yet read.</summary>
    private async Task LoreLibraryEncounter()
    {
        var room = currentFloor!.GetCurrentRoom();
        WriteSectionHeader(Loc.Get("dungeon.library_header"), "bright_blue");
        UIHelper.WriteWrapped(gms, Loc.Get("dungeon.library_desc"), "  ", 79);
        var ocean = OceanPhilosophySystem.Instance;
        var fragment = Enum.GetValues<WaveFragment>().Where(f => !ocean.CollectedFragments.Contains(f)).Cast<WaveFragment?>().FirstOrDefault();
        if (fragment == null) gms.WriteLine(Loc.Get("dungeon.library_nothing_new"), "gray");
        else
        {
            ocean.CollectFragment(fragment.Value);
            StoryProgressionSystem.Instance.SetStoryFlag("heard_whispers", true);
            currentFloor.LoreFragmentsCollected++;
            gms.WriteLine(Loc.Get("dungeon.library_fragment", OceanPhilosophySystem.FragmentData[fragment.Value].Title), "bright_cyan");
        }
        if (room != null) room.LoreCollected = true;
        await gms.PressAnyKey();
    }

    /// <summary>A flash of a life before: the first memory the player has not yet recovered.</summary>
    private async Task MemoryFragmentEncounter()
    {
        var room = currentFloor!.GetCurrentRoom();
        WriteSectionHeader(Loc.Get("dungeon.memory_header"), "bright_blue");
        var amnesia = AmnesiaSystem.Instance;
        var memory = Enum.GetValues<MemoryFragment>().Where(m => !amnesia.RecoveredMemories.Contains(m)).Cast<MemoryFragment?>().FirstOrDefault();
        if (memory == null) gms.WriteLine(Loc.Get("dungeon.memory_nothing"), "gray");
        else
        {
            amnesia.RecoverMemory(memory.Value);
            UIHelper.WriteWrapped(gms, Loc.Get("dungeon.memory_flash", amnesia.RecoveredMemories.Count, Enum.GetValues<MemoryFragment>().Length), "  ", 79);
        }
        if (room != null) room.MemoryTriggered = true;
        await gms.PressAnyKey();
    }

    /// <summary>The floor's hidden guardian: far stronger than the floor boss, and richly rewarded.</summary>
    private async Task SecretBossEncounter(DungeonRoom room)
    {
        var player = GetCurrentPlayer();
        int index = Array.IndexOf(SecretBossFloors, currentDungeonLevel);
        var boss = MonsterGenerator.GenerateMonster(currentDungeonLevel + 5, true, false, dungeonRandom);
        boss.Name = Loc.Get(SecretBossNameKeys[Math.Max(0, index)]);
        boss.IsProperName = true;
        WriteBoxHeader(Loc.Get("dungeon.secret_boss_header"), "bright_red", 60);
        UIHelper.WriteWrapped(gms, Loc.Get("dungeon.secret_boss_appears", boss.Name), "  ", 79);
        if (!await gms.AskYesNoAsync(Loc.Get("dungeon.secret_boss_fight_prompt"))) return;
        var result = await new CombatEngine(gms).PlayerVsMonsters(player, new List<Monster> { boss }, teammates);
        DropFallenGroupedPlayers();
        if (result.ShouldReturnToTemple)
        {
            await NavigateToLocation(GameLocation.Temple);
            return;
        }
        if (!result.Victory) return;
        room.SecretBossDefeated = room.EventCompleted = currentFloor!.SecretBossDefeated = true;
        var (exp, gold) = AwardDungeonReward(currentDungeonLevel * 400L, currentDungeonLevel * 300L, "dungeon.reward_src_secret_boss", true);
        gms.WriteLine(Loc.Get("dungeon.secret_boss_defeated", boss.Name, gold, exp), "bright_yellow");
        NewsSystem.Instance.Newsy(true, Loc.Get("dungeon.news_secret_boss", player.Name2, boss.Name, currentDungeonLevel));
        await gms.PressAnyKey();
    }

    /// <summary>
    /// Survivors who made a home in the deep: for gold they set wards against traps (half the
    /// harm of the next five) or share a hot meal that restores health.
    /// </summary>
    private async Task SettlementEncounter(DungeonRoom room)
    {
        var player = GetCurrentPlayer();
        long wardCost = currentDungeonLevel * 50L, mealCost = currentDungeonLevel * 10L;
        WriteSectionHeader(Loc.Get("dungeon.settlement_header"), "bright_green");
        UIHelper.WriteWrapped(gms, Loc.Get("dungeon.settlement_desc"), "  ", 79);
        WriteSRMenuOption("W", Loc.Get("dungeon.settlement_ward", wardCost));
        WriteSRMenuOption("M", Loc.Get("dungeon.settlement_meal", mealCost));
        WriteSRMenuOption("L", Loc.Get("dungeon.settlement_leave"));
        var choice = (await gms.GetInput(Loc.Get("dungeon.settlement_prompt"))).Trim().ToUpperInvariant();
        long cost = choice == "W" ? wardCost : choice == "M" ? mealCost : 0;
        if (cost == 0) return;
        if (player.Gold < cost)
        {
            gms.WriteLine(Loc.Get("dungeon.settlement_no_gold"), "red");
            await gms.PressAnyKey();
            return;
        }
        player.Gold -= cost;
        if (choice == "W")
        {
            player.SettlementBuffType = (int)SettlementBuffType.TrapResist;
            player.SettlementBuffValue = 0.5f;
            player.SettlementBuffCombats = 5;
            gms.WriteLine(Loc.Get("dungeon.settlement_warded"), "bright_cyan");
        }
        else
        {
            player.HP = player.MaxHP;
            gms.WriteLine(Loc.Get("dungeon.settlement_fed"), "green");
        }
        await gms.PressAnyKey();
    }

    /// <summary>A beggar in the dark asks for a coin; kindness is its own reward, and sometimes more.</summary>
    private async Task BeggarEncounter()
    {
        var player = GetCurrentPlayer();
        long alms = Math.Max(1, currentDungeonLevel * 5L);
        gms.WriteLine(Loc.Get("dungeon.beggar_desc"), "gray");
        if (player.Gold >= alms && await gms.AskYesNoAsync(Loc.Get("dungeon.beggar_prompt", alms)))
        {
            player.Gold -= alms;
            AlignmentSystem.Instance.ChangeAlignment(player, 5, true, "dungeon.beggar_given");
            gms.WriteLine(Loc.Get("dungeon.beggar_thanks"), "green");
            if (dungeonRandom.Next(4) == 0)
            {
                player.Healing++;
                gms.WriteLine(Loc.Get("dungeon.beggar_gift"), "bright_green");
            }
        }
        else gms.WriteLine(Loc.Get("dungeon.beggar_ignored"), "gray");
        await gms.PressAnyKey();
    }

    /// <summary>The floor's seal lies in one room; standing there, the player takes it.</summary>
    private async Task TryDiscoverSeal(Character player, DungeonRoom room)
    {
        if (currentFloor is not { HasUncollectedSeal: true, SealType: { } seal } || room.Id != currentFloor.SealRoomId) return;
        var story = StoryProgressionSystem.Instance;
        story.CollectedSeals.Add(seal);
        story.AdvanceChapter(StoryChapter.TheFirstSeal);
        if (story.CollectedSeals.Count >= SevenSealsSystem.Instance.GetAllSeals().Count) story.SetStoryFlag("all_seals_collected", true);
        currentFloor.HasUncollectedSeal = false;
        currentFloor.SealCollected = true;
        player.ClearedSpecialFloors.Add(currentDungeonLevel);
        var data = SevenSealsSystem.Instance.GetSeal(seal)!;
        await ShowStoryMoment(gms, data.Name, new[] { Loc.Get("dungeon.seal_found", data.Name), data.Title, Loc.Get("dungeon.seal_count", story.CollectedSeals.Count) }, "bright_yellow");
        NewsSystem.Instance.Newsy(true, Loc.Get("dungeon.news_seal", player.Name2, data.Name));
    }

    /// <summary>A companion met in the dungeon joins, and walks on with the party if there is room.</summary>
    private async Task<bool> TryRecruitCompanionInDungeon(CompanionId id, Character player)
    {
        if (!await CompanionSystem.Instance.RecruitCompanion(id, player, gms)) return false;
        // RecruitCompanion has told of the join; an active companion walks on in the party at once.
        if (CompanionSystem.Instance.GetCompanionsAsCharacters().FirstOrDefault(c => c.CompanionId == id) is { } mate) teammates.Add(mate);
        return true;
    }
}
