/*
 * Runs the inn's quiet activities: tavern gossip, the bartender's menu, resting at a table, and
 * sleeping until the next morning. ListenToRumors reads recent items from NewsSystem and falls
 * back to fixed rumors when there are none. TalkToBartender reads one menu choice and hands off to
 * BuyDrink, BartenderRumors or BartenderAskAbout. BartenderRumors shows the result of
 * GetBartenderRumor, which checks a priority chain of game state. RestAtTable and SleepAtInn both
 * change currentPlayer's HP, mana and mental state, scale healing down by MurderWeight, and may
 * show a dream from DreamSystem; only SleepAtInn advances the game day.
 */
using UsurperRemake;
using UsurperRemake.Systems;
using UsurperRemake.BBS;
using UsurperRemake.Utils;

namespace UsurperRemake.Locations;

/// <summary>
/// The inn, with rumors, the bartender and a place to rest.
/// The main social hub for non-violent player activities.
/// </summary>
public partial class InnLocation : BaseLocation
{
    /// <summary>
    /// Listen to the tavern gossip about recent happenings
    /// </summary>
    private async Task ListenToRumors()
    {
        gms.ClearScreen();
        WriteSectionHeader(Loc.Get("inn.tavern_gossip"), "bright_yellow");

        gms.WriteLine("");
        gms.SetColor("gray");
        gms.WriteLine(Loc.Get("inn.gossip_lean_back"));
        gms.WriteLine("");

        // Holds at most one set here: the recent news gossip. An empty news list is not added, so
        // the fixed-rumor branch below runs instead.
        var rumorSets = new List<List<string>>();
        // A missing NewsSystem instance or a null result both give an empty list rather than null.
        var news = NewsSystem.Instance?.GetRecentGossip(4) ?? new List<string>();
        if (news.Count > 0) rumorSets.Add(news);

        if (rumorSets.Count > 0)
        {
            // One prefix is picked at random for each rumor and written on the same line before
            // it. The rumor text is then followed by a closing double quote.
            var gossipPrefix = new[] {
                Loc.Get("inn.gossip_prefix1"),
                Loc.Get("inn.gossip_prefix2"),
                Loc.Get("inn.gossip_prefix3"),
                Loc.Get("inn.gossip_prefix4"),
                Loc.Get("inn.gossip_prefix5"),
                Loc.Get("inn.gossip_prefix6"),
                Loc.Get("inn.gossip_prefix7")
            };
            foreach (var set in rumorSets)
            {
                foreach (var rumor in set)
                {
                    gms.SetColor("white");
                    // Strip a short leading bracketed tag and any leading punctuation
                    var clean = rumor.TrimStart();
                    // Drops a seven-character prefix that starts with '[' and has ']' at index 6,
                    // but only when more text follows. For example, "[abcde] Hello" becomes
                    // "Hello", while "[ab] Hi" keeps its brackets for the loop below.
                    if (clean.Length > 7 && clean[0] == '[' && clean[6] == ']')
                        clean = clean.Substring(7).TrimStart();
                    // Peels off any remaining leading symbols and spaces one at a time but keeps
                    // an opening double quote. For example, "-- *Hello" becomes "Hello".
                    while (clean.Length > 0 && !char.IsLetterOrDigit(clean[0]) && clean[0] != '"')
                        clean = clean.Substring(1).TrimStart();

                    // A rumor that cleaning empties entirely is skipped, with no narrator prefix
                    // printed.
                    if (!string.IsNullOrWhiteSpace(clean))
                    {
                        var narrator = gossipPrefix[Random.Shared.Next(gossipPrefix.Length)];
                        gms.Write($"  {narrator} ", null);
                        gms.SetColor("bright_white");
                        // Lowercases the first letter so the rumor reads on from the narrator
                        // prefix. For example, "The mayor..." becomes "the mayor...".
                        if (clean.Length > 0 && char.IsUpper(clean[0]))
                        {
                            clean = char.ToLower(clean[0]) + clean.Substring(1);
                        }
                        gms.WriteLine($"{clean}\"");
                        gms.WriteLine("");
                    }
                }
            }
        }
        else
        {
            // Used only when there is no news. Three picks are drawn with replacement from five,
            // so the same rumor can appear more than once.
            var staticRumors = new[] {
                Loc.Get("inn.static_rumor1"),
                Loc.Get("inn.static_rumor2"),
                Loc.Get("inn.static_rumor3"),
                Loc.Get("inn.static_rumor4"),
                Loc.Get("inn.static_rumor5")
            };
            gms.SetColor("white");
            for (int i = 0; i < 3; i++)
            {
                gms.WriteLine($"  {staticRumors[Random.Shared.Next(staticRumors.Length)]}");
                gms.WriteLine("");
            }
        }
        await gms.PressAnyKey();
    }

