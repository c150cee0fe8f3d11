using UsurperRemake.BBS;
using UsurperRemake.Utils;
using UsurperRemake.UI;
using UsurperRemake;

namespace UsurperRemake.Systems
{
    /// <summary>
    /// Represents the combat modifiers from a boss's pre-fight dialogue.
    /// Dialogue is not just text - it meaningfully affects combat.
    /// </summary>
    internal sealed record BossDialogue
    {
        /// <summary>
        /// Damage multiplier applied to PLAYER's damage (e.g., 1.1 = 10% more damage dealt)
        /// </summary>
        public double DamageMultiplier { get; init; } = 1.0;

        /// <summary>
        /// Damage multiplier applied to BOSS's damage (e.g., 0.9 = 10% less damage taken)
        /// </summary>
        public double DefenseMultiplier { get; init; } = 1.0;

        /// <summary>
        /// Flat bonus damage added to player attacks
        /// </summary>
        public int BonusDamage { get; init; } = 0;

        /// <summary>
        /// Flat reduction to boss's attack damage
        /// </summary>
        public int BonusDefense { get; init; } = 0;

        /// <summary>
        /// Critical hit chance (defaults to 5%)
        /// </summary>
        public double CriticalChance { get; init; } = 0.05;

        /// <summary>
        /// Critical hit damage multiplier
        /// </summary>
        public double CriticalMultiplier { get; init; } = 1.5;

        /// <summary>
        /// True if this dialogue should trigger a combat message about rage/insight
        /// </summary>
        public bool HasRageBoost { get; init; } = false;
        /// <summary>
        /// Kept apart from HasRageBoost, so one dialogue can carry the rage message, the insight
        /// message, both or neither.
        /// </summary>
        public bool HasInsight { get; init; } = false;

        /// <summary>
        /// Boss-specific modifiers affected by player dialogue
        /// </summary>
        public double BossDamageMultiplier { get; init; } = 1.0;
        /// <summary>
        /// Each default here leaves the boss unchanged. A record built with no values set therefore
        /// changes nothing, and it compares equal to None by value.
        /// </summary>
        public double BossDefenseMultiplier { get; init; } = 1.0;
        /// <summary>
        /// These flags start false, so the boss is marked only when dialogue sets them.
        /// </summary>
        public bool BossConfused { get; init; } = false;
        public bool BossWeakened { get; init; } = false;

        /// <summary>
        /// Store the approach type chosen by the player (for post-fight mood reactions)
        /// </summary>
        public string ApproachType { get; init; } = "neutral";

        /// <summary>
        /// A possible dramatic effect that might occur based on dialogue
        /// </summary>
        public string SpecialEffect { get; init; }

        /// <summary>
        /// Static instance representing no dialogue effects
        /// </summary>
        public static readonly BossDialogue None = new();
    }
}
