/*
 * Decides what the player meets on arriving at a location, and runs the talk menu with a single
 * NPC. On arrival, TryShowStrangerEncounter reports the visit to the stranger system and queues
 * milestone scripted encounters once their thresholds are met. It then shows at most one
 * encounter, in priority order: scripted, then random stranger, then a town NPC story stage.
 * InteractWithNPC marks the NPC as in conversation for its whole run, turns away NPCs that hold a
 * grudge or flee, and otherwise loops a numbered menu until an ending action is chosen. Both
 * methods depend on the location's currentPlayer and gms fields.
 */
using UsurperRemake;
using UsurperRemake.UI;
using UsurperRemake.Systems;
using UsurperRemake.Utils;
using UsurperRemake.BBS;

namespace UsurperRemake.Locations;

public abstract partial class BaseLocation
{
    /// <summary>
    /// Maybe display a stranger encounter when arriving at a location.
    /// Also checks for scripted story encounters and town NPC encounters.
    /// </summary>
    protected async Task TryShowStrangerEncounter()
    {
        // Without a player or an output service, nothing can be checked or displayed, so the
        // method exits silently.
        if (currentPlayer == null || gms == null) return;

        // The LocationId name is the single key passed to the stranger and town NPC systems, so
        // all of them see the same location string.
        var locationName = LocationId.ToString();

        // Notify stranger system of location entry (for followup checks)
        StrangerEncounterSystem.Instance.OnPlayerAction(locationName, currentPlayer);

        // Queue milestone scripted encounters once their conditions are met
        var strangerSystem = StrangerEncounterSystem.Instance;
        // For example, a level 40 player with 3 encounters queues TheMidgameLesson unless it is
        // already completed, while a level 39 player does not. The check runs again on every
        // arrival for as long as the encounter stays uncompleted.
        if (currentPlayer.Level >= 40 && strangerSystem.EncountersHad >= 3 &&
            !strangerSystem.CompletedScriptedEncounters.Contains(ScriptedEncounterType.TheMidgameLesson))
        {
            strangerSystem.QueueScriptedEncounter(ScriptedEncounterType.TheMidgameLesson);
        }

        // Counts old gods whose status has moved past Unknown. If the story system or its state
        // map is null, the count falls back to 0, and TheRevelation can then never be queued.
        int godsEncountered = StoryProgressionSystem.Instance?.OldGodStates?
            .Count(g => g.Value.Status != GodStatus.Unknown) ?? 0;
        // All four conditions must hold together: for example, level 55, 5 encounters had and 2
        // gods encountered qualifies, but 1 god does not.
        if (currentPlayer.Level >= 55 && strangerSystem.EncountersHad >= 5 && godsEncountered >= 2 &&
            !strangerSystem.CompletedScriptedEncounters.Contains(ScriptedEncounterType.TheRevelation))
        {
            strangerSystem.QueueScriptedEncounter(ScriptedEncounterType.TheRevelation);
        }

        // Check for triggered scripted encounters first (location-specific and condition-triggered)
        var scriptedEncounter = StrangerEncounterSystem.Instance.GetPendingScriptedEncounter(
            locationName, currentPlayer);

        // Queuing happens before this lookup, so an encounter queued on this very arrival can be
        // returned here straight away.
        if (scriptedEncounter != null)
        {
            await DisplayScriptedStrangerEncounter(scriptedEncounter);
            // Returning here keeps the random stranger and town NPC checks from also firing on the
            // same arrival.
            return; // Scripted encounter replaces other encounters
        }

        // Check for a standard random stranger encounter
        if (StrangerEncounterSystem.Instance.ShouldTriggerRandomEncounter(locationName, currentPlayer))
        {
            var encounter = StrangerEncounterSystem.Instance.GetContextualEncounter(locationName, currentPlayer);
            // The trigger can pass without a matching contextual encounter; in that case control
            // falls through to the town NPC check.
            if (encounter != null)
            {
                await DisplayStrangerEncounter(encounter);
                return; // Don't show multiple encounters at once
            }
        }

        // If no strangers appeared, check for NPC encounters
        var npcEncounter = TownNPCStorySystem.Instance.GetAvailableNPCEncounter(locationName, currentPlayer);
        if (npcEncounter != null)
        {
            // Finds the NPC's name by searching for the dictionary entry whose value is the
            // returned encounter. If no entry matches, the default pair's Key is passed on.
            var npcName = TownNPCStorySystem.MemorableNPCs
                .FirstOrDefault(kvp => kvp.Value == npcEncounter).Key;
            var nextStage = TownNPCStorySystem.Instance.GetNextStage(npcName, currentPlayer);
            // Nothing is shown when GetNextStage returns null, even though an encounter was
            // offered for this location.
            if (nextStage != null)
            {
                await DisplayTownNPCEncounter(npcEncounter, nextStage, npcName);
            }
        }
    }