    private async Task TalkToBartender()
    {
        gms.ClearScreen();
        WriteSectionHeader(Loc.Get("inn.bartender_header"), "bright_yellow");

        gms.WriteLine("");
        gms.SetColor("gray");
        gms.WriteLine(Loc.Get("inn.bartender_desc"));
        gms.WriteLine("");

        // One greeting is picked at random on each visit.
        var greetings = new[] {
            Loc.Get("inn.bartender_greeting1"),
            Loc.Get("inn.bartender_greeting2"),
            Loc.Get("inn.bartender_greeting3")
        };
        gms.SetColor("bright_yellow");
        gms.WriteLine($"{Loc.Get("inn.bartender_name")}: {greetings[Random.Shared.Next(greetings.Length)]}");
        gms.WriteLine("");

        // Both branches list the same four options. Screen-reader users get WriteSRMenuOption
        // lines, and everyone else gets hand-colored "[key] text" lines.
        if (IsScreenReader)
        {
            WriteSRMenuOption("1", Loc.Get("inn.bartender_option_drink"), true, "bright_yellow");
            WriteSRMenuOption("2", Loc.Get("inn.bartender_option_rumors"), true, "bright_yellow");
            WriteSRMenuOption("3", Loc.Get("inn.bartender_option_ask_about"), true, "bright_yellow");
            WriteSRMenuOption("0", Loc.Get("inn.bartender_option_leave"), true, "bright_yellow");
        }
        else
        {
            gms.SetColor("darkgray");
            gms.Write("[");
            gms.SetColor("bright_yellow");
            gms.Write("1");
            gms.SetColor("darkgray");
            gms.Write("] ");
            gms.SetColor("white");
            gms.WriteLine(Loc.Get("inn.bartender_option_drink"));

            gms.SetColor("darkgray");
            gms.Write("[");
            gms.SetColor("bright_yellow");
            gms.Write("2");
            gms.SetColor("darkgray");
            gms.Write("] ");
            gms.SetColor("white");
            gms.WriteLine(Loc.Get("inn.bartender_option_rumors"));

            gms.SetColor("darkgray");
            gms.Write("[");
            gms.SetColor("bright_yellow");
            gms.Write("3");
            gms.SetColor("darkgray");
            gms.Write("] ");
            gms.SetColor("white");
            gms.WriteLine(Loc.Get("inn.bartender_option_ask_about"));

            gms.SetColor("darkgray");
            gms.Write("[");
            gms.SetColor("bright_yellow");
            gms.Write("0");
            gms.SetColor("darkgray");
            gms.Write("] ");
            gms.SetColor("white");
            gms.WriteLine(Loc.Get("inn.bartender_option_leave"));
        }

        gms.WriteLine("");

        // The choice is trimmed before matching. "0" and any unrecognized input fall through the
        // switch, so control returns to the caller with no action.
        var choice = await GetChoice();
        switch (choice.Trim())
        {
            case "1":
                await BuyDrink();
                break;
            case "2":
                await BartenderRumors();
                break;
            case "3":
                await BartenderAskAbout();
                break;
        }
    }

    // ==================== BARTENDER RUMORS ====================

    private async Task BartenderRumors()
    {
        gms.ClearScreen();
        WriteSectionHeader(Loc.Get("inn.bartender_header"), "bright_yellow");
        gms.WriteLine("");

        gms.SetColor("bright_yellow");
        // The rumor is fetched after the color is set, so the whole line prints in bright yellow.
        string rumor = GetBartenderRumor();
        gms.WriteLine($"{Loc.Get("inn.bartender_name")}: {rumor}");
        gms.WriteLine("");

        await gms.PressAnyKey();
    }

