/*
 * Bounty board and auction house screens, both usable only when the save backend is a
 * SqlSaveBackend. Each menu is a loop that clears the screen, queries the backend afresh, redraws
 * and dispatches one keypress until the player leaves. Placing a bounty checks the player's limit,
 * the target and the amount, then takes the gold from the player, stores the bounty through the
 * backend, mails and notifies the target, and posts news. The auction side removes expired
 * auctions once on entry and lists up to 50 listings with flavour text scaled to their count and
 * the NPCs standing there. Browsing rebuilds each item from its stored JSON for a stat preview
 * before handing a chosen listing to ShowAuctionItemDetails.
 */
using UsurperRemake.BBS;
using UsurperRemake.Items;
using UsurperRemake.Systems;
using UsurperRemake.Utils;
using UsurperRemake.UI;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.Json;
using Pacing = global::UsurperRemake.Pacing;
using UsurperRemake.Server;

namespace UsurperRemake.Locations
{
    /// <summary>
    /// Base class for all game locations
    /// </summary>
    public abstract partial class BaseLocation
    {
        // ===== BOUNTY BOARD (MUD only) =====

        protected async Task ShowBountyMenu()
        {
            // Any other backend makes this cast null, and the menu returns without drawing
            // anything.
            var backend = SaveSystem.Instance.Backend as SqlSaveBackend;
            if (backend == null) return;

            // Each pass re-reads the bounties, so one placed through P shows up on the next
            // redraw.
            while (true)
            {
                gms.ClearScreen();
                WriteBoxHeader(Loc.Get("base.bounty_board"), "bright_red");
                gms.WriteLine("");

                // At most 20 active bounties are listed here, even when more exist.
                var bounties = await backend.GetActiveBounties(20);

                if (bounties.Count == 0)
                {
                    gms.SetColor("gray");
                    gms.WriteLine(Loc.Get("base.bounty_empty"));
                }
                else
                {
                    gms.SetColor("darkgray");
                    gms.WriteLine(BountyHeader());
                    // The divider is left out in screen reader mode so it is not read aloud as a
                    // run of line characters.
                    if (!IsScreenReader)
                        gms.WriteLine("  " + new string('─', 60));

                    for (int i = 0; i < bounties.Count; i++)
                    {
                        var b = bounties[i];
                        gms.SetColor("bright_yellow");
                        // Row numbers are 1-based and for display only; this menu has no
                        // pick-by-number option.
                        gms.Write($"  {i + 1,-4} ");
                        gms.SetColor("white");
                        gms.Write(Cell(b.TargetPlayer, 20) + " ");
                        gms.SetColor("bright_green");
                        // The gold cell is built before it is written because its text decides the
                        // width given to the PlacedBy column that follows.
                        var goldCell = BountyAmountCell(b.Amount);
                        gms.Write(goldCell);
                        gms.SetColor("gray");
                        gms.WriteLine(Cell(b.PlacedBy, BountyPlacedByWidth(goldCell)));
                    }
                }

                gms.WriteLine("");
                gms.SetColor("white");
                gms.Write("  [");
                gms.SetColor("bright_yellow");
                gms.Write("P");
                gms.SetColor("white");
                gms.Write(Loc.Get("base.bounty_place_menu"));
                gms.SetColor("bright_yellow");
                gms.Write("M");
                gms.SetColor("white");
                gms.Write(Loc.Get("base.bounty_my_menu"));
                gms.SetColor("bright_yellow");
                gms.Write("Q");
                gms.SetColor("white");
                gms.WriteLine(Loc.Get("base.bounty_back_menu"));

                gms.SetColor("white");
                gms.Write(Loc.Get("base.bounty_choice"));
                // A null read becomes an empty string, which leaves the menu just like Q.
                // Upper-casing makes p and m work too, and any other input simply redraws the
                // board.
                var choice = (await gms.ReadLineAsync())?.Trim().ToUpper() ?? "";

                if (choice == "Q" || choice == "")
                    break;
                else if (choice == "P")
                    await PlaceBounty(backend);
                else if (choice == "M")
                    await ShowMyBounties(backend);
            }
        }

