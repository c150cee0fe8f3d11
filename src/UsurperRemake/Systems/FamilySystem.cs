namespace UsurperRemake.Systems;

/// <summary>Parents, children and the grudges families hold.</summary>
public class FamilySystem
{
    public static FamilySystem Instance { get; } = new();

    /// <summary>Chance in percent, each day of a marriage, that a child is born.</summary>
    public const int BirthChance = 10;
    /// <summary>Days until a child is grown and walks the town.</summary>
    public const int DaysToAdulthood = 7;

    /// <summary>The player's children still growing up.</summary>
    public List<NPC> Children { get; set; } = new();

    internal static Random Random { get; set; } = new();

    private static readonly string[] ChildNames = { "Arlen", "Bryn", "Cass", "Dara", "Eddin", "Fenna", "Garrick", "Hesta" };

    /// <summary>
    /// A new day for the family: a married player may have a child, and a child who has grown
    /// up takes its place in the town, its soul shaped by the parent's deeds.
    /// </summary>
    public void OnNewDay(Character player)
    {
        int today = DailySystemManager.Instance.CurrentDay;
        foreach (var grown in Children.Where(c => today - c.BornOnDay >= DaysToAdulthood).ToList())
        {
            Children.Remove(grown);
            grown.SoulAtGraduation = (int)Math.Clamp((player.Chivalry - player.Darkness) / 5, -500, 500);
            grown.CurrentLocation = WorldSimulator.TownPlaces[Random.Next(WorldSimulator.TownPlaces.Length)];
            NPCSpawnSystem.Instance.ActiveNPCs.Add(grown);
            GameEngine.PendingNotifications.Enqueue(Loc.Get("family.child_grown", grown.Name2));
        }
        // The NPC's id comes from its name, so a child's name is one the town does not have yet.
        var names = ChildNames.Select(n => n + " " + player.Name2)
            .Where(n => NPCSpawnSystem.Instance.GetNPCByName(n) == null && Children.All(c => c.Name2 != n)).ToList();
        if (!player.IsMarried || names.Count == 0 || Random.Next(100) >= BirthChance) return;
        var sex = Random.Next(2) == 0 ? CharacterSex.Male : CharacterSex.Female;
        var child = new NPC(names[Random.Next(names.Count)], "child", player.Class, 1)
        {
            BornOnDay = today, Sex = sex, Race = player.Race, Parents = { player.Name2, player.SpouseName }, BaseMaxHP = 20, BaseStrength = 5, BaseDefence = 3,
        };
        child.RecalculateStats();
        child.HP = child.MaxHP;
        Children.Add(child);
        GameEngine.PendingNotifications.Enqueue(Loc.Get("family.child_born", child.Name2, player.SpouseName));
    }

    /// <summary>The NPC is a grown child of the player.</summary>
    public bool IsAdultChildOf(NPC npc, Character parent)
        => npc.Parents.Contains(parent.Name2, StringComparer.OrdinalIgnoreCase);

    /// <summary>"(your son)", "(your daughter)".</summary>
    public string GetChildTagFor(NPC npc, Character parent)
        => Loc.Get(npc.Sex == CharacterSex.Female ? "family.tag_daughter" : "family.tag_son");

    /// <summary>The NPC's family was wronged by the character, and it will not talk to them.</summary>
    public static bool HasGrudgeAgainst(NPC npc, Character c)
        => npc.FamilyGrudges.Contains(c.Name2, StringComparer.OrdinalIgnoreCase);
}
