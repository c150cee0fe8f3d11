using System.Text.Json.Serialization;

namespace UsurperRemake.Systems;

/// <summary>
/// A companion who can join the player: who they are (text by key under companion.{id}),
/// how they fight, and where they stand with the player.
/// </summary>
public class Companion
{
    public CompanionId Id { get; set; }
    public string Name { get; set; } = "";
    public int RecruitLevel { get; set; }
    /// <summary>Met at the Inn (A); otherwise found out in the world.</summary>
    public bool MetAtInn { get; set; } = true;
    public CombatRole CombatRole { get; set; }
    public CompanionStats BaseStats { get; set; } = new(0, 0, 0, 0, 0, 1);
    public int Level { get; set; }
    public long Experience { get; set; }
    public long HP { get; set; }
    /// <summary>The companion's own hit points, as its page at the Inn shows them.</summary>
    public long MaxHP => BaseStats.HP;
    public int Potions { get; set; }
    public const int MaxPotions = 3;

    public bool IsRecruited { get; set; }
    public bool IsDead { get; set; }
    public bool IsActive { get; set; }
    public bool IsAlive => !IsDead && HP > 0;
    public string DisplayName => Name;
    /// <summary>0 to 100; a companion whose loyalty falls to 0 leaves.</summary>
    public int LoyaltyLevel { get; set; } = 50;
    public bool RomanceAvailable { get; set; }
    public int RomanceLevel { get; set; }
    public bool RomancedToday { get; set; }
    public bool PersonalQuestStarted { get; set; }
    public int PersonalQuestStartDay { get; set; }
    public bool PersonalQuestCompleted { get; set; }
    /// <summary>Gear worn, slot -> gear id, as on a character.</summary>
    public Dictionary<int, int> EquippedItems { get; set; } = new();
    public List<CompanionEvent> History { get; set; } = new();
    /// <summary>Abilities the player has told the companion not to use.</summary>
    public HashSet<string> DisabledAbilities { get; set; } = new();
    /// <summary>How many lines of low-loyalty talk the companion has (companion.{id}.hint_N).</summary>
    public int DialogueHintCount { get; set; } = 3;

    private string Key => $"companion.{Id.ToString().ToLowerInvariant()}";
    [JsonIgnore] public string[] DialogueHints => Enumerable.Range(0, DialogueHintCount).Select(LocDialogueHint).ToArray();
    [JsonIgnore] public string LocTitle => Loc.Get(Key + ".title");
    [JsonIgnore] public string LocDescription => Loc.Get(Key + ".description");
    [JsonIgnore] public string LocBackstory => Loc.Get(Key + ".backstory");
    [JsonIgnore] public string LocQuestName => Loc.Get(Key + ".quest_name");
    [JsonIgnore] public string LocQuestDescription => Loc.Get(Key + ".quest_description");
    [JsonIgnore] public string PersonalQuestDescription => LocQuestDescription;
    [JsonIgnore] public string[] LocAbilities => Loc.Get(Key + ".abilities").Split(", ");
    public string LocDialogueHint(int index) => Loc.Get($"{Key}.hint_{index}");
}