        private async Task PlaceBounty(SqlSaveBackend backend)
        {
            // Names are lower-cased before they go to the backend, for both the placer here and
            // the target further down.
            string username = currentPlayer.DisplayName.ToLower();
            // Max 3 bounties per player
            int existing = backend.GetActiveBountyCount(username);
            // The limit is checked before any prompt, so a player who already has 3 active
            // bounties is refused at once with a 2 second pause.
            if (existing >= 3) { gms.SetColor("red"); gms.WriteLine(Loc.Get("base.bounty_max")); await Pacing.Wait(2000); return; }

            gms.SetColor("white"); gms.Write(Loc.Get("base.bounty_target_prompt"));
            string target = (await gms.ReadLineAsync())?.Trim() ?? "";
            if (string.IsNullOrEmpty(target)) return;
            // Both sides are lower-cased, so typing your own name in any case is refused.
            if (target.ToLower() == username) { gms.SetColor("red"); gms.WriteLine(Loc.Get("base.bounty_no_self")); await Pacing.Wait(1500); return; }

            // Verify target exists
            var players = await backend.GetAllPlayerSummaries();
            // Every player summary is searched case-insensitively. The matched DisplayName
            // supplies the proper spelling for the news and the confirmation, while the text as
            // typed is used for the mail and the live notice.
            var targetPlayer = players.FirstOrDefault(p => p.DisplayName.Equals(target, StringComparison.OrdinalIgnoreCase));
            if (targetPlayer == null) { gms.SetColor("red"); gms.WriteLine(Loc.Get("base.bounty_not_found")); await Pacing.Wait(1500); return; }

            long minBounty = 500;
            gms.SetColor("white"); gms.Write(Loc.Get("base.bounty_amount_prompt", minBounty.ToString("N0"), currentPlayer.Gold.ToString("N0")));
            string amountStr = (await gms.ReadLineAsync())?.Trim() ?? "";
            // Non-numeric, negative and too-small input all get the same minimum-amount message:
            // "499" is rejected and "500" is accepted.
            if (!long.TryParse(amountStr, out long amount) || amount < minBounty)
            {
                gms.SetColor("red"); gms.WriteLine(Loc.Get("base.bounty_min_amount", minBounty.ToString("N0"))); await Pacing.Wait(1500); return;
            }

            // Check gold
            if (amount > currentPlayer.Gold)
            {
                gms.SetColor("red"); gms.WriteLine(Loc.Get("base.bounty_not_enough")); await Pacing.Wait(1500); return;
            }

            // The gold is taken from the player before the awaited backend write that records the
            // bounty.
            currentPlayer.Gold -= amount;
            await backend.PlaceBounty(username, target.ToLower(), amount);

            var bountyGold = amount.ToString("N0");
            // The amount is formatted once here, and the message text is built in each recipient's
            // language through Loc.GetIn.
            await backend.SendMessageLocalized(currentPlayer.DisplayName, target, "bounty", lang => Loc.GetIn(lang, "base.bounty_mail_placed", bountyGold));
            // With no MUD server instance the live notice is skipped. The wrapping escape codes
            // are the standard ANSI bright red and reset.
            Server.MudServer.Instance?.SendToPlayerLocalized(target, lang =>
                "\u001b[91m  " + Loc.GetIn(lang, "base.bounty_mail_placed", bountyGold) + "\u001b[0m");
            // News is posted only while the online state manager is active.
            if (OnlineStateManager.IsActive)
                OnlineStateManager.Instance.AddNews(Loc.Get("base.bounty_news", currentPlayer.DisplayName, bountyGold, targetPlayer.DisplayName), "bounty");

            gms.SetColor("bright_green"); gms.WriteLine(Loc.Get("base.bounty_placed", amount.ToString("N0"), targetPlayer.DisplayName));
            await Pacing.Wait(2000);
        }

