using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UsurperRemake;
using UsurperRemake.Procedural;
using UsurperRemake.Server;
using UsurperRemake.Systems;

/// <summary>
/// Fights between the player's party and monsters or another character, round by round:
/// the player attacks, drinks a potion or flees; the teammates act; then the monsters.
/// Damage comes from strength and weapon power against defence and armour power.
/// </summary>
public class CombatEngine
{
    /// <summary>The dice of every fight; tests fix them.</summary>
    internal static Random Dice { get; set; } = new();

    /// <summary>Chance in percent that a monster fight leaves a piece of gear behind.</summary>
    public const int LootChance = 20;

    private readonly TerminalEmulator terminal;

    /// <summary>An angry god's wrath: extra damage, in percent, that the player takes.</summary>
    public int DivineWrathPct { get; set; }

    /// <summary>A duel to first blood: a defeat only knocks the player down, on every difficulty.</summary>
    public bool ToFirstBlood { get; init; }

    /// <summary>Runs when a fight ends, before the automatic save.</summary>
    public Action<CombatResult>? VictoryPreSaveHook { get; set; }

    public CombatEngine(TerminalEmulator terminal) => this.terminal = terminal;

    public Task<CombatResult> PlayerVsMonster(Character player, Monster monster, List<Character>? teammates = null,
        bool offerMonkEncounter = false, bool isDungeonFight = true)
        => PlayerVsMonsters(player, new List<Monster> { monster }, teammates);

    /// <summary>
    /// A fight against a group. Without teammates given, the active companions fight along.
    /// In an ambush the monsters strike first, unless the player starts first.
    /// </summary>
    public async Task<CombatResult> PlayerVsMonsters(Character player, List<Monster> monsters, List<Character>? teammates = null,
        bool canFlee = true, bool ambush = false, bool playerStartsFirst = false)
    {
        var result = await Fight(player, monsters, teammates ?? CompanionSystem.Instance.GetCompanionsAsCharacters(), canFlee, ambush && !playerStartsFirst);
        if (result.Outcome == CombatOutcome.Victory)
        {
            long exp = monsters.Sum(m => m.Experience), gold = monsters.Sum(m => m.Gold);
            player.Experience += exp;
            player.Gold += gold;
            // A victory leaves every monster slain by the player's side.
            player.MKills += monsters.Count;
            terminal.WriteLine(Loc.Get("combat.victory_rewards", exp, gold), "bright_yellow");
            foreach (var m in monsters) QuestSystem.OnMonsterKilled(player, m);
            if (Dice.Next(100) < LootChance && !player.IsInventoryFull)
            {
                var loot = LootGenerator.GenerateDungeonLoot(monsters.Max(m => m.Level), player.Class);
                player.Inventory.Add(loot);
                terminal.WriteLine(Loc.Get("combat.loot_found", loot.IsIdentified ? loot.Name : LootGenerator.GetUnidentifiedName(loot)), "bright_green");
            }
        }
        return await Finish(player, result);
    }

    /// <summary>
    /// A fight against another character, who fights with its own stats; no spoils are paid
    /// here. Offline the active companions fight along; between online players it is one on one.
    /// </summary>
    public async Task<CombatResult> PlayerVsPlayer(Character attacker, Character defender, bool isAttackerOnline = false, bool isDefenderOnline = false)
    {
        var mirror = new Monster
        {
            Name = defender.DisplayName, IsProperName = true, Level = defender.Level, HP = defender.HP, MaxHP = defender.MaxHP,
            Strength = defender.Strength, Defence = defender.Defence, WeapPow = defender.WeapPow, ArmPow = defender.ArmPow,
        };
        var party = isAttackerOnline ? new List<Character>() : CompanionSystem.Instance.GetCompanionsAsCharacters();
        var result = await Fight(attacker, new List<Monster> { mirror }, party, true, false);
        defender.HP = Math.Max(0, mirror.HP);
        return await Finish(attacker, result);
    }

