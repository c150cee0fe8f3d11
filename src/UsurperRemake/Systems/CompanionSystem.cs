namespace UsurperRemake.Systems;

/// <summary>
/// The companions: who can be recruited, the roster, the active party of up to four,
/// loyalty, romance, personal quests, deaths and departures. Kept in the player's save.
/// </summary>
public class CompanionSystem
{
    public static CompanionSystem Instance { get; } = new();

    public const int MaxActive = 4;
    /// <summary>Days a started personal quest may wait before the companion goes alone and falls.</summary>
    public const int PersonalQuestDeadlineDays = 30;

    public List<Companion> Companions { get; set; } = CreateRoster();
    public HashSet<CompanionId> Departed { get; set; } = new();

    public static List<Companion> CreateRoster() => new()
    {
        New(CompanionId.Aldric, "Aldric", 3, CombatRole.Tank, new(14, 16, 8, 2, 2, 60), romance: false),
        New(CompanionId.Mira, "Mira", 5, CombatRole.Healer, new(7, 9, 10, 10, 16, 40), romance: true),
        New(CompanionId.Vex, "Vex", 8, CombatRole.Damage, new(18, 8, 16, 4, 2, 45), romance: true),
        New(CompanionId.Melodia, "Melodia", 10, CombatRole.Bard, new(10, 9, 13, 12, 10, 45), romance: true),
        New(CompanionId.Lyris, "Lyris", 15, CombatRole.Hybrid, new(15, 12, 15, 14, 8, 55), romance: true, metAtInn: false),
    };

    private static Companion New(CompanionId id, string name, int level, CombatRole role, CompanionStats stats, bool romance, bool metAtInn = true)
    {
        var c = new Companion { Id = id, Name = name, RecruitLevel = level, Level = level, CombatRole = role,
            BaseStats = stats, RomanceAvailable = romance, MetAtInn = metAtInn, Potions = Companion.MaxPotions };
        c.HP = c.MaxHP;
        return c;
    }

    public Companion? GetCompanion(CompanionId id) => Companions.FirstOrDefault(c => c.Id == id);
    public List<Companion> GetAllCompanions() => Companions;
    public List<Companion> GetRecruitedCompanions() => Companions.Where(c => c.IsRecruited && !c.IsDead).ToList();
    public bool IsDeparted(CompanionId id) => Departed.Contains(id);

    /// <summary>Strangers at the Inn the player is ready to meet.</summary>
    public IEnumerable<Companion> GetRecruitableCompanions(int playerLevel)
        => Companions.Where(c => c.MetAtInn && !c.IsRecruited && !c.IsDead && !IsDeparted(c.Id) && playerLevel >= c.RecruitLevel);

    /// <summary>A companion joins; active at once while the party has room.</summary>
    public Task<bool> RecruitCompanion(CompanionId id, Character player, TerminalEmulator terminal)
    {
        var c = GetCompanion(id);
        if (c == null || c.IsRecruited || c.IsDead || IsDeparted(id) || player.Level < c.RecruitLevel)
            return Task.FromResult(false);
        c.IsRecruited = true;
        c.IsActive = Companions.Count(x => x.IsActive) < MaxActive;
        c.HP = c.MaxHP;
        AddHistory(c, "recruited", player.DisplayName);
        terminal.WriteLine(Loc.Get(c.IsActive ? "companion.joined_active" : "companion.joined_reserve", c.Name), "bright_green");
        return Task.FromResult(true);
    }

    /// <summary>Makes exactly these companions the active party; refused for more than four or one not in the roster.</summary>
    public bool SetActiveCompanions(List<CompanionId> ids)
    {
        var chosen = ids.Distinct().ToList();
        if (chosen.Count > MaxActive || chosen.Any(id => GetCompanion(id) is not { IsRecruited: true, IsDead: false })) return false;
        foreach (var c in Companions) c.IsActive = chosen.Contains(c.Id);
        return true;
    }

    public bool ActivateCompanion(CompanionId id)
    {
        var c = GetCompanion(id);
        if (c is not { IsRecruited: true, IsDead: false } || Companions.Count(x => x.IsActive) >= MaxActive) return c?.IsActive == true;
        c.IsActive = true;
        return true;
    }

    /// <summary>The active, living companions as characters for a fight.</summary>
    public List<Character> GetCompanionsAsCharacters()
        => Companions.Where(c => c.IsActive && c.IsRecruited && c.IsAlive).Select(ToCharacter).ToList();

    /// <summary>Experience for one companion by name; it rises a level each time it has enough.</summary>
    public void AwardSpecificCompanionXP(string name, long xp, TerminalEmulator terminal)
    {
        var companion = Companions.FirstOrDefault(c => c.Name == name && c.IsRecruited && !c.IsDead);
        if (companion == null || xp <= 0) return;
        companion.Experience += xp;
        while (companion.Experience >= GameConfig.GetExperienceForLevel(companion.Level + 1))
        {
            companion.Level++;
            terminal.WriteLine("  " + Loc.Get("companion.level_up", companion.Name, companion.Level), "bright_green");
        }
    }

