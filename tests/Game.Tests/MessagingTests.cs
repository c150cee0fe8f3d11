/*
 * Alternates two online accounts on one shared database to check that mail, chat, item packages
 * and the world boss's HP carry from one session to the next. Each exchange signs the sender in,
 * plays its commands, then signs the receiver in and checks what they see or hold.
 */
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

/// <summary>Two online players, one after the other, in one shared database: mail, chat, packages and the world boss.</summary>
public class MessagingTests
{
    [Fact]
    public async Task AMailBobSendsReachesAliceAndSheReadsIt()
    {
        var db = TestSupport.OnlineDatabase();
        await TestSupport.AsOnline("alice", db);
        var bob = await TestSupport.AsOnline("bob", db);
        // Writes ("W") a letter to alice with a one-line body, then quits the mail menu.
        await TestSupport.Play(bob, GameLocation.MainStreet, "/mail", "W", "alice", "Meet me at the Inn", "Q");

        var alice = await TestSupport.AsOnline("alice", db);
        // Opening letter "1" shows the body, and the backend then records the letter as read.
        var output = await TestSupport.Play(alice, GameLocation.MainStreet, "/mail", "1", "N", "Q");
        Assert.Contains("Meet me at the Inn", output);
        var letter = Assert.Single(((SqlSaveBackend)SaveSystem.Instance.Backend).GetMessages("alice"));
        Assert.True(letter.Read);
    }

    [Fact]
    public async Task ASayFromAliceShowsAtBobsNextPrompt()
    {
        var db = TestSupport.OnlineDatabase();
        await TestSupport.AsOnline("bob", db);
        var alice = await TestSupport.AsOnline("alice", db);
        // The say text is given on the same input line as the command.
        await TestSupport.Play(alice, GameLocation.MainStreet, "/say Well met, all");

        var bob = await TestSupport.AsOnline("bob", db);
        // A single blank line only brings up a prompt, and alice's pending say appears with it.
        var output = await TestSupport.Play(bob, GameLocation.MainStreet, "");
        Assert.Contains(Loc.Get("chat.say", alice.DisplayName, "Well met, all"), output);
    }

    [Fact]
    public async Task APackageBobSendsIsAcceptedByAlice()
    {
        var db = TestSupport.OnlineDatabase();
        long aliceGold = (await TestSupport.AsOnline("alice", db)).Gold;
        var bob = await TestSupport.AsOnline("bob", db);
        bob.Gold = 500;
        bob.Inventory.Add(new Item { Name = "Silver Ring", Value = 100 });
        // Sends ("S") the ring, the last inventory slot, to alice with 200 gold attached, which
        // takes bob's 500 down to 300.
        await TestSupport.Play(bob, GameLocation.MainStreet, "/trade", "S", "alice", bob.Inventory.Count.ToString(), "200", "Q");
        Assert.DoesNotContain(bob.Inventory, i => i.Name == "Silver Ring");
        Assert.Equal(300, bob.Gold);

        var alice = await TestSupport.AsOnline("alice", db);
        // Accepting package "1" adds both the ring and the 200 gold to alice's holdings.
        await TestSupport.Play(alice, GameLocation.MainStreet, "/trade", "1", "A", "Q");
        Assert.Contains(alice.Inventory, i => i.Name == "Silver Ring");
        Assert.Equal(aliceGold + 200, alice.Gold);
    }

    [Fact]
    public async Task TheWorldBossAliceHitsHasLessHPForBob()
    {
        var db = TestSupport.OnlineDatabase();
        var alice = await TestSupport.AsOnline("alice", db);
        alice.BaseStrength = 200;
        alice.BaseMaxHP = 2000;
        // RecalculateStats derives MaxHP from the new bases, so HP has to be set after it for the
        // full value.
        alice.RecalculateStats();
        alice.HP = alice.MaxHP;
        // The four "A" presses make up the bout. The boosted stats keep her alive through it.
        await TestSupport.Play(alice, GameLocation.MainStreet, "/boss", "Y", "A", "A", "A", "A", "");

        await TestSupport.AsOnline("bob", db);
        // After the next sign-in, the shared boss is still alive, with exactly one bout's HP
        // (BoutHP) gone from BossHP.
        Assert.Equal((true, WorldBossSystem.BossHP - WorldBossSystem.BoutHP), WorldBossSystem.Instance.Snapshot);
    }
}
