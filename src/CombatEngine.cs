using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>Fights between the player's party and monsters or another character.</summary>
public class CombatEngine
{
    private readonly TerminalEmulator terminal;

    public CombatEngine(TerminalEmulator terminal) => this.terminal = terminal;

    public Task<CombatResult> PlayerVsMonsters(Character player, List<Monster> monsters, List<Character>? teammates = null,
        bool canFlee = true, bool ambush = false, bool playerStartsFirst = false)
        => throw new NotImplementedException("Combat: fights, defeat and the Temple, Seth Able, attacking NPCs and prison");

    public Task<CombatResult> PlayerVsPlayer(Character attacker, Character defender, bool isAttackerOnline = false, bool isDefenderOnline = false)
        => throw new NotImplementedException("Combat: fights, defeat and the Temple, Seth Able, attacking NPCs and prison");

    public static void SyncNPCTeammateToActiveNPCs(Character teammate) => throw new NotImplementedException("Combat: fights, defeat and the Temple, Seth Able, attacking NPCs and prison");
}
