/*
 * Gives online players a mailbox and a package exchange, both stored through the SQL save backend
 * and keyed by the player's online key. With any other backend the screens return at once. Each
 * menu is a loop that re-reads from the backend on every pass, so reads, deletions, acceptances
 * and returns show straight away. Packages move gold and an item out of one save and into another,
 * and each side saves the game right after its half of the move.
 */
using UsurperRemake.Items;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>The mailbox and the trade packages between online players.</summary>
public abstract partial class BaseLocation
{
    /// <summary>The player's letters: read one (and delete it if wished), or write to another player.</summary>
    protected async Task ShowMailbox()
    {
        if (SaveSystem.Instance.Backend is not SqlSaveBackend backend) return;
        string key = OnlineStateManager.Instance.OnlineKey;
        while (true)
        {
            // Fetched again every pass so that a letter just read or deleted shows its new state.
            var mail = backend.GetMessages(key);
            gms.ClearScreen();
            WriteBoxHeader(Loc.Get("mail.header"), "bright_cyan");
            gms.WriteLine("");
            if (mail.Count == 0) gms.WriteLine("  " + Loc.Get("mail.empty"), "gray");
            for (int i = 0; i < mail.Count; i++)
            {
                // Longer letters are cut for the list: a 50-character text shows its first 40
                // characters plus "...". Unread rows get a star.
                string preview = mail[i].Text.Length > 40 ? mail[i].Text[..40] + "..." : mail[i].Text;
                gms.WriteLine($"  [{i + 1}] {(mail[i].Read ? " " : "*")} {Loc.Get("mail.row", mail[i].From, mail[i].SentAt, preview)}", mail[i].Read ? "gray" : "white");
            }
            gms.WriteLine("");
            string choice = (await gms.GetInput(Loc.Get("mail.prompt"))).Trim().ToUpperInvariant();
            // W writes a letter, a number in range opens that letter, and anything else leaves the
            // mailbox.
            if (choice == "W") await WriteMail(backend);
            else if (int.TryParse(choice, out int n) && n >= 1 && n <= mail.Count)
            {
                var letter = mail[n - 1];
                gms.WriteLine("");
                gms.WriteLine("  " + Loc.Get("mail.from", letter.From, letter.SentAt), "bright_cyan");
                gms.WriteLine("  " + letter.Text, "white");
                gms.WriteLine("");
                // Marked read as soon as it is shown, whether or not it is then deleted.
                backend.MarkMessageRead(letter.Id);
                if (await gms.AskYesNoAsync(Loc.Get("mail.delete_prompt")))
                {
                    backend.DeleteMessage(letter.Id, key);
                    gms.WriteLine(Loc.Get("mail.deleted"), "yellow");
                    await Pacing.Wait(1000);
                }
            }
            else return;
        }
    }

    private async Task WriteMail(SqlSaveBackend backend)
    {
        // An empty name, or later an empty text, cancels without sending anything.
        string name = (await gms.GetInput(Loc.Get("mail.to_prompt"))).Trim();
        if (name.Length == 0) return;
        var toKey = backend.ResolveAccount(name);
        if (toKey == null) { gms.WriteLine(Loc.Get("mail.no_player", name), "red"); await Pacing.Wait(1500); return; }
        string text = (await gms.GetInput(Loc.Get("mail.text_prompt"))).Trim();
        if (text.Length == 0) return;
        // The formatter ignores the language argument, so every recipient sees the text exactly as
        // typed.
        await backend.SendMessageToKeyLocalized(currentPlayer.DisplayName, toKey, "mail", _ => text);
        gms.WriteLine(Loc.Get("mail.sent", name), "bright_green");
        await Pacing.Wait(1000);
    }

