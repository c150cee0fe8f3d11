/*
 * Walks between Main Street and the Inn, resumes a saved game from the main menu, and checks
 * levelling and the game clock. Saves are read back through the backend under the player's name to
 * see which location was stored, which shows that moving between places saves along the way.
 */
using UsurperRemake.Locations;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class TownTests
{
    [Fact]
    public async Task WalkingToTheInnAndBackSavesOnTheWay()
    {
        var player = TestSupport.NewGame();
        // Removing the hint makes the opening scene play again; the first empty input dismisses
        // it.
        player.HintsShown.Remove("opening_sequence");
        // opening scene, enter the Inn, then the input ends there
        var output = await TestSupport.Play(player, GameLocation.MainStreet, "", "I");
        Assert.Contains(Loc.Get("inn.header"), output);
        // The script ends inside the Inn and the save already holds the Inn, so entering a
        // location saves the game.
        Assert.Equal((int)GameLocation.TheInn, (await SaveSystem.Instance.Backend.ReadGameData("Tester"))!.Player!.Location);

        // R returns to Main Street, which prints the saving message and stores Main Street as the
        // location.
        output = await TestSupport.Play(player, GameLocation.TheInn, "R", "Q");
        Assert.Contains(Loc.Get("main_street.saving"), output);
        Assert.Equal((int)GameLocation.MainStreet, (await SaveSystem.Instance.Backend.ReadGameData("Tester"))!.Player!.Location);
    }

    [Fact]
    public async Task ContinuingResumesWhereTheSaveWasAndQuittingReturnsToTheMainMenu()
    {
        var player = TestSupport.NewGame("Resa");
        await SaveSystem.Instance.SaveGame(player);
        // continue at Main Street and walk into the Inn; the input ends there
        var (terminal, _) = TestSupport.Scripted("", "C", "I");
        await UsurperRemake.Program.RunAsync(terminal);
        Assert.Equal((int)GameLocation.TheInn, (await SaveSystem.Instance.Backend.ReadGameData("Resa"))!.Player!.Location);

        (terminal, var output) = TestSupport.Scripted("", "C", "R", "Q", "Q");
        await UsurperRemake.Program.RunAsync(terminal);
        var text = output.ToString();
        // The last main menu title comes after the Inn header, so quitting Main Street returns to
        // the menu instead of ending the program.
        Assert.True(text.IndexOf(Loc.Get("inn.header")) < text.LastIndexOf(Loc.Get("main_menu.title")));
        Assert.Contains(Loc.Get("main_street.saving"), text);
    }

    [Fact]
    public void TheLevelMasterRaisesExactlyAtTheThreshold()
    {
        var player = TestSupport.NewGame();
        // One point short of the level 2 threshold gives no level.
        player.Experience = GameConfig.GetExperienceForLevel(2) - 1;
        Assert.Equal(0, LevelMasterLocation.CheckAutoLevelUp(player));
        player.Experience++;
        long hpBefore = player.MaxHP;
        // At exactly the threshold the check returns 1, and the player reaches level 2 with 2
        // training points and a larger HP that is full.
        Assert.Equal(1, LevelMasterLocation.CheckAutoLevelUp(player));
        Assert.Equal((2, 2), (player.Level, player.TrainingPoints));
        Assert.True(player.MaxHP > hpBefore && player.HP == player.MaxHP);
    }

    [Fact]
    public async Task TrainingFromTheInnRaisesALevelAtTheMaster()
    {
        var player = TestSupport.NewGame();
        player.Experience = GameConfig.GetExperienceForLevel(2);
        // W from the Inn, T to train (key to go on), R back to Main Street (achievement notice), Q
        await TestSupport.Play(player, GameLocation.TheInn, "W", "T", "", "R", "", "Q");
        Assert.Equal(2, player.Level);
        Assert.Equal(GameLocation.MainStreet, (GameLocation)player.Location);
    }

    [Fact]
    public async Task EachActionMovesTheClockAndMidnightStartsANewDay()
    {
        var player = TestSupport.NewGame();
        // The clock starts ten minutes before midnight, so a single action that takes time crosses
        // into day 2.
        DailySystemManager.Instance.MinuteOfDay = DailySystemManager.MinutesPerDay - 10;
        await TestSupport.Play(player, GameLocation.MainStreet, "S", "", "Q");
        Assert.Equal(2, DailySystemManager.Instance.CurrentDay);
        // TurnCount shows that at least one action was counted.
        Assert.True(player.TurnCount >= 1);
    }
}
