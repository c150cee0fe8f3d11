using System;
using System.Collections.Generic;
using UsurperRemake.Systems;

/// <summary>A creature fought in the dungeon or on the street.</summary>
public class Monster
{
    public string Name { get; set; } = "";
    public int Level { get; set; } = 1;
    public long HP { get; set; }
    public long MaxHP { get; set; }
    public long Strength { get; set; }
    public long Defence { get; set; }
    public long WeapPow { get; set; }
    public long ArmPow { get; set; }
    public string WeaponName { get; set; } = "";
    public string ArmorName { get; set; } = "";
    public long Gold { get; set; }
    public long Experience { get; set; }
    public bool IsAlive => HP > 0;
    public bool IsUndead { get; set; }
    public bool IsEvil { get; set; }
    public bool HasMagic { get; set; }
    public bool IsBoss { get; set; }
    public bool IsMiniBoss { get; set; }
    /// <summary>A name rather than a kind ("Seth Able", not "a goblin").</summary>
    public bool IsProperName { get; set; }
    /// <summary>The kind of creature ("Goblin"), for grouping and art.</summary>
    public string FamilyName { get; set; } = "";
    public string ArtFamily { get; set; } = "";
    public string MonsterColor { get; set; } = "red";
    /// <summary>What it cries when the fight begins; empty when it does not speak.</summary>
    public string Phrase { get; set; } = "";
    public bool CanSpeak { get => canSpeak || Phrase.Length > 0 || PhraseInLanguage != null; set => canSpeak = value; }
    private bool canSpeak;
    public Func<string>? PhraseInLanguage { get; set; }

    // Elite monsters carry affixes (EliteAffixes) and their per-fight state.
    public bool IsElite { get; set; }
    public List<string> EliteAffixes { get; set; } = new();
    public bool EliteFrenzyUsed { get; set; }
    public int EliteMendReadyRound { get; set; }

    /// <summary>A monster as the dungeon's encounters describe one.</summary>
    public static Monster CreateMonster(int level, string name, long hp, long strength, long defence, string sayings,
        bool isUndead, bool isEvil, string weaponName, string armorName, bool hasMagic, bool hasDefBonus,
        long gold, long experience, long armPow)
        => new()
        {
            Level = level, Name = name, FamilyName = name, HP = hp, MaxHP = hp, Strength = strength,
            Defence = hasDefBonus ? defence + level : defence, Phrase = sayings, IsUndead = isUndead, IsEvil = isEvil,
            WeaponName = weaponName, ArmorName = armorName, HasMagic = hasMagic, Gold = gold, Experience = experience,
            ArmPow = armPow, WeapPow = level,
        };
}