    // ==================== UNIFIED NPC INTERACTION ====================

    /// <summary>
    /// Display the NPC interaction menu. Adult children are recognized first,
    /// NPCs holding a grudge refuse to talk, and frightened NPCs flee from dreaded players.
    /// </summary>
    private async Task InteractWithNPC(NPC npc)
    {
        // Set before the try block so that the finally block clears it on every exit path,
        // including the early returns and any exception.
        npc.IsInConversation = true;
        try
        {
            var alignmentSystem = AlignmentSystem.Instance;
            var playerAlignment = alignmentSystem.GetAlignment(currentPlayer);
            // Dark and Evil count as dark, which unlocks fleeing and tribute; Holy and Good count
            // as light, which unlocks the renown greeting. Other alignments get neither.
            bool isDarkPlayer = playerAlignment == AlignmentSystem.AlignmentType.Dark ||
                                playerAlignment == AlignmentSystem.AlignmentType.Evil;
            bool isLightPlayer = playerAlignment == AlignmentSystem.AlignmentType.Holy ||
                                 playerAlignment == AlignmentSystem.AlignmentType.Good;

            var family = FamilySystem.Instance;
            // A null family system means no NPC is treated as an adult child. family is
            // dereferenced on the next line only when isAdultChild is true, which already implies
            // it is non-null.
            bool isAdultChild = family?.IsAdultChildOf(npc, currentPlayer) ?? false;
            string childTag = isAdultChild ? family.GetChildTagFor(npc, currentPlayer) : "";
            string displayName = string.IsNullOrEmpty(childTag) ? npc.Name2 : $"{npc.Name2} {childTag}";

            // The recognition moment plays once per child ID. The ID is recorded only after the
            // moment finishes, and the game is saved at once so the recognition persists. Children
            // without an ID skip the moment entirely.
            if (isAdultChild && !string.IsNullOrEmpty(npc.ID) && !currentPlayer.RecognizedChildren.Contains(npc.ID))
            {
                await PlayAdultChildRecognitionMoment(npc);
                currentPlayer.RecognizedChildren.Add(npc.ID);
                GameEngine.Instance.SaveCurrentGame();
            }

            // NPCs holding a family grudge refuse to talk
            if (!isAdultChild && !npc.IsStoryNPC && !npc.King && FamilySystem.HasGrudgeAgainst(npc, currentPlayer))
            {
                // Adult children, story NPCs and the king are exempt from grudges, so only
                // ordinary NPCs can refuse here.
                gms.ClearScreen();
                WriteBoxHeader(Loc.Get("base.talking_to", displayName), "bright_cyan", 78);
                gms.WriteLine("");

                // Dying messages are still handed over before the refusal. If any were delivered,
                // the player must press a key to read them; otherwise a timed pause is used
                // instead.
                bool deliveredMessages = NPCPetitionSystem.DeliverDyingMessages(currentPlayer, npc, gms);

                gms.SetColor("bright_red");
                gms.WriteLine($"  {Loc.Get("family.grudge_refuse_talk", npc.Name2)}");
                gms.WriteLine("");
                gms.SetColor("gray");
                gms.WriteLine($"  {Loc.Get("family.grudge_refuse_talk_sub")}");

                if (deliveredMessages)
                    await gms.PressAnyKey();
                else
                    await Pacing.Wait(1500);
                return;
            }

            // Weaker NPCs flee from dreaded players
            if (!isAdultChild && isDarkPlayer &&
                alignmentSystem.GetDreadTier(currentPlayer) >= DreadTier.Dreaded &&
                npc.Level > 0 && npc.IsAlive && !npc.IsStoryNPC && !npc.King &&
                npc.Level < currentPlayer.Level - 5)
            {
                // NPCs flee only when the player is dark, their dread is at least Dreaded, and the
                // NPC is more than 5 levels lower. For example, with a level 30 player, a level 24
                // NPC flees (24 < 25), but a level 25 NPC stays.
                gms.ClearScreen();
                WriteBoxHeader(Loc.Get("base.talking_to", displayName), "bright_cyan", 78);
                gms.WriteLine("");
                gms.SetColor("bright_red");
                gms.WriteLine($"  {Loc.Get("dread.npc_flees", npc.Name2)}");
                gms.WriteLine("");
                gms.SetColor("gray");
                gms.WriteLine($"  {Loc.Get("dread.npc_flees_sub")}");
                await Pacing.Wait(1500);
                return;
            }

            // The menu redraws on each pass; showGreeting keeps the greeting, quest notices and
            // dying messages to the first pass only.
            bool stayInMenu = true;
            bool showGreeting = true;

            while (stayInMenu)
            {
                gms.ClearScreen();
                WriteBoxHeader(Loc.Get("base.talking_to", displayName), "bright_cyan", 78);
                gms.WriteLine("");

                // NPC art
                bool showCharArt = !currentPlayer.ScreenReaderMode && !GameConfig.DisableCharacterMonsterArt;
                // Portraits are skipped in screen reader mode or when character art is disabled in
                // the configuration.
                if (showCharArt)
                {
                    var art = PortraitGenerator.GeneratePortrait(npc);
                    ANSIArt.DisplayArt(gms, art);
                    gms.WriteLine("");
                }

                // NPC info line
                gms.SetColor("gray");
                string gender = npc.Sex == CharacterSex.Female ? Loc.Get("base.female") : Loc.Get("base.male");
                gms.WriteLine($"  {Loc.Get("base.guard_level")} {npc.Level} {npc.Race} {gender} {npc.ClassName}");
                gms.WriteLine($"  {GetAlignmentDisplay(npc)}");
                gms.WriteLine("");

                // Greeting only on the first pass through the menu
                if (showGreeting)
                {
                    // Light players with at least Respected renown get this reaction half the
                    // time. Celebrated renown or higher makes the NPC bow; otherwise the NPC
                    // cheers.
                    if (isLightPlayer && !npc.IsStoryNPC &&
                        alignmentSystem.GetRenownTier(currentPlayer) >= RenownTier.Respected &&
                        Random.Shared.Next(2) == 0)
                    {
                        bool bows = alignmentSystem.GetRenownTier(currentPlayer) >= RenownTier.Celebrated;
                        gms.SetColor("bright_yellow");
                        gms.WriteLine($"  {Loc.Get(bows ? "renown.npc_bows" : "renown.npc_cheers", npc.Name2)}");
                        gms.WriteLine("");
                        gms.SetColor("white");
                    }

                    // Quests are notified under both names, so an objective keyed to either one is
                    // matched.
                    QuestSystem.OnNPCTalkedTo(currentPlayer, npc.Name);
                    QuestSystem.OnNPCTalkedTo(currentPlayer, npc.Name2);

                    // The result is ignored here, unlike in the grudge branch, because the menu
                    // that follows already holds the screen.
                    NPCPetitionSystem.DeliverDyingMessages(currentPlayer, npc, gms);

                    string greeting = npc.GetGreeting(currentPlayer);
                    gms.SetColor("yellow");
                    gms.WriteLine($"  {Loc.Get("base.npc_says", npc.Name2)}");
                    gms.SetColor("white");
                    foreach (var greetLine in NPCDialogueGenerator.QuotedRows(greeting))
                    {
                        gms.WriteLine(greetLine);
                    }

                    gms.WriteLine("");
                    showGreeting = false;
                }

                gms.SetColor("cyan");
                gms.WriteLine($"  {Loc.Get("base.what_do_you_do")}");
                gms.WriteLine("");

                // [1] Chat — always available
                gms.SetColor("darkgray");
                gms.Write("  [");
                gms.SetColor("bright_yellow");
                gms.Write("1");
                gms.SetColor("darkgray");
                gms.Write("]");
                gms.SetColor("white");
                gms.WriteLine($" {Loc.Get("base.chat_with_them")}");

                // [2] Ask for Rumors — always available
                gms.SetColor("darkgray");
                gms.Write("  [");
                gms.SetColor("bright_yellow");
                gms.Write("2");
                gms.SetColor("darkgray");
                gms.Write("]");
                gms.SetColor("white");
                gms.WriteLine($" {Loc.Get("base.ask_rumors")}");

                // [3] Dungeons
                gms.SetColor("darkgray");
                gms.Write("  [");
                gms.SetColor("bright_yellow");
                gms.Write("3");
                gms.SetColor("darkgray");
                gms.Write("]");
                gms.SetColor("white");
                gms.WriteLine($" {Loc.Get("base.ask_dungeons")}");

                // Challenge — only for living NPCs
                bool canChallenge = npc.Level > 0 && npc.IsAlive;

                if (canChallenge)
                {
                    gms.SetColor("darkgray");
                    gms.Write("  [");
                    gms.SetColor("bright_yellow");
                    gms.Write("4");
                    gms.SetColor("darkgray");
                    gms.Write("]");
                    gms.SetColor("white");
                    gms.WriteLine($" {Loc.Get("base.challenge_duel")}");
                }

                // Visual Novel Dialogue
                gms.SetColor("darkgray");
                gms.Write("  [");
                gms.SetColor("bright_yellow");
                gms.Write("5");
                gms.SetColor("darkgray");
                gms.Write("]");
                gms.SetColor("bright_magenta");
                gms.WriteLine($" {Loc.Get("base.deep_conversation")}");

                // Attack option (available for any non-story NPC at any relationship)
                bool canAttack = npc.Level > 0 && npc.IsAlive &&
                    !npc.IsStoryNPC && !npc.King;

                // Unlike a duel, an attack also excludes story NPCs and the king.
                if (canAttack)
                {
                    gms.SetColor("darkgray");
                    gms.Write("  [");
                    gms.SetColor("bright_yellow");
                    gms.Write("6");
                    gms.SetColor("darkgray");
                    gms.Write("]");
                    gms.SetColor("dark_red");
                    gms.WriteLine($" {Loc.Get("base.attack_npc")}");
                }

                // Demand Tribute (dark players with any dread)
                bool canDemandTribute = isDarkPlayer &&
                    alignmentSystem.GetDreadTier(currentPlayer) >= DreadTier.Unsettling &&
                    npc.Level > 0 && npc.IsAlive &&
                    !npc.IsStoryNPC && !npc.King;

                // Tribute needs only Unsettling dread, a lower bar than fleeing. It therefore
                // covers dark players below Dreaded and NPCs close enough in level not to flee.
                if (canDemandTribute)
                {
                    gms.SetColor("darkgray");
                    gms.Write("  [");
                    gms.SetColor("bright_yellow");
                    gms.Write("7");
                    gms.SetColor("darkgray");
                    gms.Write("]");
                    gms.SetColor("dark_red");
                    gms.WriteLine($" {Loc.Get("dread.tribute_menu_option")}");
                }

                // [0] Walk away
                gms.WriteLine("");
                gms.SetColor("white");
                gms.Write("  [");
                gms.SetColor("bright_yellow");
                gms.Write("0");
                gms.SetColor("white");
                gms.WriteLine($"] {Loc.Get("base.walk_away")}");
                gms.WriteLine("");

                // Get choice and handle it
                var choice = await GetChoice();

                // Options 1 to 3 leave stayInMenu true, so the menu returns without the greeting.
                // Options 4 to 7 and walking away end the loop.
                switch (choice)
                {
                    case "1":
                        await ChatWithNPC(npc);
                        break;
                    case "2":
                        await AskForRumors(npc);
                        break;
                    case "3":
                        await AskAboutDungeons(npc);
                        break;
                    case "4":
                        if (canChallenge)
                        {
                            await ChallengeNPC(npc);
                            stayInMenu = false;
                        }
                        break;
                    case "5":
                        // Visual Novel Dialogue
                        await VisualNovelDialogueSystem.Instance.StartConversation(currentPlayer, npc, gms);
                        // Statistics are recorded after the conversation returns; a null
                        // Statistics object skips them.
                        currentPlayer.Statistics?.RecordConversation();
                        currentPlayer.Statistics?.RecordNPCInteraction();
                        stayInMenu = false;
                        break;
                    case "6":
                        if (canAttack)
                        {
                            await AttackNPC(npc);
                            stayInMenu = false;
                        }
                        break;
                    case "7":
                        if (canDemandTribute)
                        {
                            await DemandTribute(npc);
                            stayInMenu = false;
                        }
                        break;
                    // Any unrecognized input, including empty input, is treated as walking away
                    // and ends the menu.
                    default:
                        // Choice "0" or invalid input - walk away
                        string farewell = npc.GetFarewell(currentPlayer as Player);
                        gms.SetColor("yellow");
                        gms.WriteLine($"  {Loc.Get("base.npc_says", npc.Name2)}");
                        gms.SetColor("white");
                        foreach (var farewellLine in NPCDialogueGenerator.QuotedRows(farewell))
                        {
                            gms.WriteLine(farewellLine);
                        }

                        gms.WriteLine("");
                        gms.SetColor("gray");
                        gms.WriteLine($"  {Loc.Get("base.nod_walk_away")}");
                        await Pacing.Wait(1500);
                        stayInMenu = false;
                        break;
                }
            }
        }
        finally
        {
            // Clears the flag set at entry, whatever path ended the interaction.
            npc.IsInConversation = false;
        }
    }
}
