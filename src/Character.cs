using System;
using System.Collections.Generic;
using System.Linq;
using UsurperRemake.Systems;

/// <summary>
/// A being in the world: the player, a townsperson, a companion or a teammate. Holds its
/// identity, stats, standing with the gods and the settings the player keeps with it.
/// Every property is public and settable so the whole character goes into a save as it is.
/// </summary>
public class Character
{
    // Identity
    /// <summary>A stable id for characters the world keeps track of (townspeople); empty for others.</summary>
    public string ID { get; set; } = "";
    public string Name1 { get; set; } = "";
    public string Name2 { get; set; } = "";
    /// <summary>The name shown in the world; the alias when one is set.</summary>
    public string DisplayName => string.IsNullOrEmpty(Name2) ? Name1 : Name2;
    /// <summary>The same name as Name2, as much code calls it.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string Name { get => Name2; set => Name2 = value; }
    public CharacterRace Race { get; set; }
    public CharacterClass Class { get; set; }
    public string ClassName => GameConfig.GetLocalizedClassName(Class);
    public CharacterSex Sex { get; set; }
    public CharacterAI AI { get; set; }
    public int Level { get; set; } = 1;
    public long Experience { get; set; }
    public long Gold { get; set; }

    // Current values
    public long HP { get; set; }
    public long MaxHP { get; set; }
    public long Mana { get; set; }
    public long MaxMana { get; set; }
    public long Strength { get; set; }
    public long Defence { get; set; }
    public long Dexterity { get; set; }
    public long Agility { get; set; }
    public long Constitution { get; set; }
    public long Intelligence { get; set; }
    public long Wisdom { get; set; }
    public long Charisma { get; set; }
    public long Stamina { get; set; }
    /// <summary>Attack of the weapons and defence of the armour worn.</summary>
    public long WeapPow { get; set; }
    public long ArmPow { get; set; }

    // Values before equipment and effects
    public long BaseMaxHP { get; set; }
    public long BaseMaxMana { get; set; }
    public long BaseStrength { get; set; }
    public long BaseDefence { get; set; }
    public long BaseDexterity { get; set; }
    public long BaseAgility { get; set; }
    public long BaseConstitution { get; set; }
    public long BaseIntelligence { get; set; }
    public long BaseWisdom { get; set; }
    public long BaseCharisma { get; set; }
    public long BaseStamina { get; set; }

    /// <summary>Passing effects on stats, counted in while their turn has not come.</summary>
    public List<Buff> Buffs { get; set; } = new();

    public bool IsAlive => HP > 0;
    public bool IsManaClass => BaseMaxMana > 0;
    public long CurrentCombatStamina { get; set; }
    public long MaxCombatStamina { get; set; }

    // Where the character is
    /// <summary>The GameLocation the character is at, as a number, and that location's name.</summary>
    public int Location { get; set; }
    public string CurrentLocation { get; set; } = "";
    public bool SafeHouseResting { get; set; }

    // Standing in the world
    public string Team { get; set; } = "";
    /// <summary>The character's team holds the town's turf.</summary>
    public bool CTurf { get; set; }
    public bool King { get; set; }
    public List<Character> RoyalMercenaries { get; set; } = new();
    public bool IsImmortal { get; set; }
    public int DaysInPrison { get; set; }
    public bool IsArrestCombat { get; set; }
    public long Chivalry { get; set; }
    public long Darkness { get; set; }
    /// <summary>Weight of murders on the conscience: rest heals less the heavier it is.</summary>
    public int MurderWeight { get; set; }
    public string SpouseName { get; set; } = "";
    public bool IsMarried => !string.IsNullOrEmpty(SpouseName);
    /// <summary>Ids of grown children who have recognised this character as their parent.</summary>
    public List<string> RecognizedChildren { get; set; } = new();
    /// <summary>Relationship with other characters by name: negative is hostile, positive friendly.</summary>
    public Dictionary<string, int> Relationships { get; set; } = new();

    // Body and mind
    /// <summary>Peace of mind from 0 (collapse) to 100.</summary>
    public int Mental { get; set; } = 100;
    public int Fatigue { get; set; }
    public int Poison { get; set; }
    public int PoisonTurns { get; set; }
    public int Antidotes { get; set; }
    public int MaxAntidotes { get; set; } = 5;
    public int GroggoShadowBlessingDex { get; set; }
    public int PendingResurrectionGrants { get; set; }
    public int Resurrections { get; set; }
    public int MaxResurrections { get; set; }

    // Progress
    public int TrainingPoints { get; set; }
    public long TurnCount { get; set; }
    public DifficultyMode Difficulty { get; set; } = DifficultyMode.Normal;
    public int NightmareStartLevel { get; set; }
    public PlayerStatistics Statistics { get; set; } = new();
    /// <summary>Hints and one-time scenes already shown.</summary>
    public HashSet<string> HintsShown { get; set; } = new();

