/*
 * Shared helpers for game locations: a party inventory viewer, header, divider and menu writers
 * that switch to plain lines when screen reader mode is on, a paged list picker, storage for the
 * terminal font choice, and the talk-to-NPC flow. Every screen writes through gms, and text comes
 * from Loc.Get keys. The inventory viewer leads into the per-member bag screen, which moves items
 * to the player and then saves. PickFromList and TalkToNPC both number rows from 1, treat 0 as
 * cancel and map the number back to a list index. The chat, rumor and dungeon-advice methods print
 * NPC dialogue and wait for a key.
 */
using Spectre.Console;
using UsurperRemake;
using UsurperRemake.UI;
using UsurperRemake.Systems;
using UsurperRemake.BBS;
using UsurperRemake.Items;
using UsurperRemake.Procedural;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UsurperRemake.Locations;

/// <summary>
/// Base class for all locations in the game with common methods and properties
/// </summary>
public abstract partial class BaseLocation
{
    /// <summary>
    /// Whether output goes to a screen reader: the session's flag or the player's own setting.
    /// With neither, output falls back to the visual layout.
    /// </summary>
    protected bool IsScreenReader => UsurperRemake.Server.SessionContext.Current?.IsScreenReader == true || (currentPlayer?.ScreenReaderMode ?? false);

    /// <summary>
    /// Viewer for the whole active party's inventories, reachable from the Team menu.
    /// Lists each member with an item count and opens that member's bag on selection.
    /// </summary>
    protected async Task ShowPartyInventoryViewer(List<Character> partyMembers)
    {
        // A null list becomes empty so the filter cannot throw. Null entries, grouped players and
        // echoes are then removed, so only the remaining members are numbered and selectable.
        partyMembers ??= new List<Character>();
        partyMembers = partyMembers.Where(m => m != null && !m.IsGroupedPlayer && !m.IsEcho).ToList();

        // If filtering leaves nobody, a message is shown and the method returns without opening
        // the menu loop.
        if (partyMembers.Count == 0)
        {
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("party_inv.no_members"));
            await gms.PressAnyKey();
            return;
        }

        // The loop redraws the member list after each bag visit, so item counts reflect any
        // take-backs. Only Q or empty input leaves.
        while (true)
        {
            gms.ClearScreen();
            WriteBoxHeader(Loc.Get("party_inv.header"), "bright_cyan", 60);
            gms.WriteLine("");
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("party_inv.subtitle"));
            gms.WriteLine("");

            for (int i = 0; i < partyMembers.Count; i++)
            {
                var member = partyMembers[i];
                // A member with a null Inventory is shown as having zero items rather than
                // throwing.
                int itemCount = member.Inventory?.Count ?? 0;

                gms.SetColor("bright_yellow");
                gms.Write($"  {i + 1}. ");
                gms.SetColor("white");
                gms.Write($"{member.DisplayName,-24}");
                gms.SetColor("gray");
                gms.Write($" {Loc.Get("ui.level")} {member.Level,-3} ");
                if (itemCount == 0)
                {
                    gms.SetColor("dark_gray");
                    gms.WriteLine(Loc.Get("party_inv.empty_count"));
                }
                else
                {
                    // More than ten items is highlighted. For example, 11 items prints bright
                    // green and 10 prints cyan.
                    gms.SetColor(itemCount > 10 ? "bright_green" : "cyan");
                    gms.WriteLine(Loc.Get("party_inv.item_count", itemCount));
                }
            }

            gms.WriteLine("");
            gms.SetColor("cyan");
            gms.WriteLine(Loc.Get("party_inv.select_member"));
            gms.WriteLine("");
            gms.Write(Loc.Get("ui.your_choice"));
            gms.SetColor("white");
            // Trimming and uppercasing let "q " or "q" cancel the same as "Q".
            var choice = (await gms.ReadLineAsync()).Trim().ToUpper();

            if (choice == "Q" || string.IsNullOrEmpty(choice))
                return;