        private async Task ShowMyBounties(SqlSaveBackend backend)
        {
            string username = currentPlayer.DisplayName.ToLower();
            // Bounties you placed come from filtering these 50 in memory, so any beyond that fetch
            // are not listed. Bounties on you use their own query.
            var allBounties = await backend.GetActiveBounties(50);

            // Bounties I placed
            var placed = allBounties.Where(b => b.PlacedBy.Equals(username, StringComparison.OrdinalIgnoreCase)).ToList();
            // Bounties on me
            var onMe = await backend.GetBountiesOnPlayer(username);

            gms.ClearScreen();
            gms.SetColor("bright_yellow");
            gms.WriteLine(Loc.Get("base.bounty_placed_header"));
            if (placed.Count == 0) { gms.SetColor("gray"); gms.WriteLine(Loc.Get("base.bounty_none")); }
            else foreach (var b in placed) { gms.SetColor("white"); gms.WriteLine(Loc.Get("base.bounty_target_entry", b.TargetPlayer, b.Amount.ToString("N0"))); }

            gms.SetColor("bright_red");
            gms.WriteLine(Loc.Get("base.bounty_on_you_header"));
            if (onMe.Count == 0) { gms.SetColor("gray"); gms.WriteLine(Loc.Get("base.bounty_clean")); }
            else
            {
                // Two bounties of 500 and 1,200 give a count of 2 and a total of 1,700.
                long total = onMe.Sum(b => b.Amount);
                gms.SetColor("red");
                gms.WriteLine(Loc.Get("base.bounty_total", onMe.Count, total.ToString("N0")));
                foreach (var b in onMe) { gms.SetColor("white"); gms.WriteLine(Loc.Get("base.bounty_entry", b.Amount.ToString("N0"), b.PlacedBy)); }
            }

            await gms.PressAnyKey();
        }

        // ===== AUCTION HOUSE (MUD only) =====

