using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>The player's home. Its herbs are carried along and used anywhere with /herb.</summary>
public class HomeLocation
{
    /// <summary>The herbs and what each does: mends a fifth of the health, calms the mind, or draws out poison.</summary>
    public static readonly string[] HerbKinds = { "healing", "calming", "antidote" };

    public static async Task UseHerbMenu(Character player, TerminalEmulator terminal)
    {
        var carried = HerbKinds.Where(k => player.Herbs.GetValueOrDefault(k) > 0).ToList();
        if (carried.Count == 0)
        {
            terminal.WriteLine(Loc.Get("herb.none"), "gray");
            await Pacing.Wait(1000);
            return;
        }
        for (int i = 0; i < carried.Count; i++)
            terminal.WriteLine($"  {i + 1}. {Loc.Get($"herb.{carried[i]}")} x{player.Herbs[carried[i]]}", "green");
        int n = await terminal.GetValidNumber(Loc.Get("herb.which"), carried.Count);
        if (n == 0) return;
        string kind = carried[n - 1];
        player.Herbs[kind]--;
        switch (kind)
        {
            case "healing": player.HP = Math.Min(player.MaxHP, player.HP + Math.Max(1, player.MaxHP / 5)); break;
            case "calming": MentalSystem.Change(player, 10); break;
            default:
                player.Poison = player.PoisonTurns = 0;
                player.RemoveStatus(StatusEffect.Poisoned);
                break;
        }
        terminal.WriteLine(Loc.Get($"herb.used_{kind}"), "bright_green");
        await Pacing.Wait(1000);
    }
}
