/*
 * Runs the tavern location: it sets the single exit and action labels, builds a fixed-stat Seth
 * Able NPC and registers him with the location, and draws the inn screen in one of three ways.
 * DisplayLocation sends BBS sessions to DisplayLocationBBS, Electron sessions to
 * EmitElectronEvents, and everything else to a console view that ends with ShowInnMenu and
 * ShowStatusLine. The console menu has a separate single-column layout for screen readers.
 * CheckAldricBanditEvent decides, at most once per instance, whether to play the scripted bar
 * fight in TriggerAldricBanditEvent, which ends by offering to recruit Aldric. Shared instance
 * state is limited to the Seth fields and the Aldric event flag.
 */
using UsurperRemake;
using UsurperRemake.BBS;
using UsurperRemake.Systems;
using UsurperRemake.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace UsurperRemake.Locations;


/// <summary>
/// Tavern/Inn location - drinking, gambling, Seth Able challenge
/// </summary>
public partial class InnLocation : BaseLocation
{
    /// <summary>
    /// Set by CreateSethAble, which SetupLocation calls, so it is null until setup has run.
    /// </summary>
    private NPC? sethAble;
    /// <summary>
    /// Only read here by the console DisplayLocation, where it decides whether the two Seth
    /// description lines are printed; it starts true.
    /// </summary>
    private bool sethAbleAvailable = true;
    /// <summary>
    /// Counts Seth fights for the current day; starts at zero.
    /// </summary>
    private int sethFightsToday = 0;
    /// <summary>
    /// Day number that sethFightsToday belongs to. The -1 start value marks that no day has been
    /// recorded yet.
    /// </summary>
    private int lastSethFightDay = -1; // Track which day of fight count was increased
    /// <summary>
    /// Lives only on this instance; once set, CheckAldricBanditEvent returns at its first line and
    /// never plays the scene again for this inn object.
    /// </summary>
    private bool aldricBanditEventTriggered = false; // Has the Aldric meeting happened at this inn?

    /// <summary>
    /// Internal string identifier for an ale-related effect source, visible across the assembly.
    /// </summary>
    internal const string AleBuffSource = "inn_ale";

    public InnLocation() : base(
        GameLocation.TheInn,
        "The Inn",
        "You enter the smoky tavern. The air is thick with the smell of ale and the sound of rowdy conversation.")
    {
    }

    /// <summary>
    /// Builds a fresh array on each call, so the seven lines are looked up through Loc.Get every
    /// time rather than cached.
    /// </summary>
    protected override string[] GetAmbientMessages()
    {
        return new[]
        {
            Loc.Get("inn.ambient_hearth"),
            Loc.Get("inn.ambient_laughter"),
            Loc.Get("inn.ambient_ale"),
            Loc.Get("inn.ambient_bard"),
            Loc.Get("inn.ambient_floorboards"),
            Loc.Get("inn.ambient_mug"),
            Loc.Get("inn.ambient_door"),
        };
    }

    /// <summary>
    /// MainStreet is the only exit. The action labels below are literal English strings, unlike the
    /// localized hotkey menu drawn by ShowInnMenu.
    /// </summary>
    protected override void SetupLocation()
    {
        PossibleExits = new List<GameLocation> { GameLocation.MainStreet };

        LocationActions = new List<string>
        {
            "Buy a drink (5 gold)",
            "Challenge Seth Able",
            "Talk to patrons",
            "Play drinking game",
            "Listen to gossip",
            "Rest at table",
            "Order food (10 gold)"
        };

        // Initialize Seth Able NPC
        CreateSethAble();
    }

