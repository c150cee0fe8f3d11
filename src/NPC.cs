using System;
using System.Text.Json.Serialization;
using UsurperRemake.Systems;

/// <summary>A character the game plays: townspeople, the bartender's regulars, rivals.</summary>
public class NPC : Character
{
    public bool IsDead { get; set; }
    /// <summary>The game day the world's tick took this townsperson, who comes back; 0 otherwise.</summary>
    public int DiedOnDay { get; set; }
    /// <summary>A scripted character (Seth Able) rather than a townsperson.</summary>
    public bool IsSpecialNPC { get; set; }
    public string SpecialScript { get; set; } = "";
    /// <summary>A character the story needs alive; never attacked or frightened off.</summary>
    public bool IsStoryNPC { get; set; }
    public bool IsHostile { get; set; }
    [JsonIgnore] public bool IsInConversation { get; set; }
    /// <summary>The soul a grown child left school with: above 100 virtuous, below -100 evil.</summary>
    public int SoulAtGraduation { get; set; }
    /// <summary>The kind of person, in a word the bartender uses ("merchant", "brawler", ...).</summary>
    public string Archetype { get; set; } = "";
    public Faction? NPCFaction { get; set; }
    public NPCBrain Brain { get; set; } = new();
    public List<string> Lovers { get; set; } = new();
    /// <summary>The game day this NPC was born, for the player's children.</summary>
    public int BornOnDay { get; set; }
    /// <summary>Names of this NPC's parents.</summary>
    public List<string> Parents { get; set; } = new();
    /// <summary>Characters who wronged this NPC's family.</summary>
    public List<string> FamilyGrudges { get; set; } = new();

    public NPC() { }

    public void UpdateLocation(string location) => CurrentLocation = location;

    public NPC(string name, string script, CharacterClass cls, int level)
    {
        Name1 = Name2 = name;
        ID = name.ToLowerInvariant().Replace(' ', '_');
        SpecialScript = script;
        Class = cls;
        Level = level;
        AI = CharacterAI.Computer;
    }

    /// <summary>How this NPC feels about a character, as the word its texts are keyed by: hostile, friendly or neutral.</summary>
    private string Mood(Character? other)
    {
        if (other == null) return "neutral";
        int relation = RelationshipSystem.GetRelationshipStatus(this, other);
        float impression = Brain.Memory.GetCharacterImpression(other.Name2);
        return relation < 0 || impression < -0.3f ? "hostile" : relation > 20 || impression > 0.3f ? "friendly" : "neutral";
    }

    public string GetGreeting(Character? other) => Loc.Get($"npc.greeting_{Mood(other)}", other?.DisplayName ?? "");

    public string GetFarewell(Player? other) => Loc.Get($"npc.farewell_{Mood(other)}");

    /// <summary>A line of chatter, flavoured by the NPC's class or its mood.</summary>
    public string GetSmallTalk(Player? other)
    {
        var pick = Random.Shared.Next(4);
        return pick switch
        {
            0 => Loc.Get($"npc.smalltalk_{Mood(other)}"),
            1 => Loc.Get($"npc.smalltalk_class_{Class.ToString().ToLowerInvariant()}"),
            _ => Loc.Get($"npc.smalltalk_{pick}"),
        };
    }
}
