using UsurperRemake.Systems;
using UsurperRemake.Procedural;
using UsurperRemake.Locations;

namespace UsurperRemake.Locations;

/// <summary>
/// Modern Dungeon Location System
/// Provides complete dungeon interface using existing BaseLocation framework
/// </summary>
public partial class DungeonLocation : BaseLocation
{
    /// <summary>
    /// Make camp in the current room. Camping is allowed once per floor.
    /// </summary>
    private async Task RestInRoom()
    {
        var player = GetCurrentPlayer();

        if (!GameConfig.ScreenReaderMode)
        {
            gms.ClearScreen();
        }

        gms.SetColor("green");
        gms.WriteLine(Loc.Get("dungeon.make_camp"));
        gms.WriteLine("");
        await UsurperRemake.Pacing.Wait(1500);

        // Despair scales recovery
        player.OnRest();
        // The heavier threshold is tested first. Weight 6 or more halves recovery, 3 up to 6 gives
        // three quarters, and anything below 3 gives full recovery.
        float recoveryScale = 1f;
        if (player.MurderWeight >= 6f) recoveryScale = 0.5f;
        else if (player.MurderWeight >= 3f) recoveryScale = 0.75f;

        // Solo room resting: recover 25% of max stats
        long hpRecovered = (long)((player.MaxHP / 4L) * recoveryScale);
        // Integer division happens before scaling. With MaxHP 203 and a scale of 0.75, 203/4 = 50
        // and 50 × 0.75 = 37.5, truncated to 37. The message reports this computed amount even
        // when the MaxHP cap lets in less.
        player.HP = Math.Min(player.MaxHP, player.HP + hpRecovered);

        long manaRecovered = (long)((player.MaxMana / 4L) * recoveryScale);
        player.Mana = Math.Min(player.MaxMana, player.Mana + manaRecovered);

        // Combat stamina recovery
        long stmRecovered = (long)((player.MaxCombatStamina / 4L) * recoveryScale);
        player.CurrentCombatStamina = Math.Min(player.MaxCombatStamina, player.CurrentCombatStamina + stmRecovered);

        gms.WriteLine(Loc.Get("dungeon.recover_hp", hpRecovered));
        if (manaRecovered > 0)
            gms.WriteLine(Loc.Get("dungeon.recover_mana", manaRecovered));
        if (stmRecovered > 0)
            gms.WriteLine(Loc.Get("dungeon.recover_stamina", stmRecovered));

        // Group recovery: each group member recovers 25% of their own max stats.
        if (teammates.Count > 0)
        {
            foreach (var ally in PresentTeammates())
            {
                if (ally != null && ally.IsAlive)
                {
                    // Allies always get the unscaled quarter; the player's MurderWeight does not
                    // reduce their recovery.
                    long allyHp = ally.MaxHP / 4;
                    long allyMana = ally.MaxMana / 4;
                    long allyStm = ally.MaxCombatStamina / 4;
                    ally.HP = Math.Min(ally.MaxHP, ally.HP + allyHp);
                    ally.Mana = Math.Min(ally.MaxMana, ally.Mana + allyMana);
                    ally.CurrentCombatStamina = Math.Min(ally.MaxCombatStamina, ally.CurrentCombatStamina + allyStm);
                    UsurperRemake.Server.GmcpBridge.EmitVitalsToFollower(ally);
                    if (ally.IsGroupedPlayer)
                    {
                        // A missing username looks up an empty name. If no session is found, the
                        // ally still heals but gets no message.
                        var session = UsurperRemake.Server.GroupSystem.GetSession(ally.GroupPlayerUsername ?? "");
                        if (session != null)
                        {
                            var recov = new System.Text.StringBuilder();
                            // Raw ANSI escapes are used because this text goes into another
                            // player's session queue, not through gms colours.
                            recov.AppendLine("\u001b[32m  The group makes camp in a defensible position...\u001b[0m");
                            recov.AppendLine($"\u001b[32m  You recover {allyHp:N0} hit points.\u001b[0m");
                            if (allyMana > 0) recov.AppendLine($"\u001b[32m  You recover {allyMana:N0} mana.\u001b[0m");
                            if (allyStm > 0) recov.AppendLine($"\u001b[32m  You recover {allyStm:N0} stamina.\u001b[0m");
                            recov.Append($"\u001b[36m  HP: {ally.HP}/{ally.MaxHP}  MP: {ally.Mana}/{ally.MaxMana}  ST: {ally.CurrentCombatStamina}/{ally.MaxCombatStamina}\u001b[0m");
                            session.EnqueueMessage(recov.ToString());
                        }
                    }
                }
            }
        }
        
        // This warning appears only when MurderWeight actually reduced the player's recovery.
        if (recoveryScale < 1f)
        {
            gms.SetColor("dark_red");
            gms.WriteLine(Loc.Get("dungeon.troubled_rest"));
        }
        
        gms.WriteLine("");
        gms.SetColor("cyan");
        gms.WriteLine($"{Loc.Get("combat.bar_hp")}: {player.HP}/{player.MaxHP}  {Loc.Get("combat.bar_mp")}: {player.Mana}/{player.MaxMana}  {Loc.Get("combat.bar_st")}: {player.CurrentCombatStamina}/{player.MaxCombatStamina}");
        
        // Camping provides mental recovery
        ApplyRestMentalRecovery(6);
        // Recording the rest on the floor state is what ChangeDungeonLevel later reads back into
        // hasCampedThisFloor.
        MarkRestedOnThisFloor(player);
        gms.SetColor("gray");
        gms.WriteLine(Loc.Get("dungeon.rest_once_per_floor"));

        // Camping advances time (2 hours) and reduces fatigue
        if (!UsurperRemake.BBS.DoorMode.IsOnlineMode)
        {
            // Offline only: camping takes 120 game minutes.
            DailySystemManager.Instance.AdvanceGameTime(player, 120);
            int prevFatigue = player.Fatigue;
            // Fatigue is lowered by 10 and never drops below 0.
            player.Fatigue = Math.Max(0, player.Fatigue - 10);
            // The message appears only when some fatigue was actually removed.
            if (prevFatigue > 0 && player.Fatigue < prevFatigue)
            {
                gms.WriteLine(Loc.Get("dungeon.fatigue_reduced", prevFatigue - player.Fatigue), "bright_green");
            }
        }

        // Try to show a dream
        var dream = DreamSystem.Instance.GetDreamForRest(player, currentDungeonLevel);
        if (dream != null)
        {
            gms.WriteLine("");
            gms.SetColor("dark_magenta");
            gms.WriteLine(Loc.Get("dungeon.dream_takes_shape"));
            gms.WriteLine("");
            await UsurperRemake.Pacing.Wait(1500);

            gms.SetColor("bright_magenta");
            gms.WriteLine("=== " + dream.LocTitle() + " ===");
            gms.WriteLine("");
            gms.SetColor("magenta");
            foreach (var line in dream.LocContentLines())
            {
                gms.WriteLine("  " + line);
                await UsurperRemake.Pacing.Wait(1200);
            }
            if (!string.IsNullOrEmpty(dream.PhilosophicalHint))
            {
                gms.WriteLine("");
                gms.SetColor("dark_cyan");
                gms.WriteLine("  (" + dream.LocHintText() + ")");
            }

            gms.WriteLine("");
            // The dream is marked as experienced only after all of its lines have been shown.
            DreamSystem.Instance.ExperienceDream(dream.Id);
        }
        else
        {
            gms.WriteLine("");
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("dungeon.break_camp"));
        }
        
