/*
 * Starts the game for one online account with StartOnline, then runs the whole program on scripted
 * input. It checks the email address flow on first sign-in: an address typed at the prompt, later
 * changed from the menu only when the current password is right.
 */
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class OnlineStartTests
{
    [Fact]
    public async Task AnOnlinePlayerGivesAnAddressAndChangesItFromTheMenu()
    {
        TestSupport.NewGame();
        var db = UsurperRemake.Program.StartOnline("alice", TestSupport.OnlineDatabase());
        db.SetPassword("alice", "password1");
        // The address typed at the first prompt is later replaced through "E" and option "1",
        // after the current password.
        var (terminal, _) = TestSupport.Scripted("", "alice@example.org", "E", "1", "password1", "alice@example.net", "", "Q");
        await UsurperRemake.Program.RunAsync(terminal);
        Assert.False(db.EmailPromptDue("alice"));
        // The prompt is no longer due, and the stored address is the new one, with the first
        // element reading false.
        Assert.Equal((false, "alice@example.net"), db.GetAccountEmail("alice"));
    }

    [Fact]
    public async Task AWrongPasswordLeavesTheAddressAsItWas()
    {
        TestSupport.NewGame();
        var db = UsurperRemake.Program.StartOnline("bob", TestSupport.OnlineDatabase());
        db.SetPassword("bob", "password1");
        // An address already on record and the prompt already marked, so the script starts at the
        // menu.
        db.RequestEmailVerify("bob", "bob@example.org", "", "en");
        db.MarkEmailPrompted("bob");
        var (terminal, output) = TestSupport.Scripted("", "E", "1", "guess1234", "bob@example.net", "", "Q");
        await UsurperRemake.Program.RunAsync(terminal);
        // A wrong current password keeps the old address and shows the current-password error.
        Assert.Equal("bob@example.org", db.GetAccountEmail("bob").Email);
        Assert.Contains(Loc.Get("auth.err_current_password"), output.ToString());
    }
}
