using UsurperRemake.BBS;
using UsurperRemake.Utils;
using UsurperRemake.UI;
using UsurperRemake;
using UsurperRemake.Systems;

namespace UsurperRemake.Systems
{
    /// <summary>
    /// Result of an Old God boss encounter
    /// </summary>
    public class BossEncounterResult
    {
        public bool Success { get; set; }
        public BossOutcome Outcome { get; set; }
        public OldGodType God { get; set; }
        public long XPGained { get; set; }
        public int GoldGained { get; set; }
        /// <summary>
        /// Starts as "neutral", the same default as BossDialogue.ApproachType, so an unset approach
        /// reads the same in both.
        /// </summary>
        public string ApproachType { get; set; } = "neutral";  // Track how player approached boss
    }
}
