/*
 * Checks the town's social life: conversations with Inn patrons, chance and scripted stranger
 * meetings, townspeople moving on a world tick, and marriages between townspeople. Randomness is
 * pinned by assigning test randoms to the Random hooks on StrangerEncounterSystem and
 * WorldSimulator. After each scripted play, NPC state is read back through the NPCSpawnSystem
 * singleton.
 */
using UsurperRemake.Locations;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class TownLifeTests
{
    [Fact]
    public async Task ADeepConversationWarmsThePatronAndGivesAnErrandThatPays()
    {
        var player = TestSupport.NewGame();
        // talk, first patron, conversation: small talk, ask for work and take it, leave
        await TestSupport.Play(player, GameLocation.TheInn, "T", "1", "5", "1", "6", "Y", "0");
        var patron = NPCSpawnSystem.Instance.ActiveNPCs.First(n => n.CurrentLocation == "The Inn");
        // The status read for patron toward player must be 5 after the talk, and the patron's
        // memory must hold entries keyed by player.Name2.
        Assert.Equal(5, RelationshipSystem.GetRelationshipStatus(patron, player));
        Assert.NotEmpty(patron.Brain.Memory.GetMemoriesAboutCharacter(player.Name2));
        // Assert.Single checks that exactly one quest was taken and also returns it for the checks
        // that follow.
        var errand = Assert.Single(player.Quests);
        var courier = NPCSpawnSystem.Instance.GetNPCByName(errand.Objectives[0].Target)!;
        // The errand's target is moved into the Inn so that the player can deliver the word
        // without travelling.
        courier.CurrentLocation = "The Inn";

        // carrying the word: talk to the one it is for (their place in the list), then walk away
        int index = NPCSpawnSystem.Instance.ActiveNPCs.Where(n => n.CurrentLocation == "The Inn").ToList().IndexOf(courier) + 1;
        await TestSupport.Play(player, GameLocation.TheInn, "T", index.ToString(), "0");
        Assert.Equal(QuestStatus.Completed, errand.Status);
        // The reward is added to the new game's starting 100 gold.
        Assert.Equal(100 + errand.RewardGold, player.Gold);
    }

    [Fact]
    public async Task AStrangerMeetingIsAnsweredAndRecorded()
    {
        var player = TestSupport.NewGame();
        // With ZeroRandom a chance meeting happens on arrival, which the first scripted answer
        // relies on.
        StrangerEncounterSystem.Random = new TestSupport.ZeroRandom();
        // the chance meeting on arrival: answer 1, then a key; quit
        var output = await TestSupport.Play(player, GameLocation.MainStreet, "1", "", "Q");
        Assert.Equal(1, StrangerEncounterSystem.Instance.EncountersHad);
        Assert.Contains(Loc.Get("stranger.reply_listen"), output);

        // NeverRandom rules out a chance meeting, so the queued scripted lesson is the meeting
        // held on the next arrival.
        StrangerEncounterSystem.Random = new TestSupport.NeverRandom();
        StrangerEncounterSystem.Instance.QueueScriptedEncounter(ScriptedEncounterType.TheMidgameLesson);
        await TestSupport.Play(player, GameLocation.MainStreet, "1", "", "Q");
        Assert.Contains(ScriptedEncounterType.TheMidgameLesson, StrangerEncounterSystem.Instance.CompletedScriptedEncounters);
        // The second meeting brings the count to 2 and Receptivity to 10, and the last response
        // recorded is Accepted.
        Assert.Equal((2, 10, StrangerResponseType.Accepted), (StrangerEncounterSystem.Instance.EncountersHad,
            StrangerEncounterSystem.Instance.Receptivity, StrangerEncounterSystem.Instance.Responses[^1]));
    }

    [Fact]
    public async Task AWorldTickMovesTownspeople()
    {
        TestSupport.NewGame();
        // The classic townspeople must be spawned before a tick has anyone to move.
        await NPCSpawnSystem.Instance.InitializeClassicNPCs();
        // every townsperson who moves goes to the second town place, the Inn
        WorldSimulator.Instance.Random = new TestSupport.SequenceRandom(10);
        await WorldSimulator.Instance.RunWorldSimulationTick();
        // Every townsperson ends at the Inn, so this also shows that each one moved with this
        // sequence.
        Assert.All(NPCSpawnSystem.Instance.ActiveNPCs, n => Assert.Equal("The Inn", n.CurrentLocation));
    }

    [Fact]
    public async Task FondTownspeopleMarryStayMarriedAfterSaveAndContinueUntilADeath()
    {
        var player = TestSupport.NewGame();
        await NPCSpawnSystem.Instance.InitializeClassicNPCs();
        var brom = NPCSpawnSystem.Instance.GetNPCByName("Brom Ironhand")!;
        var lisel = NPCSpawnSystem.Instance.GetNPCByName("Lisel Varn")!;
        // Both sides are set to MarriageBond in one chained assignment, so the bond is equal in
        // both directions before the tick.
        brom.Relationships[lisel.Name2] = lisel.Relationships[brom.Name2] = WorldSimulator.MarriageBond;
        WorldSimulator.Instance.Random = new TestSupport.SequenceRandom(5);
        await WorldSimulator.Instance.RunWorldSimulationTick();
        Assert.Equal((lisel.Name2, brom.Name2), (brom.SpouseName, lisel.SpouseName));
        Assert.Equal(lisel.ID, NPCMarriageRegistry.Instance.GetSpouseId(brom.ID));
        // The wedding is also published in the recent gossip.
        Assert.Contains(Loc.Get("world.married", brom.Name2, lisel.Name2), NewsSystem.Instance.GetRecentGossip(5));

        await SaveSystem.Instance.SaveGame(player);
        // Restoring from an empty SaveGameData resets the state before LoadGame, so a spouse found
        // afterwards can only come from the save.
        SaveSystem.Restore(new SaveGameData());
        await SaveSystem.Instance.LoadGame(player.Name1);
        // The lookup is repeated so that the checks use the NPC as loaded.
        brom = NPCSpawnSystem.Instance.GetNPCByName("Brom Ironhand")!;
        Assert.Equal(lisel.Name2, brom.SpouseName);
        Assert.Equal(lisel.ID, NPCMarriageRegistry.Instance.GetSpouseId(brom.ID));

        // a death, even one the world takes back, ends the marriage on both sides
        WorldSimulator.Instance.Die(brom, player);
        // The second spouse is looked up afresh to show that the marriage ended on both sides.
        Assert.Equal(("", ""), (brom.SpouseName, NPCSpawnSystem.Instance.GetNPCByName("Lisel Varn")!.SpouseName));
    }
}
