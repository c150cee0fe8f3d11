/*
 * Implements the personal screens every location shares: inventory, gear for the player and party,
 * quests and journal, class roadmap, quick status lines, materials, town hall news, a ranking of
 * saved heroes, the clock, a quick potion and preferences. Most are one-shot displays that wait
 * for a key, while inventory, gear and preferences loop until the player leaves. Items are
 * labelled through ItemLabel, so unidentified items keep their hidden name. Settings are handled
 * by name in SettingValue and ApplySetting, which both the menu and the /set command use, and
 * changes are saved when either finishes.
 */
using UsurperRemake.Items;
using UsurperRemake.Procedural;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>The player's own screens, reachable from every location by the global and slash commands.</summary>
public abstract partial class BaseLocation
{
    /// <summary>Fonts offered when the game runs in a terminal whose font it can set.</summary>
    private static readonly string[] TerminalFonts = { "JetBrains Mono", "Fira Code", "Cascadia Code", "IBM Plex Mono" };

    /// <summary>
    /// Unidentified items show the generated unidentified name instead of the real one; the lists
    /// in this file go through here.
    /// </summary>
    private string ItemLabel(Item item) => item.IsIdentified ? ItemNames.Display(item) : LootGenerator.GetUnidentifiedName(item);

    /// <summary>What the player carries; an item can be used (eaten, drunk, worn) or dropped.</summary>
    protected async Task ShowInventory()
    {
        while (true)
        {
            gms.ClearScreen();
            // The header shows the carried count against Character.MaxInventory.
            WriteBoxHeader(Loc.Get("inventory.header", currentPlayer.Inventory.Count, Character.MaxInventory), "bright_cyan", 77);
            var items = currentPlayer.Inventory;
            // An empty pack ends the screen after a key press, including one just emptied by the
            // last drop or use.
            if (items.Count == 0)
            {
                gms.WriteLine("  " + Loc.Get("inventory.empty"), "gray");
                await gms.PressAnyKey();
                return;
            }
            for (int i = 0; i < items.Count; i++)
                gms.WriteLine($"  {i + 1,2}. {ItemLabel(items[i]),-32} {Loc.Get("gear.stats", items[i].Attack, items[i].Armor)}  {items[i].Value,6}g", items[i].IsCursed ? "bright_red" : "white");
            // A choice of 0 leaves; any other number picks the 1-based item in pack order.
            int n = await gms.GetValidNumber(Loc.Get("inventory.which"), items.Count);
            if (n == 0) return;
            var item = items[n - 1];
            // U uses the item and D drops it from the pack with nothing gained. Other answers just
            // pause before the list redraws.
            var action = (await gms.GetInput(Loc.Get("inventory.use_or_drop", ItemLabel(item)))).Trim().ToUpperInvariant();
            if (action == "U") UseItem(item);
            else if (action == "D")
            {
                currentPlayer.Inventory.Remove(item);
                gms.WriteLine(Loc.Get("inventory.dropped", ItemLabel(item)), "yellow");
            }
            await Pacing.Wait(800);
        }
    }

    /// <summary>Eats, drinks or wears an item: food and drink mend a little, potions a lot, gear is put on.</summary>
    private void UseItem(Item item)
    {
        // Equipment goes to Equip with the player as both wearer and source; the result only
        // chooses the message.
        if (item is Equipment gear)
        {
            bool worn = currentPlayer.Equip(gear, currentPlayer);
            gms.WriteLine(worn ? Loc.Get("inventory.equipped", ItemLabel(gear)) : Loc.Get("gear.cannot_wear", currentPlayer.DisplayName),
                worn ? "bright_green" : "red");
            return;
        }
        // Only food, drink and potions can be consumed; anything else stays in the pack.
        if (item.Type is not (ObjType.Food or ObjType.Drink or ObjType.Potion))
        {
            gms.WriteLine(Loc.Get("inventory.cannot_use", ItemLabel(item)), "gray");
            return;
        }
        // Potions heal by PotionBonus.BaseHeal, without the owner bonuses UseQuickPotion adds.
        // Food and drink heal their HP value or a tenth of MaxHP, whichever is more; for example,
        // HP 10 with MaxHP 250 heals 25.
        long heal = item.Type == ObjType.Potion ? PotionBonus.BaseHeal(currentPlayer, Random.Shared) : Math.Max(item.HP, currentPlayer.MaxHP / 10);
        long before = currentPlayer.HP;
        // Healing is capped at MaxHP and the message reports the real gain: at 240 of 250, a heal
        // of 25 shows 10.
        currentPlayer.HP = Math.Min(currentPlayer.MaxHP, currentPlayer.HP + heal);
        // The item is consumed even when the player was already at full health.
        currentPlayer.Inventory.Remove(item);
        gms.WriteLine(Loc.Get("inventory.used", ItemLabel(item), currentPlayer.HP - before), "bright_green");
    }