    private async Task<CombatResult> Finish(Character player, CombatResult result)
    {
        VictoryPreSaveHook?.Invoke(result);
        if (player.IsAlive) await SaveSystem.Instance.AutoSave(player);
        return result;
    }

    private async Task<CombatResult> Fight(Character player, List<Monster> monsters, List<Character> party, bool canFlee, bool monstersFirst)
    {
        var result = new CombatResult();
        if (MentalSystem.CollapseDue(player))
        {
            result.MentalCollapseNotFought = true;
            result.Outcome = CombatOutcome.PlayerEscaped;
            return result;
        }
        party = party.Where(t => t != player && t.IsAlive).ToList();
        terminal.WriteLine("");
        terminal.WriteLine(Loc.Get("combat.begins", string.Join(", ", monsters.Select(m => MonsterNames.Display(m)))), "bright_red");
        foreach (var m in monsters.Where(m => m.CanSpeak))
            terminal.WriteLine($"  {m.Name}: \"{m.PhraseInLanguage?.Invoke() ?? m.Phrase}\"", "red");

        for (int round = 1; ; round++)
        {
            if (monsters.Any(m => m.IsAlive) && !(monstersFirst && round == 1))
            {
                ShowRound(player, monsters, round, canFlee);
                string action = (await terminal.GetInput(Loc.Get("combat.action_prompt"))).Trim().ToUpperInvariant();
                // P without a potion is answered, and the player chooses again.
                while (action == "P" && player.Healing <= 0)
                {
                    terminal.WriteLine(Loc.Get("potion.none"), "red");
                    action = (await terminal.GetInput(Loc.Get("combat.action_prompt"))).Trim().ToUpperInvariant();
                }
                if (action == "F" && canFlee)
                {
                    // The quicker the player against the quickest monster, the better the odds.
                    int odds = Math.Clamp(50 + (int)(player.Agility - monsters.Where(m => m.IsAlive).Max(m => m.Level) * 2), 10, 90);
                    if (Dice.Next(100) < odds)
                    {
                        terminal.WriteLine(Loc.Get("combat.fled"), "yellow");
                        result.Outcome = CombatOutcome.PlayerEscaped;
                        SyncCompanions(party);
                        return result;
                    }
                    terminal.WriteLine(Loc.Get("combat.flee_failed"), "red");
                }
                else if (action == "P" && player.Healing > 0)
                    DrinkPotion(player, monsters);
                else
                {
                    int index = int.TryParse(action, out int n) ? n - 1 : -1;
                    var target = index >= 0 && index < monsters.Count && monsters[index].IsAlive ? monsters[index] : monsters.First(m => m.IsAlive);
                    Strike(player, target);
                }
                foreach (var mate in party.Where(t => t.IsAlive))
                    TeammateActs(mate, player, monsters, round);
            }
            if (monsters.All(m => !m.IsAlive))
            {
                terminal.WriteLine(Loc.Get("combat.victory"), "bright_green");
                result.Outcome = CombatOutcome.Victory;
                SyncCompanions(party);
                return result;
            }
            foreach (var m in monsters.Where(m => m.IsAlive).ToList())
                MonsterActs(m, monsters, player, party, round);
            if (!player.IsAlive)
            {
                player.HP = 0;
                terminal.WriteLine(Loc.Get("combat.defeat"), "bright_red");
                result.Outcome = CombatOutcome.PlayerDied;
                // In Nightmare a defeat is death for good (a lost duel only knocks the player down); otherwise the beaten wake at the Temple.
                if (player.Difficulty == DifficultyMode.Nightmare && !ToFirstBlood && player is Player doomed)
                {
                    doomed.Die();
                    terminal.WriteLine(Loc.Get("base.press_key_exit"), "gray");
                    await terminal.PressAnyKey();
                }
                else result.ShouldReturnToTemple = true;
                SyncCompanions(party);
                return result;
            }
        }
    }

