/*
 * Runs the dungeon's travelling-merchant shop and the floor-to-floor movement around it. The menu
 * loop prices basic supplies from player level and floor depth. It builds up to four identified
 * rare items once per visit and passes letter choices to the purchase routine, which takes gold,
 * marks the item sold, records statistics and adds the item to inventory. Beside it sit a witch
 * doctor encounter and plural and flavour-text helpers. Descending and ascending always replace
 * currentFloor, currentDungeonLevel and hasCampedThisFloor together. Companion recruiting and two
 * snapshot helpers split the shared teammates list into present and waiting members under a lock.
 */
using Spectre.Console;
using UsurperRemake;
using UsurperRemake.UI;
using UsurperRemake.Utils;
using UsurperRemake.Systems;
using UsurperRemake.Procedural;
using UsurperRemake.Items;

namespace UsurperRemake.Locations;

/// <summary>
/// DungeonLocation partial: merchant trade (merchant UI/rare-item generation/witch doctor/floor navigation/companions)
/// </summary>
public partial class DungeonLocation
{
    /// <summary>
    /// StatBonusLabels sums the LootEffects entries whose first value equals one of these ids,
    /// because constitution and intelligence bonuses live there rather than in plain item fields.
    /// </summary>
    private const int BonusConstitutionEffect = 24;
    private const int BonusIntelligenceEffect = 25;