    /// <summary>
    /// Generate a random rumor the bartender would know.
    /// </summary>
    private string GetBartenderRumor()
    {
        // Rumor pool varies by game state
        var storyProgress = UsurperRemake.Systems.StoryProgressionSystem.Instance;

        // God defeat progression rumors
        if (storyProgress != null)
        {
            // Gods in fixed progression order, each paired with the dungeon floor and the name
            // passed into the localized rumor.
            var godOrder = new (UsurperRemake.Systems.OldGodType type, int floor, string name)[]
            {
                (UsurperRemake.Systems.OldGodType.Maelketh, 25, "Maelketh"),
                (UsurperRemake.Systems.OldGodType.Veloura, 40, "Veloura"),
                (UsurperRemake.Systems.OldGodType.Thorgrim, 55, "Thorgrim"),
                (UsurperRemake.Systems.OldGodType.Noctura, 70, "Noctura"),
                (UsurperRemake.Systems.OldGodType.Aurelion, 85, "Aurelion"),
                (UsurperRemake.Systems.OldGodType.Terravok, 95, "Terravok"),
                (UsurperRemake.Systems.OldGodType.Manwe, 100, "Manwe"),
            };

            // Find the current active god
            bool previousDefeated = false;
            // Whenever the story system exists and not every god is defeated, this loop always
            // returns. It stops at the first god that is not defeated: if any earlier god was
            // defeated, that god is named as the next target; otherwise the floor-25 advice is
            // returned. Only when all seven are defeated does it fall through to the companion
            // rumors. For example, if Maelketh is defeated and Veloura is not, the rumor names
            // Veloura with floor 40.
            foreach (var god in godOrder)
            {
                // A god missing from OldGodStates counts as not defeated.
                if (storyProgress.OldGodStates.TryGetValue(god.type, out var state) &&
                    state.Status == UsurperRemake.Systems.GodStatus.Defeated)
                {
                    previousDefeated = true;
                    continue;
                }

                if (previousDefeated)
                {
                    // This god is now the active target
                    if (god.type == UsurperRemake.Systems.OldGodType.Aurelion)
                        return Loc.Get("inn.bartender_rumor_next_god_temple");
                    // Aurelion gets its own temple message above; every other next god uses this
                    // text with its floor and name.
                    return Loc.Get("inn.bartender_rumor_next_god", god.floor, god.name);
                }

                // No gods defeated yet - general advice
                return Loc.Get("inn.bartender_rumor_floor25");
            }
        }

        // Companion info
        var companions = UsurperRemake.Systems.CompanionSystem.Instance?.GetRecruitedCompanions()?.ToList();
        // This is reached only when the story system is missing or all gods are defeated. The list
        // is null if the companion system or its result is null. One recruited companion is picked
        // at random, and an Id not in the switch gets the first generic wisdom line.
        if (companions != null && companions.Count > 0)
        {
            var comp = companions[Random.Shared.Next(companions.Count)];
            string key = comp.Id switch
            {
                UsurperRemake.Systems.CompanionId.Aldric => "inn.bartender_rumor_companion_aldric",
                UsurperRemake.Systems.CompanionId.Vex => "inn.bartender_rumor_companion_vex",
                UsurperRemake.Systems.CompanionId.Lyris => "inn.bartender_rumor_companion_lyris",
                UsurperRemake.Systems.CompanionId.Mira => "inn.bartender_rumor_companion_mira",
                UsurperRemake.Systems.CompanionId.Melodia => "inn.bartender_rumor_companion_melodia",
                _ => "inn.bartender_rumor_wisdom1",
            };
            return Loc.Get(key);
        }

        // Marriage rumors for married players
        if (currentPlayer.IsMarried && !string.IsNullOrEmpty(currentPlayer.SpouseName))
        {
            // Checked only when no companion rumor applied; a married player with an empty spouse
            // name skips to the next check.
            return Loc.Get("inn.bartender_rumor_married", currentPlayer.SpouseName);
        }

        // If someone has died
        var deadNpc = UsurperRemake.Systems.NPCSpawnSystem.Instance?.ActiveNPCs?.FirstOrDefault(n => n.IsDead);
        // Uses the first dead NPC in ActiveNPCs, so repeated asks keep naming the same one while
        // it stays first.
        if (deadNpc != null)
            return Loc.Get("inn.bartender_rumor_death", deadNpc.Name2);

        // Generic wisdom
        var generic = new[] {
            Loc.Get("inn.bartender_rumor_wisdom1"),
            Loc.Get("inn.bartender_rumor_wisdom2"),
            Loc.Get("inn.bartender_rumor_wisdom3"),
            Loc.Get("inn.bartender_rumor_wisdom4"),
            Loc.Get("inn.bartender_rumor_wisdom5"),
            Loc.Get("inn.bartender_rumor_wisdom6"),
        };
        // The last fallback, when none of the state-based rumors apply.
        return generic[Random.Shared.Next(generic.Length)];
    }