    /// <summary>
    /// Each call creates a new NPC and adds it, so the sethAble field always points to the instance
    /// made by the latest SetupLocation.
    /// </summary>
    private void CreateSethAble()
    {
        // The constructor already receives level 15; the explicit stats below then overwrite the
        // relevant values.
        sethAble = new NPC("Seth Able", "drunk_fighter", CharacterClass.Warrior, 15);
        // Marks Seth as a scripted story character rather than a registered player, with the
        // script key repeated on the next line.
        sethAble.IsSpecialNPC = true; // Story NPC, not a registered player
        sethAble.SpecialScript = "drunk_fighter";

        // Seth is a powerful fighter
        sethAble.Strength = 45;
        sethAble.Defence = 35;
        // HP and MaxHP are both 200, so Seth starts at full health.
        sethAble.HP = 200;
        sethAble.MaxHP = 200;
        sethAble.Level = 15;
        sethAble.Experience = 50000;
        sethAble.Gold = 1000;
        sethAble.Mental = 30;

        // Seth is not hostile; place him in the Inn
        sethAble.IsHostile = false;
        // Uses the plain string "Inn" rather than the GameLocation enum value passed to the base
        // constructor.
        sethAble.CurrentLocation = "Inn";

        // Registering him with the location is what lets ShowNPCsInLocation and ShowBBSNPCs list
        // him with the other patrons.
        AddNPC(sethAble);
    }

    /// <summary>
    /// Check if the Aldric companion should trigger at this inn visit.
    /// 20% chance when the player has reached Aldric's recruit level and Aldric isn't recruited/dead/departed.
    /// One-time only — after triggering, Aldric never appears this way again.
    /// </summary>
    private async Task CheckAldricBanditEvent()
    {
        // The cheapest check runs first, so the companion lookups are skipped once the event has
        // played.
        if (aldricBanditEventTriggered) return;

        var aldric = CompanionSystem.Instance.GetCompanion(CompanionId.Aldric);
        // A missing, already recruited or dead Aldric ends the check with no roll.
        if (aldric == null || aldric.IsRecruited || aldric.IsDead)
            return;

        if (CompanionSystem.Instance.IsDeparted(CompanionId.Aldric))
            return;

        // Eligibility uses Aldric's own RecruitLevel. The teaser in DisplayLocation uses a fixed
        // level 3 instead.
        if (currentPlayer.Level < aldric.RecruitLevel)
            return;

        // 20% chance
        if (Random.Shared.NextDouble() > 0.2)
            return;

        // The flag is set before the scene is awaited. Declining, or a failed recruitment,
        // therefore still counts as the event having happened.
        aldricBanditEventTriggered = true;

        await TriggerAldricBanditEvent(aldric);
    }

    /// <summary>
    /// Plays the bar-fight scene in which Aldric steps in, then offers recruitment.
    /// </summary>
    private async Task TriggerAldricBanditEvent(Companion aldric)
    {
        // Plays the scene as paced blocks. Each block sets a colour per speaker or narration,
        // prints localized lines, then waits one to two seconds.
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("inn.trouble"), "red", 78);
        gms.WriteLine("");
        await Pacing.Wait(1000);

        gms.SetColor("white");
        gms.WriteLine(Loc.Get("inn.bandit.sitting_at_bar"));
        gms.WriteLine(Loc.Get("inn.bandit.bandits_enter"));
        gms.WriteLine("");
        await Pacing.Wait(1500);

        gms.SetColor("red");
        gms.WriteLine(Loc.Get("inn.bandit.leader_threat1"));
        gms.WriteLine(Loc.Get("inn.bandit.leader_threat2"));
        gms.WriteLine("");
        await Pacing.Wait(1500);

        gms.SetColor("white");
        gms.WriteLine(Loc.Get("inn.bandit.draw_weapons"));
        gms.WriteLine(Loc.Get("inn.bandit.patrons_scatter"));
        gms.WriteLine("");
        await Pacing.Wait(1500);

        gms.SetColor("bright_yellow");
        gms.WriteLine(Loc.Get("inn.bandit.chair_scrapes"));
        gms.WriteLine("");
        await Pacing.Wait(1000);