    // Belongings
    public List<Item> Inventory { get; set; } = new();
    public const int MaxInventory = 40;
    public bool IsInventoryFull => Inventory.Count >= MaxInventory;
    /// <summary>The gear this character owns, and which of it is worn in each slot (slot -> gear id).</summary>
    public List<Equipment> DynamicEquipment { get; set; } = new();
    /// <summary>Crafting materials carried, by material id.</summary>
    public Dictionary<string, int> Materials { get; set; } = new();
    /// <summary>Herbs carried, by kind (healing, calming, antidote).</summary>
    public Dictionary<string, int> Herbs { get; set; } = new();
    public Dictionary<int, int> EquippedItems { get; set; } = new();

    // Party
    public bool IsGroupedPlayer { get; set; }
    public bool IsEcho { get; set; }
    public bool IsCompanion { get; set; }
    public CompanionId? CompanionId { get; set; }
    /// <summary>Healing potions carried, and how many can be carried.</summary>
    public int Healing { get; set; }
    public int MaxPotions => 5 + Level / 2;
    public int ManaPotions { get; set; }
    public int MaxManaPotions => IsManaClass ? 5 + Level / 2 : 0;
    /// <summary>A follower told to wait in a room while the rest of the party goes on.</summary>
    public bool IsWaiting { get; set; }
    public bool IsPet { get; set; }
    public bool IsMercenary { get; set; }
    public string MercenaryName { get; set; } = "";
    /// <summary>For a character standing in for another player: its account, its save, and its terminal.</summary>
    public string GroupPlayerUsername { get; set; } = "";
    public string EchoSaveKey { get; set; } = "";
    [System.Text.Json.Serialization.JsonIgnore] public TerminalEmulator? RemoteTerminal { get; set; }
    /// <summary>How each follower has been told to fight, by follower.</summary>
    public Dictionary<string, TeammateStance> TeammateStances { get; set; } = new();
    /// <summary>The animal companion, if any.</summary>
    public Pet? ActivePet { get; set; }

    // The dungeon
    public int LastDungeonFloor { get; set; } = 1;
    public Dictionary<int, DungeonFloorState> DungeonFloorStates { get; set; } = new();
    /// <summary>Seal and secret floors the character has fully conquered.</summary>
    public HashSet<int> ClearedSpecialFloors { get; set; } = new();
    public HashSet<string> DiscoveredFeatureIds { get; set; } = new();
    /// <summary>Monsters slain.</summary>
    public long MKills { get; set; }
    public int Fights { get; set; }
    public int PFights { get; set; }
    public int WillowDraughts { get; set; }
    public bool MarshToadAntidoteClaimedToday { get; set; }
    /// <summary>Rested well: a bonus that lasts some fights.</summary>
    public int WellRestedCombats { get; set; }
    public float WellRestedBonus { get; set; }
    /// <summary>A dungeon settlement's boon (type 5 eases trap damage), for some fights.</summary>
    public bool HasSettlementBuff => SettlementBuffType != 0 && SettlementBuffCombats > 0;
    public int SettlementBuffType { get; set; }
    public float SettlementBuffValue { get; set; }
    public int SettlementBuffCombats { get; set; }

    // Things waiting to be told, and things done
    public HashSet<string> Achievements { get; set; } = new();
    public List<string> PendingAchievements { get; set; } = new();
    public List<string> PendingBetrayals { get; set; } = new();
    public List<string> PendingSpouseLetters { get; set; } = new();
    public List<Quest> Quests { get; set; } = new();
    public HashSet<DreamSequence> DreamsExperienced { get; set; } = new();
    /// <summary>Chapters heard of each townsperson's story, and the day the last was told.</summary>
    public Dictionary<string, int> TownStoryProgress { get; set; } = new();
    public Dictionary<string, int> TownStoryLastDay { get; set; } = new();
    /// <summary>Comforts of mind already had today.</summary>
    public MentalDailySource MentalSourcesToday { get; set; }
    /// <summary>The god's boons changed; stats are recomputed at the next safe point.</summary>
    public bool PendingBoonRecalc { get; set; }

    /// <summary>Conditions in force, with the rounds or days each has left.</summary>
    public Dictionary<StatusEffect, int> ActiveStatuses { get; set; } = new();
    public bool HasStatus(StatusEffect effect) => ActiveStatuses.ContainsKey(effect);
    public void RemoveStatus(StatusEffect effect) => ActiveStatuses.Remove(effect);