    private void ShowRound(Character player, List<Monster> monsters, int round, bool canFlee)
    {
        terminal.WriteLine("");
        terminal.WriteLine(Loc.Get("combat.round", round, player.HP, player.MaxHP, player.Healing), "cyan");
        for (int i = 0; i < monsters.Count; i++)
            if (monsters[i].IsAlive)
                terminal.WriteLine($"  {i + 1}. {MonsterNames.Display(monsters[i])}{(monsters[i].IsElite ? " *" + string.Join("/", monsters[i].EliteAffixes) + "*" : "")} ({monsters[i].HP}/{monsters[i].MaxHP})", monsters[i].MonsterColor);
        terminal.WriteLine(Loc.Get(canFlee ? "combat.actions" : "combat.actions_no_flee"), "white");
        WebClientMenu.Emit(WebClientMenu.Combat, () => new[]
        {
            new WebMenuGroup { Label = Loc.Get("combat.round_label", round), Items = new()
            {
                ("A", Loc.Get("combat.attack"), true), ("P", Loc.Get("combat.potion"), player.Healing > 0), ("F", Loc.Get("combat.flee"), canFlee),
            } },
        }, round: round);
    }

    /// <summary>Damage of one blow: strength and weapon against half the defence and armour, never below 1.</summary>
    internal static long Damage(long strength, long weapPow, long defence, long armPow)
        => Math.Max(1, strength + weapPow + Dice.Next((int)Math.Max(1, strength / 2 + 1)) - (defence + armPow) / 2);

    private void Strike(Character attacker, Monster target)
    {
        long damage = Damage(attacker.Strength, attacker.WeapPow, target.Defence, target.ArmPow);
        target.HP = Math.Max(0, target.HP - damage);
        terminal.WriteLine(Loc.Get("combat.you_hit", attacker.DisplayName, MonsterNames.Display(target), damage), "bright_white");
        if (!target.IsAlive) terminal.WriteLine(Loc.Get("combat.slain", MonsterNames.Display(target)), "bright_green");
    }

    private void DrinkPotion(Character player, List<Monster> monsters)
    {
        long heal = PotionBonus.ApplyOwnerBonuses(player, PotionBonus.BaseHeal(player, Dice), monsters);
        long before = player.HP;
        player.HP = Math.Min(player.MaxHP, player.HP + heal);
        player.Healing--;
        terminal.WriteLine(Loc.Get("combat.potion_drunk", player.HP - before, player.Healing), "bright_green");
    }

    /// <summary>
    /// A healer mends a badly hurt player; everyone else attacks the first monster standing.
    /// Every third round a companion uses its best ability it is allowed, for half again the blow.
    /// </summary>
    private void TeammateActs(Character mate, Character player, List<Monster> monsters, int round)
    {
        bool healer = mate.CompanionId is { } id && CompanionSystem.Instance.GetCompanion(id)?.CombatRole == CombatRole.Healer;
        if (healer && player.HP * 2 < player.MaxHP && mate.Mana >= 10)
        {
            mate.Mana -= 10;
            long heal = 10 + mate.Wisdom * 2;
            player.HP = Math.Min(player.MaxHP, player.HP + heal);
            terminal.WriteLine(Loc.Get("combat.ally_heals", mate.DisplayName, heal), "bright_green");
            return;
        }
        var target = monsters.FirstOrDefault(m => m.IsAlive);
        if (target == null) return;
        var companion = mate.CompanionId is { } cid ? CompanionSystem.Instance.GetCompanion(cid) : null;
        var ability = companion == null || round % 3 != 0 ? null : ClassAbilitySystem.GetAvailableAbilities(mate)
            .Where(a => !companion.DisabledAbilities.Contains(a.Id)).OrderByDescending(a => a.Level).FirstOrDefault();
        if (ability == null)
        {
            Strike(mate, target);
            return;
        }
        long damage = Damage(mate.Strength, mate.WeapPow, target.Defence, target.ArmPow) * 3 / 2;
        target.HP = Math.Max(0, target.HP - damage);
        terminal.WriteLine(Loc.Get("combat.ally_ability", mate.DisplayName, ability.DisplayName, MonsterNames.Display(target), damage), "bright_cyan");
        if (!target.IsAlive) terminal.WriteLine(Loc.Get("combat.slain", MonsterNames.Display(target)), "bright_green");
    }