        gms.SetColor("cyan");
        gms.WriteLine(Loc.Get("inn.bandit.stranger_rises"));
        gms.WriteLine(Loc.Get("inn.bandit.tattered_armor"));
        gms.WriteLine(Loc.Get("inn.bandit.battered_shield"));
        gms.WriteLine("");
        await Pacing.Wait(1500);

        gms.SetColor("bright_cyan");
        gms.WriteLine(Loc.Get("inn.bandit.aldric_sporting"));
        gms.WriteLine("");
        await Pacing.Wait(1000);

        gms.SetColor("red");
        gms.WriteLine(Loc.Get("inn.bandit.leader_stay_out"));
        gms.WriteLine("");
        await Pacing.Wait(1000);

        gms.SetColor("bright_cyan");
        gms.WriteLine(Loc.Get("inn.bandit.aldric_i_am_trouble"));
        gms.WriteLine("");
        await Pacing.Wait(1000);

        gms.SetColor("bright_yellow");
        gms.WriteLine(Loc.Get("inn.bandit.stranger_efficiency"));
        gms.WriteLine(Loc.Get("inn.bandit.shield_deflects"));
        gms.WriteLine(Loc.Get("inn.bandit.strike_sprawling"));
        gms.WriteLine(Loc.Get("inn.bandit.leader_flees"));
        gms.WriteLine("");
        await Pacing.Wait(2000);

        gms.SetColor("white");
        gms.WriteLine(Loc.Get("inn.bandit.wipes_blood"));
        gms.WriteLine("");
        await Pacing.Wait(1000);

        gms.SetColor("bright_cyan");
        // Falls back to Name1 when Name2 is null, so the greeting always has a name to format.
        gms.WriteLine(Loc.Get("inn.bandit.aldric_you_alright", currentPlayer.Name2 ?? currentPlayer.Name1));
        gms.WriteLine(Loc.Get("inn.bandit.aldric_reputation"));
        gms.WriteLine("");
        await Pacing.Wait(1500);

        gms.SetColor("cyan");
        gms.WriteLine(Loc.Get("inn.bandit.extends_hand"));
        gms.WriteLine("");
        gms.SetColor("bright_cyan");
        gms.WriteLine(Loc.Get("inn.bandit.aldric_name"));
        gms.WriteLine(Loc.Get("inn.bandit.aldric_purpose"));
        gms.WriteLine("");
        await Pacing.Wait(1500);

        gms.SetColor("white");
        gms.WriteLine(Loc.Get("inn.bandit.glances_appraisingly"));
        gms.WriteLine("");
        gms.SetColor("bright_cyan");
        gms.WriteLine(Loc.Get("inn.bandit.aldric_shield_back"));
        gms.WriteLine(Loc.Get("inn.bandit.aldric_protecting"));
        gms.WriteLine("");
        await Pacing.Wait(1000);

        // Offer recruitment
        gms.SetColor("bright_yellow");
        // Screen readers get plain "Y." and "N." prefixes; other players get bracketed hotkeys.
        // The keys and text are otherwise the same.
        if (IsScreenReader)
        {
            gms.WriteLine("Y. " + Loc.Get("inn.bandit.accept_aldric"));
            gms.WriteLine("N. " + Loc.Get("inn.bandit.decline_aldric"));
        }
        else
        {
            gms.WriteLine("[Y] " + Loc.Get("inn.bandit.accept_aldric"));
            gms.WriteLine("[N] " + Loc.Get("inn.bandit.decline_aldric"));
        }
        gms.WriteLine("");

        // A true answer means the player accepted; any other answer goes to the decline branch.
        var response = await gms.AskYesNoAsync(Loc.Get("ui.your_choice"));