            // Rows are numbered from 1 on screen. Non-numeric or out-of-range input shows a
            // warning, pauses and redraws the list.
            if (!int.TryParse(choice, out int memberIdx) || memberIdx < 1 || memberIdx > partyMembers.Count)
            {
                gms.SetColor("yellow");
                gms.WriteLine(Loc.Get("ui.invalid_choice"));
                await Pacing.Wait(900);
                continue;
            }

            // memberIdx - 1 turns the shown number back into a list index, so choice "2" opens
            // partyMembers[1].
            await ShowSinglePartyMemberInventory(partyMembers[memberIdx - 1]);
        }
    }

    /// <summary>
    /// One member's bag. Taking an item back needs room in the player's inventory;
    /// when there is none it says so instead of silently failing.
    /// </summary>
    private async Task ShowSinglePartyMemberInventory(Character member)
    {
        // The inventory is re-read on every pass, so the list renumbers after each take. Once the
        // bag is empty, the next pass returns.
        while (true)
        {
            gms.ClearScreen();
            WriteBoxHeader(Loc.Get("party_inv.member_header", member.DisplayName), "bright_cyan", 60);
            gms.WriteLine("");

            // A null inventory is treated as empty, which leads to the early return below.
            var inv = member.Inventory ?? new List<Item>();
            if (inv.Count == 0)
            {
                gms.SetColor("gray");
                gms.WriteLine(Loc.Get("party_inv.empty_inventory", member.DisplayName));
                gms.WriteLine("");
                await gms.PressAnyKey();
                return;
            }

            for (int i = 0; i < inv.Count; i++)
            {
                var item = inv[i];
                // Unidentified items are listed by LootGenerator's unidentified name instead of
                // ItemNames.Display.
                string name = item.IsIdentified ? ItemNames.Display(item) : LootGenerator.GetUnidentifiedName(item);
                gms.SetColor("bright_yellow");
                gms.Write($"  {i + 1,2}. ");
                gms.SetColor(item.IsCursed ? "bright_red" : "white");
                gms.Write($"{name,-34}");
                gms.SetColor("gray");
                // A value of zero or less leaves out the price column. N0 adds group separators,
                // so 12345 prints right-aligned in 8 characters as "12,345g" under an English
                // culture.
                if (item.Value > 0)
                    gms.Write($" {item.Value,8:N0}g");
                if (item.IsCursed)
                {
                    gms.SetColor("bright_red");
                    gms.Write(" [" + Loc.Get("ui.cursed") + "]");
                }
                gms.WriteLine("");
            }

            gms.WriteLine("");
            gms.SetColor("cyan");
            gms.WriteLine(Loc.Get("party_inv.take_prompt"));
            gms.WriteLine("");
            gms.Write(Loc.Get("ui.your_choice"));
            gms.SetColor("white");
            var choice = (await gms.ReadLineAsync()).Trim().ToUpper();

            if (choice == "Q" || string.IsNullOrEmpty(choice))
                return;

            if (!int.TryParse(choice, out int itemIdx) || itemIdx < 1 || itemIdx > inv.Count)
            {
                gms.SetColor("yellow");
                gms.WriteLine(Loc.Get("ui.invalid_choice"));
                await Pacing.Wait(900);
                continue;
            }

            var taken = inv[itemIdx - 1];
            // The full-inventory check runs before anything is removed, so a refused take leaves
            // both inventories unchanged and loops back.
            if (currentPlayer.IsInventoryFull)
            {
                gms.SetColor("red");
                gms.WriteLine(Loc.Get("party_inv.player_inventory_full"));
                await Pacing.Wait(1500);
                continue;
            }

            // The same item object is removed from the member and added to the player. The log
            // line below reports the member's remaining count after removal.
            member.Inventory.Remove(taken);
            currentPlayer.Inventory.Add(taken);
            string invLogTag = member is NPC ? "NPC_BAG" : "COMPANION_BAG";
            DebugLogger.Instance.LogInfo(invLogTag, $"PartyInv TAKE-BACK ← {member.DisplayName}: \"{taken.Name}\" (bag remaining: {member.Inventory.Count})");
            gms.SetColor("bright_green");
            string takenName = taken.IsIdentified ? ItemNames.Display(taken) : LootGenerator.GetUnidentifiedName(taken);
            UsurperRemake.UI.UIHelper.WriteRow(gms, Loc.Get("party_inv.taken", takenName, member.DisplayName));
            // The member's own living copy, not just the saved character.
            CombatEngine.SyncNPCTeammateToActiveNPCs(member);
            SaveSystem.Instance.ResetAutoSaveThrottle();
            // The autosave runs after the move and the NPC sync, so it sees the item already in
            // the player's inventory.
            await SaveSystem.Instance.AutoSave(currentPlayer);
            // In online mode, also persist the shared state so the take-back is not lost.
            if (DoorMode.IsOnlineMode && OnlineStateManager.Instance != null)
            {
                try
                {
                    await OnlineStateManager.Instance.SaveAllSharedState();
                }
                catch (Exception ex)
                {
                    // A failed shared-state save is only logged. The move has already happened in
                    // memory, and the loop carries on.
                    DebugLogger.Instance.LogError("PARTYINV", "SaveAllSharedState failed after take-back: " + ex.Message);
                }
            }
            await Pacing.Wait(1200);
        }
    }

    /// <summary>
    /// Builds the MenuCells grid rows used by the location menus, trimming each label's incidental
    /// padding (the visual columns come from the grid, not from hand-padded strings).
    /// </summary>
    internal static List<List<(string key, string label)>> MenuCells(params (string key, string label)[][] rows) =>
        rows.Select(r => r.Select(c => (c.key, c.label.Trim())).ToList()).ToList();

    /// <summary>
    /// Each cell prints as " [key] label" followed by the pad spaces that MenuGridRows gives for
    /// that cell, and each grid row ends with a newline. If keyColor is null or returns null for a
    /// key, that key is drawn bright yellow.
    /// </summary>
    protected void WriteMenuCells(List<List<(string key, string label)>> rows, Func<string, string>? keyColor = null)
    {
        // Grid the item cells; column layout comes from HealerLocation.MenuGridRows.
        var table = HealerLocation.MenuGridRows(rows, MaxRowWidth);
        foreach (var row in table)
        {
            foreach (var (key, label, pad) in row)
            {
                gms.SetColor("darkgray");
                gms.Write(" [");
                gms.SetColor(keyColor?.Invoke(key) ?? "bright_yellow");
                gms.Write(key);
                gms.SetColor("darkgray");
                gms.Write("]");
                gms.SetColor("white");
                gms.Write(" " + label + new string(' ', pad));
            }
            gms.WriteLine("");
        }
    }

    protected void WriteBoxHeader(string title, string color = "bright_cyan", int width = 78)
    {
        // In screen reader mode only the title line is written, with no color and no box
        // characters.
        if (IsScreenReader)
        {
            gms.WriteLine(title);
        }
        else
        {
            gms.SetColor(color);
            gms.WriteLine("╔" + new string('═', width) + "╗");
            // Centering puts any odd leftover space on the right. With width 60, a 17-character
            // title gives padding (60 - 17) / 2 = 21 on the left and 60 - 17 - 21 = 22 on the
            // right.
            int padding = (width - title.Length) / 2;
            int rightPadding = width - title.Length - padding;
            gms.WriteLine($"║{new string(' ', padding)}{title}{new string(' ', rightPadding)}║");
            gms.WriteLine("╚" + new string('═', width) + "╝");
        }
    }
    
    /// <summary>
    /// Write a section header that works for both visual and screen reader modes
    /// </summary>
    protected void WriteSectionHeader(string title, string color = "white")
    {
        // Screen readers get the bare title. Visual mode wraps it in "═══" marks in the given
        // color.
        if (IsScreenReader)
        {
            gms.WriteLine(title);
        }
        else
        {
            gms.SetColor(color);
            gms.WriteLine($"═══ {title} ═══");
        }
    }
    
    /// <summary>
    /// Write a divider line (skipped in screen reader mode)
    /// </summary>
    protected void WriteDivider(int width = 78, string color = "darkgray")
    {
        // In screen reader mode nothing is written, not even an empty line, so callers that rely
        // on the divider for spacing get none there.
        if (!IsScreenReader)
        {
            gms.SetColor(color);
            gms.WriteLine(new string('─', width));
        }
    }
    
    /// <summary>
    /// Write a thick divider line
    /// </summary>
    protected void WriteThickDivider(int width = 78, string color = "darkgray")
    {
        if (!IsScreenReader)
        {
            gms.SetColor(color);
            gms.WriteLine(new string('═', width));
        }
    }

    // Screen reader menu helper - writes simple "Key. Action" format without color codes or brackets
    protected void WriteSRMenuOption(string key, string label, bool available = true, string keyColor = "bright_yellow")
    {
        // In screen reader mode the available flag is ignored, so unavailable options read the
        // same as available ones.
        if (IsScreenReader)
        {
            gms.WriteLine($"{key}. {label}");
        }
        else
        {
            // In visual mode an unavailable option dims both its key and its label to dark gray,
            // overriding keyColor.
            var textColor = available ? "white" : "dark_gray";
            var actualKeyColor = available ? keyColor : "dark_gray"; // Use dark_gray for unavailable options
            gms.SetColor("darkgray");
            gms.Write("[");
            gms.SetColor(actualKeyColor);
            gms.Write(key);
            gms.SetColor("darkgray");
            gms.Write("] ");
            gms.SetColor(textColor);
            gms.WriteLine(label);
        }
    }

    // Generic row pager for compact selection lists (recruit pool, dead party...).
    // It never reorders, so it is safe to re-derive `items` on every call.
    // Letters N/P page, numbers select by ON-SCREEN position, a bare name narrows.
    // Returns null on cancel.
    protected internal async Task<T?> PickFromList<T>(
        IReadOnlyList<T> items, Func<T, string> rowFormatter, Func<T, string> nameSelector,
        string titleKey, Func<T, string>? rowColor = null, params object[] titleArgs) where T : class
    {
        // A null or empty list returns null immediately, the same result as a cancel, without
        // drawing anything.
        if (items == null || items.Count == 0)
            return null;

        // all is a fixed copy of the input. shown is the subset currently listed, and filter is
        // non-null only while a name search has narrowed shown.
        var all = items.ToList();
        var shown = all;
        string? filter = null;
        int pageIndex = 0;

        while (true)
        {
            // Ceiling division with PickListPageSize as the page size: with a page size
            // of 10, 23 rows give (23 + 9) / 10 = 3 pages. Max keeps at least one page.
            int totalPages = Math.Max(1, (shown.Count + PickListPageSize - 1) / PickListPageSize);
            // Clamping keeps pageIndex valid after shown shrinks to fewer pages.
            pageIndex = Math.Clamp(pageIndex, 0, totalPages - 1);
            var pageItems = shown.Skip(pageIndex * PickListPageSize).Take(PickListPageSize).ToList();

            gms.ClearScreen();
            WriteSectionHeader(Loc.Get(titleKey, titleArgs), "bright_cyan");
            gms.WriteLine("");
            if (filter != null)
            {
                gms.SetColor("white");
                gms.WriteLine(Loc.Get("base.pick_matching", filter));
                gms.WriteLine("");
            }
            for (int i = 0; i < pageItems.Count; i++)
            {
                // Numbers run on across pages. With a page size of 10, the first row on page 2 is
                // 11, which equals its index in shown plus one, so selection can index shown
                // directly.
                int number = pageIndex * PickListPageSize + i + 1;
                gms.SetColor(rowColor?.Invoke(pageItems[i]) ?? "white");
                gms.WriteLine(IsScreenReader
                    ? $"  {number}. {rowFormatter(pageItems[i])}"
                    : $"  [{number}] {rowFormatter(pageItems[i])}");
            }
            gms.WriteLine("");
            if (totalPages > 1)
            {
                gms.SetColor("darkgray");
                // The footer arguments are the first and last row numbers on the page, the total,
                // the page and the page count. With 23 rows on page 3 of 3 they are 21, 23, 23, 3,
                // 3.
                gms.WriteLine(Loc.Get("team.recruit_page_footer",
                    pageIndex * PickListPageSize + 1,
                    pageIndex * PickListPageSize + pageItems.Count,
                    shown.Count, pageIndex + 1, totalPages));
            }
            // Show that 0 cancels, in the same form as the numbered rows.
            gms.SetColor("bright_yellow");
            gms.WriteLine(IsScreenReader ? "0. " + Loc.Get("ui.cancel") : "[0] " + Loc.Get("ui.cancel"));
            gms.WriteLine("");

            var input = await gms.GetInput(Loc.Get(totalPages > 1 ? "base.pick_nav_pages" : "base.pick_nav"));
            var key = (input ?? "").Trim();
            // Empty input while a filter is active clears the filter and returns to the full list.
            // Only a second empty input cancels.
            if (key.Length == 0 && filter != null)
            {
                shown = all;
                filter = null;
                pageIndex = 0;
                continue;
            }
            if (key.Length == 0 || key == "0")
                return null;

            string keyUpper = key.ToUpperInvariant();
            // N and P count as paging only when there is more than one page, and N on the last
            // page stays put. On a single page they fall through and are searched as names.
            if (keyUpper == "N" && totalPages > 1) { if (pageIndex + 1 < totalPages) pageIndex++; continue; }
            if (keyUpper == "P" && totalPages > 1) { if (pageIndex > 0) pageIndex--; continue; }

            // Any shown number selects, even one on another page: typing 15 on page 1 of 23 rows
            // returns shown[14]. Out-of-range numbers show a message and redraw.
            if (int.TryParse(key, out int selection))
            {
                if (selection >= 1 && selection <= shown.Count)
                    return shown[selection - 1];
                gms.SetColor("gray");
                gms.WriteLine(Loc.Get("base.pick_no_number", selection, shown.Count));
                await gms.PressAnyKey();
                continue;
            }

            // Name matching always searches all rather than shown, so a new search starts from the
            // full list. A null name counts as empty. The first unique hit wins, in this order:
            // exact case-sensitive, exact case-insensitive, prefix. A substring search runs only
            // when no prefix matched.
            var exact = all.Where(x => string.Equals(nameSelector(x) ?? "", key, StringComparison.Ordinal)).ToList();
            if (exact.Count == 1)
                return exact[0];
            var exactCi = all.Where(x => string.Equals(nameSelector(x) ?? "", key, StringComparison.OrdinalIgnoreCase)).ToList();
            if (exactCi.Count == 1)
                return exactCi[0];
            // For example, with "Ann" and "Anna", input "Ann" returns Ann by exact match, while
            // "an" matches both by prefix and narrows the list.
            var byPrefix = all.Where(x => (nameSelector(x) ?? "").StartsWith(key, StringComparison.OrdinalIgnoreCase)).ToList();
            if (byPrefix.Count == 0)
                byPrefix = all.Where(x => (nameSelector(x) ?? "").Contains(key, StringComparison.OrdinalIgnoreCase)).ToList();
            if (byPrefix.Count == 1)
                return byPrefix[0];
            if (byPrefix.Count == 0)
            {
                gms.SetColor("gray");
                gms.WriteLine(Loc.Get("base.pick_no_match", key));
                await gms.PressAnyKey();
                continue;
            }
            // Narrowed to several: those become the displayed list so the chosen number
            // maps back to the row the player saw.
            shown = byPrefix;
            filter = key;
            pageIndex = 0;
        }
    }

    internal static bool IsRunningInWezTerm()
    {
        // TERM_PROGRAM is compared case-insensitively. If it is unset, GetEnvironmentVariable
        // returns null and the result is false.
        return string.Equals(Environment.GetEnvironmentVariable("TERM_PROGRAM"), "WezTerm", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads the saved terminal font choice next to the executable; defaults to JetBrains Mono.
    /// </summary>
    internal static string ReadCurrentFont()
    {
        try
        {
            // The file sits in AppContext.BaseDirectory. A missing file, whitespace-only contents
            // or a read error all fall through to the default font.
            string path = System.IO.Path.Combine(AppContext.BaseDirectory, "font-choice.txt");
            if (System.IO.File.Exists(path))
            {
                string font = System.IO.File.ReadAllText(path).Trim();
                if (!string.IsNullOrEmpty(font))
                    return font;
            }
        }
        catch (Exception ex)
        {
            DebugLogger.Instance.LogError("LOCATION", "[ReadCurrentFont] Failed to read font-choice.txt: " + ex.Message);
        }
        return "JetBrains Mono";
    }

    /// <summary>
    /// Saves the terminal font choice next to the executable.
    /// </summary>
    internal static void WriteTerminalFont(string fontName)
    {
        try
        {
            // Any existing choice is overwritten. Errors are only logged, so the caller gets no
            // signal that the write failed.
            System.IO.File.WriteAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "font-choice.txt"), fontName);
        }
        catch (Exception ex)
        {
            DebugLogger.Instance.LogError("LOCATION", "[WriteTerminalFont] Failed to write font-choice.txt: " + ex.Message);
        }
    }

    protected virtual async Task TalkToNPC()
    {
        // The list joins LocationNPCs that are not special, pass IsAlive and are not IsDead with
        // non-special live NPCs from GetLiveNPCsAtLocation. Entries are de-duplicated by Name2,
        // keeping the LocationNPCs entry.
        var liveNPCs = GetLiveNPCsAtLocation();
        var allNPCs = new List<NPC>(LocationNPCs.Where(n => !n.IsSpecialNPC && n.IsAlive && !n.IsDead));
        foreach (var npc in liveNPCs)
        {
            if (!npc.IsSpecialNPC && !allNPCs.Any(n => n.Name2 == npc.Name2))
                allNPCs.Add(npc);
        }

        if (allNPCs.Count == 0)
        {
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("base.no_one_to_talk"));
            await Pacing.Wait(1500);
            return;
        }

        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("base.people_nearby"), "bright_cyan", 78);
        gms.WriteLine("");
        gms.SetColor("yellow");
        gms.WriteLine("  " + Loc.Get("base.who_talk_to"));
        gms.WriteLine("");

        for (int i = 0; i < allNPCs.Count; i++)
        {
            var npc = allNPCs[i];
            // The relationship level picks the name color, the label and an optional extra tag
            // shown in bright red.
            int relationLevel = RelationshipSystem.GetRelationshipStatus(currentPlayer, npc);
            var (relationColor, relationText, relationExtra) = GetRelationshipDisplayInfo(relationLevel);

            gms.SetColor("white");
            gms.Write("  [");
            gms.SetColor("bright_yellow");
            gms.Write($"{i + 1}");
            gms.SetColor("white");
            gms.Write("] ");
            gms.SetColor(relationColor);
            gms.Write(npc.Name2 ?? "");
            gms.SetColor("gray");
            gms.Write($" - {Loc.Get("base.guard_level")} {npc.Level} {npc.ClassName}");
            gms.Write(" [");
            gms.SetColor(relationColor);
            gms.Write(relationText);
            if (!string.IsNullOrEmpty(relationExtra))
            {
                gms.SetColor("bright_red");
                gms.Write(" " + relationExtra);
            }
            gms.SetColor("gray");
            gms.WriteLine("]");
        }

        gms.WriteLine("");
        gms.SetColor("white");
        gms.Write("  [");
        gms.SetColor("bright_yellow");
        gms.Write("0");
        gms.SetColor("white");
        gms.WriteLine("] " + Loc.Get("base.never_mind"));
        gms.WriteLine("");

        var choice = await gms.GetInput(Loc.Get("base.talk_to_who"));
        // A valid number opens InteractWithNPC. "0" leaves silently, and any other input,
        // including null, prints the "decide not to talk" message first.
        if (int.TryParse(choice, out int selection) && selection >= 1 && selection <= allNPCs.Count)
        {
            await InteractWithNPC(allNPCs[selection - 1]);
        }
        else if (choice != "0")
        {
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("base.decide_not_talk"));
            await Pacing.Wait(1000);
        }
    }

    /// <summary>
    /// Small talk with an NPC: one or two lines of chatter, then a small relationship gain.
    /// </summary>
    private async Task ChatWithNPC(NPC npc)
    {
        // IsInConversation stays set for the whole exchange, and the finally block clears it even
        // if output or a wait throws.
        npc.IsInConversation = true;
        try
        {
            gms.WriteLine("");
            var player = currentPlayer as Player;
            string smallTalk = npc.GetSmallTalk(player);
            gms.SetColor("yellow");
            gms.WriteLine("  " + Loc.Get("base.npc_says", npc.Name2));
            gms.SetColor("white");
            foreach (var line in NPCDialogueGenerator.QuotedRows(smallTalk))
                gms.WriteLine(line);
            await Pacing.Wait(800);

            // Sometimes the NPC has a little more to say
            if (Random.Shared.NextDouble() < 0.5)
            {
                await Pacing.Wait(600);
                string moreTalk = npc.GetSmallTalk(player);
                if (moreTalk != smallTalk)
                {
                    foreach (var line in NPCDialogueGenerator.QuotedRows(moreTalk))
                        gms.WriteLine(line);
                    await Pacing.Wait(600);
                }
            }

            // mentalBefore is read before ApplyFriendTalk runs as an argument, so ReportGain can
            // compare the old Mental value with the result.
            RelationshipSystem.UpdateRelationship(currentPlayer, npc, 1, 1);
            int mentalBefore = currentPlayer.Mental;
            UsurperRemake.Systems.MentalUi.ReportGain(gms, currentPlayer, mentalBefore, UsurperRemake.Systems.MentalSystem.ApplyFriendTalk(currentPlayer, npc));
            gms.WriteLine("");
            await gms.PressAnyKey();
        }
        finally
        {
            npc.IsInConversation = false;
        }
    }

    private string[] GenerateNPCChat(NPC npc)
    {
        var chats = new List<string[]>();

        // Warrior, Magician, Cleric and Assassin each get two class-specific line sets. Every
        // other class gets the two default sets.
        switch (npc.Class)
        {
            case CharacterClass.Warrior:
                chats.Add(new[] { Loc.Get("base.chat_warrior_1a"), Loc.Get("base.chat_warrior_1b") });
                chats.Add(new[] { Loc.Get("base.chat_warrior_2a"), Loc.Get("base.chat_warrior_2b") });
                break;
            case CharacterClass.Magician:
                chats.Add(new[] { Loc.Get("base.chat_magician_1a"), Loc.Get("base.chat_magician_1b") });
                chats.Add(new[] { Loc.Get("base.chat_magician_2a"), Loc.Get("base.chat_magician_2b") });
                break;
            case CharacterClass.Cleric:
                chats.Add(new[] { Loc.Get("base.chat_cleric_1a"), Loc.Get("base.chat_cleric_1b") });
                chats.Add(new[] { Loc.Get("base.chat_cleric_2a"), Loc.Get("base.chat_cleric_2b") });
                break;
            case CharacterClass.Assassin:
                chats.Add(new[] { Loc.Get("base.chat_assassin_1a"), Loc.Get("base.chat_assassin_1b") });
                chats.Add(new[] { Loc.Get("base.chat_assassin_2a"), Loc.Get("base.chat_assassin_2b") });
                break;
            default:
                chats.Add(new[] { Loc.Get("base.chat_default_1a"), Loc.Get("base.chat_default_1b") });
                chats.Add(new[] { Loc.Get("base.chat_default_2a"), Loc.Get("base.chat_default_2b") });
                break;
        }

        // Strongly aligned NPCs get an extra alignment-flavoured line
        if (npc.Darkness > npc.Chivalry + 500)
        {
            chats.Add(new[] { Loc.Get("base.chat_evil_1"), Loc.Get("base.chat_evil_2"), Loc.Get("base.chat_evil_3") });
        }
        else if (npc.Chivalry > npc.Darkness + 500)
        {
            chats.Add(new[] { Loc.Get("base.chat_good_1"), Loc.Get("base.chat_good_2") });
        }

        // The whole set of lines is returned: two lines for class sets, three for evil, two for
        // good. A strongly aligned NPC draws its alignment set one time in three.
        return chats[Random.Shared.Next(chats.Count)];
    }

    private async Task AskForRumors(NPC npc)
    {
        gms.WriteLine("");
        gms.SetColor("cyan");
        gms.WriteLine("  " + Loc.Get("base.ask_rumors_to", npc.Name2));
        gms.WriteLine("");

        // GetRumors builds a fresh array of 15 localized rumors on each call, and one is picked
        // with equal odds.
        var rumors = GetRumors();
        var rumor = rumors[Random.Shared.Next(rumors.Length)];

        gms.SetColor("yellow");
        gms.WriteLine("  " + Loc.Get("base.npc_whispers", npc.Name2));
        gms.SetColor("white");
        gms.WriteLine($"  \"{rumor}\"");
        gms.WriteLine("");

        await gms.PressAnyKey();
    }

    /// <summary>
    /// The localized strings are looked up each call, so the result follows the current language
    /// setting of Loc.
    /// </summary>
    private string[] GetRumors()
    {
        return new string[]
        {
            Loc.Get("base.rumor_seals"),
            Loc.Get("base.rumor_old_gods"),
            Loc.Get("base.rumor_stranger"),
            Loc.Get("base.rumor_king"),
            Loc.Get("base.rumor_creature"),
            Loc.Get("base.rumor_lower_levels"),
            Loc.Get("base.rumor_dark_alley"),
            Loc.Get("base.rumor_temple"),
            Loc.Get("base.rumor_castle"),
            Loc.Get("base.rumor_wave"),
            Loc.Get("base.rumor_manwe"),
            Loc.Get("base.rumor_healers"),
            Loc.Get("base.rumor_team"),
            Loc.Get("base.rumor_veloura"),
            Loc.Get("base.rumor_npc_items")
        };
    }

    private async Task AskAboutDungeons(NPC npc)
    {
        gms.WriteLine("");
        gms.SetColor("cyan");
        gms.WriteLine("  " + Loc.Get("base.ask_dungeons_to", npc.Name2));
        gms.WriteLine("");

        gms.SetColor("yellow");
        gms.WriteLine("  " + Loc.Get("base.npc_says", npc.Name2));
        gms.SetColor("white");

        // Advice depends on the level gap. With the player at level 5, an NPC at 16 says "not
        // ready". An NPC at 15 gives the upper-floors advice with floor Math.Min(15, 10) = 10. An
        // NPC at level 5 or below says the player is experienced.
        if (npc.Level > currentPlayer.Level + 10)
        {
            gms.WriteLine("  \"" + Loc.Get("base.dungeon_not_ready") + "\"");
            gms.WriteLine("  \"" + Loc.Get("base.dungeon_get_stronger", currentPlayer.Level) + "\"");
        }
        else if (npc.Level > currentPlayer.Level)
        {
            gms.WriteLine("  \"" + Loc.Get("base.dungeon_upper_ok") + "\"");
            gms.WriteLine("  \"" + Loc.Get("base.dungeon_watch_floor", Math.Min(npc.Level, 10)) + "\"");
        }
        else
        {
            gms.WriteLine("  \"" + Loc.Get("base.dungeon_you_experienced") + "\"");
            gms.WriteLine("  \"" + Loc.Get("base.dungeon_good_luck") + "\"");
        }
        gms.WriteLine("");

        await gms.PressAnyKey();
    }
}
