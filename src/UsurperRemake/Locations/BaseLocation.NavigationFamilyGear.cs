/*
 * Covers three shared location behaviours: leaving for another location, a short scene where a
 * grown child recognises the player, and a gear viewer for the player's party. NavigateTo prints a
 * message, pauses, then leaves by throwing LocationExitException with the destination. The
 * recognition scene picks an alignment from the child's graduation soul value, uses it to choose
 * localized text keys and a colour, and seeds a mutual relationship before waiting for a key. The
 * gear viewer gathers the player, living teammates, companions and a living spouse into one
 * numbered menu and shows the chosen character's gear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations
{
    /// <summary>
    /// Abstract base class for all game locations.
    /// Provides common functionality shared across all locations.
    /// </summary>
    public abstract partial class BaseLocation
    {
        /// <summary>
        /// Navigate to another location after a brief transition message.
        /// </summary>
        protected async Task NavigateTo(GameLocation destination)
        {
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("base.heading_to", GetLocationName(destination)), "yellow");
            await UsurperRemake.Pacing.Wait(500);
            // Leaving is done by throwing, so nothing after this line runs; the exception carries
            // the destination to whatever catches it.
            throw new LocationExitException(destination);
        }

        /// <summary>
        /// Short scene in which a grown child recognises the player as their parent.
        /// </summary>
        protected async Task PlayAdultChildRecognitionMoment(NPC adultChild)
        {
            gms.ClearScreen();
            WriteBoxHeader(UsurperRemake.Systems.Loc.Get("family.recognition_header"), "bright_magenta", 78);
            gms.WriteLine("");

            // The bounds are strict: a soul of exactly 100 or -100 is neutral, 101 is virtuous and
            // -101 is evil.
            int soul = adultChild.SoulAtGraduation;
            string alignment;
            string lineColor;
            if (soul > 100)
            {
                alignment = "virtuous";
                lineColor = "bright_cyan";
            }
            else if (soul < -100)
            {
                alignment = "evil";
                lineColor = "dark_red";
            }
            else
            {
                alignment = "neutral";
                lineColor = "white";
            }

            string sexWord = adultChild.Sex switch
            {
                CharacterSex.Male => UsurperRemake.Systems.Loc.Get("family.recognition_sex_son"),
                CharacterSex.Female => UsurperRemake.Systems.Loc.Get("family.recognition_sex_daughter"),
                _ => UsurperRemake.Systems.Loc.Get("family.recognition_sex_child")
            };

            gms.SetColor("gray");
            // The alignment word is added to the key, so an evil child reads from
            // "family.recognition_narrative_evil" and the matching line key below.
            gms.WriteLine("  " + UsurperRemake.Systems.Loc.Get("family.recognition_narrative_" + alignment, adultChild.Name2, sexWord));
            gms.WriteLine("");
            await UsurperRemake.Pacing.Wait(1500);

            gms.SetColor(lineColor);
            gms.WriteLine("  " + UsurperRemake.Systems.Loc.Get("family.recognition_line_" + alignment, currentPlayer.Name));
            gms.WriteLine("");
            await UsurperRemake.Pacing.Wait(1500);

            try
            {
                // The relationship is updated once in each direction, from player to child and
                // from child to player, so both sides get the same change.
                RelationshipSystem.UpdateRelationship(currentPlayer, adultChild, 1, 30, false, true);
                RelationshipSystem.UpdateRelationship(adultChild, currentPlayer, 1, 30, false, true);
            }
            catch (Exception ex)
            {
                UsurperRemake.Systems.DebugLogger.Instance?.LogWarning("FAMILY", "PlayAdultChildRecognitionMoment relationship seed failed: " + ex.Message);
            }

            gms.SetColor("dark_gray");
            gms.WriteLine("  " + UsurperRemake.Systems.Loc.Get("family.recognition_close"));
            gms.WriteLine("");
            await gms.PressAnyKey(null);
        }

        /// <summary>
        /// Let the player choose a party member and show that character's gear.
        /// </summary>
        protected virtual async Task ShowDetailedGearAsync()
        {
            if (currentPlayer == null) return;

            var teammates = new List<(string DisplayName, Character Character)>();
            teammates.Add(($"{currentPlayer.DisplayName} ({UsurperRemake.Systems.Loc.Get("base.label_you")})", currentPlayer));
            // A teammate must have a non-empty Team equal to the player's and be alive. The empty
            // check keeps teamless NPCs from matching a teamless player. If the spawn system or
            // its list is missing, the loop runs over an empty list.
            foreach (var t in NPCSpawnSystem.Instance?.ActiveNPCs?.Where(n => !string.IsNullOrEmpty(n.Team) && n.Team == currentPlayer.Team && !n.IsDead && n.IsAlive).ToList()
                ?? new List<NPC>())
            {
                teammates.Add(($"{t.DisplayName} ({UsurperRemake.Systems.Loc.Get("base.label_teammate")})", t));
            }

            var companions = CompanionSystem.Instance?.GetCompanionsAsCharacters() ?? new List<Character>();
            foreach (var comp in companions)
            {
                teammates.Add(($"{comp.DisplayName} ({UsurperRemake.Systems.Loc.Get("base.label_companion")})", comp));
            }

            if (!string.IsNullOrEmpty(currentPlayer.SpouseName))
            {
                var spouse = NPCSpawnSystem.Instance?.GetNPCByName(currentPlayer.SpouseName, false);
                // The spouse is listed only when found by name and not dead.
                if (spouse != null && !spouse.IsDead)
                    teammates.Add(($"{spouse.DisplayName} ({UsurperRemake.Systems.Loc.Get("base.label_spouse")})", spouse));
            }

            // A count of one means only the player was added, so the menu is skipped and
            // ShowDetailedGear is called with null.
            if (teammates.Count == 1)
            {
                ShowDetailedGear(null);
                await gms.PressAnyKey(null);
                return;
            }

            gms.WriteLine("");
            gms.SetColor("bright_yellow");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("base.gear_inspect_who"));
            gms.WriteLine("");

            for (int i = 0; i < teammates.Count; i++)
            {
                gms.SetColor("white");
                gms.Write($"  {i + 1}. ", null);
                gms.SetColor("cyan");
                gms.WriteLine(teammates[i].DisplayName);
            }
            gms.WriteLine("");
            var input = await gms.GetInput(UsurperRemake.Systems.Loc.Get("base.gear_selection_prompt"));

            Character displayTarget;
            // Blank, non-numeric or out-of-range input shows the player's gear. With three
            // entries, "3" selects index 2, while "0" or "4" falls back to the player.
            if (string.IsNullOrWhiteSpace(input))
            {
                displayTarget = currentPlayer;
            }
            else if (int.TryParse(input.Trim(), out int selection) && selection >= 1 && selection <= teammates.Count)
            {
                displayTarget = teammates[selection - 1].Character;
            }
            else
            {
                displayTarget = currentPlayer;
            }

            ShowDetailedGear(displayTarget);
            await gms.PressAnyKey(null);
        }
    }
}
