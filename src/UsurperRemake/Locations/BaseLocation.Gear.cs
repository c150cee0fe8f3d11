/*
 * Runs a looping screen where the player outfits a companion. Each pass lists what the companion
 * wears by slot and offers two actions: putting on Equipment from the player's pack, or taking off
 * a worn slot. Both Equip and Unequip also receive the player, whose inventory supplies the pieces
 * offered.
 */
using UsurperRemake.Items;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>Putting gear on and taking it off, for the player and the companions the player outfits.</summary>
public abstract partial class BaseLocation
{
    /// <summary>A companion's gear: what it wears, and pieces from the player's pack to give it.</summary>
    protected async Task ManageCompanionCharacterEquipment(Character companion)
    {
        // Gives the companion the player's DynamicEquipment before anything is listed or equipped.
        companion.DynamicEquipment = currentPlayer.DynamicEquipment;
        while (true)
        {
            gms.ClearScreen();
            WriteSectionHeader(Loc.Get("gear.companion_header", companion.DisplayName), "bright_cyan");
            // Slots are sorted by number so the U menu's numbering matches this listing, and each
            // slot is shown by its ObjType name.
            var worn = companion.EquippedItems.Keys.OrderBy(k => k).ToList();
            foreach (var slot in worn)
                gms.WriteLine($"  {((ObjType)slot).ToString().ToLowerInvariant(),-8} {ItemNames.Display(companion.GetEquipped(slot)!)}", "white");
            if (worn.Count == 0) gms.WriteLine("  " + Loc.Get("gear.nothing_worn"), "gray");
            var pack = currentPlayer.Inventory.OfType<Equipment>().ToList();
            gms.WriteLine("");
            WriteSRMenuOption("E", Loc.Get("gear.equip"), pack.Count > 0);
            WriteSRMenuOption("U", Loc.Get("gear.unequip"), worn.Count > 0);
            WriteSRMenuOption("0", Loc.Get("ui.return"));
            var choice = (await gms.GetInput(Loc.Get("ui.your_choice"))).Trim().ToUpperInvariant();
            // E and U act only when there is something to list; any other input, including E or U
            // with nothing to list, leaves the screen.
            if (choice == "E" && pack.Count > 0)
            {
                for (int i = 0; i < pack.Count; i++)
                    WriteSRMenuOption((i + 1).ToString(), $"{ItemNames.Display(pack[i])} ({Loc.Get("gear.stats", pack[i].Attack, pack[i].Armor)})");
                int n = await gms.GetValidNumber(Loc.Get("gear.which"), pack.Count);
                // A choice of 0 skips. Otherwise n is 1-based, so item n - 1 is tried, and a
                // refusal from Equip shows a message and pauses for a second.
                if (n > 0 && !companion.Equip(pack[n - 1], currentPlayer))
                {
                    gms.WriteLine(Loc.Get("gear.cannot_wear", companion.DisplayName), "red");
                    await Pacing.Wait(1000);
                }
            }
            else if (choice == "U" && worn.Count > 0)
            {
                for (int i = 0; i < worn.Count; i++) WriteSRMenuOption((i + 1).ToString(), ItemNames.Display(companion.GetEquipped(worn[i])!));
                int n = await gms.GetValidNumber(Loc.Get("gear.which"), worn.Count);
                if (n > 0) companion.Unequip(worn[n - 1], currentPlayer);
            }
            else return;
        }
    }
}