    // Gods
    public string WorshippedGod { get; set; } = "";
    /// <summary>Favor earned with the worshipped god; lost when leaving it.</summary>
    public int GodFavor { get; set; }
    public int LastGodSwitchDay { get; set; } = -1;
    /// <summary>The god angered by this character's betrayal, and how hard it strikes (1-3).</summary>
    public string AngeredGodName { get; set; } = "";
    public int DivineWrathLevel { get; set; }
    /// <summary>The god the angered one was left for, once named.</summary>
    public string BetrayedForGodName { get; set; } = "";
    /// <summary>Disfavor points by god, for the week in GodStandingPenaltyWeek.</summary>
    public Dictionary<string, int>? GodStandingPenalties { get; set; }
    public int GodStandingPenaltyWeek { get; set; } = -1;
    /// <summary>The week the weekly god was last picked, and who it was.</summary>
    public int WeeklyGodWeek { get; set; } = -1;
    public string WeeklyGodName { get; set; } = "";

    // Settings kept with the character
    public bool ScreenReaderMode { get; set; }
    public bool WebMenuKeysNeedEnter { get; set; }
    public bool CompactMode { get; set; }
    public bool AutoLook { get; set; }
    public bool AutoLevelUp { get; set; }
    /// <summary>Draw the floor map in every dungeon room.</summary>
    public bool DungeonAutoMap { get; set; }
    /// <summary>Leave out character and monster art.</summary>
    public bool DisableArt { get; set; }
    /// <summary>Potions heal at least a fifth of the drinker's health.</summary>
    public bool ScaledPotions { get; set; } = true;
    public int DateFormatPreference { get; set; }

    /// <summary>
    /// Sets the current stats from the base values and the buffs still running (expired ones are
    /// dropped); HP and mana stay within their new maximums.
    /// </summary>
    public void RecalculateStats()
    {
        Buffs.RemoveAll(b => b.ExpiresAtTurn <= TurnCount);
        var worn = EquippedItems.Values.Select(id => DynamicEquipment.FirstOrDefault(e => e.Id == id)).OfType<Equipment>().ToList();
        long Bonus(StatKind stat) => Buffs.Where(b => b.Stat == stat).Sum(b => (long)b.Amount) + worn.Sum(e => (long)(stat switch
        {
            StatKind.Strength => e.Strength, StatKind.Defence => e.Defence, StatKind.Dexterity => e.Dexterity,
            StatKind.Agility => e.Agility, StatKind.Wisdom => e.Wisdom, StatKind.Charisma => e.Charisma,
            StatKind.Stamina => e.Stamina, StatKind.MaxHP => e.HP, StatKind.MaxMana => e.Mana, _ => 0,
        }));
        MaxHP = BaseMaxHP + Bonus(StatKind.MaxHP); MaxMana = BaseMaxMana + Bonus(StatKind.MaxMana);
        Strength = BaseStrength + Bonus(StatKind.Strength); Defence = BaseDefence + Bonus(StatKind.Defence);
        Dexterity = BaseDexterity + Bonus(StatKind.Dexterity); Agility = BaseAgility + Bonus(StatKind.Agility);
        Constitution = BaseConstitution + Bonus(StatKind.Constitution); Intelligence = BaseIntelligence + Bonus(StatKind.Intelligence);
        Wisdom = BaseWisdom + Bonus(StatKind.Wisdom); Charisma = BaseCharisma + Bonus(StatKind.Charisma);
        Stamina = BaseStamina + Bonus(StatKind.Stamina);
        WeapPow = worn.Sum(e => (long)e.Attack);
        ArmPow = worn.Sum(e => (long)e.Armor);
        MaxCombatStamina = 20 + BaseStamina * 2;
        CurrentCombatStamina = Math.Min(CurrentCombatStamina, MaxCombatStamina);
        HP = Math.Min(HP, MaxHP);
        Mana = Math.Min(Mana, MaxMana);
    }

    /// <summary>The gear worn in one place (slot = the ObjType of the gear), or null.</summary>
    public Equipment? GetEquipped(int slot)
        => EquippedItems.TryGetValue(slot, out int id) ? DynamicEquipment.FirstOrDefault(e => e.Id == id) : null;

    /// <summary>
    /// Wears gear out of the owner's pack (the owner is this character, or the player who
    /// outfits a companion; the owner's DynamicEquipment holds what either wears). What was worn
    /// in that place goes back to the pack. Refused for a class that may not wear it or a level too low.
    /// </summary>
    public bool Equip(Equipment gear, Character owner)
    {
        bool classMayWear = gear.ClassRestrictions.Count == 0 || gear.ClassRestrictions.Contains(Class);
        if (!classMayWear || gear.MinLevel > Level)
        {
            return false;
        }
        int slot = (int)gear.Type;
        if (EquippedItems.ContainsKey(slot))
        {
            Unequip(slot, owner);
        }
        owner.Inventory.Remove(gear);
        // EquippedItems names gear by id, so new gear takes one the owner's gear does not use yet.
        if (gear.Id == 0)
        {
            gear.Id = owner.DynamicEquipment.Select(e => e.Id).DefaultIfEmpty(0).Max() + 1;
        }
        owner.DynamicEquipment.Add(gear);
        EquippedItems[slot] = gear.Id;
        RecalculateStats();
        return true;
    }