    /// <summary>The companion's fighting copy, with the numbers its page at the Inn shows.</summary>
    private static Character ToCharacter(Companion c)
    {
        var s = c.BaseStats;
        var ch = new Character
        {
            Name1 = c.Name, Name2 = c.Name, Level = c.Level, IsCompanion = true, CompanionId = c.Id, Class = ClassFor(c),
            BaseStrength = s.Attack, BaseDefence = s.Defense, BaseDexterity = s.Speed, BaseAgility = s.Speed,
            BaseIntelligence = s.MagicPower, BaseWisdom = s.HealingPower, BaseCharisma = 10,
            BaseConstitution = 10 + c.Level, BaseStamina = 10 + c.Level, BaseMaxHP = c.MaxHP, BaseMaxMana = s.MagicPower * 5,
            Healing = c.Potions,
        };
        // The gear companions wear is kept among the player's own.
        ch.DynamicEquipment = GameEngine.Instance.CurrentPlayer?.DynamicEquipment ?? new();
        foreach (var kvp in c.EquippedItems) ch.EquippedItems[kvp.Key] = kvp.Value;
        ch.RecalculateStats();
        ch.HP = c.HP;
        ch.Mana = ch.MaxMana;
        return ch;
    }

    /// <summary>The class whose abilities a companion fights with, by role (Lyris fights as a ranger).</summary>
    public static CharacterClass ClassFor(Companion c) => c.Id == CompanionId.Lyris ? CharacterClass.Ranger : c.CombatRole switch
    {
        CombatRole.Tank => CharacterClass.Warrior,
        CombatRole.Healer => CharacterClass.Cleric,
        CombatRole.Damage => CharacterClass.Assassin,
        CombatRole.Bard => CharacterClass.Bard,
        _ => CharacterClass.Ranger,
    };

    public void ModifyLoyalty(CompanionId id, int amount, string reason)
    {
        var c = GetCompanion(id);
        if (c == null) return;
        c.LoyaltyLevel = Math.Clamp(c.LoyaltyLevel + amount, 0, 100);
        AddHistory(c, amount >= 0 ? "loyalty_up" : "loyalty_down", reason);
        // A companion with no loyalty left walks away for good.
        if (c.LoyaltyLevel == 0 && c.IsRecruited && !c.IsDead)
        {
            c.IsRecruited = c.IsActive = false;
            Departed.Add(id);
            GameEngine.PendingNotifications.Enqueue(Loc.Get("companion.departed", c.Name));
        }
    }

    /// <summary>Moves the romance on, up to 10; false when it cannot go further.</summary>
    public bool AdvanceRomance(CompanionId id, int steps)
    {
        var c = GetCompanion(id);
        if (c is not { RomanceAvailable: true, IsRecruited: true } || c.RomanceLevel >= 10) return false;
        c.RomanceLevel = Math.Min(10, c.RomanceLevel + steps);
        AddHistory(c, "romance", c.RomanceLevel.ToString());
        return true;
    }

    public bool StartPersonalQuest(CompanionId id)
    {
        var c = GetCompanion(id);
        if (c is not { IsRecruited: true, IsDead: false } || c.PersonalQuestStarted) return false;
        c.PersonalQuestStarted = true;
        c.PersonalQuestStartDay = DailySystemManager.Instance.CurrentDay;
        AddHistory(c, "quest_started", c.LocQuestName);
        return true;
    }

    /// <summary>
    /// A recruited companion whose personal quest has waited past the deadline goes to finish
    /// it alone, and falls; null when no one is at risk.
    /// </summary>
    public CompanionDeathRisk? CheckDeathTriggers(Character player)
    {
        var c = Companions.FirstOrDefault(x => x.IsRecruited && !x.IsDead && x.PersonalQuestStarted && !x.PersonalQuestCompleted
            && DailySystemManager.Instance.CurrentDay - x.PersonalQuestStartDay > PersonalQuestDeadlineDays);
        return c == null ? null : new CompanionDeathRisk(c.Id, DeathType.QuestRelated, Loc.Get("companion.death_quest_alone", c.Name, c.LocQuestName));
    }

    public async Task KillCompanion(CompanionId id, DeathType type, string reason, TerminalEmulator terminal)
    {
        var c = GetCompanion(id);
        if (c == null || c.IsDead) return;
        c.IsDead = true;
        c.IsActive = false;
        c.HP = 0;
        AddHistory(c, "died", reason);
        NewsSystem.Instance.Newsy(Loc.Get("companion.death_news", c.Name));
        terminal.WriteLine("");
        terminal.WriteLine("  " + Loc.Get("companion.died", c.Name), "bright_red");
        terminal.WriteLine("  " + reason, "gray");
        await terminal.PressAnyKey();
    }

    public void RefillAllPartyPotions(Character player)
    {
        foreach (var c in GetRecruitedCompanions()) c.Potions = Companion.MaxPotions;
    }

    /// <summary>Heals every recruited companion fully; returns the hit points restored.</summary>
    public long RestoreAllPartyHP(Character player)
    {
        long restored = 0;
        foreach (var c in GetRecruitedCompanions())
        {
            restored += c.MaxHP - c.HP;
            c.HP = c.MaxHP;
        }
        return restored;
    }

    /// <summary>A new day: romance can be tried again.</summary>
    public void OnNewDay()
    {
        foreach (var c in Companions) c.RomancedToday = false;
    }

    public static string HistoryLabel(Companion companion, CompanionEvent evt) => Loc.Get($"companion.history_{evt.Kind}", evt.Detail, companion.Name);

    private static void AddHistory(Companion c, string kind, string detail)
        => c.History.Add(new CompanionEvent(DateTime.Now, kind, detail));
}