    /// <summary>
    /// Loops until the player leaves with L or an empty line. Supply prices and the rare-item list
    /// are fixed for the whole call, so sold flags last while the menu is open and a later visit
    /// rolls new stock. For example, on floor 7 the mega potion costs 7 × 100 = 700 gold.
    /// </summary>
    private async Task MerchantTradeMenu(Character player)
    {
        // Prices scale with level
        int potionPrice = (int)GameConfig.GetHealingPotionCost(player.Level) - 15;
        // Priced by floor depth rather than player level, so going deeper makes the full heal cost
        // more.
        int megaPotionPrice = currentDungeonLevel * 100;
        int antidotePrice = 75;

        // Generate 3-4 random rare items for this floor
        var merchantRareItems = GenerateMerchantRareItems(currentDungeonLevel);

        // Cleared only by the leave branch; every other choice redraws the whole menu.
        bool trading = true;
        while (trading)
        {
            // The screen is redrawn on every pass so gold, potion and antidote counts show the
            // result of the last purchase.
            gms.ClearScreen();
            WriteBoxHeader(Loc.Get("dungeon.merchant_wares"), "green", 55);
            gms.WriteLine("");

            gms.SetColor("yellow");
            gms.WriteLine($"{Loc.Get("ui.gold")}: {player.Gold:N0}");
            gms.WriteLine($"{Loc.Get("status.potions")}: {player.Healing}/{player.MaxPotions}");
            gms.SetColor("white");
            gms.WriteLine($"{Loc.Get("ui.weapon_power")}: {player.WeapPow}  |  {Loc.Get("combat.status_armor_power")}: {player.ArmPow}");
            gms.WriteLine("");

            // Basic supplies
            WriteSectionHeader(Loc.Get("dungeon.section_supplies"), "white");
            gms.WriteLine("");

            gms.SetColor("darkgray"); gms.Write("  ["); gms.SetColor("green"); gms.Write("1"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white");
            gms.WriteLine(Loc.Get("dungeon.merchant_healing_potion", potionPrice));

            gms.SetColor("darkgray"); gms.Write("  ["); gms.SetColor("bright_green"); gms.Write("2"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white");
            gms.WriteLine(Loc.Get("dungeon.merchant_mega_potion", megaPotionPrice));

            gms.SetColor("darkgray"); gms.Write("  ["); gms.SetColor("cyan"); gms.Write("3"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white");
            gms.WriteLine(Loc.Get("dungeon.merchant_antidote", antidotePrice, player.Antidotes, player.MaxAntidotes));

            gms.SetColor("darkgray"); gms.Write("  ["); gms.SetColor("yellow"); gms.Write("4"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white");
            // Math.Max keeps the count at zero if Healing ever exceeds MaxPotions. For example,
            // with MaxPotions 10 and Healing 7, three potions are offered for 3 × potionPrice.
            int potionsToBuy = Math.Max(0, player.MaxPotions - player.Healing);
            gms.WriteLine(potionsToBuy > 0 ? Loc.Get("dungeon.merchant_buy_max", potionPrice * potionsToBuy) : Loc.Get("dungeon.merchant_buy_max_full"));

            gms.WriteLine("");

            // Rare items for sale on this floor
            WriteSectionHeader(Loc.Get("dungeon.section_rare_items"), "bright_magenta");
            gms.WriteLine("");

            // Items get letters by list position, starting at A. The switch below accepts only A
            // through D, which matches the at most four items the generator can return.
            for (int i = 0; i < merchantRareItems.Count; i++)
            {
                var item = merchantRareItems[i];
                char letter = (char)('A' + i);
                gms.SetColor("darkgray"); gms.Write("  ["); gms.SetColor("bright_magenta"); gms.Write($"{letter}"); gms.SetColor("darkgray"); gms.Write("] ");
                // Sold items stay listed in dark gray without a price, so the letters of the other
                // items do not shift.
                gms.SetColor(item.Sold ? "darkgray" : "bright_yellow");
                string itemLine = item.Sold
                    ? $"{MerchantItemName(item)} - {Loc.Get("dungeon.sold")}"
                    : $"{MerchantItemName(item)} ({item.Price:N0}g) - {item.Description}";
                // Six columns are reserved for the "  [A] " prefix. A 75-character line gives 75 +
                // 6 = 81, which is over 79, so it is word-wrapped and each continuation line is
                // indented six spaces to sit under the item text.
                var itemLines = UIHelper.VisibleLength(itemLine) + 6 > 79
                    ? UIHelper.WordWrap(itemLine, 79, 6)
                    : new List<string>
                        {
                            itemLine,
                        };
                gms.WriteLine(itemLines[0]);
                foreach (var continuation in itemLines.Skip(1))
                    gms.WriteLine("      " + continuation);
            }

            gms.WriteLine("");

            gms.SetColor("darkgray"); gms.Write("  ["); gms.SetColor("red"); gms.Write("L"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white");
            gms.WriteLine(Loc.Get("dungeon.merchant_leave_shop"));
            gms.WriteLine("");

            gms.SetColor("cyan");
            gms.Write(Loc.Get("ui.choice"));
            gms.SetColor("white");
            // Trimming and upper-casing let "a" pick item A and " l " leave. Pressing Enter alone
            // gives the empty string, which also leaves the shop.
            string choice = (await gms.GetInput("")).Trim().ToUpper();

            switch (choice)
            {
                case "1":
                    // The capacity check comes before the gold check, so a full potion bag never
                    // costs gold.
                    if (player.Healing >= player.MaxPotions)
                    {
                        gms.SetColor("yellow");
                        gms.WriteLine(Loc.Get("dungeon.merchant_cant_carry_potions"));
                    }
                    else if (player.Gold >= potionPrice)
                    {
                        player.Gold -= potionPrice;
                        player.Healing++;
                        gms.SetColor("green");
                        gms.WriteLine(Loc.Get("dungeon.merchant_purchased_potion", player.Healing, player.MaxPotions));
                    }
                    else
                    {
                        gms.SetColor("red");
                        gms.WriteLine(Loc.Get("ui.not_enough_gold_friend"));
                    }
                    await Pacing.Wait(1500);
                    break;

                case "2":
                    if (player.Gold >= megaPotionPrice)
                    {
                        player.Gold -= megaPotionPrice;
                        player.HP = player.MaxHP;
                        gms.SetColor("bright_green");
                        gms.WriteLine(Loc.Get("dungeon.merchant_mega_full_heal"));
                        gms.WriteLine($"{Loc.Get("combat.bar_hp")}: {player.HP}/{player.MaxHP}");
                    }
                    else
                    {
                        gms.SetColor("red");
                        gms.WriteLine(Loc.Get("ui.not_enough_gold_friend"));
                    }
                    await Pacing.Wait(1500);
                    break;

                case "3":
                    if (player.Antidotes >= player.MaxAntidotes)
                    {
                        gms.SetColor("yellow");
                        gms.WriteLine(Loc.Get("dungeon.merchant_cant_carry_antidotes"));
                    }
                    else if (player.Gold >= antidotePrice)
                    {
                        player.Gold -= antidotePrice;
                        // A poisoned buyer uses the antidote at once. Poison and its turn count
                        // are cleared and the stock is unchanged. Otherwise the antidote is added
                        // to the stock. The capacity check above still applies in both cases.
                        if (player.Poison > 0)
                        {
                            // Cure poison immediately
                            player.Poison = 0;
                            player.PoisonTurns = 0;
                            gms.SetColor("green");
                            gms.WriteLine(Loc.Get("dungeon.merchant_antidote_cure"));
                        }
                        else
                        {
                            player.Antidotes++;
                            gms.SetColor("green");
                            gms.WriteLine(Loc.Get("dungeon.merchant_purchased_antidote", player.Antidotes, player.MaxAntidotes));
                        }
                    }
                    else
                    {
                        gms.SetColor("red");
                        gms.WriteLine(Loc.Get("ui.not_enough_gold_friend"));
                    }
                    await Pacing.Wait(1500);
                    break;

                case "4":
                    // Buy all missing potions
                    int missing = Math.Max(0, player.MaxPotions - player.Healing);
                    if (missing <= 0)
                    {
                        gms.SetColor("yellow");
                        gms.WriteLine(Loc.Get("dungeon.merchant_full_potions"));
                    }
                    else
                    {
                        // The total for filling the bag, for example 3 missing potions at 60 gold
                        // each is 180 gold.
                        long allCost = missing * potionPrice;
                        if (player.Gold >= allCost)
                        {
                            player.Gold -= allCost;
                            player.Healing = player.MaxPotions;
                            gms.SetColor("green");
                            gms.WriteLine(Loc.Get("dungeon.merchant_purchased_potions", missing, allCost));
                            gms.WriteLine(Loc.Get("dungeon.merchant_potions_count", player.Healing, player.MaxPotions));
                        }
                        else
                        {
                            // Buy as many as we can afford
                            int affordable = Math.Min((int)(player.Gold / potionPrice), missing);
                            // When the full refill is too expensive, integer division gives how
                            // many potions the gold covers, capped at the number missing. For
                            // example, 130 gold at 60 each buys 2 potions, spends 120 and leaves
                            // 10.
                            if (affordable > 0)
                            {
                                player.Gold -= affordable * potionPrice;
                                player.Healing += affordable;
                                gms.SetColor("yellow");
                                gms.WriteLine(Loc.Get("dungeon.merchant_afford_partial", affordable));
                                gms.WriteLine(Loc.Get("dungeon.merchant_potions_count", player.Healing, player.MaxPotions));
                            }
                            else
                            {
                                gms.SetColor("red");
                                gms.WriteLine(Loc.Get("ui.not_enough_gold_friend"));
                            }
                        }
                    }
                    await Pacing.Wait(1500);
                    break;

                case "A":
                case "B":
                case "C":
                case "D":
                    // Turns the letter into a list index (A → 0). The range check matters because
                    // the list can hold fewer than four items when a generator loop gave up.
                    int itemIdx = choice[0] - 'A';
                    if (itemIdx >= 0 && itemIdx < merchantRareItems.Count)
                    {
                        await PurchaseRareItem(player, merchantRareItems[itemIdx]);
                    }
                    break;

                // L and empty input both end the loop and say farewell.
                case "L":
                case "":
                    trading = false;
                    gms.SetColor("gray");
                    gms.WriteLine(Loc.Get("dungeon.merchant_safe_travels"));
                    await Pacing.Wait(1000);
                    break;

                default:
                    gms.SetColor("red");
                    gms.WriteLine(Loc.Get("dungeon.merchant_invalid"));
                    await Pacing.Wait(1000);
                    break;
            }
        }
    }

    /// <summary>
    /// Get a display-friendly name for a merchant item.
    /// </summary>
    private static string MerchantItemName(MerchantRareItem item) =>
        item.LootItem != null ? ItemNames.Display(item.LootItem) : ItemNames.Display(item.Name);

    /// <summary>
    /// Builds the stock in four sections: a class weapon, a class armor, a further class loot item,
    /// and a ring or necklace. Each section retries up to 50 times and is skipped if nothing valid
    /// turns up, so the list holds up to four items in that order. Every item is marked identified
    /// and priced at 1.5 × its Value, with a floor of 500 gold (300 for accessories).
    /// </summary>
    private List<MerchantRareItem> GenerateMerchantRareItems(int level)
    {
        var items = new List<MerchantRareItem>();
        var player = GetCurrentPlayer();
        var playerClass = player.Class;

        // Generate a quality weapon for the player's class
        int attempts = 0;
        // The post-increment gives exactly 50 attempts, with the counter going from 0 to 49 before
        // the test fails.
        while (attempts++ < 50)
        {
            var weapon = LootGenerator.GenerateWeapon(level, playerClass);
            if (weapon != null && weapon.Attack > 0)
            {
                weapon.IsIdentified = true;
                // For example, a weapon with Value 200 gives 200 × 1.5 = 300, which is raised to
                // the 500 floor; a Value of 1000 gives 1500.
                long price = Math.Max(500L, (long)(weapon.Value * 1.5));
                items.Add(new MerchantRareItem
                {
                    Name = weapon.Name,
                    Description = Loc.Get("dungeon.merchant_stat_atk", weapon.Attack) + FormatItemBonuses(weapon),
                    Price = price,
                    Type = "weapon",
                    LootItem = weapon,
                });
                break;
            }
        }

        // Generate a quality armor for the player's class
        attempts = 0;
        while (attempts++ < 50)
        {
            var armor = LootGenerator.GenerateArmor(level, playerClass);
            if (armor != null && armor.Armor > 0)
            {
                armor.IsIdentified = true;
                long price = Math.Max(500L, (long)(armor.Value * 1.5));
                items.Add(new MerchantRareItem
                {
                    Name = armor.Name,
                    Description = Loc.Get("dungeon.merchant_stat_ac", armor.Armor) + FormatItemBonuses(armor),
                    Price = price,
                    Type = "armor",
                    LootItem = armor,
                });
                break;
            }
        }

        // Generate a class-appropriate item (from dungeon loot pool)
        attempts = 0;
        while (attempts++ < 50)
        {
            var classItem = LootGenerator.GenerateDungeonLoot(level, playerClass);
            // Only items with attack or armor qualify. A name already taken by the weapon or armor
            // above is rejected, and that rejected roll still uses up one of the 50 attempts.
            if (classItem != null && (classItem.Attack > 0 || classItem.Armor > 0))
            {
                bool duplicate = items.Any(i => i.Name == classItem.Name);
                if (!duplicate)
                {
                    classItem.IsIdentified = true;
                    long price = Math.Max(500L, (long)(classItem.Value * 1.5));
                    // Anything that is not a weapon is described with its AC and listed as type
                    // "armor".
                    string stats = classItem.Type == ObjType.Weapon
                        ? Loc.Get("dungeon.merchant_stat_atk", classItem.Attack) + FormatItemBonuses(classItem)
                        : Loc.Get("dungeon.merchant_stat_ac", classItem.Armor) + FormatItemBonuses(classItem);
                    items.Add(new MerchantRareItem
                    {
                        Name = classItem.Name,
                        Description = stats,
                        Price = price,
                        Type = classItem.Type == ObjType.Weapon ? "weapon" : "armor",
                        LootItem = classItem,
                    });
                    break;
                }
            }
        }

        // Generate an accessory (ring or necklace)
        attempts = 0;
        while (attempts++ < 50)
        {
            Item? accessory;
            // An even chance of a ring or a necklace, drawn from the shared dungeonRandom on each
            // attempt.
            if (dungeonRandom.NextDouble() < 0.5)
                accessory = LootGenerator.GenerateRing(level);
            else
                accessory = LootGenerator.GenerateNecklace(level);
            if (accessory != null)
            {
                accessory.IsIdentified = true;
                // Accessories use a lower floor. For example, Value 150 gives 225, which is raised
                // to 300.
                long price = Math.Max(300L, (long)(accessory.Value * 1.5));
                string stats = FormatAccessoryStats(accessory);
                items.Add(new MerchantRareItem
                {
                    Name = accessory.Name,
                    Description = stats,
                    Price = price,
                    Type = "accessory",
                    LootItem = accessory,
                });
                break;
            }
        }

        return items;
    }

    /// <summary>
    /// Format bonus stats from an item's bonus fields (Strength through Stamina) for display.
    /// </summary>
    private static string FormatItemBonuses(Item item)
    {
        var parts = StatBonusLabels(item);
        // The leading ", " lets the result be appended straight after the ATK or AC text. With no
        // bonuses it adds nothing.
        return parts.Count > 0 ? ", " + string.Join(", ", parts) : "";
    }

    /// <summary>
    /// Format full stat line for an accessory (attack, armor, bonuses).
    /// </summary>
    private static string FormatAccessoryStats(Item item)
    {
        var parts = new List<string>();
        if (item.Attack > 0) parts.Add(Loc.Get("dungeon.merchant_stat_atk", item.Attack));
        if (item.Armor > 0) parts.Add(Loc.Get("dungeon.merchant_stat_ac", item.Armor));
        parts.AddRange(StatBonusLabels(item));
        // An accessory with no attack, armor or bonus falls back to a generic label, so its
        // description is never blank.
        return parts.Count > 0 ? string.Join(", ", parts) : Loc.Get("dungeon.merchant_accessory");
    }

    private static List<string> StatBonusLabels(Item item)
    {
        var bonuses = new List<string>();
        // Zero and negative amounts are skipped, so only real bonuses are shown. For example,
        // Strength 3 gives "+3 " followed by the localized strength label.
        void Add(string nameKey, int amount) { if (amount > 0) bonuses.Add($"+{amount} {Loc.Get(nameKey)}"); }

        Add("stats.str", item.Strength);
        Add("stats.def", item.Defence);
        Add("stats.dex", item.Dexterity);
        Add("stats.wis", item.Wisdom);
        Add("stats.agi", item.Agility);
        Add("stats.cha", item.Charisma);
        // The effect values are summed over all matching entries. When LootEffects is null the ??
        // makes the amount 0, so nothing is added.
        Add("stats.con", item.LootEffects?.Where(e => e.Item1 == BonusConstitutionEffect).Sum(e => e.Item2) ?? 0);
        Add("stats.int", item.LootEffects?.Where(e => e.Item1 == BonusIntelligenceEffect).Sum(e => e.Item2) ?? 0);
        Add("ui.stat_hp", item.HP);
        Add("ui.stat_mana", item.Mana);
        Add("stats.sta", item.Stamina);
        return bonuses;
    }

    /// <summary>
    /// Checks happen in order: already sold, then enough gold, then the stats display and a yes/no
    /// confirmation. Gold, the sold flag and inventory change only after a yes. Each path ends with
    /// a pause so the message can be read before the menu redraws.
    /// </summary>
    private async Task PurchaseRareItem(Character player, MerchantRareItem item)
    {
        if (item.Sold)
        {
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("dungeon.merchant_item_sold"));
            await Pacing.Wait(1500);
            return;
        }

        if (player.Gold < item.Price)
        {
            gms.SetColor("red");
            UIHelper.WriteWrapped(gms, Loc.Get("dungeon.merchant_need_gold", item.Price, MerchantItemName(item)), "", 79);
            gms.WriteLine(Loc.Get("dungeon.merchant_come_back"));
            await Pacing.Wait(2000);
            return;
        }

        // Show item stats
        if (item.LootItem != null)
        {
            gms.SetColor("white");
            gms.WriteLine("");
            gms.WriteLine($"  {MerchantItemName(item)}");
            gms.SetColor("cyan");
            foreach (var line in UIHelper.WordWrap(item.Description, 77, 0))
                gms.WriteLine($"  {line}");

            // Show equipment comparison for weapons/armor
            if (item.LootItem.Type == ObjType.Weapon || item.LootItem.Armor > 0)
            {
                CombatEngine.ShowEquipmentComparison(gms, item.LootItem, player);
            }
            gms.WriteLine("");
        }

        gms.SetColor("cyan");
        foreach (var line in UIHelper.WordWrap(Loc.Get("dungeon.merchant_purchase_confirm", MerchantItemName(item), item.Price), 79, 0))
            gms.WriteLine(line);

        if (await gms.AskYesNoAsync(""))
        {
            // The price is taken before the statistics calls, so the gold change recorded below is
            // the new balance. Achievements are checked after all three records are made.
            player.Gold -= item.Price;
            // Setting Sold makes the menu gray the item out, and a second pick of the same letter
            // ends at the early return above.
            item.Sold = true;
            player.Statistics?.RecordPurchase(item.Price);
            player.Statistics?.RecordGoldSpent(item.Price);
            player.Statistics?.RecordGoldChange(player.Gold);
            AchievementSystem.CheckAchievements(player);

            // Add item to player inventory
            if (item.LootItem != null)
            {
                player.Inventory.Add(item.LootItem);
            }

            gms.SetColor("bright_yellow");
            gms.WriteLine("");
            WriteThickDivider(39, "darkgray");
            gms.SetColor("bright_yellow");
            UIHelper.WriteWrapped(gms, Loc.Get("dungeon.merchant_acquired", MerchantItemName(item).ToUpper()), "  ", 79);
            WriteThickDivider(39, "darkgray");

            gms.SetColor("green");
            foreach (var line in UIHelper.WordWrap(item.Description, 79, 0))
                gms.WriteLine(line);
            gms.SetColor("white");
            gms.WriteLine(Loc.Get("dungeon.merchant_added_inventory"));
            gms.WriteLine("");
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("dungeon.merchant_fine_choice"));
        }
        else
        {
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("dungeon.merchant_another_time"));
        }

        await Pacing.Wait(2000);
    }

    /// <summary>
    /// The cost is level × 12500, so a level 4 player faces 50,000 gold. Only a player who can pay
    /// is given the choice. Answering P pays. Any other answer has an even chance of escaping or of
    /// one of three random curses. A player without the gold only sees a message.
    /// </summary>
    private async Task WitchDoctorEncounter()
    {
        gms.SetColor("magenta");
        gms.WriteLine(Loc.Get("dungeon.witch_doctor_header"));
        gms.WriteLine("");

        var currentPlayer = GetCurrentPlayer();
        long cost = currentPlayer.Level * 12500;
        if (currentPlayer.Gold >= cost)
        {
            gms.WriteLine(Loc.Get("dungeon.witch_doctor_meet"));
            gms.WriteLine(Loc.Get("dungeon.witch_doctor_demand", cost));
            gms.WriteLine("");

            // Any answer other than P or p, including an empty line, counts as refusing.
            if ((await gms.GetInput(Loc.Get("dungeon.witch_doctor_prompt"))).ToUpper() == "P")
            {
                currentPlayer.Gold -= cost;
                gms.WriteLine(Loc.Get("dungeon.witch_doctor_pay"), "yellow");
                gms.WriteLine(Loc.Get("dungeon.witch_doctor_vanish"));
            }
            else
            {
                // Next(2) returns 0 or 1, so fleeing and being cursed are equally likely.
                if (dungeonRandom.Next(2) == 0)
                {
                    gms.WriteLine(Loc.Get("dungeon.witch_doctor_flee"), "green");
                }
                else
                {
                    gms.WriteLine(Loc.Get("dungeon.witch_doctor_cursed"), "red");

                    // Random curse effect
                    int curse = dungeonRandom.Next(3);
                    switch (curse)
                    {
                        case 0:
                            // For example, a level 4 player loses 6000 experience. Math.Max keeps
                            // experience from going below zero.
                            int expLoss = currentPlayer.Level * 1500;
                            currentPlayer.Experience = Math.Max(0, currentPlayer.Experience - expLoss);
                            gms.WriteLine(Loc.Get("dungeon.witch_doctor_lose_exp", expLoss));
                            break;
                        case 1:
                            // Next(5) + 1 gives a loss of 1 to 5 fights, clamped so the count
                            // stays at zero or above.
                            int fightsLost = dungeonRandom.Next(5) + 1;
                            currentPlayer.Fights = Math.Max(0, currentPlayer.Fights - fightsLost);
                            gms.WriteLine(Loc.Get("dungeon.witch_doctor_lose_fights", fightsLost));
                            break;
                        case 2:
                            // Next(3) + 1 gives a loss of 1 to 3 player fights, clamped at zero.
                            int pFightsLost = dungeonRandom.Next(3) + 1;
                            currentPlayer.PFights = Math.Max(0, currentPlayer.PFights - pFightsLost);
                            gms.WriteLine(Loc.Get("dungeon.witch_doctor_lose_pfights", pFightsLost));
                            break;
                    }
                }
            }
        }
        else
        {
            gms.WriteLine(Loc.Get("dungeon.witch_doctor_no_gold"), "gray");
        }

        await gms.PressAnyKey();
    }

    /// <summary>
    /// The suffix tests use a lower-cased copy, while the returned text keeps the original letter
    /// case. Null or empty names come back unchanged. The irregular endings are tested before the
    /// general rules so that, for example, "wolf" never falls through to "wolfs".
    /// </summary>
    private string GetPluralName(string name)
    {
        if (string.IsNullOrEmpty(name)) return name;

        string lower = name.ToLower();

        // Handle special plural cases for Usurper monsters
        if (lower.EndsWith("wolf")) return name.Substring(0, name.Length - 1) + "ves"; // wolf -> wolves
        if (lower.EndsWith("thief")) return name.Substring(0, name.Length - 1) + "ves"; // thief -> thieves
        if (lower.EndsWith("elf")) return name.Substring(0, name.Length - 1) + "ves"; // elf -> elves
        if (lower == "dwarf") return name + "s"; // dwarf -> dwarfs
        // Drops the final "an" and appends "en", so "Swordsman" becomes "Swordsmen".
        if (lower.EndsWith("man")) return name.Substring(0, name.Length - 2) + "en"; // man -> men

        // Standard pluralization rules
        if (lower.EndsWith("s") || lower.EndsWith("x") || lower.EndsWith("z") ||
            lower.EndsWith("ch") || lower.EndsWith("sh"))
        {
            // Sibilant endings take "es", so "Lynx" becomes "Lynxes".
            return name + "es";
        }
        else if (lower.EndsWith("y") && lower.Length > 1)
        {
            // The length test makes the index valid. A consonant before the y gives "Harpy" →
            // "Harpies", while a vowel lets "Monkey" fall through to "Monkeys".
            char beforeY = lower[lower.Length - 2];
            if (!"aeiou".Contains(beforeY))
                return name.Substring(0, name.Length - 1) + "ies"; // berry -> berries
        }

        // Default: add 's'
        return name + "s";
    }

    private async Task ShowExplorationText()
    {
        string[] explorationTexts = new[]
        {
            Loc.Get("dungeon.explore_1"),
            Loc.Get("dungeon.explore_2"),
            Loc.Get("dungeon.explore_3"),
            Loc.Get("dungeon.explore_4"),
            Loc.Get("dungeon.explore_5"),
        };

        // Picks one of the five localized lines at random with the shared dungeonRandom.
        gms.WriteLine(explorationTexts[dungeonRandom.Next(explorationTexts.Length)], "gray");
        await Pacing.Wait(2000);
    }

    private string GetTerrainDescription(DungeonTerrain terrain)
    {
        // Any terrain value not listed gets the "unknown" text.
        return terrain switch
        {
            DungeonTerrain.Underground => Loc.Get("dungeon.terrain_underground"),
            DungeonTerrain.Mountains => Loc.Get("dungeon.terrain_mountains"),
            DungeonTerrain.Desert => Loc.Get("dungeon.terrain_desert"),
            DungeonTerrain.Forest => Loc.Get("dungeon.terrain_forest"),
            DungeonTerrain.Caves => Loc.Get("dungeon.terrain_caves"),
            _ => Loc.Get("dungeon.terrain_unknown")
        };
    }

    /// <summary>
    /// The reachable depth is the smaller of maxDungeonLevel and player level plus the reach
    /// allowance. An uncleared floor that requires clearing blocks descent first, then the depth
    /// cap, then a confirmation. The blocked and declined paths return early. The others pause and
    /// request a redisplay.
    /// </summary>
    private async Task DescendDeeper()
    {
        var currentPlayer = GetCurrentPlayer();
        // Without a current player the cap is worked out as if the player were level 1.
        int playerLevel = currentPlayer?.Level ?? 1;
        int accessibleCap = Math.Min(maxDungeonLevel, playerLevel + GetFloorReachAllowance(playerLevel));

        // Can't descend deeper until the current floor is cleared.
        if (RequiresFloorClear() && !IsFloorCleared())
        {
            gms.WriteLine("", "red");
            gms.WriteLine(Loc.Get("dungeon.presence_blocks"), "bright_red");
            gms.WriteLine(Loc.Get("dungeon.must_defeat_old_god"), "yellow");
            gms.WriteLine($"({GetRemainingClearInfo()})", "gray");
            await Pacing.Wait(2500);
            return;
        }

        // Being at or past the cap refuses descent and points the player to levelling up instead.
        if (currentDungeonLevel >= accessibleCap)
        {
            gms.WriteLine(Loc.Get("dungeon.cant_venture_deeper", accessibleCap), "yellow");
            gms.WriteLine(Loc.Get("dungeon.level_up_access"), "gray");
        }
        else if (currentDungeonLevel < maxDungeonLevel)
        {
            // The player must confirm the descent before the floor changes.
            if (!await ConfirmMentalDescent(currentPlayer))
                return;

            // Only one floor is stepped at a time.
            int nextLevel = currentDungeonLevel + 1;
            // Set the floor before any later await so re-entry reads the new floor.
            var genResult = GenerateOrRestoreFloor(currentPlayer, nextLevel);
            // The floor, level and camp flag are set from the same result, so the
            // one-camp-per-floor limit follows the floor that was restored.
            currentFloor = genResult.Floor;
            currentDungeonLevel = nextLevel;
            hasCampedThisFloor = genResult.RestedOnThisFloor;
            if (currentPlayer != null)
            {
                // The location string carries the new floor number, for example "Dungeon Floor 8".
                currentPlayer.CurrentLocation = $"Dungeon Floor {currentDungeonLevel}";
                currentPlayer.LastDungeonFloor = currentDungeonLevel;  // Remember for quick continue
            }
            EndAllWaits();

            gms.WriteLine(Loc.Get("dungeon.descend_to", currentDungeonLevel), "yellow");
            // Track exploration achievement (dungeon floor reached)
            if (currentPlayer != null)
                QuestSystem.OnDungeonFloorReached(currentPlayer, currentDungeonLevel);
        }
        else
        {
            gms.WriteLine(Loc.Get("dungeon.deepest_level"), "red");
        }
        await Pacing.Wait(1500);
        RequestRedisplay();
    }

    private async Task AscendToSurface()
    {
        // Above floor 1 the floor above is loaded, as on the way down. From floor 1 the player
        // leaves the dungeon for Main Street instead.
        if (currentDungeonLevel > 1)
        {
            var currentPlayer = GetCurrentPlayer();
            // The floor above is generated or restored before the level counter drops, in the same
            // way as descending.
            var genResult = GenerateOrRestoreFloor(currentPlayer, currentDungeonLevel - 1);
            currentFloor = genResult.Floor;
            currentDungeonLevel--;
            hasCampedThisFloor = genResult.RestedOnThisFloor;
            if (currentPlayer != null)
            {
                currentPlayer.CurrentLocation = $"Dungeon Floor {currentDungeonLevel}";
                currentPlayer.LastDungeonFloor = currentDungeonLevel;
            }
            gms.WriteLine(Loc.Get("dungeon.ascend_to", currentDungeonLevel), "green");
            EndAllWaits();
            // Track exploration achievement (dungeon floor reached)
            if (currentPlayer != null)
                QuestSystem.OnDungeonFloorReached(currentPlayer, currentDungeonLevel);
        }
        else
        {
            // From floor 1 the player leaves the dungeon; the pause and redisplay below still run
            // afterwards.
            await NavigateToLocation(GameLocation.MainStreet);
        }
        await Pacing.Wait(1500);
        RequestRedisplay();
    }

    /// <summary>
    /// Recruit a new companion during dungeon adventure.
    /// </summary>
    private async Task AddCompanionToParty(Companion companion)
    {
        // The companion system must accept the activation before the dungeon party changes. On
        // failure teammates is left untouched and only a message is shown.
        var compSys = CompanionSystem.Instance;

        // Recruit the companion to the main game party (persistent)
        if (compSys.ActivateCompanion(companion.Id))
        {
            // Get the companion character and add to dungeon teammates
            var companionChar = compSys.GetCompanionsAsCharacters()
                .FirstOrDefault(c => c.CompanionId == companion.Id);

            // The CompanionId check keeps a companion already in the dungeon party from being
            // added a second time.
            if (companionChar != null && !teammates.Any(t => t.CompanionId == companion.Id))
            {
                teammates.Add(companionChar);
            }

            gms.SetColor("bright_green");
            gms.WriteLine(Loc.Get("dungeon.companion_rejoins", companion.Name));
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("dungeon.companion_role", companion.CombatRole));
        }
        else
        {
            gms.SetColor("red");
            gms.WriteLine(Loc.Get("dungeon.could_not_add", companion.Name));
        }

        await Pacing.Wait(1500);
    }

    /// <summary>
    /// Present, non-waiting teammates only.
    /// </summary>
    internal List<Character> PresentTeammates()
    {
        // The list is copied under the teammates lock and filtered after the lock is released, so
        // callers get their own list. Null entries are dropped along with waiting members.
        List<Character> snapshot;
        lock (teammates)
        {
            snapshot = new List<Character>(teammates);
        }
        snapshot.RemoveAll(t => t == null || t.IsWaiting);
        return snapshot;
    }

    /// <summary>
    /// Waiting teammates only; excluded from PresentTeammates().
    /// </summary>
    internal List<Character> WaitingTeammates()
    {
        List<Character> snapshot;
        lock (teammates)
        {
            snapshot = new List<Character>(teammates);
        }
        // The same locked copy as PresentTeammates, filtered the other way, so together the two
        // lists split every non-null teammate.
        return snapshot.Where(t => t != null && t.IsWaiting).ToList();
    }
}
