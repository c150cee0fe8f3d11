namespace UsurperRemake.Systems;

/// <summary>
/// Represents the cost of a god switch.
/// </summary>
public readonly record struct GodSwitchCost(string OldGod, bool OldIsCanon, int FavorLost, int WrathLevel, long SmiteDamage)
{
    /// <summary>
    /// Returns true if the player had a god before the switch.
    /// </summary>
    public bool LeavesAGod => OldGod.Length > 0;
}

public static class GodSwitchSystem
{
    /// <summary>
    /// WrathLevelFor: 0 (no wrath) / 1 (minor) / 2 (moderate) / 3 (major).
    /// favor lost 0 → 0; 1–24 → 1; 25–49 → 2; ≥50 → 3.
    /// </summary>
    public static int WrathLevelFor(int favorLost)
    {
        // Negative favor counts as none lost.
        if (favorLost <= 0) return 0;
        if (favorLost < 25) return 1;
        if (favorLost < 50) return 2;
        return 3;
    }

    /// <summary>
    /// Betrayal smite: 10% to 25% of MaxHP (favorLost-scaled); none when no favor is lost.
    /// </summary>
    public static float SmitePercentFor(int favorLost)
    {
        if (favorLost <= 0) return 0f;
        // Scales from 10% up to 25% at 100+ favor
        float t = Math.Clamp(favorLost, 0, 100) / 100f;
        // At 50 favor lost, t = 0.5 gives 17.5%; anything above 100 stays at 25%.
        return 0.10f + 0.15f * t;  // 10% to 25%
    }

    /// <summary>
    /// Smite damage calculation: max(1, floor(MaxHP * SmitePercentFor(favorLost)))
    /// </summary>
    public static long SmiteDamageFor(int favorLost, long maxHp)
    {
        float smitePercent = SmitePercentFor(favorLost);
        if (smitePercent <= 0f)
            return 0;

        // A negative MaxHP counts as 0, yet the floor still deals 1. At MaxHP 200 and 50 favor
        // lost, 200 × 0.175 = 35; the cast truncates toward zero.
        return Math.Max(1L, (long)(Math.Max(0L, maxHp) * smitePercent));
    }

    /// <summary>
    /// Preview the cost of a god switch WITHOUT applying it.
    /// </summary>
    public static GodSwitchCost Preview(Character c, string newGod, GodSystem? gods = null)
    {
        var worshipped = c is null ? null : GodRegistry.GetWorshippedGod(c, gods);

        // No character or no worshipped god costs nothing, and LeavesAGod is then false.
        if (c is null || worshipped is not { } oldGodInfo)
        {
            return new GodSwitchCost("", false, 0, 0, 0L);
        }

        var oldGod = oldGodInfo.Name;

        // No change if newGod is same as old
        if (!string.IsNullOrWhiteSpace(newGod) &&
            oldGod.Equals(newGod.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            return new GodSwitchCost(oldGod, oldGodInfo.IsCanon, 0, 0, 0L);
        }

        // All current favor with the old god counts as lost.
        int favorLost = FavorSystem.GetFavor(c, gods);

        // Non-canon gods: smite only, no wrath
        if (!oldGodInfo.IsCanon)
        {
            long smiteDamage = SmiteDamageFor(favorLost, c.MaxHP);
            return new GodSwitchCost(oldGod, false, favorLost, 0, smiteDamage);
        }

        // Canon gods: wrath only, no smite
        int wrathLevel = WrathLevelFor(favorLost);
        return new GodSwitchCost(oldGod, true, favorLost, wrathLevel, 0L);
    }

    /// <summary>
    /// Switch gods with full punishment: wrath/smite and switch-day recording.
    /// </summary>
    public static GodSwitchCost? Switch(Character c, string newGod, GodChangeBy by, GodSystem? gods = null, bool otherSession = false)
    {
        if (c is null) return null;

        // The preview runs before the change so it still reads the old god and the favor held with
        // it.
        var cost = Preview(c, newGod, gods);

        // Perform the god change (handles pointer/roster via SetWorshippedGod).
        if (!GodRegistry.SetWorshippedGod(c, newGod, gods, otherSession))
        {
            // A refused change applies nothing and discards the preview.
            return null;
        }

        // The god has already changed here; FavorLost stays in the result, but no wrath, smite or
        // switch day is applied.
        if (by != GodChangeBy.Player)
        {
            // Changes not made by the player are free — no punishment.
            return cost with { WrathLevel = 0, SmiteDamage = 0L };
        }

        // Player switches with a god worshipped (real switch, god changed)
        if (cost.LeavesAGod && !cost.OldGod.Equals(newGod?.Trim() ?? "", StringComparison.OrdinalIgnoreCase))
        {
            // Record switching day for cooldown (switch day = Today())
            c.LastGodSwitchDay = Today();

            // Apply directed wrath
            if (cost.WrathLevel > 0)
            {
                // A blank new god is recorded as an empty name.
                c.RecordDivineWrath(cost.OldGod, string.IsNullOrWhiteSpace(newGod) ? "" : newGod.Trim(), cost.WrathLevel);
            }

            // Apply smite if applicable
            if (cost.SmiteDamage > 0L)
            {
                // Health is floored at 1, so a smite never kills.
                c.HP = Math.Max(1L, c.HP - cost.SmiteDamage);
            }
        }

        return cost;
    }

    /// <summary>
    /// Gets the current day from DailySystemManager.
    /// </summary>
    public static int Today()
    {
        return DailySystemManager.Instance.CurrentDay;
    }

    /// <summary>
    /// Record the god the player left their angered god for, as the subject of the standing grievance.
    /// No-op when no wrath was earned, when there is no angered god, when a betrayed-for god is
    /// already recorded, when the angered god is not the one just left, or when the chosen god is
    /// the angered god itself.
    /// </summary>
    public static void NameBetrayedFor(Character c, GodSwitchCost? leave, string chosenGod)
    {
        if (c is null || leave is not { } left || left.WrathLevel <= 0 || string.IsNullOrWhiteSpace(chosenGod))
            return;

        var chosen = chosenGod.Trim();

        // Don't overwrite established betrayal context.
        if (string.IsNullOrEmpty(c.AngeredGodName) || !string.IsNullOrEmpty(c.BetrayedForGodName))
            return;

        // Only when the standing grievance is the angry god they just betrayed.
        if (!c.AngeredGodName.Equals(left.OldGod, StringComparison.OrdinalIgnoreCase))
            return;

        // Returning to the angered god itself names no betrayal.
        if (c.AngeredGodName.Equals(chosen, StringComparison.OrdinalIgnoreCase))
            return;

        c.BetrayedForGodName = chosen;
    }
}