    /// <summary>A monster's turn: an elite may frenzy or mend an ally; otherwise it strikes someone of the party.</summary>
    private void MonsterActs(Monster m, List<Monster> group, Character player, List<Character> party, int round)
    {
        if (EliteAffixes.TryFrenzy(m))
            terminal.WriteLine(Loc.Get("combat.elite_frenzy", m.Name), "bright_red");
        var ally = EliteAffixes.MendTarget(m, group, round);
        if (ally != null)
        {
            terminal.WriteLine(Loc.Get("combat.elite_mend", m.Name, ally.Name, EliteAffixes.Mend(m, ally, round)), "magenta");
            return;
        }
        int blows = EliteAffixes.Has(m, EliteAffixes.Swift) ? 2 : 1;
        for (int b = 0; b < blows; b++)
        {
            var targets = party.Where(t => t.IsAlive).Prepend(player).Where(t => t.IsAlive).ToList();
            if (targets.Count == 0) return;
            var target = targets[Dice.Next(targets.Count)];
            long damage = EliteAffixes.CommandedDamage(m, group, Damage(m.Strength, m.WeapPow, target.Defence, target.ArmPow))
                * DifficultySystem.MonsterDamagePercent(player.Difficulty) / 100;
            if (target == player && DivineWrathPct > 0) damage += damage * DivineWrathPct / 100;
            target.HP = Math.Max(0, target.HP - damage);
            terminal.WriteLine(Loc.Get("combat.monster_hits", m.Name, target.DisplayName, damage), "red");
            if (EliteAffixes.VenomLands(m, target, Dice))
            {
                target.Poison = 1 + m.Level;
                target.PoisonTurns = EliteAffixes.VenomRounds;
                target.ActiveStatuses[StatusEffect.Poisoned] = EliteAffixes.VenomRounds;
                terminal.WriteLine(Loc.Get("combat.elite_venom", m.Name, target.DisplayName), "green");
            }
        }
    }

    /// <summary>Companions keep the wounds of the fight; one who fell gets up again, barely.</summary>
    private static void SyncCompanions(List<Character> party)
    {
        foreach (var mate in party.Where(t => t.IsCompanion))
            SyncNPCTeammateToActiveNPCs(mate);
    }

    /// <summary>Copies what happened to a fighting copy back to the character it stands for (a companion or a townsperson).</summary>
    public static void SyncNPCTeammateToActiveNPCs(Character teammate)
    {
        if (teammate.CompanionId is { } id && CompanionSystem.Instance.GetCompanion(id) is { } companion)
        {
            companion.HP = Math.Max(1, teammate.HP);
            companion.Potions = teammate.Healing;
            return;
        }
        var npc = NPCSpawnSystem.Instance.GetNPCByName(teammate.Name2);
        if (npc == null || ReferenceEquals(npc, teammate)) return;
        npc.HP = teammate.HP;
        npc.Inventory = teammate.Inventory;
    }

    /// <summary>An item's worth against what the player wears in the same place.</summary>
    public static void ShowEquipmentComparison(TerminalEmulator terminal, Item item, Character player)
    {
        var worn = player.EquippedItems.Values.Select(id => player.DynamicEquipment.FirstOrDefault(e => e.Id == id))
            .FirstOrDefault(e => e != null && e.Type == item.Type);
        terminal.WriteLine(Loc.Get("combat.compare", item.Attack, item.Armor, worn?.Name ?? Loc.Get("combat.compare_nothing"), worn?.Attack ?? 0, worn?.Armor ?? 0), "gray");
    }
}