    /// <summary>
    /// Packages between players: declined ones come back to the sender by themselves; the player
    /// accepts or declines those waiting, or sends an item and/or gold to another player.
    /// </summary>
    protected async Task ShowTradeMenu()
    {
        if (SaveSystem.Instance.Backend is not SqlSaveBackend backend) return;
        string key = OnlineStateManager.Instance.OnlineKey;
        while (true)
        {
            gms.ClearScreen();
            WriteBoxHeader(Loc.Get("trade.header"), "bright_cyan");
            gms.WriteLine("");
            var packages = backend.GetPackages(key);
            // Packages marked Returned are taken back automatically each time the menu draws. One
            // that cannot be collected, such as an item when the pack is full, stays and is tried
            // again on the next pass.
            foreach (var back in packages.Where(p => p.Returned))
                if (await Collect(backend, key, back.Id, back.Item, back.Gold))
                    gms.WriteLine("  " + Loc.Get("trade.returned", back.From, PackageContents(back.Item, back.Gold)), "yellow");
            // Only packages still waiting for this player are numbered for accept or decline.
            packages = packages.Where(p => !p.Returned).ToList();
            if (packages.Count == 0) gms.WriteLine("  " + Loc.Get("trade.none"), "gray");
            for (int i = 0; i < packages.Count; i++)
                gms.WriteLine($"  [{i + 1}] {Loc.Get("trade.row", packages[i].From, PackageContents(packages[i].Item, packages[i].Gold))}", "white");
            gms.WriteLine("");
            string choice = (await gms.GetInput(Loc.Get("trade.prompt"))).Trim().ToUpperInvariant();
            if (choice == "S") await SendPackage(backend, key);
            else if (int.TryParse(choice, out int n) && n >= 1 && n <= packages.Count)
            {
                var package = packages[n - 1];
                string answer = (await gms.GetInput(Loc.Get("trade.open_prompt"))).Trim().ToUpperInvariant();
                // A accepts through Collect, and D sends the package back through ReturnPackage
                // with this player's name. Any other answer changes nothing.
                if (answer == "A" && await Collect(backend, key, package.Id, package.Item, package.Gold))
                    gms.WriteLine(Loc.Get("trade.accepted", PackageContents(package.Item, package.Gold)), "bright_green");
                else if (answer == "D")
                {
                    backend.ReturnPackage(package.Id, key, currentPlayer.DisplayName);
                    gms.WriteLine(Loc.Get("trade.declined"), "yellow");
                }
                await Pacing.Wait(1000);
            }
            else return;
        }
    }

    /// <summary>Takes a package into the player's pack; false when the pack has no room or the package is gone.</summary>
    private async Task<bool> Collect(SqlSaveBackend backend, string key, long id, Item? item, long gold)
    {
        // Room is checked before TakePackage, so a package whose item cannot fit stays stored.
        // Gold-only packages need no room.
        if (item != null && currentPlayer.IsInventoryFull) { gms.WriteLine("  " + Loc.Get("trade.pack_full"), "red"); return false; }
        // When TakePackage fails, nothing is added to the pack or the purse.
        if (!backend.TakePackage(id, key)) return false;
        if (item != null) currentPlayer.Inventory.Add(item);
        currentPlayer.Gold += gold;
        // Saved at once so what the player now holds matches the package having left the store.
        await GameEngine.Instance.SaveCurrentGame();
        return true;
    }

    private async Task SendPackage(SqlSaveBackend backend, string key)
    {
        string name = (await gms.GetInput(Loc.Get("mail.to_prompt"))).Trim();
        if (name.Length == 0) return;
        var toKey = backend.ResolveAccount(name);
        // Unknown names and the player's own account, compared ignoring case, are refused with the
        // same message.
        if (toKey == null || toKey.Equals(key, StringComparison.OrdinalIgnoreCase))
        {
            gms.WriteLine(Loc.Get("mail.no_player", name), "red"); await Pacing.Wait(1500); return;
        }
        for (int i = 0; i < currentPlayer.Inventory.Count; i++)
            gms.WriteLine($"  [{i + 1}] {ItemNames.Display(currentPlayer.Inventory[i])}", "white");
        // A pick of 0 means no item, which allows a gold-only package.
        int pick = await gms.GetValidNumber(Loc.Get("trade.item_prompt"), currentPlayer.Inventory.Count);
        var item = pick > 0 ? currentPlayer.Inventory[pick - 1] : null;
        // Unparsable input leaves gold at 0. Amounts below 0 or above the purse are refused, and a
        // package with neither item nor gold cancels.
        long.TryParse((await gms.GetInput(Loc.Get("trade.gold_prompt", currentPlayer.Gold))).Trim(), out long gold);
        if (gold < 0 || gold > currentPlayer.Gold) { gms.WriteLine(Loc.Get("trade.not_enough_gold"), "red"); await Pacing.Wait(1500); return; }
        if (item == null && gold == 0) return;

        // Taken from the sender and saved at once, so the package never exists twice.
        if (item != null) currentPlayer.Inventory.Remove(item);
        currentPlayer.Gold -= gold;
        backend.SendPackage(key, currentPlayer.DisplayName, toKey, item, gold);
        await GameEngine.Instance.SaveCurrentGame();
        string sender = currentPlayer.DisplayName;
        // The sender's name is captured before the call, and the notice is localised per recipient
        // language through Loc.GetIn.
        await backend.SendMessageToKeyLocalized(sender, toKey, "trade", lang => Loc.GetIn(lang, "trade.mail_notice", sender));
        gms.WriteLine(Loc.Get("trade.sent", PackageContents(item, gold), name), "bright_green");
        await Pacing.Wait(1000);
    }

    /// <summary>
    /// Has three forms: gold only when there is no item, the item name alone when gold is 0, and
    /// otherwise both, such as a sword with 50 gold.
    /// </summary>
    private static string PackageContents(Item? item, long gold)
        => item == null ? Loc.Get("trade.gold", gold) : gold == 0 ? ItemNames.Display(item) : Loc.Get("trade.item_and_gold", ItemNames.Display(item), gold);
}