    /// <summary>The gear screens: see who wears what, put gear on or take it off, and look into the party's packs.</summary>
    protected async Task ShowGearWithTeamSelection()
    {
        while (true)
        {
            gms.ClearScreen();
            WriteBoxHeader(Loc.Get("gear.header"), "bright_cyan", 77);
            // Passing null shows the current player's own gear.
            ShowDetailedGear(null);
            gms.WriteLine("");
            WriteSRMenuOption("V", Loc.Get("gear.view_party"));
            WriteSRMenuOption("E", Loc.Get("gear.equip_own"));
            WriteSRMenuOption("U", Loc.Get("gear.unequip"));
            WriteSRMenuOption("P", Loc.Get("gear.party_packs"));
            WriteSRMenuOption("0", Loc.Get("ui.return"));
            switch ((await gms.GetInput(Loc.Get("ui.your_choice"))).Trim().ToUpperInvariant())
            {
                case "V":
                    await ShowDetailedGearAsync();
                    break;
                case "E":
                    // Only Equipment in the pack is offered, numbered from 1, and 0 cancels.
                    var pack = currentPlayer.Inventory.OfType<Equipment>().ToList();
                    for (int i = 0; i < pack.Count; i++) WriteSRMenuOption((i + 1).ToString(), $"{ItemLabel(pack[i])} ({Loc.Get("gear.stats", pack[i].Attack, pack[i].Armor)})");
                    int e = await gms.GetValidNumber(Loc.Get("gear.which"), pack.Count);
                    if (e > 0 && !currentPlayer.Equip(pack[e - 1], currentPlayer))
                    {
                        gms.WriteLine(Loc.Get("gear.cannot_wear", currentPlayer.DisplayName), "red");
                        await Pacing.Wait(1000);
                    }
                    break;
                case "U":
                    // Slots are sorted so the numbers offered follow slot order.
                    var worn = currentPlayer.EquippedItems.Keys.OrderBy(k => k).ToList();
                    for (int i = 0; i < worn.Count; i++) WriteSRMenuOption((i + 1).ToString(), ItemLabel(currentPlayer.GetEquipped(worn[i])!));
                    int u = await gms.GetValidNumber(Loc.Get("gear.which"), worn.Count);
                    if (u > 0) currentPlayer.Unequip(worn[u - 1], currentPlayer);
                    break;
                case "P":
                    // Party packs cover active NPCs whose non-empty team name matches the player's
                    // and that are alive and not dead.
                    await ShowPartyInventoryViewer(NPCSpawnSystem.Instance.ActiveNPCs
                        .Where(n => !string.IsNullOrEmpty(n.Team) && n.Team == currentPlayer.Team && n.IsAlive && !n.IsDead).Cast<Character>().ToList());
                    break;
                // Any input other than the listed letters leaves the gear screens.
                default:
                    return;
            }
        }
    }