        protected async Task ShowAuctionMenu()
        {
            // Same backend requirement as the bounty board.
            var backend = SaveSystem.Instance.Backend as SqlSaveBackend;
            if (backend == null) return;

            // Clean up expired auctions each visit
            await backend.CleanupExpiredAuctions();

            while (true)
            {
                gms.ClearScreen();

                // Header
                WriteBoxHeader(Loc.Get("base.auction_house"), "bright_cyan");
                gms.WriteLine("");

                // Get listings to determine atmosphere
                var listings = await backend.GetActiveAuctionListings(50);
                int listingCount = listings.Count;

                // Grimjaw's atmospheric introduction
                gms.SetColor("white");
                gms.Write(Loc.Get("base.auction_hall_desc"));
                gms.WriteLine(Loc.Get("base.auction_hall_desc2"));
                gms.Write(Loc.Get("base.auction_hall_desc3"));

                // More than 10 listings reads as busy, 1 to 10 as moderate and 0 as quiet.
                if (listingCount > 10)
                {
                    gms.SetColor("gray");
                    gms.WriteLine(Loc.Get("base.auction_busy"));
                }
                else if (listingCount > 0)
                {
                    gms.SetColor("gray");
                    gms.WriteLine(Loc.Get("base.auction_moderate"));
                }
                else
                {
                    gms.SetColor("gray");
                    gms.WriteLine(Loc.Get("base.auction_quiet"));
                }
                gms.WriteLine("");

                // Grimjaw speaks
                gms.SetColor("yellow");
                gms.Write(Loc.Get("base.auction_grimjaw"));
                gms.SetColor("gray");
                gms.Write(Loc.Get("base.auction_grimjaw_desc"));

                // Atmospheric mood
                if (listingCount == 0)
                {
                    gms.SetColor("white");
                    gms.WriteLine(Loc.Get("base.auction_yawns"));
                    gms.SetColor("yellow");
                    gms.WriteLine(Loc.Get("base.auction_slow_day"));
                }
                else if (listingCount < 5)
                {
                    gms.SetColor("white");
                    gms.WriteLine(""); // Line break after intro
                    gms.SetColor("yellow");
                    gms.WriteLine(Loc.Get("base.auction_few_things"));
                }
                else
                {
                    gms.SetColor("white");
                    gms.WriteLine(""); // Line break after intro
                    gms.SetColor("yellow");
                    gms.WriteLine(Loc.Get("base.auction_plenty"));
                }
                gms.WriteLine("");

                // Auction count / value
                if (listingCount > 0)
                {
                    // Asking prices are summed over the fetched listings only, not over every
                    // listing in the backend.
                    long auctionTotalGold = 0;
                    foreach (var listing in listings)
                        auctionTotalGold += listing.Price;

                    gms.SetColor("cyan");
                    gms.Write(Loc.Get("base.auction_listings"));
                    gms.SetColor("white");
                    gms.Write($"{listingCount}");
                    gms.SetColor("gray");
                    gms.Write(Loc.Get("base.auction_total_value"));
                    gms.SetColor("bright_yellow");
                    gms.WriteLine($"{auctionTotalGold:N0} gold");
                    gms.WriteLine("");
                }

                // NPCs in the auction house
                var npcsHere = (NPCSpawnSystem.Instance.ActiveNPCs ?? new List<NPC>())
                    .Where(npc => npc.IsAlive && !npc.IsDead &&
                        (npc.CurrentLocation?.Equals("Auction House", StringComparison.OrdinalIgnoreCase) ?? false))
                    .ToList();

                if (npcsHere.Count > 0)
                {
                    gms.SetColor("gray");
                    gms.Write(Loc.Get("base.auction_people"));
                    // At most 8 names are printed, then a count of the rest: with 11 NPCs you see
                    // 8 names and "3" others.
                    for (int i = 0; i < Math.Min(npcsHere.Count, 8); i++)
                    {
                        if (i > 0) gms.Write(", ");
                        gms.SetColor("cyan");
                        gms.Write(npcsHere[i].Name2);
                    }
                    if (npcsHere.Count > 8)
                    {
                        gms.SetColor("gray");
                        gms.Write(Loc.Get("base.auction_and_others", npcsHere.Count - 8));
                    }
                    gms.SetColor("gray");
                    gms.WriteLine("");
                    gms.WriteLine("");
                }

                // Action options
                gms.SetColor("cyan");
                gms.WriteLine(Loc.Get("base.auction_what_do"));
                gms.WriteLine("");

                gms.SetColor("darkgray");
                gms.Write(" [");
                gms.SetColor("bright_yellow");
                gms.Write("B");
                gms.SetColor("darkgray");
                gms.Write("]");
                gms.SetColor("white");
                gms.Write(Loc.Get("base.auction_browse"));
                gms.SetColor("darkgray");
                gms.Write("[");
                gms.SetColor("bright_yellow");
                gms.Write("S");
                gms.SetColor("darkgray");
                gms.Write("]");
                gms.SetColor("white");
                gms.Write(Loc.Get("base.auction_sell"));
                gms.SetColor("darkgray");
                gms.Write("[");
                gms.SetColor("bright_yellow");
                gms.Write("M");
                gms.SetColor("darkgray");
                gms.Write("]");
                gms.SetColor("white");
                gms.WriteLine(Loc.Get("base.auction_my_listings"));

                gms.SetColor("darkgray");
                gms.Write(" [");
                gms.SetColor("bright_yellow");
                gms.Write("R");
                gms.SetColor("darkgray");
                gms.Write("]");
                gms.SetColor("white");
                gms.Write(Loc.Get("base.auction_return"));

                // Option 0 is offered only when someone is here. Choosing it anyway just reaches
                // TalkToNPCAtLocation's "no one to talk to" message.
                if (npcsHere.Count > 0)
                {
                    gms.SetColor("darkgray");
                    gms.Write("[");
                    gms.SetColor("bright_yellow");
                    gms.Write("0");
                    gms.SetColor("darkgray");
                    gms.Write("]");
                    gms.SetColor("white");
                    gms.Write(Loc.Get("base.auction_talk", npcsHere.Count));
                }
                gms.WriteLine("");
                gms.WriteLine("");

                ShowStatusLine();

                gms.SetColor("bright_white");
                // Input comes through GetChoice, and anything unmatched goes to the global command
                // handler below.
                var choice = await GetChoice();
                choice = choice?.Trim().ToUpper() ?? "";

                switch (choice)
                {
                    case "B":
                        await BrowseAuctions(backend);
                        break;
                    case "S":
                        await SellOnAuction(backend);
                        break;
                    case "M":
                        await ShowMyAuctions(backend);
                        break;
                    case "0":
                        await TalkToNPCAtLocation("Auction House");
                        break;
                    case "R":
                    case "Q":
                    case "":
                        return;
                    default:
                        // Only shouldExit is used. A command that was handled, or one that was
                        // not, falls through to a redraw.
                        var (handled, shouldExit) = await TryProcessGlobalCommand(choice);
                        if (shouldExit) return;
                        break;
                }
            }
        }

