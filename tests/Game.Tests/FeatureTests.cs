/*
 * Checks examining room features: a plain feature pays gold scaled to the floor level, and a
 * one-time story discovery is remembered so it is not offered again. The dice of the shared
 * FeatureInteractionSystem are replaced with a fixed sequence so the find is the same on every
 * run.
 */
using UsurperRemake.Locations;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class FeatureTests
{
    [Fact]
    public async Task ExaminingAPlainFeatureGivesItsFind()
    {
        var (player, floor, room, path) = DungeonWalk.ReadyFor(r => r.Features.Any(f => f.DiscoveryId == ""));
        FeatureInteractionSystem.Instance.Random = new TestSupport.SequenceRandom(50, 5);
        var output = await TestSupport.Play(player, GameLocation.Dungeons, DungeonWalk.Script(path, "X", "1", ""));
        // The find is 10 gold per floor level on top of the 5000 the prepared player holds. For
        // example, floor 3 gives 5030.
        Assert.Equal(5000 + 10 * floor.Level, player.Gold);
        Assert.Contains(Loc.Get("feature.reward_gold_plus", 10 * floor.Level), output);
    }

    [Fact]
    public async Task AOneTimeDiscoveryIsFoundOnceAndNotOfferedAgain()
    {
        var (player, _, room, path) = DungeonWalk.ReadyFor(r => r.Features.Any(f => DiscoveryCatalog.ById(f.DiscoveryId) is { OneTime: true, Kind: DiscoveryKind.Narrative }));
        string id = room.Features[0].DiscoveryId;
        await TestSupport.Play(player, GameLocation.Dungeons, DungeonWalk.Script(path, "X", "1", ""));
        // The second visit only tries "X" and must be told there is nothing to examine.
        var output = await TestSupport.Play(player, GameLocation.Dungeons, DungeonWalk.Script(path, "X"));
        Assert.Contains(id, player.DiscoveredFeatureIds);
        Assert.Contains(Loc.Get("dungeon.nothing_to_examine"), output);
    }
}
