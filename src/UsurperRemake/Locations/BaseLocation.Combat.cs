using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>Fights with townspeople: a duel, an attack, and tribute demanded by the feared.</summary>
public abstract partial class BaseLocation
{
    /// <summary>A duel to first blood: the NPC's own strength against the player's; no one dies.</summary>
    private async Task ChallengeNPC(NPC npc)
    {
        var stand = new NPC(npc.Name2, "duel", npc.Class, npc.Level)
        {
            BaseStrength = npc.Strength, BaseDefence = npc.Defence, BaseMaxHP = npc.MaxHP,
        };
        stand.RecalculateStats();
        stand.HP = stand.MaxHP;
        var result = await new CombatEngine(gms) { ToFirstBlood = true }.PlayerVsPlayer(currentPlayer, stand);
        if (result.Outcome == CombatOutcome.Victory)
        {
            long exp = npc.Level * 40L;
            currentPlayer.Experience += exp;
            RelationshipSystem.UpdateRelationship(npc, currentPlayer, -1, 5);
            gms.WriteLine(Loc.Get("base.duel_won", npc.Name2, exp), "bright_green");
        }
        else
        {
            currentPlayer.HP = Math.Max(1, currentPlayer.HP);
            gms.WriteLine(Loc.Get(result.Outcome == CombatOutcome.PlayerEscaped ? "base.duel_fled" : "base.duel_lost", npc.Name2), "yellow");
        }
        await gms.PressAnyKey();
    }

    /// <summary>A slain NPC, dead for good: the purse taken, the murderer's name darkened, the family's grudge and the news.</summary>
    protected void RecordMurder(NPC npc)
    {
        npc.IsDead = true;
        NPCMarriageRegistry.Instance.OnNPCPermadied(npc.ID);
        currentPlayer.Gold += npc.Gold;
        gms.WriteLine(Loc.Get("base.attack_killed", npc.Name2, npc.Gold), "red");
        npc.Gold = 0;
        currentPlayer.MurderWeight++;
        AlignmentSystem.Instance.ChangeAlignment(currentPlayer, 100, false, "murder");
        foreach (var kin in NPCSpawnSystem.Instance.ActiveNPCs.Where(n => n.Parents.Contains(npc.Name2) || npc.Parents.Contains(n.Name2) || n.SpouseName == npc.Name2))
            kin.FamilyGrudges.Add(currentPlayer.Name2);
        NewsSystem.Instance.Newsy(Loc.Get("base.news_murder", npc.Name2));
    }

    /// <summary>
    /// An attack to kill. The slain NPC's purse is taken, the family will not forget, and the
    /// royal guard comes for the murderer. A beaten attacker wakes at the Temple.
    /// </summary>
    private async Task AttackNPC(NPC npc)
    {
        if (!await gms.AskYesNoAsync(Loc.Get("base.attack_confirm", npc.Name2))) return;
        RelationshipSystem.UpdateRelationship(npc, currentPlayer, -1, 100, true);
        var result = await new CombatEngine(gms).PlayerVsPlayer(currentPlayer, npc);
        if (result.ShouldReturnToTemple)
        {
            await NavigateToLocation(GameLocation.Temple);
            return;
        }
        if (result.Outcome == CombatOutcome.PlayerDied) return;
        if (result.Outcome != CombatOutcome.Victory)
        {
            gms.WriteLine(Loc.Get("base.attack_escaped", npc.Name2), "yellow");
            await gms.PressAnyKey();
            return;
        }
        RecordMurder(npc);
        foreach (var witness in GetLiveNPCsAtLocation())
            witness.Brain.Memory.Remember(new MemoryEvent
            {
                Type = MemoryType.Observation, Timestamp = DateTime.Now, InvolvedCharacter = currentPlayer.Name2, Location = Name,
                Description = Loc.Get("memory.saw_murder", currentPlayer.DisplayName, npc.Name2), EmotionalImpact = -0.8f, Importance = 1f,
            });
        await CommitMurderAndArrest(currentPlayer, npc);
    }

    /// <summary>A dreaded character demands gold; the weak pay in fear, the brave refuse and remember it.</summary>
    private async Task DemandTribute(NPC npc)
    {
        int dread = (int)AlignmentSystem.Instance.GetDreadTier(currentPlayer);
        bool pays = npc.Level < currentPlayer.Level + dread * 2 && npc.Gold > 0;
        if (pays)
        {
            long tribute = Math.Max(1, npc.Gold / 4);
            npc.Gold -= tribute;
            currentPlayer.Gold += tribute;
            AlignmentSystem.Instance.ChangeAlignment(currentPlayer, 10, false, "tribute");
            gms.WriteLine(Loc.Get("dread.tribute_paid", npc.Name2, tribute), "yellow");
        }
        else
            gms.WriteLine(Loc.Get("dread.tribute_refused", npc.Name2), "red");
        RelationshipSystem.UpdateRelationship(npc, currentPlayer, -1, pays ? 20 : 30);
        await gms.PressAnyKey();
    }
}