        if (response)
        {
            // RecruitCompanion reports success. When it returns false, no acceptance text is
            // printed and control falls through to the key prompt.
            bool recruited = await CompanionSystem.Instance.RecruitCompanion(CompanionId.Aldric, currentPlayer, gms);
            if (recruited)
            {
                gms.SetColor("bright_green");
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("inn.bandit.aldric_nods_solemnly"));
                gms.WriteLine("");
                gms.SetColor("bright_cyan");
                gms.WriteLine(Loc.Get("inn.bandit.aldric_find_trouble"));
                gms.WriteLine(Loc.Get("inn.bandit.aldric_got_your_back"));
                gms.WriteLine("");
                gms.SetColor("yellow");
                gms.WriteLine(Loc.Get("inn.bandit.aldric_joined"));
                gms.WriteLine("");

                gms.SetColor("gray");
                gms.WriteLine(Loc.Get("inn.bandit.aldric_tank_hint"));
            }
        }
        else
        {
            // The decline text points to recruiting Aldric later by other means, because this
            // scene cannot repeat on this instance.
            gms.SetColor("cyan");
            gms.WriteLine("");
            gms.WriteLine(Loc.Get("inn.bandit.aldric_disappointed"));
            gms.WriteLine("");
            gms.SetColor("bright_cyan");
            gms.WriteLine(Loc.Get("inn.bandit.aldric_understand"));
            gms.WriteLine(Loc.Get("inn.bandit.aldric_change_mind"));
            gms.WriteLine("");
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("inn.bandit.aldric_recruit_later"));
        }

        // Every branch pauses here, so the scene text stays on screen until a key is pressed.
        await gms.PressAnyKey();
    }

    protected override void DisplayLocation()
    {
        // BBS sessions get the compact renderer and return at once, so nothing below runs for
        // them.
        if (IsBBSSession) { DisplayLocationBBS(); return; }
        gms.ClearScreen();

        // In Electron mode only events are emitted. ShowInnMenu and ShowStatusLine are not called
        // on this path.
        if (GameConfig.ElectronMode)
        {
            EmitElectronEvents();
        }
        else
        {
            WriteBoxHeader(Loc.Get("inn.header"), "bright_cyan", 77);
            gms.WriteLine("");

            gms.SetColor("white");
            gms.WriteLine(Loc.Get("inn.desc_dimly_lit"));
            gms.WriteLine(Loc.Get("inn.desc_bartender"));
            gms.WriteLine("");

            // Show Seth Able prominently
            if (sethAbleAvailable)
            {
                gms.SetColor("red");
                gms.WriteLine(Loc.Get("inn.desc_seth_hunched"));
                gms.WriteLine(Loc.Get("inn.desc_seth_bloodshot"));
                gms.WriteLine("");
            }

            ShowNPCsInLocation();

            // Show subtle hint for Aldric if player is eligible (level 3+, not recruited, not triggered)
            if (currentPlayer != null && currentPlayer.Level >= 3 && CompanionSystem.Instance != null)
            {
                var aldric = CompanionSystem.Instance.GetCompanion(CompanionId.Aldric);
                // These are the same exclusions CheckAldricBanditEvent uses: not recruited, not
                // dead, not departed.
                if (aldric != null && !aldric.IsRecruited && !aldric.IsDead && !CompanionSystem.Instance.IsDeparted(CompanionId.Aldric))
                {
                    // Show a mysterious hint, not the full event
                    if (!currentPlayer.HintsShown.Contains("companion_aldric_teaser"))
                    {
                        // The hint key is saved on the player before printing, so each player
                        // character sees the teaser at most once.
                        currentPlayer.HintsShown.Add("companion_aldric_teaser");

                        gms.SetColor("dark_yellow");
                        gms.WriteLine("  " + Loc.Get("inn.teaser_scarred_soldier"));
                        gms.WriteLine("  " + Loc.Get("inn.teaser_seen_fights"));
                        gms.SetColor("white");
                        gms.WriteLine("");
                    }
                }
            }

            ShowInnMenu();
            ShowStatusLine();
        }
    }

    /// <summary>
    /// Both companion lists are computed once per draw and drive the optional A and P entries and
    /// their counts in both layouts.
    /// </summary>
    private void ShowInnMenu()
    {
        // Get companions: one for pickup (not recruited) and one for party (recruited)
        var strangerToApproach = CompanionSystem.Instance.GetRecruitableCompanions(currentPlayer?.Level ?? 1).ToList();
        // Party members are companions that are recruited and alive; dead recruits are left out of
        // the count.
        var partyCompanions = CompanionSystem.Instance.GetAllCompanions()
            .Where(c => c.IsRecruited && !c.IsDead).ToList();

        // Screen readers get one option per line with the same keys and order as the visual
        // layout, and the method returns early.
        if (IsScreenReader)
        {
            // Screen-reader path: single-column menu with the same keys and order.
            gms.WriteLine(Loc.Get("inn.activities"));
            gms.WriteLine("");
            WriteSRMenuOption("D", Loc.Get("inn.drink") + $" ({DrinkPrice} " + Loc.Get("status.gold_label") + ")");
            WriteSRMenuOption("B", Loc.Get("inn.bartender"));
            WriteSRMenuOption("T", Loc.Get("inn.talk"));
            WriteSRMenuOption("F", Loc.Get("inn.fight_seth"));
            WriteSRMenuOption("G", Loc.Get("inn.drinking_game"));
            WriteSRMenuOption("U", Loc.Get("inn.gossip"));
            WriteSRMenuOption("E", Loc.Get("inn.rest"));
            WriteSRMenuOption("O", Loc.Get("inn.order_food"));
            gms.WriteLine("");

            if (strangerToApproach.Any())
                gms.WriteLine(Loc.Get("inn.stranger_noticed"));
            if (partyCompanions.Any())
                gms.WriteLine(Loc.Get("inn.companions_resting", partyCompanions.Count));
            // A blank separator is printed only when at least one companion notice was written.
            if (strangerToApproach.Any() || partyCompanions.Any())
                gms.WriteLine("");

            gms.WriteLine(Loc.Get("inn.special_areas"));
            WriteSRMenuOption("W", Loc.Get("inn.train"));
            WriteSRMenuOption("L", Loc.Get("inn.gambling"));
            if (strangerToApproach.Any())
                WriteSRMenuOption("A", Loc.Get("inn.approach_stranger", strangerToApproach.Count));
            if (partyCompanions.Any())
                WriteSRMenuOption("P", Loc.Get("inn.manage_party", partyCompanions.Count));
            gms.WriteLine("");

            if (BBS.DoorMode.IsOnlineMode)
            {
                // The rental cost is the player's level times RoomCostPerLevel, converted to long.
                // For example, with a per-level cost of 50, a level-10 player sees 500.
                long logoutCost = (long)(currentPlayer.Level * RoomCostPerLevel);
                WriteSRMenuOption("N", Loc.Get("inn.rent_room_logout", logoutCost));
                WriteSRMenuOption("K", Loc.Get("inn.attack_sleeper"));
            }

            // Z is offered only offline. Its label depends on whether DailySystemManager allows
            // resting for the night right now.
            if (!BBS.DoorMode.IsOnlineMode && currentPlayer != null)
            {
                if (DailySystemManager.CanRestForNight(currentPlayer))
                    WriteSRMenuOption("Z", Loc.Get("inn.sleep_morning"));
                else
                    WriteSRMenuOption("Z", Loc.Get("inn.wait_night"));
            }

            gms.WriteLine(Loc.Get("inn.navigation"));
            WriteSRMenuOption("R", Loc.Get("inn.return"));
            WriteSRMenuOption("S", Loc.Get("menu.action.status"));
            WriteSRMenuOption("?", Loc.Get("menu.action.help"));
            gms.WriteLine("");
            return;
        }

        gms.SetColor("yellow");
        gms.WriteLine(Loc.Get("inn.activities"));
        gms.WriteLine("");

        // Two-column row of tavern actions, hotkey then label.
        void InnMenuRow(string key1, string label1, string key2, string label2)
        {
            gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write(key1); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.Write(label1.PadRight(34 - key1.Length - 4));
            gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write(key2); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.WriteLine(label2);
        }

        // The drink price comes from DrinkPrice at draw time, not from the fixed label set in
        // SetupLocation.
        InnMenuRow("D", Loc.Get("inn.drink") + $" ({DrinkPrice} " + Loc.Get("status.gold_label") + ")",   "B", Loc.Get("inn.bartender"));
        InnMenuRow("T", Loc.Get("inn.talk"),                                                  "F", Loc.Get("inn.fight_seth"));
        InnMenuRow("G", Loc.Get("inn.drinking_game"),                                         "U", Loc.Get("inn.gossip"));
        InnMenuRow("E", Loc.Get("inn.rest"),                                                  "O", Loc.Get("inn.order_food"));
        gms.WriteLine("");

        // Recruitable companion notice
        if (strangerToApproach.Any())
        {
            gms.SetColor("bright_magenta");
            gms.WriteLine(Loc.Get("inn.stranger_noticed"));
            gms.WriteLine("");
        }

        // Party companion notice
        if (partyCompanions.Any())
        {
            gms.SetColor("bright_cyan");
            gms.WriteLine(Loc.Get("inn.companions_resting", partyCompanions.Count));
            gms.WriteLine("");
        }

        // Special areas
        gms.SetColor("cyan");
        gms.WriteLine(Loc.Get("inn.special_areas"));
        // Each special-area option uses the same darkgray bracket, bright_yellow key and coloured
        // label sequence as InnMenuRow, with one option per line.
        gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("W"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.WriteLine(Loc.Get("inn.train"));
        gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("L"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.WriteLine(Loc.Get("inn.gambling"));
        if (strangerToApproach.Any())
        {
            gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("A"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("bright_magenta"); gms.WriteLine(Loc.Get("inn.approach_stranger", strangerToApproach.Count));
        }
        if (partyCompanions.Any())
        {
            gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("P"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("bright_cyan"); gms.WriteLine(Loc.Get("inn.manage_party", partyCompanions.Count));
        }
        gms.WriteLine("");

        // BBS login/logout mode options
        if (BBS.DoorMode.IsOnlineMode)
        {
            // Same rental cost as the screen-reader branch: player level times RoomCostPerLevel.
            long logoutCost = (long)(currentPlayer.Level * RoomCostPerLevel);
            gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("N"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("bright_green"); gms.Write(Loc.Get("inn.rent_room_logout", logoutCost) + "    ");
            gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("K"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("red"); gms.WriteLine(Loc.Get("inn.attack_sleeper"));
        }

        // Rest for the night (offline only)
        if (!BBS.DoorMode.IsOnlineMode && currentPlayer != null)
        {
            gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("Z"); gms.SetColor("darkgray"); gms.Write("] ");
            if (DailySystemManager.CanRestForNight(currentPlayer))
            {
                gms.SetColor("bright_green");
                gms.WriteLine(Loc.Get("inn.sleep_morning"));
            }
            else
            {
                gms.SetColor("dark_cyan");
                gms.WriteLine(Loc.Get("inn.wait_night"));
            }
        }

        // Navigation
        gms.SetColor("yellow");
        gms.WriteLine(Loc.Get("inn.navigation"));
        // R, S and ? share one line, each label followed by four spaces except the last.
        gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("R"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("red"); gms.Write(Loc.Get("inn.return") + "    ");
        gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("S"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.Write(Loc.Get("menu.action.status") + "    ");
        gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("?"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.WriteLine(Loc.Get("menu.action.help"));
        gms.WriteLine("");
    }

    /// <summary>
    /// BBS-mode renderer of the inn screen, built from
    /// <see cref="BaseLocation.ShowBBSHeader"/>, BBS menu rows and
    /// <see cref="BaseLocation.ShowBBSFooter"/>.
    /// </summary>
    private void DisplayLocationBBS()
    {
        // Keeps the same hotkeys as the console menu but packs them into rows of up to four, with
        // one-space indents on text lines.
        gms.ClearScreen();
        ShowBBSHeader(Loc.Get("inn.header"));
        gms.SetColor("white");
        gms.WriteLine(" " + Loc.Get("inn.bbs_desc"));

        // NPCs currently present
        ShowBBSNPCs();

        // Companion notices
        var strangerToApproach = CompanionSystem.Instance.GetRecruitableCompanions(currentPlayer?.Level ?? 1).ToList();
        var partyCompanions = CompanionSystem.Instance.GetAllCompanions()
            .Where(c => c.IsRecruited && !c.IsDead).ToList();
        if (strangerToApproach.Any())
        {
            gms.SetColor("bright_magenta");
            gms.WriteLine(" " + Loc.Get("inn.stranger_noticed"));
        }
        if (partyCompanions.Any())
        {
            gms.SetColor("bright_cyan");
            gms.WriteLine(" " + Loc.Get("inn.companions_resting", partyCompanions.Count));
        }
        gms.WriteLine("");

        // Activities
        gms.SetColor("yellow");
        gms.WriteLine(" " + Loc.Get("inn.activities"));
        ShowBBSMenuRow(
            ("D", "bright_yellow", Loc.Get("inn.bbs_drink")),
            ("B", "bright_yellow", Loc.Get("inn.bbs_bartender")),
            ("F", "bright_yellow", Loc.Get("inn.bbs_seth")),
            ("T", "bright_yellow", Loc.Get("inn.bbs_talk")));
        ShowBBSMenuRow(
            ("G", "bright_yellow", Loc.Get("inn.bbs_drinking_game")),
            ("U", "bright_yellow", Loc.Get("inn.bbs_gossip")),
            ("E", "bright_yellow", Loc.Get("inn.bbs_rest")),
            ("O", "bright_yellow", Loc.Get("inn.bbs_food")));

        // Special areas
        gms.SetColor("cyan");
        gms.WriteLine(" " + Loc.Get("inn.special_areas"));
        ShowBBSMenuRow(
            ("W", "bright_yellow", Loc.Get("inn.bbs_train")),
            ("L", "bright_yellow", Loc.Get("inn.bbs_gambling")));
        // The A and P row is built only when at least one list has entries, so an empty row is
        // never drawn. The list is turned into an array for the variable-length row call.
        if (strangerToApproach.Any() || partyCompanions.Any())
        {
            var specials = new List<(string, string, string)>();
            if (strangerToApproach.Any())
                specials.Add(("A", "bright_yellow", Loc.Get("inn.bbs_stranger", strangerToApproach.Count)));
            if (partyCompanions.Any())
                specials.Add(("P", "bright_yellow", Loc.Get("inn.bbs_party", partyCompanions.Count)));
            ShowBBSMenuRow(specials.ToArray());
        }

        // Online-mode room rental and sleeper attack
        if (BBS.DoorMode.IsOnlineMode)
        {
            // In online mode the N and K row replaces the Z option, so R gets its own row further
            // down.
            long logoutCost = (long)(currentPlayer.Level * RoomCostPerLevel);
            ShowBBSMenuRow(
                ("N", "bright_yellow", Loc.Get("inn.bbs_room", logoutCost)),
                ("K", "bright_yellow", Loc.Get("inn.bbs_attack_sleeper")));
        }

        // Rest for the night (offline only)
        if (!BBS.DoorMode.IsOnlineMode && currentPlayer != null)
        {
            string restLabel = DailySystemManager.CanRestForNight(currentPlayer)
                ? Loc.Get("inn.bbs_sleep")
                : Loc.Get("inn.bbs_wait");
            // Offline, Z and R share the last row; otherwise R is shown alone before the footer.
            ShowBBSMenuRow(("Z", "bright_yellow", restLabel), ("R", "bright_yellow", Loc.Get("inn.return")));
        }
        else
        {
            ShowBBSMenuRow(("R", "bright_yellow", Loc.Get("inn.return")));
        }

        ShowBBSFooter();
    }
}
