/*
 * Runs the whole program from its splash screen on a scripted terminal to check character
 * creation, saving and continuing. FreshSaves empties the save store first, so ListSaves reflects
 * only what each run made.
 */
using UsurperRemake;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class StartTests
{
    [Fact]
    public async Task NewCharacterIsSavedAndContinueLoadsIt()
    {
        TestSupport.FreshSaves();
        TestSupport.Quiet();
        // splash, new, name, race 4 (Dwarf), class 1 (Warrior), the opening scene, quit Main Street, quit
        var (terminal, _) = TestSupport.Scripted("", "N", "Borin", "4", "1", "", "Q", "Q");
        await Program.RunAsync(terminal);

        var saved = await SaveSystem.Instance.Backend.ReadGameData("Borin");
        Assert.Equal(CharacterRace.Dwarf, saved!.Player!.Race);
        Assert.Equal(CharacterClass.Warrior, saved.Player.Class);
        Assert.True(saved.Player.HP > 0 && saved.Player.HP == saved.Player.MaxHP);

        (terminal, var output) = TestSupport.Scripted("", "C", "Q", "Q");
        GameEngine.Instance.CurrentPlayer = null;
        await Program.RunAsync(terminal);
        Assert.Equal("Borin", GameEngine.Instance.CurrentPlayer!.DisplayName);
        Assert.Contains("Welcome back, Borin", output.ToString());
    }

    [Fact]
    public async Task EmptyNameIsRefusedAndAskedAgain()
    {
        TestSupport.FreshSaves();
        TestSupport.Quiet();
        // The blank name is refused, and the rest of the script creates the character under the
        // second name.
        var (terminal, output) = TestSupport.Scripted("", "N", "  ", "Ada", "1", "6", "", "Q", "Q");
        await Program.RunAsync(terminal);

        Assert.Contains(Loc.Get("creation.name_empty"), output.ToString());
        // Only one save exists, so the refused blank name never produced a save.
        Assert.Equal(new[] { "Ada" }, SaveSystem.Instance.Backend.ListSaves());
    }

    [Fact]
    public async Task EndOfInputDuringCreationEndsTheStartWithoutASave()
    {
        TestSupport.FreshSaves();
        // Input stops right after the name, before race and class are chosen, and RunAsync must
        // return without writing anything.
        var (terminal, _) = TestSupport.Scripted("", "N", "Cara");
        await Program.RunAsync(terminal);
        Assert.Empty(SaveSystem.Instance.Backend.ListSaves());
    }
}
