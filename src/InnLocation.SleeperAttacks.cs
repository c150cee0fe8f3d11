/*
 * Lets the current player attack guests asleep at the inn: NPCs listed by the world simulator, and
 * other accounts listed by the SQL save backend. It also defines the column layout used to print
 * skill rows. AttackInnSleeper builds a numbered target list and filters it by team, marriage or
 * lover ties, and a five-level band, then hands the choice to the NPC or player path. The player
 * path fights the sleeper's stored guards in order and saves their losses and wounds, then fights
 * a character built from the victim's save. A win takes gold, one item and experience, marks the
 * sleeper dead, and writes a log entry and mail in the victim's language. EmitElectronEvents
 * pushes location, stats and the inn menu to the GUI bridge.
 */
using UsurperRemake;
using UsurperRemake.BBS;
using UsurperRemake.Items;
using UsurperRemake.Systems;
using UsurperRemake.Utils;
using UsurperRemake.UI;
using Spectre.Console;
using System.Text.Json;

namespace UsurperRemake.Locations;

/// <summary>
/// Inn location for Usurper
/// </summary>
public partial class InnLocation : BaseLocation
{
    /// <summary>
    /// Column widths for one skill row (tag, name, cost, level), with the description starting
    /// after them.
    /// </summary>
    internal sealed record SkillLayout(int TagWidth, int NameWidth, int CostWidth, int LevelWidth)
    {
        /// <summary>
        /// Every row fits in 79 characters, and wrapped description lines are indented by
        /// ContinuationIndent.
        /// </summary>
        internal const int Width = 79;
        internal const int ContinuationIndent = 8;

        /// <summary>
        /// The tag column is the longer of the on/off labels plus 2, names are at least 24 wide and
        /// levels at least 5; cost is the widest cost text. DefaultIfEmpty(0) keeps Max from
        /// throwing when there are no rows.
        /// </summary>
        internal static SkillLayout For(IEnumerable<(string name, string cost, string level)> rows)
        {
            // Materialized once so the three width passes don't enumerate the source three times.
            var all = rows.ToList();
            return new SkillLayout(
                Math.Max(Loc.Get("inn.skill_off").Length, Loc.Get("inn.skill_on").Length) + 2,
                Math.Max(24, all.Select(r => r.name.Length).DefaultIfEmpty(0).Max()),
                all.Select(r => r.cost.Length).DefaultIfEmpty(0).Max(),
                Math.Max(5, all.Select(r => r.level.Length).DefaultIfEmpty(0).Max()));
        }

        /// <summary>
        /// Fixed 7-character prefix plus each width and its separator. Example: tag 8, name 24,
        /// cost 4, level 5 gives 7+8+1+24+1+4+2+5+2 = 54, leaving 25 columns of 79 for the
        /// description.
        /// </summary>
        internal int DescColumn => 7 + TagWidth + 1 + NameWidth + 1 + CostWidth + 2 + LevelWidth + 2;

        /// <summary>
        /// Puts as many whole words as fit after DescColumn on the first line, and word-wraps the
        /// rest to Width minus ContinuationIndent.
        /// </summary>
        internal (string head, List<string> cont) SplitDescription(string desc)
        {
            int room = Width - DescColumn;
            // A null description becomes empty, giving an empty head and no continuation lines;
            // repeated spaces produce no empty words.
            var words = (desc ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);

            int take = 0, used = 0;
            // Every word after the first also costs a separating space. With under 12 columns of
            // room, nothing goes on the first line. The first word that doesn't fit ends the line,
            // even if later words are shorter. Example with room 25: "Deals heavy fire damage to
            // foes" adds 5, 11, 16, 23, then 26 exceeds 25, so the head is "Deals heavy fire
            // damage".
            while (room >= 12 && take < words.Length && used + (take > 0 ? 1 : 0) + words[take].Length <= room)
            {
                used += (take > 0 ? 1 : 0) + words[take].Length;
                take++;
            }
            string head = string.Join(" ", words.Take(take));

            // rest is null only when every word fit on the first line; continuation is then an
            // empty list.
            var rest = take < words.Length
                ? string.Join(" ", words.Skip(take))
                : null;
            var cont = rest != null
                ? UIHelper.WordWrap(rest, Width - ContinuationIndent, 0)
                : new List<string>();

            return (head, cont);
        }
    }

