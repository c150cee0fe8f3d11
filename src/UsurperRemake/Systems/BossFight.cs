/*
 * Holds a boss Monster together with its BossCombatContext; both references are set once in the
 * constructor and never reassigned.
 */
using UsurperRemake.BBS;
using UsurperRemake.Utils;
using UsurperRemake.UI;
using UsurperRemake;

namespace UsurperRemake.Systems
{
    internal sealed class BossFight
    {
        public Monster Monster { get; }
        public BossCombatContext Context { get; }

        /// <summary>
        /// Stores both arguments as given, without null checks.
        /// </summary>
        public BossFight(Monster monster, BossCombatContext context)
        {
            Monster = monster;
            Context = context;
        }
    }
}
