namespace UsurperRemake.Systems;

/// <summary>What a boss fight is about: the god fought and what the talk before it changed.</summary>
internal sealed record BossCombatContext(OldGodType God, BossDialogue Dialogue);