    /// <summary>Every place a character can wear gear, and what is worn there.</summary>
    protected void ShowDetailedGear(Character? target)
    {
        var who = target ?? currentPlayer;
        gms.WriteLine(Loc.Get("gear.of", who.DisplayName, who.WeapPow, who.ArmPow), "bright_white");
        // Slots are the ObjType values up to and including Weapon, so this relies on wearable
        // types coming first in the enum. Empty slots show a dash.
        foreach (ObjType slot in Enum.GetValues<ObjType>().Where(t => t <= ObjType.Weapon))
        {
            var gear = who.GetEquipped((int)slot);
            gms.WriteLine($"  {slot.ToString().ToLowerInvariant(),-8} {(gear == null ? "-" : $"{ItemLabel(gear)} ({Loc.Get("gear.stats", gear.Attack, gear.Armor)})")}",
                gear == null ? "darkgray" : "white");
        }
    }

    /// <summary>The quests taken on, with how far each objective has come.</summary>
    protected async Task ShowActiveQuests()
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("quests.header"), "bright_cyan", 77);
        // Only Active quests are listed, each with every objective and its progress; complete
        // objectives are green.
        var quests = currentPlayer.Quests.Where(q => q.Status == QuestStatus.Active).ToList();
        if (quests.Count == 0) gms.WriteLine("  " + Loc.Get("quests.none"), "gray");
        foreach (var q in quests)
        {
            gms.WriteLine("  " + Loc.Get("quests.title", q.Title, q.RewardGold, q.RewardExperience), "bright_yellow");
            foreach (var o in q.Objectives)
                gms.WriteLine("    " + Loc.Get("quests.objective", o.GetDisplayDescription(), o.CurrentProgress, o.RequiredProgress),
                    o.IsComplete ? "green" : "white");
        }
        await gms.PressAnyKey();
    }

    /// <summary>What to do next: the next open objective of every quest, training when it is due, and quests done.</summary>
    protected async Task ShowJournal()
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("journal.header"), "bright_cyan", 77);
        // A training hint appears once experience reaches the next level's threshold, the same
        // test LevelMasterLocation uses.
        if (currentPlayer.Experience >= GameConfig.GetExperienceForLevel(currentPlayer.Level + 1))
            gms.WriteLine("  " + Loc.Get("journal.train"), "bright_green");
        // Each active quest shows only its first unfinished objective, so one whose objectives are
        // all done shows nothing here.
        foreach (var q in currentPlayer.Quests.Where(q => q.Status == QuestStatus.Active))
            if (q.Objectives.FirstOrDefault(o => !o.IsComplete) is { } next)
                gms.WriteLine("  " + Loc.Get("journal.next", q.Title, next.GetDisplayDescription()), "white");
        foreach (var q in currentPlayer.Quests.Where(q => q.Status == QuestStatus.Completed))
            gms.WriteLine("  " + Loc.Get("journal.done", q.Title), "darkgray");
        // The empty note appears only when the player has no quests at all, whatever their status.
        if (currentPlayer.Quests.Count == 0) gms.WriteLine("  " + Loc.Get("journal.empty"), "gray");
        await gms.PressAnyKey();
    }

    /// <summary>What the class learns, level by level: learned, and still to come.</summary>
    protected async Task ShowProgressionRoadmap()
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("roadmap.header", currentPlayer.ClassName.ToUpperInvariant()), "bright_cyan", 77);
        // Unlocks at or below the current level count as learned and are green; higher ones are
        // still to come.
        foreach (var unlock in ProgressionRoadmap.GetAllUnlocks(currentPlayer))
            gms.WriteLine("  " + Loc.Get(unlock.Level <= currentPlayer.Level ? "roadmap.learned" : "roadmap.coming", unlock.Level, unlock.Name,
                Loc.Get(unlock.IsSpell ? "roadmap.spell" : "roadmap.ability")), unlock.Level <= currentPlayer.Level ? "green" : "white");
        await gms.PressAnyKey();
    }

    protected async Task ShowGoldStatus()
    {
        gms.WriteLine("");
        // Shows gold in hand and, beside it, the summed Value of everything in the pack.
        gms.WriteLine("  " + Loc.Get("status.gold_line", currentPlayer.Gold, currentPlayer.Inventory.Sum(i => i.Value)), "yellow");
        await gms.PressAnyKey();
    }

    protected async Task ShowHealthStatus()
    {
        gms.WriteLine("");
        gms.WriteLine("  " + Loc.Get("status.vitals", currentPlayer.HP, currentPlayer.MaxHP, currentPlayer.Mana, currentPlayer.MaxMana,
            currentPlayer.CurrentCombatStamina, currentPlayer.MaxCombatStamina), "white");
        // The localisation key is built from the band's enum name in lower case, so each band
        // needs a matching mental.band_ entry.
        gms.WriteLine("  " + Loc.Get("status.mind", Loc.Get($"mental.band_{MentalSystem.GetBand(currentPlayer).ToString().ToLowerInvariant()}"), currentPlayer.Mental), "cyan");
        // The poison line shows when there is either a Poison value or a Poisoned status.
        if (currentPlayer.Poison > 0 || currentPlayer.HasStatus(StatusEffect.Poisoned))
            gms.WriteLine("  " + Loc.Get("status.poisoned", currentPlayer.PoisonTurns), "green");
        await gms.PressAnyKey();
    }

    /// <summary>The crafting materials carried, with what each is.</summary>
    protected async Task ShowMaterials()
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("materials.header"), "bright_cyan", 77);
        // Walks the configured materials in their listed order and keeps those with a positive
        // count. A material missing from the player's dictionary counts as 0.
        var carried = GameConfig.Materials.Where(m => currentPlayer.Materials.GetValueOrDefault(m.Id) > 0).ToList();
        if (carried.Count == 0) gms.WriteLine("  " + Loc.Get("materials.none"), "gray");
        foreach (var m in carried)
        {
            gms.WriteLine($"  {m.LocName} x{currentPlayer.Materials[m.Id]}", m.Color);
            foreach (var row in m.QuotedDescriptionRows("  ")) gms.WriteLine(row, "gray");
        }
        await gms.PressAnyKey();
    }

    /// <summary>The town hall's board: who rules, and the latest news.</summary>
    protected async Task ShowTownHall()
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("town_hall.header"), "bright_cyan", 77);
        // With no current king, the board says no one rules.
        var king = CastleLocation.GetCurrentKing();
        gms.WriteLine("  " + (king == null ? Loc.Get("town_hall.no_ruler") : Loc.Get("town_hall.ruler", king.GetTitle(), king.Name)), "yellow");
        gms.WriteLine("");
        // At most the ten latest gossip lines are shown.
        var news = NewsSystem.Instance.GetRecentGossip(10);
        if (news.Count == 0) gms.WriteLine("  " + Loc.Get("town_hall.no_news"), "gray");
        foreach (var line in news) gms.WriteLine("  " + line, "white");
        await gms.PressAnyKey();
    }

    /// <summary>The hall of statues: the highest-ranked characters of every save kept here.</summary>
    protected async Task ShowFounderHubMenu()
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("hall.header"), "bright_yellow", 77);
        var heroes = new List<Player>();
        // Reads every save through the backend and skips saves whose data or player comes back
        // null.
        foreach (var key in SaveSystem.Instance.Backend.ListSaves())
            if ((await SaveSystem.Instance.Backend.ReadGameData(key))?.Player is { } p) heroes.Add(p);
        int rank = 0;
        // Ranked by level with ties broken by experience, top ten. rank both numbers the rows and
        // counts them, so 0 afterwards means no statues.
        foreach (var hero in heroes.OrderByDescending(h => h.Level).ThenByDescending(h => h.Experience).Take(10))
            gms.WriteLine($"  {++rank,2}. " + Loc.Get("hall.statue", hero.DisplayName, hero.Level, hero.ClassName), "white");
        if (rank == 0) gms.WriteLine("  " + Loc.Get("hall.empty"), "gray");
        await gms.PressAnyKey();
    }

    /// <summary>The day, the hour and the part of the day.</summary>
    protected void ShowGameTime()
    {
        // Minutes since the day began: 754 shows as 12:34, and the same value picks the
        // part-of-day key.
        int minute = DailySystemManager.Instance.MinuteOfDay;
        gms.WriteLine("");
        gms.WriteLine("  " + Loc.Get("time.now", DailySystemManager.Instance.CurrentDay, minute / 60, minute % 60,
            Loc.Get($"time.{DailySystemManager.TimePeriod(minute)}")), DailySystemManager.GetTimePeriodColor(currentPlayer));
    }

    /// <summary>A healing potion drunk at once, when there is one and something to heal.</summary>
    protected async Task UseQuickPotion()
    {
        // Healing is the count of potions carried. Having none, or being at full health, costs
        // nothing and only shows a message.
        if (currentPlayer.Healing <= 0)
            gms.WriteLine(Loc.Get("potion.none"), "red");
        else if (currentPlayer.HP >= currentPlayer.MaxHP)
            gms.WriteLine(Loc.Get("potion.full_health"), "gray");
        else
        {
            // Unlike potions used from the pack, the quick potion adds the owner's bonuses to the
            // base heal.
            long heal = PotionBonus.ApplyOwnerBonuses(currentPlayer, PotionBonus.BaseHeal(currentPlayer, Random.Shared));
            long before = currentPlayer.HP;
            currentPlayer.HP = Math.Min(currentPlayer.MaxHP, currentPlayer.HP + heal);
            // One potion is spent, and the message shows the real amount healed and the potions
            // left.
            currentPlayer.Healing--;
            gms.WriteLine(Loc.Get("combat.potion_drunk", currentPlayer.HP - before, currentPlayer.Healing), "bright_green");
        }
        await Pacing.Wait(1200);
    }

    /// <summary>The settings the game reads, each switched by its key; kept with the character.</summary>
    private static readonly (string Key, string Name)[] Settings =
    {
        ("1", "screenreader"), ("2", "compact"), ("3", "autolevel"), ("4", "automap"), ("5", "art"), ("6", "potions"), ("7", "dates"),
    };

    /// <summary>A setting as the menu shows it: on or off, or for the dates the order they are written in.</summary>
    private string SettingValue(string name)
    {
        // Any name not matched falls to the date preference, so callers pass names from Settings
        // or ones ApplySetting accepted.
        bool on;
        switch (name)
        {
            case "screenreader":
                on = currentPlayer.ScreenReaderMode;
                break;
            case "compact":
                on = currentPlayer.CompactMode;
                break;
            case "autolevel":
                on = currentPlayer.AutoLevelUp;
                break;
            case "automap":
                on = currentPlayer.DungeonAutoMap;
                break;
            case "art":
                on = !currentPlayer.DisableArt;
                break;
            case "potions":
                on = GameConfig.ScaledPotionsEnabled;
                break;
            default:
                on = currentPlayer.DateFormatPreference == 1;
                break;
        }
        // Dates show as an order, month first when the preference is 1, instead of on or off.
        if (name == "dates")
        {
            return Loc.Get(on ? "prefs.dates_us" : "prefs.dates_eu");
        }
        return Loc.Get(on ? "prefs.on" : "prefs.off");
    }

    /// <summary>Sets one setting by name to on, off or (no value) the other way.</summary>
    private bool ApplySetting(string name, bool? on)
    {
        // Returns false for an unknown name, which callers use to show the usage list. A null
        // value flips the current setting.
        switch (name)
        {
            case "screenreader":
                // Screen reader and compact modes are also copied into GameConfig alongside the
                // character's own flag.
                currentPlayer.ScreenReaderMode = on ?? !currentPlayer.ScreenReaderMode;
                GameConfig.ScreenReaderMode = currentPlayer.ScreenReaderMode;
                break;
            case "compact":
                currentPlayer.CompactMode = on ?? !currentPlayer.CompactMode;
                GameConfig.CompactMode = currentPlayer.CompactMode;
                break;
            case "autolevel":
                currentPlayer.AutoLevelUp = on ?? !currentPlayer.AutoLevelUp;
                break;
            case "automap":
                currentPlayer.DungeonAutoMap = on ?? !currentPlayer.DungeonAutoMap;
                break;
            case "art":
                // The menu speaks of art on; the character keeps whether it is off.
                currentPlayer.DisableArt = !(on ?? currentPlayer.DisableArt);
                GameConfig.DisableCharacterMonsterArt = currentPlayer.DisableArt;
                break;
            case "potions":
                // Here GameConfig holds the setting and the character copies it, the reverse of
                // the other settings.
                GameConfig.ScaledPotionsEnabled = on ?? !GameConfig.ScaledPotionsEnabled;
                currentPlayer.ScaledPotions = GameConfig.ScaledPotionsEnabled;
                break;
            case "dates":
                // On writes the month first (1), off the day first (0).
                bool monthFirst = on ?? currentPlayer.DateFormatPreference != 1;
                currentPlayer.DateFormatPreference = monthFirst ? 1 : 0;
                break;
            default:
                return false;
        }
        return true;
    }

    /// <summary>The preferences: the settings, the difficulty, and the terminal font where it can be set.</summary>
    protected async Task ShowPreferencesMenu()
    {
        while (true)
        {
            gms.ClearScreen();
            WriteBoxHeader(Loc.Get("prefs.header"), "bright_cyan", 77);
            // Settings are listed by their digit keys, with the current value beside each name.
            foreach (var (key, name) in Settings) WriteSRMenuOption(key, $"{Loc.Get($"prefs.{name}"),-30} {SettingValue(name)}");
            WriteSRMenuOption("D", $"{Loc.Get("prefs.difficulty_header"),-30} {DifficultySystem.GetLocalizedName(currentPlayer.Difficulty)}");
            // The font option appears and is accepted only when IsRunningInWezTerm is true;
            // otherwise F leaves the menu like any unknown key.
            if (IsRunningInWezTerm()) WriteSRMenuOption("F", $"{Loc.Get("prefs.font"),-30} {ReadCurrentFont()}");
            WriteSRMenuOption("0", Loc.Get("prefs.back"));
            var choice = (await gms.GetInput(Loc.Get("ui.your_choice"))).Trim().ToUpperInvariant();
            // With no match, FirstOrDefault gives a default tuple whose Name is null, which tells
            // a digit key apart from anything else.
            var setting = Settings.FirstOrDefault(s => s.Key == choice);
            // Menu choices always flip the setting.
            if (setting.Name != null) ApplySetting(setting.Name, null);
            else if (choice == "D") await ChangeDifficulty();
            else if (choice == "F" && IsRunningInWezTerm())
            {
                for (int i = 0; i < TerminalFonts.Length; i++) WriteSRMenuOption((i + 1).ToString(), TerminalFonts[i]);
                int n = await gms.GetValidNumber(Loc.Get("prefs.font_which"), TerminalFonts.Length);
                if (n > 0) WriteTerminalFont(TerminalFonts[n - 1]);
            }
            else break;
        }
        // Reached only through the break, so the game is saved once when the player leaves, after
        // however many changes.
        await GameEngine.Instance.SaveCurrentGame();
    }

    /// <summary>/set NAME [on|off]: one setting by name; without a known name, the list of names.</summary>
    protected async Task HandleSettingsCommand(string args)
    {
        // For example, "art off" splits into art and off, which turns art off and sets DisableArt
        // true before saving.
        var parts = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Only on, yes or 1 and off, no or 0 are recognised, matched exactly. A missing or other
        // second word gives null, which flips the setting.
        bool? value = parts.Length > 1 ? parts[1] is "on" or "yes" or "1" ? true : parts[1] is "off" or "no" or "0" ? false : null : null;
        // An unknown or missing name lists the setting names and saves nothing.
        if (parts.Length > 0 && ApplySetting(parts[0], value))
        {
            gms.WriteLine("  " + Loc.Get("prefs.set", Loc.Get($"prefs.{parts[0]}"), SettingValue(parts[0])), "green");
            await GameEngine.Instance.SaveCurrentGame();
        }
        else
            gms.WriteLine("  " + Loc.Get("prefs.set_usage", string.Join(", ", Settings.Select(s => s.Name))), "yellow");
        await Pacing.Wait(1000);
    }
}