    private async Task BartenderAskAbout()
    {
        gms.ClearScreen();
        WriteSectionHeader(Loc.Get("inn.bartender_header"), "bright_yellow");
        gms.WriteLine("");

        gms.SetColor("white");
        // The prompt answer is trimmed, and blank input returns at once without a key press.
        var input = (await gms.GetInput(Loc.Get("inn.bartender_ask_prompt"))).Trim();

        if (string.IsNullOrWhiteSpace(input))
            return;

        gms.WriteLine("");

        // Easter eggs: Seth Able and X-bit
        if (input.Equals("Seth", StringComparison.OrdinalIgnoreCase) ||
            input.Equals("Seth Able", StringComparison.OrdinalIgnoreCase))
        {
            gms.SetColor("bright_yellow");
            gms.WriteLine($"{Loc.Get("inn.bartender_name")}: {Loc.Get("inn.bartender_ask_seth")}");
            gms.WriteLine("");
            await gms.PressAnyKey();
            return;
        }

        // These exact names, ignoring case, get the bartender's self-reply. They are tested before
        // the NPC lookup, so an inhabitant with one of these names cannot be asked about here.
        if (input.Equals("X-bit", StringComparison.OrdinalIgnoreCase) ||
            input.Equals("Xbit", StringComparison.OrdinalIgnoreCase) ||
            input.Equals("Bartender", StringComparison.OrdinalIgnoreCase))
        {
            gms.SetColor("bright_yellow");
            gms.WriteLine($"{Loc.Get("inn.bartender_name")}: {Loc.Get("inn.bartender_ask_self")}");
            gms.WriteLine("");
            await gms.PressAnyKey();
            return;
        }

        // Search for inhabitant by name
        var npc = NPCSpawnSystem.Instance?.GetNPCByName(input, true);

        // A null result comes either from a missing spawn system or from no inhabitant matching
        // the name.
        if (npc == null)
        {
            // NPC not found
            gms.SetColor("bright_yellow");
            gms.WriteLine($"{Loc.Get("inn.bartender_name")}: {Loc.Get("inn.bartender_ask_nobody")}");
            gms.WriteLine("");
            await gms.PressAnyKey();
            return;
        }

        // Found an inhabitant - give personalized snippets
        gms.SetColor("bright_yellow");
        gms.WriteLine($"{Loc.Get("inn.bartender_name")}: {Loc.Get("inn.bartender_ask_name", npc.Name2)}");
        gms.WriteLine("");

        // For a dead inhabitant only the death line is shown, and class, faction, location and
        // mood are skipped.
        if (npc.IsDead)
        {
            gms.SetColor("gray");
            gms.WriteLine($"  {Loc.Get("inn.bartender_ask_dead", npc.Name2)}");
            gms.WriteLine("");
            await gms.PressAnyKey();
            return;
        }

        // Show basic info
        string archetype = npc.Archetype;
        // Without an archetype an empty string is passed, so the class line just leaves that part
        // blank.
        string archetypeInfo = !string.IsNullOrEmpty(archetype) ? Loc.Get("inn.bartender_ask_archetype", archetype) : "";
        gms.SetColor("white");
        gms.WriteLine($"  {Loc.Get("inn.bartender_ask_class", npc.ClassName, npc.Level, archetypeInfo)}");

        // Team affiliation
        if (npc.NPCFaction != null)
        {
            // The three named factions get their own text. Any other value gets the same
            // no-faction text as a null faction, but in cyan rather than gray.
            var factionText = npc.NPCFaction switch
            {
                UsurperRemake.Systems.Faction.TheCrown => Loc.Get("inn.bartender_ask_faction_crown"),
                UsurperRemake.Systems.Faction.TheShadows => Loc.Get("inn.bartender_ask_faction_shadows"),
                UsurperRemake.Systems.Faction.TheFaith => Loc.Get("inn.bartender_ask_faction_faith"),
                _ => Loc.Get("inn.bartender_ask_no_faction"),
            };
            gms.SetColor("cyan");
            gms.WriteLine($"  {factionText}");
        }
        else
        {
            gms.SetColor("gray");
            gms.WriteLine($"  {Loc.Get("inn.bartender_ask_no_faction")}");
        }

        // Location
        if (!string.IsNullOrEmpty(npc.CurrentLocation))
        {
            gms.SetColor("white");
            gms.WriteLine($"  {Loc.Get("inn.bartender_ask_location", npc.CurrentLocation)}");
        }

        // Personality hint based on chivalry/darkness
        string dominantTrait;
        // One trait must lead the other by more than 200 to change the mood text. For example,
        // Darkness 500 and Chivalry 250 gives dark, because 500 > 450. Chivalry 350 and Darkness
        // 200 gives normal, because 350 is not above 400.
        if (npc.Darkness > npc.Chivalry + 200)
            dominantTrait = Loc.Get("inn.bartender_ask_mood_dark");
        else if (npc.Chivalry > npc.Darkness + 200)
            dominantTrait = Loc.Get("inn.bartender_ask_mood_bright");
        else
            dominantTrait = Loc.Get("inn.bartender_ask_mood_normal");

        gms.SetColor("gray");
        gms.WriteLine($"  {dominantTrait}");

        gms.WriteLine("");
        await gms.PressAnyKey();
    }

