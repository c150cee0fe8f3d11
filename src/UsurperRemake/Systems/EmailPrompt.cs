using System.Threading.Tasks;
using UsurperRemake.BBS;
using UsurperRemake.Utils;
using UsurperRemake.Systems;

namespace UsurperRemake.Systems
{
    /// <summary>
    /// The email prompt. Optional, never blocking: shown when the backend says it is
    /// due, with a few tries to enter a valid address. The pre-game menu's E uses
    /// EmailMenu rather than this.
    /// </summary>
    public static class EmailPrompt
    {
        internal const int MaxTries = 3;

        /// <summary>Prompts drawn this process run, for in-engine tests.</summary>
        internal static int Drawn { get; private set; }

        public static async Task AskIfDueAsync(TerminalEmulator terminal, UsurperRemake.Systems.SqlSaveBackend db, string username, string ip)
        {
            // Returns silently and marks nothing, so the prompt stays as due as before.
            if (db == null || string.IsNullOrEmpty(username)) return;
            if (!db.EmailPromptDue(username)) return;
            Drawn++;
            terminal.WriteLine("");
            terminal.WriteLine(" " + Loc.Get("email.prompt_title"), "bright_yellow");
            foreach (var row in Loc.Get("email.prompt_body").Split('\n')) terminal.WriteLine(" " + row, "white");
            foreach (var row in Loc.Get("email.about").Split('\n')) terminal.WriteLine(" " + row, "gray");
            terminal.WriteLine("");

            for (int tries = 0; tries < MaxTries; tries++)
            {
                string entered = (await terminal.GetInput(" " + Loc.Get("email.prompt_ask"))).Trim();
                // A disconnect returns before MarkEmailPrompted, so the prompt is not recorded as
                // shown.
                if (DoorMode.IsDisconnected) return;
                // A blank entry ends the loop and falls through to the skip path, which marks the
                // prompt as done.
                if (entered.Length == 0) break;
                // Normalize serves only as a validity check. The trimmed text goes to
                // RequestEmailVerify as typed. Each invalid entry uses one of the MaxTries
                // attempts.
                if (AccountEmail.Normalize(entered) == null)
                {
                    terminal.WriteLine(" " + Loc.Get("auth.err_email_invalid"), "red");
                    continue;
                }
                db.RequestEmailVerify(username, entered, ip, GameConfig.Language);
                db.MarkEmailPrompted(username);
                terminal.WriteLine(" " + Loc.Get("auth.reg_email_sent"), "bright_green");
                await Pacing.Wait(1500);
                return;
            }
            // Reached after a blank entry or MaxTries invalid entries. Either way, the prompt is
            // marked like a successful request.
            db.MarkEmailPrompted(username);
            foreach (var row in Loc.Get("email.skipped").Split('\n')) terminal.WriteLine(" " + row, "gray");
            await Pacing.Wait(1500);
        }
    }
}