    /// <summary>
    /// Calculate guard hire cost, rising by half the base cost for each guard already hired.
    /// </summary>
    private static int GetGuardCost(int baseCost, float levelMultiplier, int guardsAlreadyHired)
        => (int)(baseCost * levelMultiplier * (1f + 0.5f * guardsAlreadyHired));
    // Display names for the random sleep-attack guards.
    private static readonly string[] GuardNameKeys = new[] { "inn.guard_rookie", "inn.guard_veteran", "inn.guard_elite", "inn.guard_hound", "inn.guard_troll", "inn.guard_drake", "inn.guard_default" };

    /// <summary>Attack a sleeping NPC or player staying at the inn.</summary>
    private async Task AttackInnSleeper()
    {
        // Sleeper lists come only from the SQL backend; with any other backend the attack is
        // refused.
        var backend = SaveSystem.Instance.Backend as SqlSaveBackend;
        if (backend == null)
        {
            terminal.WriteLine(Loc.Get("inn.atk_not_available"), "gray");
            await Pacing.Wait(1000);
            return;
        }

        // Gather NPCs sleeping at the inn
        var sleepingNPCNames = WorldSimulator.GetSleepingNPCsAt("inn");

        // Gather sleeping online players at this location
        var allSleepers = await backend.GetSleepingPlayers();
        // Keeps live inn sleepers and drops the attacker's own account, compared
        // case-insensitively; a null online username compares against an empty string.
        var sleepingPlayers = allSleepers
            .Where(s => s.SleepLocation == "inn" && !s.IsDead)
            .Where(s => !s.Username.Equals(DoorMode.OnlineUsername ?? "", StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Nothing to show when both lists are empty.
        if (sleepingNPCNames.Count == 0 && sleepingPlayers.Count == 0)
        {
            terminal.WriteLine(Loc.Get("inn.atk_no_sleepers"), "gray");
            await Pacing.Wait(1500);
            return;
        }

        // Filter to safe targets (no team, not spouse, reasonable level)
        terminal.ClearScreen();
        terminal.SetColor("bright_red");
        terminal.WriteLine(Loc.Get("inn.atk_sleeping_guests"));
        terminal.WriteLine("");

        // Fallbacks when no player is loaded: no team, Name2 then Name1, level 1.
        var myTeam = currentPlayer?.Team ?? "";
        var myName = currentPlayer?.Name2 ?? currentPlayer?.Name1 ?? "";
        int myLevel = currentPlayer?.Level ?? 1;

        // List position matches the number printed beside each target, because each entry is added
        // right after printing with targets.Count + 1.
        var targets = new List<(string name, bool isNPC)>();

        foreach (var npcName in sleepingNPCNames)
        {
            var npc = NPCSpawnSystem.Instance.GetNPCByName(npcName);
            // Three nested filters: not on the attacker's team (skipped when the attacker has
            // none), not the attacker's spouse or lover, and level within 5 either way. Example: a
            // level 10 attacker sees NPCs of level 5 to 15. An NPC the spawn system can't find
            // passes every filter and is listed without a level.
            if (npc == null || string.IsNullOrEmpty(myTeam) || !myTeam.Equals(npc.Team, StringComparison.OrdinalIgnoreCase))
            {
                if (npc == null || (!npc.SpouseName.Equals(myName, StringComparison.OrdinalIgnoreCase) && !RelationshipSystem.IsMarriedOrLover(npc, myName)))
                {
                    if (npc == null || Math.Abs(npc.Level - myLevel) <= 5)
                    {
                        var levelInfo = npc != null ? $" ({Loc.Get("inn.sleeper_level", npc.Level)})" : "";
                        var sleeperLabel = $"{npcName}{levelInfo} [{Loc.Get("inn.sleeping_npc")}]";
                        foreach (var row in SleeperRows(targets.Count + 1, sleeperLabel))
                            terminal.WriteLine(row, "yellow");
                        targets.Add((npcName, true));
                    }
                }
            }
        }

        foreach (var sp in sleepingPlayers)
        {
            // Each sleeping player's level comes from their save; a missing save counts as level
            // 1.
            var data = await backend.ReadGameData(sp.Username);
            int targetLevel = data?.Player?.Level ?? 1;
            if (Math.Abs(targetLevel - myLevel) <= 5)
            {
                int guardCount = 0;
                // The guard count is the number of elements in the stored JSON array; unparseable
                // or missing JSON leaves it at 0.
                try { guardCount = System.Text.Json.JsonSerializer.Deserialize<List<object>>(sp.GuardsJson)?.Count ?? 0; } catch { }
                var guardInfo = guardCount > 0 ? $" [{Loc.Get(guardCount == 1 ? "inn.sleeper_guard" : "inn.sleeper_guards", guardCount)}]" : "";
                var playerLabel = $"{sp.Username} ({Loc.Get("inn.sleeper_level", targetLevel)}){guardInfo} [{Loc.Get("inn.sleeping_player")}]";
                foreach (var row in SleeperRows(targets.Count + 1, playerLabel))
                    terminal.WriteLine(row, "red");
                targets.Add((sp.Username, false));
            }
        }

        terminal.SetColor("white");
        var input = await terminal.GetInput(Loc.Get("inn.atk_who_attack"));
        // Blank input cancels without a message.
        if (string.IsNullOrWhiteSpace(input)) return;

        (string? name, bool isNPC) selected = default;
        // An in-range number selects by position; anything else, including an out-of-range number,
        // is tried as an exact case-insensitive name.
        if (int.TryParse(input, out int idx) && idx >= 1 && idx <= targets.Count)
            selected = targets[idx - 1];
        else
        {
            var match = targets.FirstOrDefault(t => t.name.Equals(input, StringComparison.OrdinalIgnoreCase));
            // The default tuple has a null name, which is how "no match" is detected below.
            if (match.name != null) selected = match;
        }

        if (selected.name == null)
        {
            terminal.WriteLine(Loc.Get("inn.atk_no_such_sleeper"), "red");
            await Pacing.Wait(1000);
            return;
        }

        if (selected.isNPC)
        {
            // NPC and player targets are handled by separate routines; only the player path needs
            // the backend.
            await AttackInnSleepingNPC(selected.name);
        }
        else
        {
            await AttackInnSleepingPlayer(backend, selected.name);
        }
    }

    /// <summary>Attack a sleeping player's vacant body at the inn.</summary>
    private async Task AttackInnSleepingPlayer(SqlSaveBackend backend, string targetUsername)
    {
        var rng = Random.Shared;

        // Get target's save data
        var allSleepers = await backend.GetSleepingPlayers();
        var target = allSleepers.FirstOrDefault(s => s.Username.Equals(targetUsername, StringComparison.OrdinalIgnoreCase));
        if (target == null) return;

        var victimSave = await backend.ReadGameData(target.Username);
        if (victimSave?.Player == null)
        {
            terminal.WriteLine(Loc.Get("inn.atk_cant_load"), "red");
            await Pacing.Wait(1000);
            return;
        }

        terminal.ClearScreen();
        terminal.SetColor("bright_red");
        terminal.WriteLine(Loc.Get("inn.atk_sneak_toward", target.Username));
        await Pacing.Wait(1500);

        // Check sleeping guards first — a sleeping account still has its bodyguards.
        bool guardsRepelled = false;
        // Each guard is (type, stored name, current HP, max HP).
        var guards = ParseAttackGuards(target.GuardsJson);
        int victimLevel = victimSave.Player.Level;

        // Guards are fought in stored order, and the first guard that isn't beaten ends the
        // attempt.
        for (int gi = 0; gi < guards.Count; gi++)
        {
            var (gType, gStoredName, gHp, gMaxHp) = guards[gi];
            string gName = GuardName(gType, gStoredName);

            terminal.SetColor("yellow");
            terminal.WriteLine(Loc.Get("inn.atk_guard_blocks", GameConfig.ArticulateForLanguage(gName, true)));
            await Pacing.Wait(1000);

            // HP persists across attacks: a beaten-down guard fights as wounded, not at the original
            // per-level-scaled HpBase — otherwise "remaining guards" re-fight at full strength.
            var guardChar = HeadlessCombatResolver.CreateGuardCharacter(gType, gHp, victimLevel, rng);
            if (!string.IsNullOrEmpty(gStoredName))
                guardChar.Name2 = gStoredName; // preserve the original permanent internal name

            var guardEngine = new CombatEngine(terminal);
            var guardResult = await guardEngine.PlayerVsPlayer(currentPlayer, guardChar,
                isAttackerOnline: true, isDefenderOnline: true);

            if (guardResult.Outcome == CombatOutcome.Victory)
            {
                terminal.SetColor("green");
                terminal.WriteLine(Loc.Get("inn.atk_cut_down_guard", gName));
                // Removing the beaten guard and stepping gi back keeps the loop on the next guard.
                guards.RemoveAt(gi);
                gi--;
                await Pacing.Wait(1000);
            }
            else
            {
                terminal.SetColor("red");
                terminal.WriteLine(Loc.Get("inn.atk_guard_repels", gName));
                // HP is floored at 1 so a guard that held the line is never saved with zero HP.
                int remainingHp = (int)Math.Max(1, guardChar.HP);
                guards[gi] = (gType, gStoredName, remainingHp, gMaxHp); // wounded, not reset to full HpBase
                guardsRepelled = true;
                await Pacing.Wait(2000);
                break;
            }
        }

        // Persist remaining guards
        await backend.UpdateSleeperGuards(target.Username, AttackedGuardsJson(guards));

        // A repelled attack logs only the attacker's name and outcome; the sleeper is never
        // fought.
        if (guardsRepelled)
        {
            string repellEnvelope = JsonSerializer.Serialize(new
            {
                Msg = currentPlayer!.Name2,
                W = "player",
                O = "guards_repelled",
            });
            await backend.AppendSleepAttackLog(target.Username, repellEnvelope);
            await terminal.WaitForKeyPress();
            return;
        }

        // Guards down — create victim character
        var victim = PlayerCharacterLoader.CreateFromSaveData(victimSave.Player, target.Username, false, victimSave.StorySystems);
        // Gold is captured and zeroed on the combat copy; the amount taken is computed from the
        // captured value.
        var victimGold = victim.Gold;
        victim.Gold = 0;

        // The defense boost scales strength and defence by 1.5, truncated: 101 becomes 151.
        if (target.InnDefenseBoost)
        {
            victim.Strength = (long)(victim.Strength * 1.5);
            victim.Defence = (long)(victim.Defence * 1.5);
        }

        terminal.SetColor("bright_red");
        terminal.WriteLine(Loc.Get("inn.atk_reach_target", target.Username));
        await Pacing.Wait(1000);

        // The alignment change is applied before the fight, whatever its outcome.
        AlignmentSystem.Instance.ChangeAlignment(currentPlayer!, 30, false, "inn.attack_online_player");

        var combatEngine = new CombatEngine(terminal);
        var result = await combatEngine.PlayerVsPlayer(currentPlayer!, victim,
            isAttackerOnline: true, isDefenderOnline: true);

        if (result.Outcome == CombatOutcome.Victory)
        {
            // The item is stolen first, which writes the victim's save.
            var (stolenItemName, stolenItemFamily) = await StealRandomItem(backend, target.Username, victimSave);

            // Half the victim's gold, truncated: 1,001 gold yields 500.
            long goldStolen = (long)(victimGold * 0.5f);
            if (goldStolen > 0)
            {
                currentPlayer!.Gold += goldStolen;
                // The attacker is credited in memory and the same amount is taken from the
                // victim's stored account.
                await backend.DeductGoldFromPlayer(target.Username, goldStolen);
                terminal.WriteLine(Loc.Get("inn.atk_steal_gold", goldStolen.ToString("N0")), "yellow");
            }

            if (stolenItemName != null)
            {
                terminal.WriteLine(Loc.Get("inn.atk_steal_item", ItemNames.DisplayIn(GameConfig.Language, stolenItemName, stolenItemFamily)), "yellow");
            }

            // Ten percent of the experience in the save as loaded: 12,345 yields 1,234. This runs
            // after the item theft because DeductXPFromPlayer re-reads the save. Writing the older
            // saveData afterwards would bring the old experience back.
            long xpLoss = (long)(victimSave.Player.Experience * 10L / 100.0);
            if (xpLoss > 0)
            {
                await DeductXPFromPlayer(backend, target.Username, xpLoss);
            }

            // Dead sleepers are skipped by the IsDead filter in AttackInnSleeper.
            await backend.MarkSleepingPlayerDead(target.Username);

            // Log entry with attacker name, outcome code, gold, item name (null when none) and
            // experience lost.
            string attackEnvelope = JsonSerializer.Serialize(new
            {
                Msg = currentPlayer.Name2,
                W = "player",
                O = "attacker_won",
                G = goldStolen,
                I = (object?)stolenItemName,
                X = xpLoss,
            });
            await backend.AppendSleepAttackLog(target.Username, attackEnvelope);

            // Notify victim — localized per their own language
            var murderer = currentPlayer.Name2;
            // The mail body is built by the callback for the recipient's own language.
            await backend.SendMessageToKeyLocalized(murderer, target.Username, "sleep_attack",
                lang => SleepMurderMail(lang, murderer, goldStolen, stolenItemName, stolenItemFamily));

            terminal.SetColor("dark_red");
            terminal.WriteLine(Loc.Get("inn.atk_leave_body", target.Username));
            await Pacing.Wait(2000);
        }
        else
        {
            terminal.SetColor("cyan");
            terminal.WriteLine(Loc.Get("inn.atk_player_fought_off", target.Username));
            // Losing or fleeing leaves the attacker with at least 1 HP.
            if (currentPlayer.HP <= 0) currentPlayer.HP = 1;
            await Pacing.Wait(2000);
        }

        await terminal.WaitForKeyPress();
    }
    
    /// <summary>Steal a random piece of dynamic equipment from a victim's save data</summary>
    /// <returns>(StolenItemName, Family) or (null, null) if nothing was stolen</returns>
    private async Task<(string? StolenItemName, string? Family)> StealRandomItem(SqlSaveBackend backend, string username,
        SaveGameData saveData)
    {
        // Picks uniformly among dynamic equipment entries with a non-empty name. It unequips that
        // item if worn, removes it and writes the whole save. Any exception returns (null, null),
        // so the attack goes on without an item.
        var rng = Random.Shared;
        try
        {
            // Collect candidate names from DynamicEquipment.
            var victim = saveData.Player;
            if (victim == null) return (null, null);

            var itemPool = new List<(int Index, string Name)>();

            if (victim.DynamicEquipment != null)
                for (int i = 0; i < victim.DynamicEquipment.Count; i++)
                    if (victim.DynamicEquipment[i] is { Name: { Length: > 0 } name })
                        itemPool.Add((i, name));

            if (itemPool.Count == 0) return (null, null);

            var (pickedIndex, pickedName) = itemPool[rng.Next(itemPool.Count)];

            // The index recorded in the pool still points at the same entry because nothing has
            // been removed yet.
            var stolenEquip = victim.DynamicEquipment![pickedIndex];
            if (victim.EquippedItems != null)
            {
                // The first slot holding the item's Id is cleared; FirstOrDefault(-1) yields -1
                // when the item isn't worn.
                int slotToUnequip = victim.EquippedItems
                    .Where(kvp => kvp.Value == stolenEquip.Id)
                    .Select(kvp => kvp.Key)
                    .FirstOrDefault(-1);
                if (slotToUnequip >= 0)
                    victim.EquippedItems.Remove(slotToUnequip);
            }
            victim.DynamicEquipment.RemoveAt(pickedIndex);

            // saveData was changed in place, so writing it also keeps the caller's copy consistent
            // with storage.
            await backend.WriteGameData(username, saveData);
            return (pickedName, stolenEquip.Family);
        }
        catch { }

        return (null, null);
    }

    /// <summary>Deduct XP from a sleeping player's save</summary>
    private async Task DeductXPFromPlayer(SqlSaveBackend backend, string username, long xpLoss)
    {
        // Experience is floored at 0: 500 XP with a loss of 800 becomes 0. A failed read or write
        // is ignored.
        try
        {
            var data = await backend.ReadGameData(username);
            if (data?.Player != null)
            {
                data.Player.Experience = Math.Max(0, data.Player.Experience - xpLoss);
                await backend.WriteGameData(username, data);
            }
        }
        catch { }
    }

    // ==================== ELECTRON GUI METHODS ====================

    private void EmitElectronEvents()
    {
        // Nothing is emitted without a current player.
        var player = GetCurrentPlayer();
        if (player == null) return;

        ElectronBridge.EmitLocation(Loc.Get("inn.header"), Loc.Get("inn.desc_dimly_lit"), "");
        // Mana classes report mana with stamina as zero; other classes report Stamina and
        // BaseStamina with mana as zero.
        var isMana = player is Player innPlayer && innPlayer.IsManaClass;
        ElectronBridge.EmitStats(
            player.HP, player.MaxHP,
            isMana ? player.Mana : 0, isMana ? player.MaxMana : 0,
            isMana ? 0 : player.Stamina, isMana ? 0 : player.BaseStamina,
            player.Gold, player.Level, player.ClassName, player.Race.ToString(),
            player.DisplayName);

        // Inn menu entries in display order, each with a key letter, localized label, category and
        // icon.
        var menu = new List<ElectronBridge.MenuItemData>
        {
            new() { Key = "S", Label = Loc.Get("inn.electron_sleep"), Category = "service", Icon = "sleep" },
            new() { Key = "C", Label = Loc.Get("inn.companions"), Category = "social", Icon = "companions" },
            new() { Key = "T", Label = Loc.Get("inn.bbs_talk"), Category = "social", Icon = "talk" },
            new() { Key = "D", Label = Loc.Get("inn.bbs_drink"), Category = "social", Icon = "drink" },
            new() { Key = "G", Label = Loc.Get("inn.bbs_gambling"), Category = "social", Icon = "gambling" },
            new() { Key = "B", Label = Loc.Get("inn.electron_brawl"), Category = "combat", Icon = "brawl" },
            new() { Key = "M", Label = Loc.Get("inn.electron_mingle"), Category = "social", Icon = "mingle" },
            new() { Key = "Z", Label = Loc.Get("inn.electron_sparring"), Category = "combat", Icon = "spar" },
            new() { Key = "R", Label = Loc.Get("ui.return"), Category = "navigate", Icon = "back" }
        };

        ElectronBridge.EmitMenu(menu);
        // Sends the NPCs present here after the menu.
        EmitNPCsInLocationToElectron();
    }
}
