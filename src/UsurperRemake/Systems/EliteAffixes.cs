using System;
using System.Collections.Generic;
using System.Linq;

namespace UsurperRemake.Systems
{
    /// <summary>
    /// Elite affixes: mechanics layered on a monster flagged IsElite. An affix adds a
    /// tactical verb so an elite in the group is a target-priority decision rather than
    /// a bigger bite. The decisions are static and RNG-parameterized so they are
    /// unit-testable without a terminal.
    /// </summary>
    public static class EliteAffixes
    {
        public const string Frenzied = "frenzied";     // first time below half HP, hits harder (one-shot)
        public const string Venomous = "venomous";     // chance to poison with its attack
        public const string Commanding = "commanding"; // pack mates hit harder while it stands
        public const string Mending = "mending";       // heals its most-hurt living ally on a cooldown
        public const string Swift = "swift";

        public const int FrenzyBelowHpPercent = 50;
        public const double FrenzyStrengthMultiplier = 1.25;
        public const int VenomChancePercent = 35;
        public const int VenomRounds = 5;
        public const double CommandDamageMultiplier = 1.10;
        public const int MendBelowHpPercent = 40;
        public const int MendHealPercent = 15;
        public const int MendEveryRounds = 3;

        /// <summary>
        /// Null-safe. Affixes count only on an elite, so a non-elite keeps its list inert.
        /// </summary>
        public static bool Has(Monster m, string affix)
            => m != null && m.IsElite && m.EliteAffixes.Contains(affix);

        /// <summary>
        /// Frenzy fires the first time the elite is below half HP (checked each round).
        /// Returns true once, on the round it fires; the boost is permanent after that.
        /// </summary>
        public static bool TryFrenzy(Monster m)
        {
            if (!Has(m, Frenzied) || m.EliteFrenzyUsed || !m.IsAlive) return false;
            // Tests HP/MaxHP < 50% without dividing, and 100L keeps the product in long. At 49 of
            // 100 HP, 4900 < 5000, so it fires. At exactly 50 HP it does not.
            if (m.HP * 100L >= m.MaxHP * FrenzyBelowHpPercent) return false;
            m.EliteFrenzyUsed = true;
            // The cast truncates, so Strength 10 becomes 12, not 12.5. EliteFrenzyUsed stops it
            // from compounding.
            m.Strength = (long)(m.Strength * FrenzyStrengthMultiplier);
            return true;
        }

        /// <summary>
        /// True when the venom lands. A target that is already poisoned is never
        /// re-poisoned. The caller applies the poison.
        /// </summary>
        public static bool VenomLands(Monster attacker, Character target, Random rng)
        {
            if (!Has(attacker, Venomous)) return false;
            if (target.HasStatus(StatusEffect.Poisoned)) return false; // already poisoned; don't refresh for free
            // rng.Next(100) yields 0–99, so values 0–34 land, which is 35 in 100.
            return rng.Next(100) < VenomChancePercent;
        }

        /// <summary>True when another living commander is in the group, so this monster deals more damage.</summary>
        public static bool IsCommanded(Monster attacker, IReadOnlyList<Monster> group)
        {
            if (group == null) return false;
            for (int i = 0; i < group.Count; i++)
            {
                var m = group[i];
                // A commander never boosts itself. Two living commanders boost each other. Several
                // commanders still give one 1.10x, because the method returns on the first.
                if (m != attacker && m.IsAlive && Has(m, Commanding)) return true;
            }
            return false;
        }

        /// <summary>Applies the Commanding attack boost to a rolled damage value.</summary>
        public static long CommandedDamage(Monster attacker, IReadOnlyList<Monster> group, long damage)
        {
            if (damage <= 0 || !IsCommanded(attacker, group)) return damage;
            // Zero or negative damage passes through unboosted. For example, 20 becomes 22, and 5
            // becomes 5.5, which rounds away from zero to 6.
            return (long)Math.Round(damage * CommandDamageMultiplier, MidpointRounding.AwayFromZero);
        }

        /// <summary>True when any other living monster is in the group.</summary>
        public static bool HasLivingAlly(Monster elite, IReadOnlyList<Monster> group)
        {
            if (group == null) return false;
            for (int i = 0; i < group.Count; i++)
                if (group[i] != elite && group[i].IsAlive) return true;
            return false;
        }

        /// <summary>The most-hurt living ally below the mend threshold, or null if none / not ready / no one to mend.</summary>
        public static Monster MendTarget(Monster elite, IReadOnlyList<Monster> group, int round)
        {
            if (!Has(elite, Mending) || !elite.IsAlive || group == null) return null;
            // Cooldown gate. A mend on round 4 sets the ready round to 7.
            if (round < elite.EliteMendReadyRound) return null;
            Monster target = null;
            for (int i = 0; i < group.Count; i++)
            {
                var m = group[i];
                // Skips the healer itself, the dead, and any MaxHP of 0 or less, which would make
                // the fraction test meaningless.
                if (m == elite || !m.IsAlive || m.MaxHP <= 0) continue;
                if (m.HP * 100L >= m.MaxHP * MendBelowHpPercent) continue;
                // Compares fractions by cross-multiplying. For example, 10/50 beats 30/100 because
                // 10*100 = 1000 < 30*50 = 1500. On a tie the earlier group member is kept.
                if (target == null || (m.HP * target.MaxHP) < (target.HP * m.MaxHP)) target = m; // lowest HP fraction
            }
            return target;
        }

        /// <summary>
        /// Heals the target a fraction of its max HP (clamped), starts the cooldown, and
        /// returns the actual HP restored. The rounds between heals keep attrition real,
        /// so killing the healer stays the right call.
        /// </summary>
        public static long Mend(Monster elite, Monster ally, int round)
        {
            // Integer division with a floor of 1. MaxHP 200 heals 30. MaxHP 5 gives 75/100 = 0,
            // raised to 1.
            long heal = Math.Max(1, ally.MaxHP * MendHealPercent / 100);
            long before = ally.HP;
            ally.HP = Math.Min(ally.MaxHP, ally.HP + heal);
            elite.EliteMendReadyRound = round + MendEveryRounds;
            // The amount actually restored. It can be below heal, or 0, when the clamp to MaxHP
            // bites, because this method does not recheck the threshold.
            return ally.HP - before;
        }

    }
}
