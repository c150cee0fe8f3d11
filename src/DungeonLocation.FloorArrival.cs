using System.Linq;
using System.Threading.Tasks;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

public partial class DungeonLocation : BaseLocation
{
	/// <summary>A floor's arrival events, run on entering the dungeon and on reaching each new floor.</summary>
	private async Task CheckFloorStoryEvents(Character player, TerminalEmulator term)
	{
		// Check if this floor has a quest target to give the player a hint
		var placedTarget = QuestSystem.FindPlacedTarget(player, currentDungeonLevel);
		if (placedTarget != null)
		{
			var targetName = QuestSystem.PlacedTargetName(placedTarget.Value.Item2);
			term.SetColor("bright_cyan");
			UsurperRemake.UI.UIHelper.WriteWrapped(term, UsurperRemake.Systems.Loc.Get("quest.placed.floor_hint", targetName));
		}

		// Queue the pre-floor-70 encounter on floors 60-69
		if (currentDungeonLevel >= 60 && currentDungeonLevel <= 69)
		{
			var encounterSystem = StrangerEncounterSystem.Instance;
			var storySystem = StoryProgressionSystem.Instance;
			bool alreadyHad = storySystem.HasStoryFlag("noctura_combat_start") ||
			                  storySystem.HasStoryFlag("noctura_ally") ||
			                  encounterSystem.CompletedScriptedEncounters.Contains(ScriptedEncounterType.PreFloor70);
			// Needs at least 3 earlier stranger encounters. Either Noctura story flag or a
			// completed PreFloor70 blocks requeueing.
			if (!alreadyHad && encounterSystem.EncountersHad >= 3)
			{
				encounterSystem.QueueScriptedEncounter(ScriptedEncounterType.PreFloor70);
			}
		}

		// Check for pending scripted stranger encounters (entering dungeon)
		var encounter = StrangerEncounterSystem.Instance
			.GetPendingScriptedEncounter("Dungeon", player);
		if (encounter != null)
		{
			await DisplayScriptedStrangerEncounterInDungeon(encounter, player, term);
		}

		// Midgame lesson — fires at Lv40+ once 3+ stranger encounters have happened.
		{
			var encSystemMid = StrangerEncounterSystem.Instance;
			if (player.Level >= 40 && encSystemMid.EncountersHad >= 3 &&
			    !encSystemMid.CompletedScriptedEncounters.Contains(ScriptedEncounterType.TheMidgameLesson))
			{
				// These later blocks queue after the pending check above, so a queued encounter is
				// not shown during this entry.
				encSystemMid.QueueScriptedEncounter(ScriptedEncounterType.TheMidgameLesson);
			}
		}

		// The Revelation — fires at Lv55+ after 5+ stranger encounters once 2+ old gods
		// are no longer dormant.
		{
			var encSystemRev = StrangerEncounterSystem.Instance;
			// A missing story system or god-state map counts as zero non-dormant gods, so The
			// Revelation is not queued.
			int broken = StoryProgressionSystem.Instance?.OldGodStates?
				.Count(g => g.Value.Status != GodStatus.Dormant) ?? 0;
			if (player.Level >= 55 && encSystemRev.EncountersHad >= 5 && broken >= 2 &&
			    !encSystemRev.CompletedScriptedEncounters.Contains(ScriptedEncounterType.TheRevelation))
			{
				encSystemRev.QueueScriptedEncounter(ScriptedEncounterType.TheRevelation);
			}
		}

		// Seal floors (15, 30, 45, 60, 80, 99)
		var sealOnFloor = SevenSealsSystem.Instance.GetSealForFloor(currentDungeonLevel);
		// This list only decides which messages print. The seal state below follows
		// GetSealForFloor alone.
		bool sealFloor = SealFloors.Contains(currentDungeonLevel);
		var storyForSeal = StoryProgressionSystem.Instance;

		if (sealFloor)
		{
			int sealRoomCount = currentFloor.Rooms.Count(r =>
				r.Type == RoomType.Shrine || r.Type == RoomType.LoreLibrary ||
				r.Type == RoomType.SecretVault || r.Type == RoomType.MeditationChamber);

			if (sealOnFloor != null)
			{
				// Seal-specific hint
				term.SetColor("bright_yellow");
				term.WriteLine(Loc.Get("dungeon.seal_on_floor"));
				term.WriteLine(Loc.Get("dungeon.seal_rooms_available", sealRoomCount));
				term.SetColor("white");
			}
			else
			{
				// No seal left on this floor
				term.SetColor("gray");
				term.WriteLine(Loc.Get("dungeon.seal_already_collected"));
				term.SetColor("white");
			}
		}

		// Set seal state for this floor
		if (sealOnFloor != null)
		{
			// Nothing in this method resets these, so a floor without a seal keeps its previous
			// values.
			currentFloor.HasUncollectedSeal = true;
			currentFloor.SealType = sealOnFloor.Value;
		}

		// First-visit story event for this floor
		var storyFlag = $"dungeon_floor_{currentDungeonLevel}_visited";
		// The flag is set before the event is awaited, so a floor's story event runs at most once,
		// even if it throws or is left partway.
		if (!storyForSeal.HasStoryFlag(storyFlag))
		{
			storyForSeal.SetStoryFlag(storyFlag, true);
			await TriggerFloorStoryEvent(player, term);
		}

		// Quest-dependent floor events (dialogues that need active quests)
		await CheckQuestDependentFloorEvents(player, term);
	}
}
