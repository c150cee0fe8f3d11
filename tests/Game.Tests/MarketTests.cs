/*
 * Simulates two online accounts taking turns on one shared database. AsOnline makes the named
 * account the current player, and Play then runs slash commands from Main Street. Gold and items
 * must pass between sessions only through the database: bounties placed by one player show on the
 * other's board, and auction sales move the item and pay the seller. The last test runs serialised
 * gear through ItemJson and ItemLimits with no session at all.
 */
using UsurperRemake.Items;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

/// <summary>Two online players, one after the other, in one shared database: the bounty board and the auction house.</summary>
public class MarketTests
{
    [Fact]
    public async Task ABountyAlicePlacesIsSeenByBob()
    {
        var db = TestSupport.OnlineDatabase();
        // Bob signs in once first so an account named bob exists before alice names him as a
        // target.
        await TestSupport.AsOnline("bob", db);
        var alice = await TestSupport.AsOnline("alice", db);
        alice.Gold = 900;
        // A 600-gold bounty on "Bob" leaves alice 900 - 600 = 300. The board later lists the
        // target as "bob".
        await TestSupport.Play(alice, GameLocation.MainStreet, "/bounty", "P", "Bob", "600", "Q");
        Assert.Equal(300, alice.Gold);

        var bob = await TestSupport.AsOnline("bob", db);
        var output = await TestSupport.Play(bob, GameLocation.MainStreet, "/bounty", "M", "", "Q");
        // the board's row: target and reward cells (each written in its own colour)
        Assert.Contains("bob".PadRight(21) + "\u001b", output);
        // The reward cell is right-aligned to 13 characters, followed by one space and then the
        // colour escape.
        Assert.Contains(Loc.Get("base.bounty_amount_cell", "600").PadLeft(13) + " \u001b", output);
        Assert.Contains(Loc.Get("base.bounty_entry", "600", "alice"), output);
    }

    [Fact]
    public async Task AnItemBobListsIsBoughtByAlice()
    {
        var db = TestSupport.OnlineDatabase();
        await TestSupport.AsOnline("alice", db);
        var bob = await TestSupport.AsOnline("bob", db);
        long bobGold = bob.Gold;
        bob.Inventory.Add(new Equipment { Name = "Ironwood Blade", Type = ObjType.Weapon, Attack = 12, Value = 200 });
        // The newly added blade is the last slot, so the inventory count is its 1-based menu
        // number; it is listed at 300.
        await TestSupport.Play(bob, GameLocation.MainStreet, "/auction", "S", bob.Inventory.Count.ToString(), "300", "R");
        Assert.DoesNotContain(bob.Inventory, i => i.Name == "Ironwood Blade");

        var alice = await TestSupport.AsOnline("alice", db);
        alice.Gold = 900;
        // Buys listing 1 and confirms, which leaves 900 - 300 = 600.
        await TestSupport.Play(alice, GameLocation.MainStreet, "/auction", "B", "1", "Y", "R");
        Assert.Equal(600, alice.Gold);
        Assert.IsType<Equipment>(Assert.Single(alice.Inventory, i => i.Name == "Ironwood Blade"));

        bob = await TestSupport.AsOnline("bob", db);
        // Opening bob's own listings ("M") pays the sale into his gold: his starting gold plus the
        // full 300, with nothing deducted.
        await TestSupport.Play(bob, GameLocation.MainStreet, "/auction", "M", "", "R");
        Assert.Equal(bobGold + 300, bob.Gold);
    }

    [Fact]
    public async Task AListingPastItsTimeCannotBeBoughtAndGoesBackToItsSeller()
    {
        var db = TestSupport.OnlineDatabase();
        var bob = await TestSupport.AsOnline("bob", db);
        var backend = (SqlSaveBackend)SaveSystem.Instance.Backend;
        // The listing is written straight through the backend, already past its time, so another
        // buyer's BuyAuction returns false.
        backend.ListAuction("bob", "bob", "Old Shield", ItemJson.Store(new Item { Name = "Old Shield", Type = ObjType.Shield, Armor = 3 }), 50, 0);
        Assert.False(backend.BuyAuction(Assert.Single(backend.GetMyAuctionListings("bob")).Id, "alice"));

        // Viewing his listings hands the expired item back to bob and removes the listing, so
        // neither his list nor the active list keeps it.
        await TestSupport.Play(bob, GameLocation.MainStreet, "/auction", "M", "", "R");
        Assert.Contains(bob.Inventory, i => i.Name == "Old Shield");
        Assert.Empty(backend.GetMyAuctionListings("bob"));
        Assert.Empty(await backend.GetActiveAuctionListings(50));
    }

    [Fact]
    public void TradedGearReadsBackAsGearWithinBounds()
    {
        // Every field is out of range: Id 7, Attack 99999, Strength -5 and Value -1. One loot
        // effect is added to check it survives.
        var blade = new Equipment { Id = 7, Name = "Odd Blade", Type = ObjType.Weapon, Attack = 99999, Strength = -5, Value = -1, LootEffects = new() { (3, 4) } };
        var item = ItemJson.ReadStore(ItemJson.Store(blade));
        // ReadStore rebuilds the Equipment subtype, and Heal then resets Id to 0, caps Attack at
        // MaxBonus and raises Strength and Value to 0, leaving the loot effect unchanged.
        ItemLimits.Heal(item, "test");
        var gear = Assert.IsType<Equipment>(item);
        Assert.Equal((0, ItemLimits.MaxBonus, 0, 0L), (gear.Id, gear.Attack, gear.Strength, gear.Value));
        Assert.Equal((3, 4), Assert.Single(gear.LootEffects!));
    }
}
