using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UsurperRemake.Systems;
using UsurperRemake.Utils;
using UsurperRemake.BBS;
using UsurperRemake.Locations;
using UsurperRemake.Server;

namespace UsurperRemake.Locations;

/// <summary>
/// Base class for all locations in the game
/// Each location extends this and implements its specific logic
/// </summary>
public abstract partial class BaseLocation
{
    /// <summary>
    /// Main gameplay loop for each location
    /// </summary>
    protected virtual async Task LocationLoop()
    {
        bool exitLocation = false;

        // A collapse already due on entry is handled before any encounter or scene. Leaving here
        // when the player died or permadeath is active keeps later systems from running on a
        // finished character.
        if (MentalSystem.CollapseDue(currentPlayer))
        {
            await HandleMentalCollapse();

            if (!currentPlayer.IsAlive || GameEngine.Instance.IsPermadeath)
            {
                return;
            }
        }

        bool encounterOccurred = false;

        // Check for street encounters BEFORE displaying location (consequence encounters have priority)
        if (ShouldCheckForEncounters())
        {
            // First check for consequence encounters (betrayal follow-ups, group NPC encounters)
            var consequenceEncounter = await StreetEncounterSystem.Instance.CheckForConsequenceEncounter(currentPlayer, LocationId, terminal);
            // The random street encounter is checked only when no consequence encounter fired, so
            // entering a location triggers at most one encounter.
            if (consequenceEncounter.EncounterOccurred)
            {
                encounterOccurred = true;
                // Player might be dead after encounter
                if (!currentPlayer.IsAlive)
                {
                    return;
                }
            }
            else
            {
                // If no consequence encounter, check for random street encounter
                var encounterResult = await StreetEncounterSystem.Instance.CheckForEncounter(currentPlayer, LocationId, terminal);
                if (encounterResult.EncounterOccurred)
                {
                    encounterOccurred = true;
                    // Player might be dead after encounter
                    if (!currentPlayer.IsAlive)
                    {
                        return;
                    }
                }
            }
        }

        // Story sequences are awaited so their dialogue completes before the location renders.
        bool storyPlayed = await OpeningSequenceSystem.Instance.CheckOpeningSequenceTriggers(currentPlayer, LocationId, terminal, encounterOccurred);
        // When an opening sequence plays, narrative encounters and NPC petitions are skipped for
        // this entry. The encounter flag is passed in so that sequence can react to a fight that
        // just happened.
        if (!storyPlayed)
        {
            await CheckNarrativeEncounters();

            // An NPC with an unmet need may seek the player out.
            // Skipped when a story sequence played so dialogue stays unstacked.
            if (currentPlayer.IsAlive && NPCPetitionSystem.Instance != null)
                await NPCPetitionSystem.Instance.CheckForPetition(currentPlayer, LocationId, terminal);
        }

        // Cleared on every entry so that, in MUD mode, the location is still drawn once when the
        // player arrives.
        _locationEntryDisplayed = false;

        while (!exitLocation && currentPlayer.IsAlive)
        {
            // Apply pending god boon recalculation and refresh the GMCP panels.
            GodBoonSystem.ApplyPendingBoonRecalc(currentPlayer);
            EmitGmcpVitals(currentPlayer);
            EmitGmcpStatus(currentPlayer);

            if (GameEngine.Instance.IsPermadeath)
            {
                break;
            }

            // Check for prison - force player into prison if charges > 0. Prison locations
            // handle this themselves, so returning here would recurse.
            if (currentPlayer.DaysInPrison > 0 && !(this is PrisonLocation) && !(this is PrisonWalkLocation))
            {
                terminal.SetColor("bright_red");
                terminal.WriteLine("");
                terminal.WriteLine($"  {Loc.Get("base.royal_guards_surround")}");
                terminal.WriteLine($"  {Loc.Get("base.under_arrest")}");
                terminal.WriteLine("");
                await terminal.PressAnyKey();
                // Breaking out after navigating ends this location's loop. The prison location's
                // own loop takes over from here.
                await NavigateToLocation(GameLocation.Prison);
                // Player will be released from here via prison escape or sentence completion
                break;
            }
            else if (MentalSystem.CollapseDue(currentPlayer))
            {
                await HandleMentalCollapse();
                if (currentPlayer.IsAlive && !GameEngine.Instance.IsPermadeath)
                {
                    // Continuing restarts the pass from the top, so the boon recalc, the vitals
                    // and the prison check run again before anything is drawn.
                    continue;
                }
                break;
            }

            // Automatic level-up for human players who enabled it.
            if (currentPlayer != null && currentPlayer.AI == CharacterAI.Human && currentPlayer.AutoLevelUp)
            {
                int autoLevels = LevelMasterLocation.CheckAutoLevelUp(currentPlayer);
                if (autoLevels > 0)
                {
                    terminal.WriteLine("");
                    terminal.SetColor("bright_green");
                    terminal.WriteLine($"  {Loc.Get("base.level_up", currentPlayer.Level)}");
                    // This is the first level gained in this batch. For example, a level 7 player
                    // who gained 3 levels gets 5, so unlocks for levels 5 through 7 are listed.
                    var fromLevel = currentPlayer.Level - autoLevels + 1;
                    foreach (var unlock in ProgressionRoadmap.GetAllUnlocks(currentPlayer)
                        .Where(u => u.Level >= fromLevel && u.Level <= currentPlayer.Level).ToList())
                    {
                        terminal.SetColor("bright_cyan");
                        terminal.WriteLine($"  {Loc.Get(unlock.IsSpell ? "base.new_spell_unlocked" : "base.new_ability_unlocked", unlock.Name)}");
                    }
                    var nextUnlock = ProgressionRoadmap.GetNextUnlocks(currentPlayer, 1);
                    if (nextUnlock.Count > 0)
                    {
                        terminal.SetColor("gray");
                        terminal.WriteLine($"  {Loc.Get("base.next_unlock", nextUnlock[0].Name, nextUnlock[0].Level)}");
                    }
                    terminal.SetColor("yellow");
                    if (currentPlayer.TrainingPoints > 0)
                    {
                        terminal.WriteLine($"  {Loc.Get(MainStreetLocation.StreetTextKey("base.training_points_hint", currentPlayer))}");
                    }
                    if (ReachedLevelTenWithPoints(fromLevel, currentPlayer.Level, currentPlayer.TrainingPoints))
                    {
                        terminal.SetColor("bright_yellow");
                        terminal.WriteLine($"  {Loc.Get("base.level_ten_milestone", currentPlayer.TrainingPoints)}");
                    }
                    terminal.SetColor("white");
                    terminal.WriteLine("");
                    HintSystem.Instance.TryShowHint("level_master", terminal, currentPlayer);
                    // Refresh the GMCP skills panel after the level change.
                    UsurperRemake.Server.GmcpBridge.EmitSkillsList(currentPlayer);
                    await terminal.PressAnyKey();
                }
            }

            // Resurrection power granted by a god lands at the first safe point.
            if (currentPlayer != null && currentPlayer.PendingResurrectionGrants > 0)
            {
                // The counter is cleared before the message is shown, so several pending grants
                // produce a single notice.
                currentPlayer.PendingResurrectionGrants = 0;
                terminal.SetColor("bright_magenta");
                // The maximum is floored at 1 so the notice never reads as a count out of zero.
                terminal.WriteLine($"  {Loc.Get("base.resurrection_granted", currentPlayer.Resurrections, Math.Max(1, currentPlayer.MaxResurrections))}");
                terminal.SetColor("white");
                terminal.WriteLine("");
            }

            // Daily awakening screen, shown once when pending.
            await AwakeningScreens.ShowPending(terminal, currentPlayer);

            // Online the day and the hour follow the real clock, and a day that has turned
            // starts here, before its message.
            if (DoorMode.IsOnlineMode)
                DailySystemManager.Instance.FollowRealClock(currentPlayer);

            // Pending daily-reset message, surfaced once at the first safe point.
            if (DailySystemManager.Instance.PendingDailyResetDisplay)
            {
                // The flag is cleared before the await, so the message is never shown twice, even
                // if the display fails.
                DailySystemManager.Instance.PendingDailyResetDisplay = false;
                await DailySystemManager.Instance.DisplayDailyResetMessage();
            }

            // Surface pending spouse letters.
            await MailSystem.ShowPendingSpouseLetters(terminal, currentPlayer);

            // Check for companion deaths (ongoing campaign action based on quest progression)
            if (currentPlayer != null && CompanionSystem.Instance != null)
            {
                // Throttle: only recheck once per game day to avoid spam
                var currentDay = GameEngine.Instance?.SessionCurrentDay ?? 0;
                if (currentDay > _lastCompanionDeathCheckDay)
                {
                    _lastCompanionDeathCheckDay = currentDay;
                    var deathRisk = CompanionSystem.Instance.CheckDeathTriggers(currentPlayer);
                    // A companion dies only when both the companion and the trigger type are
                    // present. A missing reason falls back to "Unknown".
                    if (deathRisk != null && deathRisk.TriggeredCompanion.HasValue && deathRisk.TriggerType.HasValue)
                    {
                        await CompanionSystem.Instance.KillCompanion(
                            deathRisk.TriggeredCompanion.Value,
                            deathRisk.TriggerType.Value,
                            deathRisk.TriggerReason ?? "Unknown",
                            terminal);
                    }
                }
            }

            // Betrayal: show pending betrayal outcomes at safe points.
            if (currentPlayer != null)
            {
                // The prison flag counts both a pending sentence and standing in either prison
                // location.
                bool playerInPrison = currentPlayer.DaysInPrison > 0
                    || this is PrisonLocation || this is PrisonWalkLocation;
                await BetrayalSystem.Instance.ShowPendingAtSafePoint(
                    currentPlayer, terminal, this is DungeonLocation, playerInPrison);
            }

            // Redraw unless the previous action drew its own screen. In MUD mode the
            // location is only redrawn on entry or when auto-look is on.
            bool redraw = !_skipNextRedraw
                && (!DoorMode.IsMudServerMode || GameConfig.AutoLook || !_locationEntryDisplayed);
            // The skip flag only ever covers the next pass, so it is consumed here whether or not
            // a redraw happens.
            _skipNextRedraw = false;

            // MUD co-presence: refresh the cached roster of other players here at most every 15s.
            if (DoorMode.IsMudServerMode && OnlineStateManager.IsActive
                && RoomRegistry.ShowsCoPresence(LocationId)
                && (DateTime.Now - _coPresenceCacheTime).TotalSeconds >= 15)
            {
                var onlineMgr = OnlineStateManager.Instance;
                var roster = await onlineMgr.GetOnlinePlayers();
                _coPresenceCache = CoPresenceOthers(roster, LocationId, Name,
                    new[] { onlineMgr.OnlineKey, SessionContext.Current?.Username });
                _coPresenceCacheTime = DateTime.Now;
            }

            if (redraw)
            {
                if (currentPlayer != null)
                    await SaveSystem.Instance.AutoSave(currentPlayer);
                DisplayLocation();
                _locationEntryDisplayed = true;
                ShowImmersionText();

                // MUD co-presence footer.
                if (DoorMode.IsMudServerMode && _coPresenceCache.Count > 0
                    && RoomRegistry.ShowsCoPresence(LocationId))
                {
                    terminal.SetColor("cyan");
                    terminal.Write($"{Loc.Get("base.also_here")}: ");
                    terminal.SetColor("bright_cyan");
                    terminal.WriteLine(string.Join(", ", _coPresenceCache.Select(p => p.DisplayName)));
                    terminal.WriteLine("");
                }

                // One-shot hint shown after the redraw, just above the prompt.
                if (SessionContext.IsActive)
                {
                    // Taking the hint removes it, so it appears above a single prompt only.
                    var redrawHint = MudChatSystem.TakeRedrawHint(SessionContext.Current!.Username);
                    if (redrawHint != null)
                    {
                        terminal.SetColor("gray");
                        terminal.WriteLine($"  {redrawHint}");
                    }
                }
            }

            // Online play — show any chat lines that arrived while waiting on input.
            if (OnlineChatSystem.IsActive)
            {
                OnlineChatSystem.Instance.DisplayPendingMessages(terminal);
            }

            // Drain any messages queued for this session by other sessions and
            // write them on the input thread.
            if (SessionContext.IsActive)
            {
                var session = SessionContext.Current;
                if (session != null
                    && MudServer.Instance?.ActiveSessions.GetValueOrDefault(session.Username.ToLowerInvariant())
                    is PlayerSession ps)
                {
                    // The whole queue is drained here, so lines pushed by other sessions are
                    // written on this session's input thread. The session lookup uses the
                    // lowercased username.
                    while (ps.IncomingMessages.TryDequeue(out var msg))
                    {
                        terminal.WriteLine(msg);
                    }
                }
            }

            // Display any server broadcast
            var broadcastMsg = MudServer.ActiveBroadcast;
            if (!string.IsNullOrEmpty(broadcastMsg))
            {
                terminal.WriteLine("");
                // The broadcast is repeated on every pass for as long as it stays set.
                terminal.WriteLine($"*** {Loc.Get("base.system_message")}: {broadcastMsg} ***", "bright_red");
            }

            // World boss bulletin on Main Street for online players of level 10 and up.
            if (LocationId == GameLocation.MainStreet && DoorMode.IsOnlineMode
                && currentPlayer.Level >= 10)
            {
                var bulletin = WorldBossSystem.Instance.TownLine();
                if (bulletin != null)
                {
                    terminal.SetColor(WorldBossSystem.Instance.Snapshot.Active ? "bright_red" : "yellow");
                    terminal.WriteLine($"  {bulletin}");
                }
            }

            // Ambient lines in MUD mode: one line every 30-60 seconds.
            if (DoorMode.IsMudServerMode)
            {
                var ambient = GetAmbientMessages();
                if (ambient != null && ambient.Length > 0)
                {
                    var sinceAmbient = DateTime.Now - _lastAmbientTime;
                    // The threshold of 30 to 60 seconds is re-rolled on each pass. Because this
                    // only runs between inputs, an idle player sees no ambient line until the next
                    // prompt.
                    if (sinceAmbient.TotalSeconds >= 30 + _ambientRng.Next(31))
                    {
                        // The index keeps counting across locations, and the modulo wraps it into
                        // the current array.
                        terminal.WriteLine(ambient[_ambientIndex % ambient.Length], "gray");
                        _ambientIndex++;
                        _lastAmbientTime = DateTime.Now;
                    }
                }
            }

            // Get player's choice
            string choice = await GetUserChoice();

            // A choice that exits the location still goes through the turn processing below.
            exitLocation = await ProcessChoice(choice);

            // Process turn if player actually did something
            if (currentPlayer != null && !string.IsNullOrWhiteSpace(choice))
            {
                currentPlayer.TurnCount++;
                if (!SuppressBasePoisonTick)
                    await ApplyPoisonDamage();

                // NPC-initiated approach (~5% chance per turn)
                if (!exitLocation && currentPlayer.IsAlive && _npcRandom.Next(100) < 5)
                {
                    await TryNPCApproach();
                }

                // Offline: each action advances game time and runs the resulting
                // world simulation ticks, then reports any time-of-day transition.
                if (!DoorMode.IsOnlineMode)
                {
                    // One action advances game time by 10, and the return value says how many
                    // world ticks that time covers. Each tick runs in full before the time-of-day
                    // transition is checked.
                    var turnsToAdvance = DailySystemManager.Instance.AdvanceGameTime(currentPlayer, 10);
                    for (var i = 0; i < turnsToAdvance; i++)
                        await RunWorldSimulationTick();
                    var transition = DailySystemManager.Instance.CheckTimeTransition(currentPlayer, this is DungeonLocation);
                    if (transition != null)
                    {
                        terminal.WriteLine("");
                        terminal.SetColor(DailySystemManager.GetTimePeriodColor(currentPlayer));
                        terminal.WriteLine(transition);
                    }
                }
                else
                {
                    // Online: run the world simulation every 5 player turns.
                    if (currentPlayer.TurnCount % 5 == 0)
                        await RunWorldSimulationTick();
                }
            }
        }
    }
}