        /// <summary>
        /// Talk to an NPC at a specific location string (not the char property)
        /// </summary>
        private async Task TalkToNPCAtLocation(string locationString)
        {
            // NPC positions are read again at call time instead of reusing the caller's list.
            var npcsHere = (NPCSpawnSystem.Instance.ActiveNPCs ?? new List<NPC>())
                .Where(npc => npc.IsAlive && !npc.IsDead &&
                    (npc.CurrentLocation?.Equals(locationString, StringComparison.OrdinalIgnoreCase) ?? false))
                .ToList();

            if (npcsHere.Count == 0)
            {
                gms.SetColor("gray");
                gms.WriteLine(Loc.Get("base.no_one_to_talk"));
                await Pacing.Wait(1500);
                return;
            }

            gms.ClearScreen();
            WriteBoxHeader(Loc.Get("base.people_nearby"), "bright_cyan");
            gms.WriteLine("");

            gms.SetColor("yellow");
            gms.WriteLine("  " + Loc.Get("base.who_talk_to"));
            gms.WriteLine("");

            for (int i = 0; i < npcsHere.Count; i++)
            {
                var npc = npcsHere[i];
                var relationStatus = RelationshipSystem.GetRelationshipStatus(currentPlayer, npc);
                // The relationship colour is used for both the name and the bracketed status, and
                // the extra text is added only when it is non-empty.
                var (nameColor, relDisplay, relationExtra) = GetRelationshipDisplayInfo(relationStatus);

                gms.SetColor("white");
                gms.Write("  [");
                gms.SetColor("bright_yellow");
                gms.Write($"{i + 1}");
                gms.SetColor("white");
                gms.Write("] ");

                gms.SetColor(nameColor);
                gms.Write(npc.Name2 ?? "");

                gms.SetColor("gray");
                gms.Write($" - {Loc.Get("ui.level")} {npc.Level} {npc.ClassName}");

                gms.Write(" [");
                gms.SetColor(nameColor);
                gms.Write(relDisplay);
                if (!string.IsNullOrEmpty(relationExtra))
                    gms.Write($" {relationExtra}");
                gms.SetColor("gray");
                gms.WriteLine("]");
            }

            gms.SetColor("white");
            gms.Write("\n  [");
            gms.SetColor("bright_yellow");
            gms.Write("0");
            gms.SetColor("white");
            gms.WriteLine("] " + Loc.Get("base.cancel"));

            gms.SetColor("white");
            var input = await gms.GetInput("\n  " + Loc.Get("base.talk_to_prompt") + " ");

            // 0, non-numeric input or anything out of range returns without interaction. A valid
            // 1-based choice maps to index choice - 1.
            if (!int.TryParse(input, out int talkChoice) || talkChoice < 1 || talkChoice > npcsHere.Count)
                return;

            await InteractWithNPC(npcsHere[talkChoice - 1]);
        }

        /// <summary>
        /// Browse available auction listings and buy items
        /// </summary>
        private async Task BrowseAuctions(SqlSaveBackend backend)
        {
            // This is a fresh fetch with the same cap of 50, so the row numbers refer only to this
            // screen.
            var listings = await backend.GetActiveAuctionListings(50);
            if (listings.Count == 0)
            {
                gms.SetColor("gray");
                gms.WriteLine(Loc.Get("base.auction_no_items"));
                await Pacing.Wait(2000);
                return;
            }

            // Deserialize items for preview
            var items = new Item[listings.Count];
            for (int i = 0; i < listings.Count; i++)
            {
                try
                {
                    items[i] = ItemJson.ReadStore(listings[i].ItemJson);
                    // Each item that reads successfully goes through ItemLimits.Heal with the
                    // "auction" context before it is previewed or handed on.
                    ItemLimits.Heal(items[i], "auction");
                }
                catch (Exception ex)
                {
                    DebugLogger.Instance.LogError("LOCATION", $"[BrowseAuctions] Failed to deserialize auction item: {ex.Message}");
                    items[i] = null;
                }
            }

            gms.ClearScreen();
            gms.SetColor("bright_cyan");
            if (IsScreenReader)
                gms.WriteLine(Loc.Get("base.auction_listings_header"));
            else
                gms.WriteLine(Loc.Get("base.auction_listings_header_box"));

            gms.SetColor("darkgray");
            gms.WriteLine(AuctionListHeader());
            if (!IsScreenReader)
                gms.WriteLine("  " + new string('─', 74));

            string username = currentPlayer.DisplayName.ToLower();
            for (int i = 0; i < listings.Count; i++)
            {
                var listing = listings[i];
                var item = items[i];
                // The seller is compared case-insensitively with the lower-cased name, and your
                // own listings get a cyan seller column.
                bool isOwn = listing.Seller.Equals(username, StringComparison.OrdinalIgnoreCase);

                // Calculate time remaining
                var timeLeft = listing.ExpiresAt - DateTime.UtcNow;
                // More than one hour is shown as rounded whole hours, so 2.6 hours shows "3h". One
                // hour or less is shown in minutes, so exactly 1.0 hours shows "60m" and half an
                // hour shows "30m".
                string timeStr = timeLeft.TotalHours > 1 ? $"{timeLeft.TotalHours:F0}h" : $"{timeLeft.TotalMinutes:F0}m";

                // Compact stats: "A:29 D:48 HP:220 S:5"
                string statsStr = GetItemStatsCompact(item);

                gms.SetColor("bright_yellow");
                gms.Write($"  {i + 1,-4} ");
                gms.SetColor("white");
                // The name is cut to 21 characters, then padded to AuctionItemWidth so the columns
                // line up.
                gms.Write($"{Truncate(listing.ItemName, 21),-AuctionItemWidth} ");
                gms.SetColor("cyan");
                gms.Write($"{statsStr,-16} ");
                gms.SetColor("bright_green");
                // The price with its "g" suffix is right-aligned in 10 characters, so "1,250g"
                // gets four leading spaces.
                gms.Write($"{listing.Price:N0}g".PadLeft(10));
                gms.Write(" ");
                gms.SetColor(isOwn ? "cyan" : "gray");
                gms.Write($"{Truncate(listing.Seller, 12),-AuctionSellerWidth} ");
                gms.SetColor("darkgray");
                gms.WriteLine(timeStr);
            }
            gms.SetColor("darkgray");
            gms.WriteLine(Loc.Get("base.auction_inspect"));

            gms.SetColor("white");
            gms.Write(Loc.Get("base.auction_choice"));
            var input = (await gms.ReadLineAsync())?.Trim() ?? "";
            // The same 1-based validation as the NPC picker applies: anything invalid quietly
            // returns to the auction menu.
            if (!int.TryParse(input, out int choice) || choice < 1 || choice > listings.Count)
                return;

            var selected = listings[choice - 1];
            var selectedItem = items[choice - 1];
            await ShowAuctionItemDetails(selected, selectedItem, username, backend);
        }