    /// <summary>Takes off what is worn in a place and puts it back in the owner's pack.</summary>
    public bool Unequip(int slot, Character owner)
    {
        if (!EquippedItems.Remove(slot, out int id)) return false;
        var gear = owner.DynamicEquipment.FirstOrDefault(e => e.Id == id);
        if (gear != null)
        {
            owner.DynamicEquipment.Remove(gear);
            owner.Inventory.Add(gear);
        }
        RecalculateStats();
        return true;
    }

    public bool HasActivePet(string species) => ActivePet?.Species == species;
    public Pet? GetActivePet() => ActivePet;

    /// <summary>A stat raised for good (from a shrine, a discovery); the source is kept for nothing but the log.</summary>
    public void GrantPermanentStat(StatKind stat, int amount, string? source, bool announce)
    {
        switch (stat)
        {
            case StatKind.Strength: BaseStrength += amount; break;
            case StatKind.Defence: BaseDefence += amount; break;
            case StatKind.Dexterity: BaseDexterity += amount; break;
            case StatKind.Agility: BaseAgility += amount; break;
            case StatKind.Constitution: BaseConstitution += amount; break;
            case StatKind.Intelligence: BaseIntelligence += amount; break;
            case StatKind.Wisdom: BaseWisdom += amount; break;
            case StatKind.Charisma: BaseCharisma += amount; break;
            case StatKind.Stamina: BaseStamina += amount; break;
            case StatKind.MaxHP: BaseMaxHP += amount; break;
            case StatKind.MaxMana: BaseMaxMana += amount; break;
        }
        RecalculateStats();
        if (announce) DebugLogger.Instance.LogInfo("STATS", $"{DisplayName}: {stat} +{amount} ({source})");
    }

    /// <summary>A hardy character shrugs off poison now and then: constitution in 100.</summary>
    public bool TryResistPoison() => Random.Shared.Next(100) < Math.Min(50, Constitution);

    /// <summary>A fight ends any waiting in a room.</summary>
    public void UnhookFromCurrentDungeon() => IsWaiting = false;

    /// <summary>
    /// A won dungeon fight: the room the character stands in is cleared (a boss room's boss is
    /// defeated, on the floor and in its saved state), the kills count on the floor, and the
    /// floor becomes the character's last dungeon floor.
    /// </summary>
    public void FinishDungeonFight(DungeonFloor floor, int floorLevel, int kills)
    {
        if (floor.GetCurrentRoom() is { } room)
        {
            room.IsCleared = true;
            if (room.IsBossRoom)
            {
                floor.BossDefeated = true;
                if (DungeonFloorStates.TryGetValue(floorLevel, out var state)) state.BossDefeated = true;
            }
        }
        floor.MonstersKilled += kills;
        LastDungeonFloor = floorLevel;
    }

    public void AddMaterial(string id) => Materials[id] = Materials.GetValueOrDefault(id) + 1;

    /// <summary>Adds a passing effect for some turns; an effect from the same source is replaced, not stacked.</summary>
    public void AddBuff(string source, StatKind stat, int amount, int turns)
    {
        Buffs.RemoveAll(b => b.Source == source && b.Stat == stat);
        Buffs.Add(new Buff(source, stat, amount, TurnCount + turns));
        RecalculateStats();
    }

    /// <summary>A rest eases fatigue a little and wears off the shadow blessing.</summary>
    public void OnRest()
    {
        Fatigue = Math.Max(0, Fatigue - 5);
        GroggoShadowBlessingDex = 0;
    }

    /// <summary>
    /// A god left in anger: it becomes the angered god (a new one clears the old betrayal
    /// context) and its wrath is the worst earned so far.
    /// </summary>
    public void RecordDivineWrath(string angeredGod, string newGod, int wrathLevel)
    {
        if (!angeredGod.Equals(AngeredGodName, StringComparison.OrdinalIgnoreCase))
        {
            AngeredGodName = angeredGod;
            BetrayedForGodName = "";
            DivineWrathLevel = 0;
        }
        DivineWrathLevel = Math.Max(DivineWrathLevel, wrathLevel);
        DebugLogger.Instance.LogInfo("GODS", $"{DisplayName} angered {angeredGod} (wrath {DivineWrathLevel}) for '{newGod}'");
    }
}