    private async Task RestAtTable()
    {
        // The fading message is printed before OnRest runs.
        gms.WriteLine(Loc.Get("inn.rest_quiet_corner"), "green");
        await Pacing.Wait(2000);

        // Shadow blessing fades when resting
        if (currentPlayer.GroggoShadowBlessingDex > 0)
        {
            gms.WriteLine(Loc.Get("inn.rest_shadow_fades"), "gray");
        }

        currentPlayer.OnRest();

        // Apply murder taint penalty to resting
        float healEfficiency = currentPlayer.MurderWeight >= 6 ? 0.5f :
                               currentPlayer.MurderWeight >= 3 ? 0.75f : 1.0f;

        // Rest restores half of the missing HP and mana, times an efficiency of 1.0, 0.75 at
        // MurderWeight 3 or more, or 0.5 at 6 or more. For example, MaxHP 100 with HP 40 at 0.75
        // gives 60 × 0.5 × 0.75 = 22.5, truncated to 22. Since the factor is at most 0.5, the
        // result never passes the maximum, so no clamp is needed.
        long hpNeeded = currentPlayer.MaxHP - currentPlayer.HP;
        long manaNeeded = currentPlayer.MaxMana - currentPlayer.Mana;

        long hpRestore = (long)(hpNeeded * 0.5f * healEfficiency);
        long manaRestore = (long)(manaNeeded * 0.5f * healEfficiency);

        // Truncation can give zero: a gap of 1 HP yields 0.5, cast to 0. In that case, and when
        // nothing is missing, the full-health message shows.
        if (hpRestore > 0 || manaRestore > 0)
        {
            if (hpRestore > 0)
            {
                currentPlayer.HP += hpRestore;
                gms.WriteLine(Loc.Get("inn.rest_recover_hp", hpRestore), "green");
            }
            if (manaRestore > 0)
            {
                currentPlayer.Mana += manaRestore;
                gms.WriteLine(Loc.Get("inn.rest_recover_mana", manaRestore), "blue");
            }

            // Show murder taint effect
            if (healEfficiency < 1.0f)
            {
                gms.SetColor("dark_red");
                gms.WriteLine(Loc.Get("inn.rest_dark_memories"));
            }
        }
        else
        {
            gms.WriteLine(Loc.Get("inn.rest_full_health"), "white");
        }

        // Fatigue recovery from resting at the inn
        if (!DoorMode.IsOnlineMode && currentPlayer.Fatigue > 0)
        {
            // Table rest lowers fatigue only outside online mode, by up to 15 and never below 0.
            // For example, fatigue 10 drops to 0 and reports 10.
            int oldFatigue = currentPlayer.Fatigue;
            currentPlayer.Fatigue = Math.Max(0, currentPlayer.Fatigue - 15);
            int fatigueReduced = oldFatigue - currentPlayer.Fatigue;
            if (fatigueReduced > 0)
                gms.WriteLine(Loc.Get("inn.rest_fatigue_reduced", fatigueReduced), "bright_green");
        }

        // Mental recovery - inn rest table with social atmosphere
        int oldMental = currentPlayer.Mental;
        // oldMental is taken before ApplyInnTable runs so ReportGain can show the change. The live
        // NPCs at this location are passed in as the social company.
        UsurperRemake.Systems.MentalUi.ReportGain(gms, currentPlayer, oldMental,
            UsurperRemake.Systems.MentalSystem.ApplyInnTable(currentPlayer, GetLiveNPCsAtLocation()));

        // Check for available dreams to experience during rest
        var dreamSystem = UsurperRemake.Systems.DreamSystem.Instance;
        // When a dream is returned it is shown line by line with pauses, and ExperienceDream is
        // called with its Id only after the display. Both branches end with a key press; the
        // no-dream branch waits an extra two seconds first.
        var dream = dreamSystem.GetDreamForRest(currentPlayer, 0);

        if (dream != null)
        {
            await Pacing.Wait(1500);
            gms.WriteLine("");
            gms.SetColor("dark_magenta");
            gms.WriteLine(Loc.Get("inn.rest_dream_begins"));
            gms.WriteLine("");
            await Pacing.Wait(1500);

            // Show dream content with dramatic pacing
            gms.SetColor("bright_magenta");
            gms.WriteLine($"=== {dream.LocTitle()} ===");
            gms.WriteLine("");

            gms.SetColor("magenta");
            foreach (var line in dream.LocContentLines())
            {
                gms.WriteLine($"  {line}");
                await Pacing.Wait(1200);
            }

            if (!string.IsNullOrEmpty(dream.PhilosophicalHint))
            {
                gms.WriteLine("");
                gms.SetColor("dark_cyan");
                gms.WriteLine($"  ({dream.LocHintText()})");
            }

            gms.WriteLine("");
            dreamSystem.ExperienceDream(dream.Id);
            await gms.PressAnyKey();
        }
        else
        {
            await Pacing.Wait(2000);
            await gms.PressAnyKey();
        }
    }

