using System.Linq;

namespace UsurperRemake.Systems
{
    /// <summary>
    /// The rule set an encounter is built from. Created through the Dungeon preset.
    /// </summary>
    public sealed class EncounterRules
    {
        /// <summary>
        /// Dungeon depth the encounter is built for.
        /// </summary>
        public int RealFloor { get; }

        /// <summary>
        /// Private, so instances come only from the Dungeon preset. RealFloor is fixed once built.
        /// </summary>
        private EncounterRules(int realFloor) { RealFloor = realFloor; }

        public static EncounterRules Dungeon(int realFloor) => new EncounterRules(realFloor);
    }
}
