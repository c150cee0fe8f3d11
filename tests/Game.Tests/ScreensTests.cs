/*
 * Drives the game's screens with scripted input from Main Street and checks both the text they
 * print and the player state they leave behind. Each test builds a fresh game with
 * TestSupport.NewGame, feeds keys and slash commands through TestSupport.Play, and compares the
 * captured output with strings from Loc.Get. Because of that, the assertions follow the text table
 * rather than fixed English. Menu keys and slash commands are tried side by side to show that they
 * reach the same screens.
 */
using UsurperRemake.Locations;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class ScreensTests
{
    [Fact]
    public async Task StatusShowsTheCharacterSheetByKeyAndBySlash()
    {
        var player = TestSupport.NewGame();
        // % opens the status screen by key and /stats opens it by command; each is followed by an
        // empty input to dismiss the screen.
        var output = await TestSupport.Play(player, GameLocation.MainStreet, "%", "", "/stats", "");
        var sheet = Loc.Get("status.title", player.DisplayName);
        // The title must appear at least twice: differing first and last indexes show that both
        // routes printed the sheet, not just one of them.
        Assert.True(output.IndexOf(sheet) >= 0 && output.IndexOf(sheet) != output.LastIndexOf(sheet));
    }

    [Fact]
    public async Task AnItemFromTheInventoryIsWornAndShowsInTheGear()
    {
        var player = TestSupport.NewGame();
        var sword = new Equipment { Name = "Test Blade", Type = ObjType.Weapon, Attack = 9 };
        player.Inventory.Add(sword);
        // inventory, item 1, use it, leave; gear screen, leave
        var output = await TestSupport.Play(player, GameLocation.MainStreet, "*", "1", "U", "0", "/gear", "0");
        // Wearing the blade moves its Attack of 9 into WeapPow, makes it the equipped weapon and
        // takes it out of the pack, which leaves the inventory empty.
        Assert.Equal(9, player.WeapPow);
        Assert.Same(sword, player.GetEquipped((int)ObjType.Weapon));
        Assert.Empty(player.Inventory);
        // The gear line is built with the same arguments the gear screen formats, here 9 and 0, so
        // that the assertion matches the printed text.
        Assert.Contains(Loc.Get("gear.of", player.DisplayName, 9, 0), output);

        // taken off again, it goes back to the pack
        await TestSupport.Play(player, GameLocation.MainStreet, "/gear", "U", "1", "0");
        // Unequipping drops WeapPow back to 0 and returns the one item to the inventory; 0L is
        // needed because Assert.Equal compares the tuple types and WeapPow is a long.
        Assert.Equal((0L, 1), (player.WeapPow, player.Inventory.Count));
    }

    [Fact]
    public async Task PreferencesAndSettingsAreKeptWithTheSave()
    {
        var player = TestSupport.NewGame();
        // auto level-up on from the menu; compact layout on by command
        await TestSupport.Play(player, GameLocation.MainStreet, "~", "3", "0", "/set compact on");
        Assert.True(GameConfig.CompactMode);
        // The test calls no save itself, so reading these values back from the backend shows that
        // changing a preference saved the player.
        var saved = (await SaveSystem.Instance.Backend.ReadGameData(player.Name1))!.Player!;
        Assert.Equal((true, true), (saved.AutoLevelUp, saved.CompactMode));
        // CompactMode is static on GameConfig, so it is reset here to keep it from carrying into
        // later tests.
        GameConfig.CompactMode = false;

        var output = await TestSupport.Play(player, GameLocation.MainStreet, "/set nonsense");
        // An unknown setting name prints the usage line, which lists every name that /set accepts.
        Assert.Contains(Loc.Get("prefs.set_usage", "screenreader, compact, autolevel, automap, art, potions, dates"), output);
    }

    [Fact]
    public async Task QuestsAndTheJournalFollowAQuestToItsReward()
    {
        var player = TestSupport.NewGame();
        player.Quests.Add(new Quest
        {
            Title = "Errand", RewardGold = 25, RewardExperience = 10,
            Objectives = { new QuestObjective { Type = QuestObjectiveType.VisitLocation, Target = nameof(GameLocation.TheInn) } },
        });
        var output = await TestSupport.Play(player, GameLocation.MainStreet, "/quests", "", "/journal", "", "I");
        Assert.Contains(Loc.Get("quests.title", "Errand", 25, 10), output);
        Assert.Contains(Loc.Get("journal.next", "Errand", Loc.Get("quests.kind_visitlocation", "TheInn")), output);
        // The 125 gold is the new game's 100 plus the RewardGold of 25.
        Assert.Equal((QuestStatus.Completed, 125L), (player.Quests[0].Status, player.Gold));
    }

    [Fact]
    public async Task APotionHealsAndAnAntidoteCures()
    {
        var player = TestSupport.NewGame();
        player.Healing = 1;
        player.HP = 5;
        player.Antidotes = 1;
        player.Poison = 2;
        player.PoisonTurns = 10;
        // Each command uses up the single potion or antidote the player holds.
        await TestSupport.Play(player, GameLocation.MainStreet, "/potion", "/antidote");
        Assert.Equal((0, 0, 0), (player.Healing, player.Antidotes, player.Poison));
        Assert.True(player.HP > 5);

        // With both counts now at zero, the same commands must report that there are none instead
        // of acting.
        var output = await TestSupport.Play(player, GameLocation.MainStreet, "/potion", "/antidote");
        Assert.Contains(Loc.Get("potion.none"), output);
        Assert.Contains(Loc.Get("base.no_antidotes"), output);
    }

    [Fact]
    public async Task AnUnknownSlashCommandIsReportedAsUnknown()
    {
        var player = TestSupport.NewGame();
        // The command name is echoed back without its slash; the trailing empty input dismisses
        // the message.
        var output = await TestSupport.Play(player, GameLocation.MainStreet, "/frobnicate", "");
        Assert.Contains(Loc.Get("base.unknown_command", "frobnicate"), output);
    }
}
