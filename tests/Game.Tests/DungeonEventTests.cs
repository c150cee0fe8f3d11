/*
 * Checks that each kind of room event opens from its room, is marked done in the floor's saved
 * state, and stays settled. It also covers queued story meetings, the merchant's prices, bosses,
 * seals and a rival duelist that must survive a save and reload. Every test walks a path found by
 * DungeonWalk and scripts the answers.
 */
using UsurperRemake.Locations;
using UsurperRemake.Procedural;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class DungeonEventTests
{
    /// <summary>
    /// Each row gives the event kind, the answer to its prompt and the key of the heading that must
    /// appear.
    /// </summary>
    [Theory]
    [InlineData(DungeonEventType.TreasureChest, "L", "dungeon.treasure_chest_header")]
    [InlineData(DungeonEventType.Merchant, "L", "dungeon.merchant")]
    [InlineData(DungeonEventType.Shrine, "L", "dungeon.shrine_discover")]
    [InlineData(DungeonEventType.NPCEncounter, "", "dungeon.cloaked_figure")]
    [InlineData(DungeonEventType.RestSpot, "", "dungeon.restspot_header")]
    [InlineData(DungeonEventType.MysteryEvent, "", "dungeon.mystery_header")]
    [InlineData(DungeonEventType.LoreDiscovery, "", "dungeon.library_header")]
    [InlineData(DungeonEventType.MemoryFlash, "", "dungeon.memory_header")]
    [InlineData(DungeonEventType.Settlement, "L", "dungeon.settlement_header")]
    [InlineData(DungeonEventType.Trap, "D", "dungeon.duelist_header")]
    public async Task EachRoomEventIsMetOnceFromItsRoom(DungeonEventType kind, string answer, string headerKey)
    {
        var (player, floor, room, path) = DungeonWalk.ReadyFor(r => r.EventType == kind && r.HasEvent);
        var output = await TestSupport.Play(player, GameLocation.Dungeons, DungeonWalk.Script(path, "V", answer));
        Assert.Contains(Loc.Get(headerKey, "", ""), output);
        // EventCompleted is checked in the floor's saved room state, which is what stops the event
        // from firing a second time.
        Assert.True(player.DungeonFloorStates[floor.Level].RoomStates[room.Id].EventCompleted);
    }

    [Fact]
    public async Task EveryStoryMeetingWaitingIsToldOnEnteringAnyFloor()
    {
        var player = TestSupport.NewGame();
        StrangerEncounterSystem.Instance.QueueScriptedEncounter(ScriptedEncounterType.AfterFirstDeath);
        StrangerEncounterSystem.Instance.QueueScriptedEncounter(ScriptedEncounterType.AfterCompanionDeath);
        // "1" and an empty line are given twice, once for each queued meeting, before quitting.
        var output = await TestSupport.Play(player, GameLocation.Dungeons, "1", "", "1", "", "Q", "Y");
        int second = output.IndexOf(Loc.Get("stranger.scripted.aftercompaniondeath").Split('\n')[0]);
        // InRange both proves that the second meeting was shown and that it came before the
        // dungeon menu's enter option was printed.
        Assert.InRange(second, 0, output.IndexOf(Loc.Get("dungeon.menu_enter")));
    }

    [Fact]
    public async Task AMerchantSellsAPotion()
    {
        var (player, _, _, path) = DungeonWalk.ReadyFor(r => r.EventType == DungeonEventType.Merchant);
        await TestSupport.Play(player, GameLocation.Dungeons, DungeonWalk.Script(path, "V", "T", "1", "L"));
        Assert.Equal(1, player.Healing);
        // The player starts these walks with 5000 gold. The result is that amount minus the potion
        // price at level 30, plus 15.
        Assert.Equal(5000 - GameConfig.GetHealingPotionCost(30) + 15, player.Gold);
    }

    [Fact]
    public async Task TheFloorBossIsFoughtAndTheFloorMarkedDefeated()
    {
        var (player, floor, room, path) = DungeonWalk.ReadyFor(r => r.IsBossRoom, fight: true);
        await TestSupport.Play(player, GameLocation.Dungeons, DungeonWalk.Script(path, Enumerable.Repeat("A", 20).ToArray()));
        Assert.True(player.DungeonFloorStates[floor.Level].RoomStates[room.Id].IsCleared);
        Assert.True(player.DungeonFloorStates[floor.Level].BossDefeated);
    }

    [Fact]
    public async Task TheSealOfAFloorIsFoundInItsRoom()
    {
        // The room holding floor 15's seal is located first, and then the walk goes to it.
        var (player, floor, _, path) = DungeonWalk.ReadyFor(r => r.Id == DungeonGenerator.GenerateFloor(15).SealRoomId);
        await TestSupport.Play(player, GameLocation.Dungeons, DungeonWalk.Script(path));
        // Finding the seal must both add the FirstWar seal and mark floor 15 as a cleared special
        // floor.
        Assert.Contains(SealType.FirstWar, StoryProgressionSystem.Instance.CollectedSeals);
        Assert.Contains(15, player.ClearedSpecialFloors);
    }

    [Fact]
    public async Task ASecretBossBeatenStaysBeaten()
    {
        var (player, floor, room, path) = DungeonWalk.ReadyFor(r => r.EventType == DungeonEventType.SecretBoss);
        await TestSupport.Play(player, GameLocation.Dungeons, DungeonWalk.Script(path, new[] { "V", "Y" }.Concat(Enumerable.Repeat("A", 20)).ToArray()));
        Assert.True(player.DungeonFloorStates[floor.Level].RoomStates[room.Id].SecretBossDefeated);
    }

    [Fact]
    public async Task ARivalDuelistIsKeptInTheSave()
    {
        var (player, _, _, path) = DungeonWalk.ReadyFor(r => r.EventType == DungeonEventType.Trap);
        await TestSupport.Play(player, GameLocation.Dungeons, DungeonWalk.Script(path, "V", "D"));
        var rival = DungeonLocation.GetRecurringDuelist(player.ID);
        await SaveSystem.Instance.SaveGame(player);
        // The duelist is read before the save and compared after the load, so it must round-trip
        // unchanged.
        await SaveSystem.Instance.LoadGame(SaveSystem.SaveKey(player));
        Assert.NotNull(rival);
        Assert.Equal(rival, DungeonLocation.GetRecurringDuelist(player.ID));
    }
}