    // ==================== SLEEP AT INN (Advance to next morning) ====================

    /// <summary>
    /// Allows the player to skip ahead to the next morning at the inn
    /// This advances the game day and refreshes their status
    /// </summary>
    private async Task SleepAtInn()
    {
        // Sleeping is offline-only; in online mode, or with no player, it returns silently.
        if (DoorMode.IsOnlineMode || currentPlayer == null)
            return;

        // Reject if it is too early to rest for the night
        if (!DailySystemManager.CanRestForNight(currentPlayer))
        {
            // When DailySystemManager says it is too early, the player sees a notice and nothing
            // else changes.
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("inn.sleep_not_late"));
            await gms.WaitForKey();
            return;
        }

        gms.WriteLine("");
        gms.WriteLine(Loc.Get("inn.sleep_room_shown"), "gray");
        await Pacing.Wait(1500);
        gms.WriteLine(Loc.Get("inn.sleep_settle_in"), "gray");
        await Pacing.Wait(1500);

        // Calculate full restoration with murder taint penalty
        float healEfficiency = currentPlayer.MurderWeight >= 6 ? 0.5f :
                               currentPlayer.MurderWeight >= 3 ? 0.75f : 1.0f;

        // Unlike table rest, sleep restores the full missing amount times efficiency, with no
        // halving. For example, MaxHP 200 with HP 50 at 0.5 restores 75. Combat stamina is
        // restored the same way.
        long hpRestore = (long)((currentPlayer.MaxHP - currentPlayer.HP) * healEfficiency);
        long manaRestore = (long)((currentPlayer.MaxMana - currentPlayer.Mana) * healEfficiency);
        long staminaRestore = (long)((currentPlayer.MaxCombatStamina - currentPlayer.CurrentCombatStamina) * healEfficiency);

