/*
 * Draws the email screen, takes one menu choice and runs at most one action before returning.
 * RunAsync reads the stored address once; whether it is null decides if option 2 is shown and
 * accepted, and whether ChangeAsync adds its change note. ChangeAsync and RemoveAsync work the
 * same way: ask for the current password, cancel on blank input, pass the request with ip and
 * language to SqlSaveBackend, then map the returned EmailChangeResult to a localized message and
 * wait for a key. Rows and WriteChoice are the shared output helpers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UsurperRemake.BBS;
using UsurperRemake.Utils;

namespace UsurperRemake.Systems
{
    /// <summary>
    /// The email screen, reachable from the pre-game menu with E. Shows the current
    /// address, and lets the player attach or change one (current password gates it)
    /// or remove it.
    /// </summary>
    public static class EmailMenu
    {
        /// <summary>
        /// Any choice other than 1 or 2, including 0 or an empty line, just returns without further
        /// output.
        /// </summary>
        public static async Task RunAsync(TerminalEmulator terminal, SqlSaveBackend db, string username, string ip)
        {
            terminal.ClearScreen();
            terminal.SetColor("bright_cyan");
            terminal.WriteLine(GameConfig.ScreenReaderMode ? Loc.Get("email.title") : Loc.Get("email.title_visual"));
            terminal.WriteLine("");

            // The address. Null means none on file, and that decides whether option 2
            // is offered.
            string email = db.GetAccountEmail(username).Email;
            if (email != null)
            {
                terminal.WriteLine(Loc.Get("email.current", AccountEmail.Mask(email)), "white");
            }
            else
            {
                Rows(terminal, "email.none", "white");
            }
            Rows(terminal, "email.about", "gray");
            terminal.WriteLine("");

            WriteChoice(terminal, "1", Loc.Get("email.opt_change"));
            if (email != null) WriteChoice(terminal, "2", Loc.Get("email.opt_remove"));
            WriteChoice(terminal, "0", Loc.Get("prefs.back"));

            terminal.WriteLine("");
            // The input is trimmed, so " 1 " is taken as option 1.
            string choice = (await terminal.GetInput(Loc.Get("ui.your_choice"))).Trim();
            if (choice == "1")
            {
                // Passing whether an address already exists lets a successful request add the
                // change note only when an address is being replaced.
                await ChangeAsync(terminal, db, username, ip, email != null);
            }
            else if (choice == "2" && email != null)
            {
                await RemoveAsync(terminal, db, username, ip);
            }
        }

        private static async Task ChangeAsync(TerminalEmulator terminal, SqlSaveBackend db, string username, string ip, bool hasAddress)
        {
            terminal.WriteLine("");
            string password = await terminal.GetMaskedInput(Loc.Get("engine.current_password_prompt"));
            // A blank or whitespace-only password cancels before anything reaches the database;
            // the same check guards RemoveAsync.
            if (string.IsNullOrWhiteSpace(password)) { await Cancelled(terminal); return; }
            string email = (await terminal.GetInput(Loc.Get("email.new_prompt"))).Trim();
            // Only emptiness is checked here; an address the backend rejects comes back as
            // BadAddress.
            if (email.Length == 0) { await Cancelled(terminal); return; }

            var result = await db.RequestEmailChange(username, password, email, ip, GameConfig.Language);
            switch (result)
            {
                case SqlSaveBackend.EmailChangeResult.Requested:
                    terminal.WriteLine(Loc.Get("auth.reg_email_sent"), "bright_green");
                    if (hasAddress) terminal.WriteLine(Loc.Get("email.change_note"), "white");
                    break;
                case SqlSaveBackend.EmailChangeResult.BadPassword:
                    terminal.WriteLine(Loc.Get("auth.err_current_password"), "red");
                    break;
                case SqlSaveBackend.EmailChangeResult.BadAddress:
                    terminal.WriteLine(Loc.Get("email.err_invalid"), "red");
                    break;
                // Every result not listed above, including Removed or NoAddress if they were ever
                // returned here, shows the generic failure text.
                default:
                    terminal.WriteLine(Loc.Get("email.failed"), "red");
                    break;
            }
            await terminal.PressAnyKey();
        }

        private static async Task RemoveAsync(TerminalEmulator terminal, SqlSaveBackend db, string username, string ip)
        {
            terminal.WriteLine("");
            string password = await terminal.GetMaskedInput(Loc.Get("engine.current_password_prompt"));
            if (string.IsNullOrWhiteSpace(password)) { await Cancelled(terminal); return; }
            // The password check happens in the backend, which answers BadPassword when it fails.
            var result = await db.RemoveEmail(username, password, ip, GameConfig.Language);
            switch (result)
            {
                case SqlSaveBackend.EmailChangeResult.Removed:
                    Rows(terminal, "email.removed", "bright_green");
                    break;
                case SqlSaveBackend.EmailChangeResult.NoAddress:
                    // Reuses the same multi-line text the main screen shows when no address is on
                    // file.
                    Rows(terminal, "email.none", "white");
                    break;
                case SqlSaveBackend.EmailChangeResult.BadPassword:
                    terminal.WriteLine(Loc.Get("auth.err_current_password"), "red");
                    break;
                default:
                    terminal.WriteLine(Loc.Get("email.failed"), "red");
                    break;
            }
            await terminal.PressAnyKey();
        }

        private static void Rows(TerminalEmulator terminal, string key, string color)
        {
            // Localized texts such as email.about hold several lines joined by '\n', and each line
            // is written separately in the same color.
            foreach (var line in Loc.Get(key).Split('\n')) terminal.WriteLine(line, color);
        }

        private static async Task Cancelled(TerminalEmulator terminal)
        {
            terminal.WriteLine(Loc.Get("ui.cancelled"), "yellow");
            // The short pause keeps the cancel notice visible before control goes back to the
            // caller.
            await Pacing.Wait(1000);
        }

        private static void WriteChoice(TerminalEmulator terminal, string key, string label)
        {
            // Screen reader mode writes a plain line like "  1. label" with no brackets or color
            // changes.
            if (GameConfig.ScreenReaderMode)
            {
                terminal.WriteLine($"  {key}. {label}");
                return;
            }
            // The visual form is assembled from four colored pieces, giving "  [1] label" with a
            // highlighted key.
            terminal.SetColor("darkgray"); terminal.Write("  [", null);
            terminal.SetColor("bright_yellow"); terminal.Write(key, null);
            terminal.SetColor("darkgray"); terminal.Write("] ", null);
            terminal.SetColor("white"); terminal.WriteLine(label);
        }
    }
}