        await UsurperRemake.Pacing.Wait(2500);
        await gms.PressAnyKey();
    }

    /// <summary>Floors you may descend past your own level at the given level.</summary>
    private static int GetFloorReachAllowance(int playerLevel)
    {
        // The bands are checked in order and the first band whose MaxLevel covers the level wins,
        // so they must stay sorted by ascending MaxLevel. Levels above the last band get
        // FloorReachTopAllowance.
        foreach (var (maxLevel, allowance) in FloorReachBands)
        {
            if (playerLevel <= maxLevel) return allowance;
        }
        return FloorReachTopAllowance;
    }

    /// <summary>
    /// Text describing the current floor reach rule, wrapped to the given width.
    /// </summary>
    internal static List<string> FloorReachRuleLines(int width)
    {
        var bands = FloorReachBands;
        // This requires FloorReachBands to hold at least three entries; only the first three are
        // named in the text.
        return HintSystem.WordWrap(Loc.Get("dungeon.reach_rule",
            bands[0].Allowance, bands[0].MaxLevel, bands[1].Allowance, bands[1].MaxLevel, bands[2].Allowance, bands[2].MaxLevel, FloorReachTopAllowance), width);
    }
    
    /// <summary>
    /// Change dungeon level. A previously visited floor is restored when possible,
    /// otherwise a new one is generated.
    /// </summary>
    private async Task ChangeDungeonLevel()
    {
        // Level-based restriction on how deep the player may go
        int playerLevel = GetCurrentPlayer()?.Level ?? 1;
        int reachAllowance = GetFloorReachAllowance(playerLevel);
        // The reach is also capped by maxDungeonLevel. For example, a level-20 player with an
        // allowance of 5 can reach floor 25 unless the dungeon is shallower.
        int maxAccessible = Math.Min(maxDungeonLevel, playerLevel + reachAllowance);
        
        gms.WriteLine("");
        gms.WriteLine(Loc.Get("dungeon.current_level", currentDungeonLevel), "white");
        gms.WriteLine(Loc.Get("dungeon.your_level", playerLevel), "cyan");
        gms.WriteLine(Loc.Get("dungeon.deepest_accessible", maxAccessible, reachAllowance), "yellow");
        
        // Show the reach rule
        foreach (var line in FloorReachRuleLines(77))
        {
            gms.WriteLine("  " + line, "gray");
        }
        gms.WriteLine("");
        
        string input = await gms.GetInput(Loc.Get("dungeon.enter_target_level"));
        
        // Input that matches none of the forms leaves the target unchanged, which ends in the "no
        // level change" message.
        int targetLevel = currentDungeonLevel; // Default to no change
        
        // The "+" and "-" branches must run before the plain parse. int.TryParse would also accept
        // "-3" as an absolute floor -3, but this order makes it mean three floors up from the
        // current one.
        if (input.StartsWith("+") && int.TryParse(input.Substring(1), out int upBy))
        {
            targetLevel = currentDungeonLevel + upBy;
        }
        else if (input.StartsWith("-") && int.TryParse(input.Substring(1), out int downBy))
        {
            targetLevel = currentDungeonLevel - downBy;
        }
        else if (int.TryParse(input, out int absoluteLevel))
        {
            targetLevel = absoluteLevel;
        }

        // Clamp to valid range
        targetLevel = Math.Max(1, Math.Min(maxAccessible, targetLevel));

        // Descending past a pending Old God floor is blocked with a message.
        int requestedTarget = targetLevel;
        // Gating applies only when going deeper. requestedTarget keeps the clamped request so the
        // check below can tell whether the gate cut it short.
        if (targetLevel > currentDungeonLevel)
        {
            var gatePlayer = GetCurrentPlayer();
            if (gatePlayer != null)
                targetLevel = GetMaxAccessibleFloor(gatePlayer, targetLevel);
        }
        // Descent is refused only when the gate leaves no floor below the current one. A partial
        // reduction quietly moves the player to the deepest floor the gate allows.
        if (targetLevel < requestedTarget && targetLevel <= currentDungeonLevel)
        {
            // Name the god blocking the way: the nearest Old God floor between here and the target.
            int blockingFloor = OldGodFloors.OrderBy(f => f).FirstOrDefault(f => f >= currentDungeonLevel && f <= requestedTarget);
            // FirstOrDefault gives 0 when no Old God floor lies in range, and the message then
            // falls back to the generic god name. The range includes the current floor.
            var godName = blockingFloor > 0 ? GetOldGodForFloor(blockingFloor)?.ToString() : null;
            gms.WriteLine("", "red");
            gms.WriteLine(Loc.Get("dungeon.presence_blocks"), "bright_red");
            gms.WriteLine(Loc.Get("dungeon.must_defeat_god_floor", godName ?? Loc.Get("dungeon.an_old_god"), blockingFloor), "yellow");
            gms.WriteLine(Loc.Get("dungeon.may_still_ascend"), "cyan");
            await UsurperRemake.Pacing.Wait(2500);
            return;
        }
        // The floor-clear rule only blocks descent; going up is always allowed.
        if (targetLevel > currentDungeonLevel && RequiresFloorClear() && !IsFloorCleared())
        {
            gms.WriteLine("", "red");
            gms.WriteLine(Loc.Get("dungeon.presence_blocks"), "bright_red");
            gms.WriteLine(Loc.Get("dungeon.must_defeat_old_god_this_floor"), "yellow");
            gms.WriteLine($"({GetRemainingClearInfo()})", "gray");
            gms.WriteLine(Loc.Get("dungeon.may_still_ascend"), "cyan");
            await UsurperRemake.Pacing.Wait(2500);
            return;
        }

        if (targetLevel != currentDungeonLevel)
        {
            // Descending requires confirmation.
            var descendPlayer = GetCurrentPlayer();
            // Declining returns before anything is saved or changed.
            if (targetLevel > currentDungeonLevel
                && !await ConfirmMentalDescent(descendPlayer, false))
            {
                return;
            }

            // Persist the floor we are leaving before loading the destination.
            if (descendPlayer != null)
            {
                // This must run before currentFloor and currentDungeonLevel change, because it
                // saves the floor being left.
                SaveFloorState(descendPlayer);
            }

            int previousLevel = currentDungeonLevel;

            var result = GenerateOrRestoreFloor(descendPlayer, targetLevel);
            currentFloor = result.Floor;
            currentDungeonLevel = targetLevel;

            // Keep the player's location in step with the current floor.
            if (descendPlayer != null)
            {
                descendPlayer.CurrentLocation = $"Dungeon Floor {currentDungeonLevel}";
                descendPlayer.LastDungeonFloor = currentDungeonLevel;
            }

            EndAllWaits();

            // Restored floors keep their explored rooms.
            roomsExploredThisFloor = result.WasRestored
                ? currentFloor.Rooms.Count(r => r.IsExplored)
                : 0;
            // The camp flag comes from the restored floor state, so leaving and returning does not
            // allow a second camp on the same floor.
            hasCampedThisFloor = result.RestedOnThisFloor;

            // Reset counters
            consecutiveMonsterRooms = 0;

            // Log dungeon floor change
            UsurperRemake.Systems.DebugLogger.Instance.LogDungeonFloorChange(
                descendPlayer?.Name ?? "Player", previousLevel, currentDungeonLevel);

            // Quest progress and statistics
            if (descendPlayer != null)
            {
                QuestSystem.OnDungeonFloorReached(descendPlayer, currentDungeonLevel);
                descendPlayer.Statistics?.RecordDungeonLevel(currentDungeonLevel);
            }

            // Show appropriate message based on floor status
            gms.WriteLine(Loc.Get("dungeon.level_set_to", currentDungeonLevel), "green");
            // A newly generated floor is neither restored nor respawned, so it gets only the level
            // line above.
            if (result.WasRestored && !result.DidRespawn)
            {
                // Returning to a previously-visited floor
                gms.WriteLine(Loc.Get("dungeon.continuing_where_left_off"), "bright_green");
            }
            else if (result.DidRespawn)
            {
                // Respawned floor
                gms.WriteLine(Loc.Get("dungeon.new_creatures_emerged"), "yellow");
                BroadcastDungeonRespawn();
            }

            if (descendPlayer != null)
            {
                await CheckFloorStoryEvents(descendPlayer, gms);
            }
        }
        else
        {
            gms.WriteLine(Loc.Get("dungeon.no_level_change"), "gray");
        }
        
        await UsurperRemake.Pacing.Wait(1500);
        RequestRedisplay();
    }
    
    /// <summary>
    /// Explore current level
    /// </summary>
    private async Task ExploreLevel()
    {
        var player = GetCurrentPlayer();
        
        if (!GameConfig.ScreenReaderMode) gms.ClearScreen();
        WriteSectionHeader(Loc.Get("dungeon.section_exploring"), "yellow");
        gms.WriteLine("");
        
        // Always show exploration text - even in screen reader mode
        await ShowExplorationText();
        
        // 90% chance for a monster encounter
        if (dungeonRandom.NextDouble() < 0.90f)
        {
            // NextDouble below 0.90 sends about nine explorations in ten into a fight; the rest
            // become special events.
            await MonsterEncounter();
            await UsurperRemake.Pacing.Wait(1000);
            await gms.PressAnyKey();
        }
        else
        {
            await SpecialEventEncounter();
        }
    }
    
    /// <summary>
    /// Encounter rules for a dungeon room; boss rooms use none.
    /// </summary>
    internal static EncounterRules? RoomEncounterRules(int realFloor, bool bossRoom)
    {
        // Boss rooms get null rules instead of the dungeon defaults.
        if (!bossRoom) return EncounterRules.Dungeon(realFloor);
        return null;
    }

    /// <returns>The announcement naming the elite and its affixes in the given language,
    /// or null when the group has no elite.</returns>
    internal static string? EliteIntro(string lang, IReadOnlyList<Monster> monsters)
    {
        // Only the first elite in the group is announced.
        var elite = monsters.FirstOrDefault(m => m.IsElite);
        if (elite == null) return null;

        var affixes = string.Join(Loc.GetIn(lang, "dungeon.and_separator"), elite.EliteAffixes.Select(affix => Loc.GetIn(lang, $"monster.elite_desc.{affix}")));
        // The key changes with group size: one wording for an elite with company, another for an
        // elite alone.
        return Loc.GetIn(lang, monsters.Count > 1 ? "dungeon.elite_appears" : "dungeon.elite_appears_alone", MonsterNames.DisplayIn(lang, elite), affixes);
    }

    /// <summary>
    /// Name a mixed group by its monsters, each with its count.
    /// </summary>
    internal static string MixedEncounterLine(IReadOnlyList<Monster> monsters, Func<string, string> englishPlural)
    {
        // Grouping by Name keeps first-seen order; the first monster of each group supplies the
        // name form used for the count.
        var groups = monsters.GroupBy(m => m.Name)
            .Select(g => (Count: g.Count(), Sample: g.First()))
            .ToList();

        var msg = new System.Text.StringBuilder(Loc.Get("dungeon.you_face_prefix"));
        for (int i = 0; i < groups.Count; i++)
        {
            // Separators read "A, B and C" for three groups and "A and B" for two. The "and"
            // separator goes only before the last group.
            if (i > 0 && i == groups.Count - 1) msg.Append(Loc.Get("dungeon.and_separator"));
            else if (i > 0) msg.Append(", ");
            msg.Append($"{groups[i].Count} {MonsterNames.Count(groups[i].Count, groups[i].Sample, englishPlural)}");
        }
        return msg.Append('!').ToString();
    }

    internal static void WriteMixedEncounterLine(TerminalEmulator terminal, IReadOnlyList<Monster> monsters, Func<string, string> englishPlural)
    {
        UsurperRemake.UI.UIHelper.WriteRow(terminal, MixedEncounterLine(monsters, englishPlural));
    }

    /// <summary>
    /// Split the wandering-encounter line into rows. Wrapping is measured on the plain
    /// text, and each part keeps its own colour within the row it falls into.
    /// </summary>
    internal static List<List<string>> WanderingEncounterRows(IReadOnlyList<Monster> monsters, Func<string, string> englishPlural)
    {
        var groups = monsters.GroupBy(m => m.Name)
            .Select(g => (Count: g.Count(), Color: g.First().MonsterColor, Sample: g.First()))
            .ToList();

        var parts = new List<(string Text, string? Color)>
        {
            (Loc.Get("dungeon.you_encounter"), null),
        };
        for (int i = 0; i < groups.Count; i++)
        {
            if (i > 0 && i == groups.Count - 1) parts.Add((Loc.Get("dungeon.and_separator"), null));
            else if (i > 0) parts.Add((", ", null));
            parts.Add(($"{groups[i].Count} {MonsterNames.Count(groups[i].Count, groups[i].Sample, englishPlural)}", groups[i].Color));
        }
        parts.Add(("!", null));

        var plain = string.Concat(parts.Select(p => p.Text));
        var rows = UsurperRemake.UI.UIHelper.MessageRows(plain, 79);
        // Colour offsets can only be mapped back when the rows, joined by single spaces, rebuild
        // the plain text exactly. Otherwise, or when everything fits on one row, all coloured
        // parts are written as a single row.
        if (rows.Count == 1 || string.Join(" ", rows) != plain)
        {
            return new List<List<string>> { parts.Select(p => ColorText(p.Text, p.Color)).ToList() };
        }

        var styled = new List<List<string>>();
        int cursor = 0;
        foreach (var row in rows)
        {
            int end = cursor + row.Length;
            int pos = 0;
            var line = new List<string>();
            foreach (var (text, color) in parts)
            {
                // Each part is clipped to its overlap with the current row, so a part that spans a
                // break is split and keeps its colour on both sides.
                int from = Math.Max(pos, cursor);
                int to = Math.Min(pos + text.Length, end);
                if (from < to) line.Add(ColorText(plain[from..to], color));
                pos += text.Length;
            }
            styled.Add(line);
            // The wrapper drops one space at each break, so the next row starts one character past
            // this row's end. For example, "ab cd" split into "ab" and "cd" maps to offsets 0..2
            // and then 3..5.
            cursor = end + 1; // the space swallowed at the break
        }
        return styled;
    }

    internal static void WriteWanderingEncounterLine(TerminalEmulator terminal, IReadOnlyList<Monster> monsters, Func<string, string> englishPlural)
    {
        var rows = WanderingEncounterRows(monsters, englishPlural);
        for (int r = 0; r < rows.Count; r++)
        {
            // A line break is written between rows only, with none after the last row.
            if (r > 0) terminal.WriteLine("");
            foreach (var s in rows[r]) terminal.Write(s);
        }
    }

    /// <summary>
    /// Broadcast text announcing an elite, built per language.
    /// </summary>
    internal static Func<string, string> EliteBroadcast(IReadOnlyList<Monster> monsters)
        => lang => "\u001b[1;35m  " + EliteIntro(lang, monsters) + "\u001b[0m";

    private void WriteEliteIntro(List<Monster> monsters)
    {
        string? intro = EliteIntro(GameConfig.Language, monsters);
        // Groups without an elite print nothing.
        if (intro == null) return;
        gms.SetColor("bright_magenta");
        UsurperRemake.UI.UIHelper.WriteWrapped(gms, intro, "", 79);
    }
    
    /// <summary>
    /// Handle combat encounters in dungeons with new detailed combat system
    /// </summary>
    private async Task MonsterEncounter()
    {
        gms.SetColor("red");
        gms.WriteLine(GameConfig.ScreenReaderMode ?
            Loc.Get("dungeon.monster_encounter_sr") :
            Loc.Get("dungeon.monster_encounter_visual"));
        gms.WriteLine("");

        // Generate monster group(s) for the current dungeon level
        var monsters = MonsterGenerator.GenerateMonsterGroup(currentDungeonLevel, dungeonRandom, MonsterGenerator.OldGodApproachScale(currentDungeonLevel), EncounterRules.Dungeon(currentDungeonLevel));
        var combatEngine = new CombatEngine(gms);

        // A single monster is named directly. Bosses get their own wording, and in English an
        // indefinite article comes before the name.
        if (monsters.Count == 1)
        {
            // Single monster encounter (e.g., boss)
            var monster = monsters[0];
            if (monster.IsBoss)
            {
                gms.SetColor("bright_red");
                // Boss monster names may already include article/title (e.g., "The Troll King")
                string bossDisplayName = GameConfig.Language == "en"
                    ? $"{GameConfig.GetIndefiniteArticle(MonsterNames.Display(monster), true)} {Loc.Get("dungeon.boss_powerful")} [{monster.MonsterColor}]{MonsterNames.Display(monster)}[/]"
                    : $"[{monster.MonsterColor}]{MonsterNames.Display(monster)}[/]"; // Spanish: name already includes article
                gms.WriteLine(GameConfig.ScreenReaderMode
                    ? Loc.Get("dungeon.boss_blocks_path_sr", bossDisplayName)
                    : Loc.Get("dungeon.boss_blocks_path_visual", bossDisplayName));
            }
            else
            {
                gms.SetColor(monster.MonsterColor);
                string monsterDisplayName = GameConfig.Language == "en"
                    ? $"{GameConfig.GetIndefiniteArticle(monster.Name, true)} [{monster.MonsterColor}]{monster.Name}[/]"
                    : $"[{monster.MonsterColor}]{MonsterNames.Display(monster)}[/]"; // Spanish: no English article
                gms.WriteLine(Loc.Get("dungeon.monster_appears", monsterDisplayName));
            }
        }
        else
        {
            // Mixed encounters — name the group by its monsters with their counts.
            var uniqueMonsters = monsters.GroupBy(m => m.Name)
                .Select(g => (Name: g.Key, Count: g.Count(), Color: g.First().MonsterColor, Sample: g.First()))
                .ToList();

            gms.SetColor("yellow");
            if (uniqueMonsters.Count == 1)
            {
                var g = uniqueMonsters[0];
                var label = MonsterNames.Count(g.Count, g.Sample, GetPluralName);
                // When all monsters share one name, the family comes from the first monster. An
                // empty FamilyName selects the wording without a family.
                if (monsters[0].FamilyName != "")
                    gms.Write(Loc.Get("dungeon.encounter_group_family", $"[{g.Color}]{g.Count} {label}[/]", MonsterNames.Family(monsters[0].FamilyName)));
                else
                    gms.Write(Loc.Get("dungeon.encounter_group", $"[{g.Color}]{g.Count} {label}[/]"));
            }
            else
            {
                // Groups with several names go through the wrapped, per-part coloured row writer.
                WriteWanderingEncounterLine(gms, monsters, s => GetPluralName(s));
            }
            gms.WriteLine("");
        }

        WriteEliteIntro(monsters);

        // Show difficulty assessment to help player decide (single or group)
        var player = GetCurrentPlayer();
        ShowDifficultyAssessment(monsters, player);
        gms.WriteLine("");
        await UsurperRemake.Pacing.Wait(2000);

        // Check for divine punishment/blessing modifiers
        var (isPunished, damageMultiplier, _) = await CheckDivinePunishment(player);

        // In grouped dungeon, pass teammates so they fight alongside the player.
        // Divine punishment is applied through the combat engine.
        combatEngine.DivineWrathPct = isPunished ? System.Math.Abs(damageMultiplier) : 0;
        // The divine multiplier is passed as an absolute value, and 0 when the player is not
        // punished.
        var result = await combatEngine.PlayerVsMonsters(player, monsters, teammates, true, false, false);
        // Fallen grouped players are dropped before the temple check, so this happens even when
        // the player dies.
        DropFallenGroupedPlayers();

        // Combat result is already handled internally by CombatEngine
        // (messages, loot, experience are all shown there)

        // If player woke up in temple after death, return them there
        if (result.ShouldReturnToTemple)
        {
            gms.SetColor("yellow");
            gms.WriteLine(Loc.Get("dungeon.awaken_temple"));
            await UsurperRemake.Pacing.Wait(2000);
            await NavigateToLocation(GameLocation.Temple);
        }
    }

    /// <summary>
    /// Show a difficulty assessment column for the encounter to help the player
    /// decide whether to fight or flee. Estimates based on HP ratio and relative strength.
    /// Works for both single monsters and groups.
    /// </summary>
    private void ShowDifficultyAssessment(List<Monster> monsters, Character player)
    {
        // Calculate group totals
        long totalMonsterHP = monsters.Sum(m => m.HP);
        long totalMonsterStr = monsters.Sum(m => m.Strength);
        // The average level is truncated. An empty monster list makes Average throw
        // InvalidOperationException.
        int avgMonsterLevel = (int)monsters.Average(m => m.Level);

        // Calculate player combat power estimate
        long playerPower = player.Strength + player.WeapPow + (player.Level * 5);

        // Calculate monster group power estimate
        long monsterPower = totalMonsterStr + (avgMonsterLevel * 5);

        // Compute difficulty ratio (>1 means player is stronger)
        float powerRatio = monsterPower > 0 ? (float)playerPower / monsterPower : 2.0f;
        // Zero monster power counts as a ratio of 2.0 and zero player MaxHP as 1.0, so neither
        // divides by zero. Example: Strength 50 + WeapPow 30 + level 10 × 5 = 130 against two
        // level-8 monsters with Strength 20 each (40 + 40 = 80) gives 1.625. With 60 monster HP
        // against MaxHP 100, hpRatio is 0.6, which rates as Easy.
        float hpRatio = player.MaxHP > 0 ? (float)totalMonsterHP / player.MaxHP : 1.0f;

        // Determine difficulty label, color, and XP hint.
        string difficultyText;
        string difficultyColor;
        string xpHint;

        // Each monster adds Level^1.5 × 15 before the difficulty multiplier; a level-4 monster
        // gives 8 × 15 = 120. This is shown only as a hint.
        long xpSum = monsters.Sum(m => (long)(Math.Pow(m.Level, 1.5) * 15));
        xpSum = DifficultySystem.ApplyExperienceMultiplier(xpSum);

        // Tiers are tried from easiest down and each needs both conditions, so a high HP ratio
        // pushes even a strong player into a lower tier. Dangerous and Deadly depend on power
        // alone.
        if (powerRatio > 2.0f && hpRatio < 0.5f)
        {
            difficultyText = Loc.Get("dungeon.difficulty_trivial");
            difficultyColor = "darkgray";
            xpHint = Loc.Get("dungeon.xp_hint_not_worth", xpSum);
        }
        else if (powerRatio > 1.5f && hpRatio < 1.0f)
        {
            difficultyText = Loc.Get("dungeon.difficulty_easy");
            difficultyColor = "bright_green";
            xpHint = Loc.Get("dungeon.xp_hint_plain", xpSum);
        }
        else if (powerRatio > 1.0f && hpRatio < 1.5f)
        {
            difficultyText = Loc.Get("dungeon.difficulty_fair");
            difficultyColor = "green";
            xpHint = Loc.Get("dungeon.xp_hint_plain", xpSum);
        }
        else if (powerRatio > 0.7f && hpRatio < 2.5f)
        {
            difficultyText = Loc.Get("dungeon.difficulty_challenging");
            difficultyColor = "yellow";
            xpHint = Loc.Get("dungeon.xp_hint_bring_potions", xpSum);
        }
        else if (powerRatio > 0.5f)
        {
            difficultyText = Loc.Get("dungeon.difficulty_dangerous");
            difficultyColor = "bright_yellow";
            xpHint = Loc.Get("dungeon.xp_hint_high_risk", xpSum);
        }
        else
        {
            difficultyText = Loc.Get("dungeon.difficulty_deadly");
            difficultyColor = "bright_red";
            xpHint = Loc.Get("dungeon.xp_hint_flee", xpSum);
        }

        // Display the assessment as a compact line
        gms.WriteLine("");
        gms.SetColor("gray");
        gms.Write(Loc.Get("dungeon.threat_label"));
        gms.SetColor(difficultyColor);
        gms.Write(difficultyText);
        gms.SetColor("gray");
        gms.WriteLine($"  |  {xpHint}");
    }

    private async Task HandleMagicScroll()
    {
        gms.WriteLine(Loc.Get("dungeon.scroll_found"));
        gms.WriteLine("");
        
        // Random scroll effect for more immersion
        int scrollType = dungeonRandom.Next(3);
        var player = GetCurrentPlayer();
        
        // Next(3) yields 0 to 2, and the same index goes to ExecuteScrollMagic, so each case's
        // text must match the effect with that number.
        switch (scrollType)
        {
            case 0:
                gms.SetColor("bright_white");
                gms.WriteLine(Loc.Get("dungeon.scroll_blessing_words"));
                gms.WriteLine(Loc.Get("dungeon.scroll_blessing_hint"));
                break;
            case 1:
                gms.SetColor("red");
                gms.WriteLine(Loc.Get("dungeon.scroll_undead_words"));
                gms.WriteLine(Loc.Get("dungeon.scroll_undead_hint"));
                break;
            case 2:
                gms.SetColor("cyan");
                gms.WriteLine(Loc.Get("dungeon.scroll_secret_words"));
                gms.WriteLine(Loc.Get("dungeon.scroll_secret_hint"));
                break;
        }
        
        gms.WriteLine("");
        
        if (await gms.AskYesNoAsync(Loc.Get("dungeon.recite_scroll_prompt")))
        {
            await ExecuteScrollMagic(scrollType, player);
        }
        else
        {
            gms.WriteLine(Loc.Get("dungeon.scroll_stored"), "gray");
        }
    }
}