        /// <summary>
        /// Strings up to maxLen come back unchanged. Longer ones are cut so that, with "...", the
        /// result is exactly maxLen: a 25-character name at 21 becomes 18 characters plus "...".
        /// This needs a non-null s and a maxLen of at least 3.
        /// </summary>
        private static string Truncate(string s, int maxLen) =>
            s.Length <= maxLen ? s : s[..(maxLen - 3)] + "...";

        /// <summary>Compact stat summary for auction listing: "A:29 D:48 HP:220 S:5"</summary>
        private static string GetItemStatsCompact(Item item)
        {
            // A null item from a failed read shows as "???".
            if (item == null) return "???";
            var stats = new System.Collections.Generic.List<string>();
            // Only positive stats are added, always in this order. Attack 29, Armor 48, HP 220 and
            // Strength 5 give "A:29 D:48 HP:220 S:5".
            if (item.Attack > 0) stats.Add($"A:{item.Attack}");
            if (item.Armor > 0) stats.Add($"D:{item.Armor}");
            if (item.HP > 0) stats.Add($"HP:{item.HP}");
            if (item.Strength > 0) stats.Add($"S:{item.Strength}");
            if (item.Defence > 0) stats.Add($"Df:{item.Defence}");
            if (item.Mana > 0) stats.Add($"M:{item.Mana}");
            // An item with no positive stats, such as a plain potion, shows its localized type
            // name.
            if (stats.Count == 0)
                return GetItemTypeName(item.Type);
            return string.Join(" ", stats);
        }

        /// <summary>Get human-readable item type name</summary>
        private static string GetItemTypeName(ObjType type)
        {
            // The enum is mapped to a key suffix, and any type not listed falls back to "item",
            // giving the key base.item_type_item.
            var key = type switch
            {
                ObjType.Weapon => "weapon",
                ObjType.Head => "helm",
                ObjType.Body => "armor",
                ObjType.Arms => "arms",
                ObjType.Hands => "gloves",
                ObjType.Fingers => "ring",
                ObjType.Legs => "legs",
                ObjType.Feet => "boots",
                ObjType.Waist => "belt",
                ObjType.Neck => "necklace",
                ObjType.Face => "face",
                ObjType.Shield => "shield",
                ObjType.Abody => "cloak",
                ObjType.Food => "food",
                ObjType.Drink => "drink",
                ObjType.Magic => "magic",
                ObjType.Potion => "potion",
                _ => "item"
            };
            return Loc.Get("base.item_type_" + key);
        }
    }
}