        // Restore status and resources
        currentPlayer.HP = Math.Min(currentPlayer.MaxHP, currentPlayer.HP + hpRestore);
        // The clamps keep each value within its maximum.
        currentPlayer.Mana = Math.Min(currentPlayer.MaxMana, currentPlayer.Mana + manaRestore);
        currentPlayer.CurrentCombatStamina = Math.Min(currentPlayer.MaxCombatStamina, currentPlayer.CurrentCombatStamina + staminaRestore);

        // Refill party potions and restore party HP
        UsurperRemake.Systems.CompanionSystem.Instance?.RefillAllPartyPotions(currentPlayer);
        // A missing companion system counts as 0 restored, so the party message shows only when
        // some party HP came back.
        if ((UsurperRemake.Systems.CompanionSystem.Instance?.RestoreAllPartyHP(currentPlayer) ?? 0) > 0)
        {
            gms.SetColor("green");
            gms.WriteLine(Loc.Get("companion.party_rested"));
        }

        // Show murder taint effect
        if (currentPlayer.MurderWeight >= 3)
        {
            // Uses the same threshold, 3, at which efficiency first drops below 1.0.
            gms.WriteLine(Loc.Get("inn.sleep_dark_memories"), "dark_red");
        }

        // Show what was restored
        if (healEfficiency >= 1.0f)
        {
            // At full efficiency only a general message is shown. Otherwise the amounts and the
            // percentage (75 or 50) are shown, with the mana or stamina figure chosen by
            // IsManaClass.
            gms.SetColor("bright_green");
            gms.WriteLine(Loc.Get("inn.sleep_refreshed"));
        }
        else
        {
            gms.SetColor("green");
            if (currentPlayer.IsManaClass)
                gms.WriteLine(Loc.Get("inn.sleep_recover_mana", hpRestore, manaRestore, (int)(healEfficiency * 100)));
            else
                gms.WriteLine(Loc.Get("inn.sleep_recover_stamina", hpRestore, staminaRestore, (int)(healEfficiency * 100)));
        }

        // Check for dreams (chance based)
        var dreamSystem = UsurperRemake.Systems.DreamSystem.Instance;
        // Unlike table rest, the dream is followed by no key press; the flow goes straight on to
        // the mental gain and the new day.
        var dream = dreamSystem.GetDreamForRest(currentPlayer, 0);

        if (dream != null)
        {
            await Pacing.Wait(1500);
            gms.WriteLine("");
            gms.SetColor("dark_magenta");
            gms.WriteLine(Loc.Get("inn.sleep_dreams_unfold"));
            gms.WriteLine("");
            await Pacing.Wait(1500);

            gms.SetColor("bright_magenta");
            gms.WriteLine($"=== {dream.LocTitle()} ===");
            gms.WriteLine("");

            gms.SetColor("magenta");
            foreach (var line in dream.LocContentLines())
            {
                gms.WriteLine($"  {line}");
                await Pacing.Wait(1200);
            }

            if (!string.IsNullOrEmpty(dream.PhilosophicalHint))
            {
                gms.WriteLine("");
                gms.SetColor("dark_cyan");
                gms.WriteLine($"  ({dream.LocHintText()})");
            }

            gms.WriteLine("");
            dreamSystem.ExperienceDream(dream.Id);
        }

        // Mental recovery - resting at the inn refreshes the mind
        int oldMental = currentPlayer.Mental;
        // Sleep gives a flat +15 mental through MentalSystem.Change, applied before the day
        // advances.
        UsurperRemake.Systems.MentalUi.ReportGain(gms, currentPlayer, oldMental,
            UsurperRemake.Systems.MentalSystem.Change(currentPlayer, 15));

        gms.WriteLine("");
        gms.SetColor("gray");
        gms.WriteLine(Loc.Get("inn.sleep_drift_off"));
        await Pacing.Wait(2000);

        // Advance to next day's morning (this updates CurrentDay, IsNewDay, etc.)
        await DailySystemManager.Instance.RestAndAdvanceToMorning(currentPlayer);

        gms.SetColor("yellow");
        // CurrentDay is read after RestAndAdvanceToMorning, so it shows the new day's number.
        gms.WriteLine(Loc.Get("inn.sleep_new_day", DailySystemManager.Instance.CurrentDay));
        await Pacing.Wait(1500);

        await gms.WaitForKey();
    }
}
