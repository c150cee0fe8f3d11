using UsurperRemake.Locations;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class DuelAndExecutionTests
{
    [Fact]
    public async Task ALostDuelOnNightmareOnlyKnocksThePlayerDown()
    {
        var player = TestSupport.NewGame();
        player.Difficulty = DifficultyMode.Nightmare;
        player.HP = 1;
        // talk, first patron, challenge, one blow and the patron's knocks the player down; the duel's end, leave the Inn
        var output = await TestSupport.Play(player, GameLocation.TheInn, "T", "1", "4", "A", "", "Q");
        Assert.Contains(Loc.Get("base.duel_lost", NPCSpawnSystem.Instance.ActiveNPCs.First(n => n.CurrentLocation == "The Inn").Name2), output);
        Assert.False(GameEngine.Instance.IsPermadeath);
        Assert.Equal(1, player.HP);
    }

    [Fact]
    public async Task AnExecutedOnlinePlayerIsBackAtTheMainMenuWithoutASave()
    {
        var db = TestSupport.OnlineDatabase();
        // The magistrate condemns half of all murderers to death; play until one is executed.
        for (int attempt = 0; attempt < 40; attempt++)
        {
            TestSupport.NewGame();
            var player = await TestSupport.AsOnline("doomed" + attempt, db);
            var backend = (SqlSaveBackend)SaveSystem.Instance.Backend;
            backend.SetPassword(player.Name1, "password1");
            backend.MarkEmailPrompted(player.Name1);
            player.BaseStrength = 500;
            player.RecalculateStats();
            player.Location = (int)GameLocation.TheInn;
            await SaveSystem.Instance.SaveGame(player);
            // splash, continue; talk, first patron, attack and confirm, one blow, surrender, the verdict; quit the menu
            var (terminal, output) = TestSupport.Scripted("", "C", "T", "1", "6", "Y", "A", "S", "", "Q");
            await UsurperRemake.Program.RunAsync(terminal);
            if (!GameEngine.Instance.IsPermadeath) continue;
            var shown = output.ToString();
            Assert.Contains(Loc.Get("main_menu.title"), shown[shown.IndexOf(Loc.Get("base.press_key_exit"))..]);
            Assert.Null(await backend.ReadGameData(player.Name1));
            return;
        }
        Assert.Fail("never executed");
    }
}
