/*
 * Draws the shared footer (a status line plus a quick-key bar), reads the player's input, and
 * routes global keys and slash commands before a location's own menu handles them. Input is read
 * by GetUserChoice and then passed to TryProcessGlobalCommand. That method sends '/' input first
 * to the session chat system or the legacy chat system, and otherwise to ProcessSlashCommand. A
 * result whose handled flag is false tells the location to treat the choice as its own menu input.
 * The redraw flags _locationEntryDisplayed and _skipNextRedraw are shared with the location's
 * display loop and are changed here after LOOK or a chat action. The help screen is a hand-written
 * table kept apart from the switches, so a new command only shows up in help if a row is added
 * there too.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using UsurperRemake;
using UsurperRemake.Systems;
using UsurperRemake.Utils;
using UsurperRemake.UI;
using UsurperRemake.Locations;
using UsurperRemake.Server;
using UsurperRemake.BBS;

namespace UsurperRemake.Locations;

public abstract partial class BaseLocation
{
    /// <summary>
    /// Shows the enhanced BBS-style status line.
    /// Called by each location to maintain consistent player status display.
    /// </summary>
    protected void ShowBBSStatusLine()
    {
        // Fraction of max HP, used only to pick the HP color. A MaxHP of 0 gives 0 instead of
        // dividing by zero, so it shows bright_red.
        var hpPercent = currentPlayer.MaxHP > 0 ? (float)currentPlayer.HP / currentPlayer.MaxHP : 0;
        // Above half is bright_green, above a quarter is yellow, anything else is bright_red. For
        // example, 50/100 is 0.5, which is not above 0.5, so exactly half shows yellow here even
        // though the MUD prompt shows it green.
        string hpColor = hpPercent > 0.5f ? "bright_green" : hpPercent > 0.25f ? "yellow" : "bright_red";

        // Build per-field color runs
        var rows = new System.Collections.Generic.List<System.Collections.Generic.List<ChromeRun>>
        {
            new System.Collections.Generic.List<ChromeRun>
            {
                // Each inner list is one field: a gray label run followed by a colored value run.
                // The fields are collected here and drawn together by WriteChromeSegments, so each
                // run keeps its own color.
                new ChromeRun("gray", " " + Loc.Get("status.hp") + ":"),
                new ChromeRun(hpColor, $"{currentPlayer.HP}/{currentPlayer.MaxHP}"),
            },
            new System.Collections.Generic.List<ChromeRun>
            {
                new ChromeRun("gray", " " + Loc.Get("status.gold_label") + ":"),
                new ChromeRun("yellow", $"{currentPlayer.Gold:N0}"),
            },
        };

        // Mana casters see MP in blue. Every other class sees combat stamina in the same slot, so
        // exactly four fields are always built.
        if (currentPlayer.IsManaClass)
        {
            rows.Add(new System.Collections.Generic.List<ChromeRun>
            {
                new ChromeRun("gray", " " + Loc.Get("status.mp") + ":"),
                new ChromeRun("blue", $"{currentPlayer.Mana}/{currentPlayer.MaxMana}"),
            });
        }
        else
        {
            rows.Add(new System.Collections.Generic.List<ChromeRun>
            {
                new ChromeRun("gray", " " + Loc.Get("status.sta") + ":"),
                new ChromeRun("yellow", $"{currentPlayer.CurrentCombatStamina}/{currentPlayer.MaxCombatStamina}"),
            });
        }

        // The level field holds a label and the level number, plus the progress percentage when
        // the player is below the cap.
        var levelRow = new System.Collections.Generic.List<ChromeRun>
        {
            new ChromeRun("gray", Loc.Get("base.lv_label")),
            new ChromeRun("cyan", $"{currentPlayer.Level}"),
        };
        // At LevelMasterLocation.MaxLevel there is no next level to measure against, so the
        // percentage is left off.
        if (currentPlayer.Level < LevelMasterLocation.MaxLevel)
        {
            long currentExp = currentPlayer.Experience;
            long nextLevelExp = GameConfig.GetExperienceForLevel(currentPlayer.Level + 1);
            long prevLevelExp = GameConfig.GetExperienceForLevel(currentPlayer.Level);
            // Progress is measured inside the current level's XP band, not from zero. The band's
            // lower edge is the XP for the current level and its upper edge is the XP for the next
            // one.
            long expIntoLevel = currentExp - prevLevelExp;
            long expNeeded = nextLevelExp - prevLevelExp;
            // Worked example: with 1,500 XP, 1,000 for this level and 2,000 for the next,
            // (500*100)/1000 gives 50. Integer division truncates the result, and a band of zero
            // or less gives 0.
            int expPercent = expNeeded > 0 ? (int)((expIntoLevel * 100) / expNeeded) : 0;
            // The clamp keeps the shown value between 0 and 100 when XP sits below this level's
            // threshold (negative) or beyond the next one (over 100).
            levelRow.Add(new ChromeRun("gray", $"({Math.Clamp(expPercent, 0, 100)}%)"));
        }
        rows.Add(levelRow);

        // All fields are drawn in a single call, and the WriteLine after it ends the status line.
        WriteChromeSegments(rows, 0, 1, " ", false);
        gms.WriteLine("");
    }

    /// <summary>
    /// Shows quick status commands line (BBS style)
    /// </summary>
    protected void ShowBBSQuickCommands()
    {
        // Live NPCs are fetched here only to decide whether the [0] talk key appears and to show
        // how many are present.
        var livingNpcs = GetLiveNPCsAtLocation();
        // Every key follows the same pattern: dark gray brackets, a bright yellow key and a white
        // label. The keys match the single-character cases in TryProcessGlobalCommand.
        gms.SetColor("darkgray");
        gms.Write(" [", null);
        gms.SetColor("bright_yellow");
        gms.Write("%", null);
        gms.SetColor("darkgray");
        gms.Write("]", null);
        gms.SetColor("white");
        gms.Write(Loc.Get("base.qc_status_suffix") + " ", null);

        gms.SetColor("darkgray");
        gms.Write("[", null);
        gms.SetColor("bright_yellow");
        gms.Write("*", null);
        gms.SetColor("darkgray");
        gms.Write("]", null);
        gms.SetColor("white");
        gms.Write(Loc.Get("base.qc_inv") + " ", null);

        gms.SetColor("darkgray");
        gms.Write("[", null);
        gms.SetColor("bright_yellow");
        gms.Write("?", null);
        gms.SetColor("darkgray");
        gms.Write("]", null);
        gms.SetColor("white");
        gms.Write(Loc.Get("base.qc_help") + " ", null);

        // Talk is offered only when at least one live NPC is here. For example, three NPCs
        // displays the count "(3)" after the label.
        if (livingNpcs.Count > 0)
        {
            gms.SetColor("darkgray");
            gms.Write("[", null);
            gms.SetColor("bright_yellow");
            gms.Write("0", null);
            gms.SetColor("darkgray");
            gms.Write("]", null);
            gms.SetColor("white");
            gms.Write($" {Loc.Get("base.qc_talk")} ({livingNpcs.Count}) ", null);
        }

        // Preferences is the last key on the bar. TryProcessGlobalCommand also accepts PREFS and
        // PREFERENCES for it.
        gms.SetColor("darkgray");
        gms.Write("[", null);
        gms.SetColor("bright_yellow");
        gms.Write("~", null);
        gms.SetColor("darkgray");
        gms.Write("]", null);
        gms.SetColor("white");
        gms.Write(Loc.Get("base.qc_prefs") + " ", null);

        gms.WriteLine("");
    }

    /// <summary>
    /// Shows a menu row with multiple options.
    /// </summary>
    protected void ShowBBSMenuRow(params (string key, string color, string label)[] items)
    {
        // The leading space indents the row. Each tuple is drawn as [key] label, with the key in
        // the color the caller chose. A call with no items still writes the indent and a line
        // break.
        gms.Write(" ", null);
        foreach (var item in items)
        {
            gms.SetColor("darkgray");
            gms.Write("[", null);
            gms.SetColor(item.color);
            gms.Write(item.key, null);
            gms.SetColor("darkgray");
            gms.Write("]", null);
            gms.SetColor("white");
            gms.Write(item.label + " ", null);
        }
        gms.WriteLine("");
    }

    /// <summary>
    /// Shows the complete BBS-style footer with status line and quick commands.
    /// This should be called after location-specific menu navigation.
    /// </summary>
    protected void ShowBBSFooter()
    {
        // A blank line separates the footer from the location menu. The status line is drawn
        // before the quick-key bar, so the bar ends up last.
        gms.WriteLine("");
        ShowBBSStatusLine();
        ShowBBSQuickCommands();
    }

    /// <summary>
    /// The prompt differs by mode: MUD server mode writes its own vitals-and-location prompt and
    /// reads through gms.GetInput, while other modes use GetChoice.
    /// </summary>
    protected virtual async Task<string> GetUserChoice()
    {
        // In MUD server mode, show colored HP/MP status before prompt
        if (DoorMode.IsMudServerMode)
        {
            var player = GetCurrentPlayer();
            if (player != null)
            {
                // Unlike the status line, a MaxHP of 0 counts as full here (1.0, bright_green).
                // Below 25% is red and below 50% is yellow, so exactly half shows bright_green.
                double hpPct = player.MaxHP > 0 ? (double)player.HP / player.MaxHP : 1.0;
                string hpColor = hpPct < 0.25 ? "red" : hpPct < 0.5 ? "yellow" : "bright_green";
                gms.Write("[", "white");
                // The prompt shows only current HP, with no maximum. It is followed by current MP
                // for mana classes or current stamina for everyone else.
                gms.Write(Loc.Get("base.prompt_hp", player.HP), hpColor);
                if (player.IsManaClass)
                {
                    gms.Write(" " + Loc.Get("base.prompt_mp", player.Mana), "cyan");
                }
                else
                {
                    gms.Write(" " + Loc.Get("base.prompt_st", player.CurrentCombatStamina), "yellow");
                }
                gms.Write("] ", "white");
            }
            // An override returning null prints as an empty name, which leaves just " > " after
            // the vitals.
            string locName = GetMudPromptName();
            gms.Write((locName ?? "") + " > ", "bright_white");
            return await gms.GetInput("");
        }

        // Outside MUD mode, bright_white is set before GetChoice reads the input.
        gms.SetColor("bright_white");
        return await GetChoice();
    }

    /// <summary>
    /// Returns a custom zone name for the MUD prompt, or null to use the location name.
    /// Override in locations like Dungeons to show the current zone/room.
    /// </summary>
    protected virtual string GetMudPromptName() => GetLocationName(LocationId);

    /// <summary>
    /// Returns location-specific ambient messages shown randomly in MUD color text.
    /// Return null for no ambient messages (default).
    /// </summary>
    protected virtual string[] GetAmbientMessages() => null;

    /// <summary>
    /// Process global commands that work at any location (prevents random movement on wrong input)
    /// </summary>
    protected async Task<(bool handled, bool forceMenu)> TryProcessGlobalCommand(string choice)
    {
        // Null, empty or whitespace-only input is never a global command. Returning not-handled
        // lets the location deal with it.
        if (string.IsNullOrWhiteSpace(choice))
            return (false, false);

        // This upper-cased, trimmed copy drives the keyword switch. The '/' test below uses the
        // untrimmed choice, so " /stats" with a leading space is not treated as a slash command,
        // and as "/STATS" it matches no keyword either.
        string input = choice.ToUpper().Trim();

        // MUD mode: LOOK refreshes the location display.
        if (DoorMode.IsMudServerMode && input == "LOOK")
        {
            // LOOK clears both redraw flags and reports handled, leaving the redraw to the
            // location loop that reads those flags.
            _locationEntryDisplayed = false;
            _skipNextRedraw = false;
            return (true, false);
        }

        // Check for slash commands first (e.g., /stats, /inventory, /help)
        // Also check for chat commands when in online mode
        if (choice.StartsWith("/"))
        {
            // Check session-based chat first (unified for all connection types)
            if (SessionContext.IsActive)
            {
                // With an active session, the unified chat system gets the first chance at any
                // slash input. Commands it does not recognise fall through to ProcessSlashCommand.
                if (await MudChatSystem.TryProcessCommand(choice.Trim(), gms))
                {
                    // Info commands output text that needs a pause; chat actions print directly
                    var chatCmd = choice.Trim().Split(' ')[0].TrimStart('/').ToLowerInvariant();
                    if (IsInfoDisplayCommand(chatCmd))
                        await gms.PressAnyKey();
                    else
                        _skipNextRedraw = true;
                    return (true, false);
                }
            }
            // Fallback: legacy DOOR /chat system
            else if (OnlineChatSystem.IsActive)
            {
                // The legacy chat system is tried only when no session is active, because of the
                // else-if. On this path, non-info commands return without setting _skipNextRedraw.
                if (await OnlineChatSystem.Instance.TryProcessCommand(choice.Trim(), gms))
                {
                    // Only pause for info commands, not for chat commands like /say
                    var chatCmd = choice.Trim().Split(' ')[0].TrimStart('/').ToLowerInvariant();
                    if (IsInfoDisplayCommand(chatCmd))
                        await gms.PressAnyKey();
                    return (true, false); // Command handled, show menu after pressing key
                }
            }
            // Handle standard slash commands
            return await ProcessSlashCommand(choice.Substring(1).ToLower().Trim());
        }

        // The keyword switch runs only for input that does not start with '/'. Every handled case
        // returns (true, false), and no path in this method ever sets forceMenu to true.
        switch (input)
        {
            case "%":  // Player status
                await ShowStatus();
                return (true, false);

            case "*":  // Inventory
                await ShowInventory();
                return (true, false);

            case "PREFS":
            case "PREFERENCES":
            case "~":  // Preferences
                await ShowPreferencesMenu();
                return (true, false);

            case "TALK":
            case "0":  // Talk to people at this location
                // In the Dungeons both 0 and TALK are returned as unhandled, so the dungeon's own
                // menu can use 0 for resting.
                if (LocationId == GameLocation.Dungeons)
                    return (false, false); // Dungeon uses 0 for Rest Here
                await TalkToNPC();
                return (true, false);

            case "HELP":
            case "?":  // Quick help
                await ShowQuickCommandsHelp();
                return (true, false);

            // "!" opens the same bug report that /bug, /report and /bugreport open.
            case "!":  // Bug report
                await BugReportSystem.ReportBug(gms, currentPlayer);
                return (true, false);

            // Anything else is returned as not handled, so the location can try it as one of its
            // own menu keys.
            default:
                return (false, false); // Not a global command
        }
    }

    /// <summary>True when Level Master training can be reached directly from the
    /// given location (other than the Level Master itself).</summary>
    internal static bool CanTravelToLevelMaster(GameLocation from) =>
        from != GameLocation.Master && LocationManager.Instance.CanNavigateTo(from, GameLocation.Master);

    /// Go directly to Level Master if from a street-connected location or MainStreet
    protected async Task GoToLevelMaster()
    {
        // There are three outcomes: already at the Level Master (a notice), reachable from here
        // (navigate there), or not reachable (a hint text).
        if (LocationId == GameLocation.Master)
        {
            gms.WriteLine("  " + Loc.Get("base.train_already_here"), "yellow");
            await Pacing.Wait(800);
            return;
        }

        if (CanTravelToLevelMaster(LocationId))
        {
            // Reachability comes from LocationManager through CanTravelToLevelMaster, which also
            // rules out the Level Master itself.
            await NavigateToLocation(GameLocation.Master);
        }
        else
        {
            // The hint's text key is picked by MainStreetLocation.StreetTextKey from
            // "base.train_how" and the player. It pauses longer than the already-here notice so
            // there is time to read it.
            gms.WriteLine("  " + Loc.Get(MainStreetLocation.StreetTextKey("base.train_how", currentPlayer)), "yellow");
            await Pacing.Wait(1500);
        }
    }

    /// <summary>True when a training visit crosses level 10 with training points left.</summary>
    internal static bool ReachedLevelTenWithPoints(int fromLevel, int toLevel, int trainingPoints) =>
        fromLevel <= 10 && toLevel >= 10 && trainingPoints > 0;

    /// <summary>
    /// Process slash commands like /stats, /inventory, /settings, /help
    /// </summary>
    protected async Task<(bool handled, bool forceMenu)> ProcessSlashCommand(string command)
    {
        // Handle /settings with args first (before outer switch)
        if (command.StartsWith("settings ") || command.StartsWith("set "))
        {
            // The arguments are everything after the first space, trimmed; for example, "settings
            // color on" has spaceIdx 8 and gives "color on". Only forms followed by a space reach
            // this branch, so a bare "settings" goes on to the switch.
            int spaceIdx = command.IndexOf(' ');
            string settingArgs = spaceIdx > 0 ? command.Substring(spaceIdx + 1).Trim() : "";
            await HandleSettingsCommand(settingArgs);
            return (true, false);
        }

        // The caller has already stripped the slash, lower-cased and trimmed the command. Every
        // branch, including the default for unknown commands, returns handled, so a mistyped slash
        // command is never passed on to the location's menu.
        switch (command)
        {
            case "help":
            case "commands":
            case "?":
            // The empty string comes from a bare "/", which opens help.
            case "":
                await ShowQuickCommandsHelp();
                return (true, false);

            case "st":
            case "stats":
            case "status":
            case "s":
                await ShowStatus();
                return (true, false);

            case "inv":
            case "inventory":
            case "i":
                await ShowInventory();
                return (true, false);

            case "contract":
            case "quest":
            case "quests":
            case "contracts":
            case "q":
                await ShowActiveQuests();
                return (true, false);

            case "next":
            case "todo":
            case "jo":
            case "journal":
                await ShowJournal();
                return (true, false);

            case "training":
            case "train":
                await GoToLevelMaster();
                return (true, false);

            case "path":
            case "roadmap":
                await ShowProgressionRoadmap();
                return (true, false);

            case "gold":
            case "g":
                await ShowGoldStatus();
                return (true, false);

            case "hp":
            case "health":
            case "h":
                await ShowHealthStatus();
                return (true, false);

            case "gear":
            case "eq":
            case "equipment":
                await ShowGearWithTeamSelection();
                return (true, false);

            case "pref":
            case "prefs":
            case "preferences":
            case "p":
                await ShowPreferencesMenu();
                return (true, false);

            case "potion":
            case "pot":
                await UseQuickPotion();
                return (true, false);

            case "herb":
            case "herbs":
            case "j":
                await HomeLocation.UseHerbMenu(currentPlayer, gms);
                return (true, false);

            case "antidote":
                // An antidote is used only when at least one is held and the player is actually
                // poisoned. Otherwise a notice is shown and nothing is used up.
                if (currentPlayer.Antidotes > 0)
                {
                    // Poison counts as present through either a positive Poison value or the
                    // Poisoned status effect.
                    if (currentPlayer.Poison > 0 || currentPlayer.HasStatus(StatusEffect.Poisoned))
                    {
                        // One antidote clears the poison amount, the remaining poison turns and
                        // the status effect together.
                        currentPlayer.Antidotes--;
                        currentPlayer.Poison = 0;
                        currentPlayer.PoisonTurns = 0;
                        currentPlayer.RemoveStatus(StatusEffect.Poisoned);
                        gms.SetColor("bright_green");
                        gms.WriteLine(Loc.Get("base.antidote_used"));
                        gms.SetColor("gray");
                        // The remaining count is shown against MaxAntidotes, for example 2 of 5
                        // after using one of three.
                        gms.WriteLine(Loc.Get("base.antidotes_remaining", currentPlayer.Antidotes, currentPlayer.MaxAntidotes));
                        await Pacing.Wait(1500);
                    }
                    else
                    {
                        gms.SetColor("yellow");
                        gms.WriteLine(Loc.Get("base.not_poisoned"));
                        await Pacing.Wait(1000);
                    }
                }
                else
                {
                    gms.SetColor("red");
                    gms.WriteLine(Loc.Get("base.no_antidotes"));
                    await Pacing.Wait(1000);
                }
                return (true, false);

            case "report":
            case "bug":
            case "bugreport":
                await BugReportSystem.ReportBug(gms, currentPlayer);
                return (true, false);

            case "mail":
            case "mailbox":
                // Online-only features check DoorMode.IsOnlineMode. Offline they print a yellow
                // notice and pause, but the command is still reported as handled.
                if (DoorMode.IsOnlineMode)
                    await ShowMailbox();
                else { gms.SetColor("yellow"); gms.WriteLine("  " + Loc.Get("base.online_only_mail")); await Pacing.Wait(1500); }
                return (true, false);

            case "packages":
            case "trade":
            case "trades":
            case "package":
                if (DoorMode.IsOnlineMode)
                    await ShowTradeMenu();
                else { gms.SetColor("yellow"); gms.WriteLine("  " + Loc.Get("base.online_only_trade")); await Pacing.Wait(1500); }
                return (true, false);

            case "bounties":
            case "bounty":
                if (DoorMode.IsOnlineMode)
                    await ShowBountyMenu();
                else { gms.SetColor("yellow"); gms.WriteLine("  " + Loc.Get("base.online_only_bounties")); await Pacing.Wait(1500); }
                return (true, false);

            case "ah":
            case "market":
            case "auction":
                if (DoorMode.IsOnlineMode)
                    await ShowAuctionMenu();
                else { gms.SetColor("yellow"); gms.WriteLine("  " + Loc.Get("base.online_only_auction")); await Pacing.Wait(1500); }
                return (true, false);

            case "mats":
            case "mat":
            case "materials":
            case "m":
                await ShowMaterials();
                return (true, false);

            case "boss":
            case "worldboss":
                if (DoorMode.IsOnlineMode)
                    await WorldBossSystem.Instance.ShowWorldBossUI(currentPlayer, gms);
                else { gms.SetColor("yellow"); gms.WriteLine("  " + Loc.Get("base.online_only_boss")); await Pacing.Wait(1500); }
                return (true, false);

            case "time":
            case "t":
                // ShowGameTime is synchronous, so the pause for a key comes afterwards.
                ShowGameTime();
                await gms.PressAnyKey();
                return (true, false);

            case "mobile":
            case "compact":
                // The toggle is copied into GameConfig.CompactMode and the game is saved right
                // away, so the setting is stored with the current game.
                currentPlayer.CompactMode = !currentPlayer.CompactMode;
                GameConfig.CompactMode = currentPlayer.CompactMode;
                gms.WriteLine(currentPlayer.CompactMode ? "  " + Loc.Get("base.compact_enabled") : "  " + Loc.Get("base.compact_disabled"), "green");
                await GameEngine.Instance.SaveCurrentGame();
                await Pacing.Wait(1000);
                return (true, false);

            case "autolook":
            case "autodraw":
                // Outside MUD server mode this command prints nothing and changes nothing, yet it
                // still counts as handled.
                if (DoorMode.IsMudServerMode)
                {
                    currentPlayer.AutoLook = !currentPlayer.AutoLook;
                    GameConfig.AutoLook = currentPlayer.AutoLook;
                    gms.WriteLine(currentPlayer.AutoLook ? "  " + Loc.Get("base.autolook_enabled") : "  " + Loc.Get("base.autolook_disabled"), "green");
                    await GameEngine.Instance.SaveCurrentGame();
                    await Pacing.Wait(1000);
                }
                return (true, false);

            case "town":
            case "townhall":
                await ShowTownHall();
                return (true, false);

            case "hall":
            case "founders":
            case "statues":
                await ShowFounderHubMenu();
                return (true, false);

            default:
                // Unknown command - show helpful message
                gms.WriteLine("");
                // Unknown commands show the command text and a hint to type help, then wait for a
                // key before returning handled.
                gms.SetColor("red");
                gms.WriteLine("  " + Loc.Get("base.unknown_command", command));
                gms.SetColor("gray");
                gms.WriteLine("  " + Loc.Get("base.type_help"));
                gms.WriteLine("");
                await gms.PressAnyKey();
                return (true, false);
        }
    }

    /// <summary>Localized argument placeholder used by the /help table.</summary>
    internal static string HelpArg(string name) => Loc.Get("base.help_arg_" + name);

    /// <summary>
    /// Shows all available quick commands in an enhanced BBS-style help screen
    /// Optimized for CP437 character set - uses only box-drawing characters available in DOS
    /// </summary>
    protected async Task ShowQuickCommandsHelp()
    {
        // Screen-reader users get ShowQuickCommandsHelpSR instead of the box drawing and return
        // straight after it.
        if (IsScreenReader)
        {
            await ShowQuickCommandsHelpSR();
            return;
        }

        gms.WriteLine("");
        gms.SetColor("bright_cyan");
        gms.WriteLine("╔══════════════════════════════════════════════════════════════════════════════╗");
        string helpTitle = Loc.Get("base.quick_commands");
        // The box is 78 columns wide between its ║ borders. The title's left padding is (78 -
        // length) / 2 and the rest goes on the right; for example, a 15-character title gets 31
        // spaces on the left and 32 on the right. Pad counts are passed to new string, so every
        // localized label here must fit in 78 characters.
        int helpTitlePad = (78 - helpTitle.Length) / 2;
        HelpRow(new[] { new ChromeRun("bright_cyan", "║"), new ChromeRun("bright_yellow", new string(' ', helpTitlePad) + helpTitle + new string(' ', 78 - helpTitlePad - helpTitle.Length)), new ChromeRun("bright_cyan", "║") });
        gms.SetColor("bright_cyan");
        gms.WriteLine("╠══════════════════════════════════════════════════════════════════════════════╣");
        string helpSubtitle = "  " + Loc.Get("base.help_commands_work");
        HelpRow(new[] { new ChromeRun("bright_cyan", "║"), new ChromeRun("dark_gray", helpSubtitle + new string(' ', 78 - helpSubtitle.Length)), new ChromeRun("bright_cyan", "║") });

        // Blank row
        HelpRow(new[] { new ChromeRun("bright_cyan", "║"), new ChromeRun("", new string(' ', 78)), new ChromeRun("bright_cyan", "║") });

        // Info commands
        HelpCmdRow3("/stats", "%", Loc.Get("base.help_stats"));
        // Three-argument rows pair a command with an alias the router also accepts, such as
        // /quests and /q. Two-argument rows name the command alone.
        HelpCmdRow3("/inventory", "*", Loc.Get("base.help_inventory"));
        HelpCmdRow3("/quests", "/q", Loc.Get("base.help_quests"));
        HelpCmdRow3("/journal", "/next", Loc.Get("journal.help"));
        HelpCmdRow3("/path", "/roadmap", Loc.Get("base.help_path"));
        HelpCmdRow2("/train", Loc.Get("base.help_train"));
        // The look row appears only in MUD server mode, matching TryProcessGlobalCommand, which
        // handles LOOK only in that mode.
        if (UsurperRemake.BBS.DoorMode.IsMudServerMode)
            HelpCmdRow2("look", Loc.Get("base.help_look"));
        HelpCmdRow3("/gold", "/g", Loc.Get("base.help_gold"));
        HelpCmdRow3("/health", "/hp", Loc.Get("base.help_health"));
        HelpCmdRow3("/gear", "/eq", Loc.Get("base.help_gear"));
        HelpCmdRow3("/potion", "/pot", Loc.Get("base.help_potion"));
        HelpCmdRow3("/herb", "/j", Loc.Get("base.help_herb"));
        HelpCmdRow3("/materials", "/mat", Loc.Get("base.help_materials"));
        // In a session /time is listed without its /t alias, although ProcessSlashCommand accepts
        // "t" in every mode.
        if (SessionContext.IsActive)
            HelpCmdRow2("/time", Loc.Get("base.help_time"));
        else
            HelpCmdRow3("/time", "/t", Loc.Get("base.help_time"));
        HelpCmdRow3("/prefs", "/p", Loc.Get("base.help_prefs"));
        // Mail, trade, auction and boss are listed in every mode, even though offline they only
        // print online-only notices.
        HelpCmdRow2("/mail", Loc.Get("base.help_mail"));
        HelpCmdRow2("/trade", Loc.Get("base.help_trade"));
        HelpCmdRow2("/auction", Loc.Get("base.help_auction"));
        HelpCmdRow2("/boss", Loc.Get("base.help_boss"));
        HelpCmdRow2("/town", Loc.Get("base.help_town"));
        HelpCmdRow2("/compact", Loc.Get("base.help_compact"));
        if (UsurperRemake.BBS.DoorMode.IsMudServerMode)
            HelpCmdRow2("/autolook", Loc.Get("base.help_autolook"));
        // Some routed aliases, such as /antidote, /bounty, /hall and /settings, have no row in
        // this table.
        HelpCmdRow2("/bug", Loc.Get("base.help_bug"));

        // Blank row
        HelpRow(new[] { new ChromeRun("bright_cyan", "║"), new ChromeRun("", new string(' ', 78)), new ChromeRun("bright_cyan", "║") });

        // Quick keys section
        string quickKeysLabel = "  " + Loc.Get("base.help_quick_keys");
        HelpRow(new[] { new ChromeRun("bright_cyan", "║"), new ChromeRun("bright_white", quickKeysLabel + new string(' ', 78 - quickKeysLabel.Length)), new ChromeRun("bright_cyan", "║") });
        HelpKeyRow("*", Loc.Get("base.help_key_inventory"));
        HelpKeyRow("~", Loc.Get("base.help_key_prefs"));
        HelpKeyRow("%", Loc.Get("base.help_key_status"));
        HelpKeyRow("?", Loc.Get("base.help_key_help"));
        HelpKeyRow("!", Loc.Get("base.help_key_bug"));
        // The online section appears when either chat system is active, the same two that
        // TryProcessGlobalCommand checks before its own slash routing. These commands are carried
        // out by those chat systems, not by ProcessSlashCommand.
        if (SessionContext.IsActive || OnlineChatSystem.IsActive)
        {
            // Blank row
            HelpRow(new[] { new ChromeRun("bright_cyan", "║"), new ChromeRun("", new string(' ', 78)), new ChromeRun("bright_cyan", "║") });

            // Online commands section
            string onlineCmdsLabel = "  " + Loc.Get("base.help_online_commands");
            HelpRow(new[] { new ChromeRun("bright_cyan", "║"), new ChromeRun("bright_white", onlineCmdsLabel + new string(' ', 78 - onlineCmdsLabel.Length)), new ChromeRun("bright_cyan", "║") });

            // Argument placeholders go through HelpArg so they are localized; for example, "/say "
            // + HelpArg("msg") looks up "base.help_arg_msg".
            HelpCmdRow3Plain("/say " + HelpArg("msg"), Loc.Get("base.help_say"));
            HelpCmdRow3Plain("/shout " + HelpArg("msg"), Loc.Get("base.help_shout"));
            HelpCmdRow3Plain("/tell " + HelpArg("name") + " " + HelpArg("msg"), Loc.Get("base.help_tell"));
            HelpCmdRow3Plain("/emote " + HelpArg("action"), Loc.Get("base.help_emote"));
            HelpCmdRow3Plain("/who", Loc.Get("base.help_who"));
            HelpCmdRow3Plain("/gossip " + HelpArg("msg"), Loc.Get("base.help_gossip"));
            HelpCmdRow3Plain(Loc.Get("base.help_history_cmd"), Loc.Get("base.help_history"));
            HelpCmdRow3Plain("/guild", Loc.Get("base.help_guild"));
            HelpCmdRow3Plain("/gcreate " + HelpArg("name"), Loc.Get("base.help_gcreate"));
            HelpCmdRow3Plain("/ginvite " + HelpArg("player"), Loc.Get("base.help_ginvite"));
            HelpCmdRow3Plain("/gleave", Loc.Get("base.help_gleave"));
            HelpCmdRow3Plain("/gkick " + HelpArg("player"), Loc.Get("base.help_gkick"));
            HelpCmdRow3Plain("/gc " + HelpArg("msg"), Loc.Get("base.help_gc"));
            HelpCmdRow3Plain("/gbank", Loc.Get("base.help_gbank"));
            HelpCmdRow3Plain("/gdeposit", Loc.Get("base.help_gdeposit"));
            // The "<#>" placeholder is written literally rather than looked up through HelpArg.
            HelpCmdRow3Plain("/gwithdraw <#>", Loc.Get("base.help_gwithdraw"));
            HelpCmdRow3Plain("/grank <p> " + HelpArg("rank"), Loc.Get("base.help_grank"));
            HelpCmdRow3Plain("/gtransfer " + HelpArg("player"), Loc.Get("base.help_gtransfer"));
            HelpCmdRow3Plain("/ginfo " + HelpArg("guild"), Loc.Get("base.help_ginfo"));
            // Blank row + group commands
            HelpRow(new[] { new ChromeRun("bright_cyan", "║"), new ChromeRun("", new string(' ', 78)), new ChromeRun("bright_cyan", "║") });
            string groupCmdsLabel = "  " + Loc.Get("base.help_group_commands");
            HelpRow(new[] { new ChromeRun("bright_cyan", "║"), new ChromeRun("bright_white", groupCmdsLabel + new string(' ', 78 - groupCmdsLabel.Length)), new ChromeRun("bright_cyan", "║") });
            // The group commands get their own labelled block, which is shown only under the same
            // online condition.
            HelpCmdRow3Plain("/group " + HelpArg("player"), Loc.Get("base.help_group"));
            HelpCmdRow3Plain("/leave", Loc.Get("base.help_leave"));
            HelpCmdRow3Plain("/disband", Loc.Get("base.help_disband"));
            HelpCmdRow3Plain("/party", Loc.Get("base.help_party"));
            HelpCmdRow3Plain("/accept", Loc.Get("base.help_accept"));
            HelpCmdRow3Plain("/deny", Loc.Get("base.help_deny"));
        }

        gms.SetColor("bright_cyan");
        // The closing border matches the 78-column top border. The key wait afterwards keeps the
        // help screen visible until the player responds.
        gms.WriteLine("╚══════════════════════════════════════════════════════════════════════════════╝");
        gms.WriteLine("");

        await gms.PressAnyKey();
    }
}
