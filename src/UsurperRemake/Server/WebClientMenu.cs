using System;
using System.Collections.Generic;
using System.Linq;
using UsurperRemake.Systems;

namespace UsurperRemake.Server;

/// <summary>
/// Shared emitter for the GMCP <c>Client.Menu</c> contract. This is the
/// quick-action button panel that web clients draw for the current screen.
///
/// It only sends when <see cref="GmcpBridge.IsWebClientActive"/> is true.
/// </summary>
public static class WebClientMenu
{
    public const string Package = "Client.Menu";

    // Screen ids.
    public const string MainStreet = "main_street";
    public const string MainStreetClassic = "main_street_classic";
    public const string DungeonRoom = "dungeon_room";

    public const string Combat = "combat";
    public const string CombatPvp = "combat_pvp";

    /// <summary>
    /// Emit the Client.Menu panel for <paramref name="screen"/>. The build
    /// delegate produces the screen's menu groups. Nothing is emitted, and
    /// neither delegate is invoked, unless a web client is active.
    /// <paramref name="round"/> is the combat turn this payload pertains to.
    /// </summary>
    public static void Emit(string screen,
        Func<IEnumerable<WebMenuGroup>> build,
        Func<WebMenuHint>? hint = null,
        int? round = null)
    {
        if (!GmcpBridge.IsWebClientActive) return;

        // Both delegates run only here, build before hint. Payload copies groups and items into
        // lists, so the sequence is enumerated once, at emit time, and later changes to it do not
        // reach this payload.
        GmcpBridge.EmitWebClient(Package,
            Payload(screen, build(), hint?.Invoke(), OneKey(), round));
    }

    /// <summary>
    /// Whether the quick-action buttons may be pressed directly. This is off
    /// without an active web client, without a current player, when the
    /// player's menu keys need Enter, and in screen-reader mode.
    /// </summary>
    internal static bool OneKey()
    {
        if (!GmcpBridge.IsWebClientActive)
        {
            return false;
        }

        Character? me = SessionContext.Current?.Engine?.CurrentPlayer;
        // A missing player gives false. The player's screen-reader setting and the global
        // GameConfig one each turn direct pressing off on their own.
        return me != null && !me.WebMenuKeysNeedEnter && !me.ScreenReaderMode
            && !GameConfig.ScreenReaderMode;
    }

    /// <summary>
    /// The Client.Menu object, flattened for the wire. Empty groups are
    /// dropped.
    /// </summary>
    internal static object Payload(string screen,
        IEnumerable<WebMenuGroup> groups,
        WebMenuHint? hint = null, bool oneKey = false, int? round = null)
    {
        // The member names of this object are the field names of the payload, so renaming one
        // renames that field. A group is dropped only when it has no items; a group whose items
        // are all disabled is still sent.
        return new
        {
            screen,
            one_key = oneKey,
            // The combat turn this payload pertains to. Null outside combat.
            round,
            // The footer hint, or null when there is none.
            hint = hint == null ? null : new
            {
                text = hint.Text,
                label = hint.Label,
            },
            groups = groups.Where(g => g.Items.Count > 0).Select(g => new
            {
                label = g.Label,
                items = g.Items.Select(i => new
                {
                    key = i.Key,
                    text = i.Label,
                    enabled = i.Enabled,
                }).ToList(),
            }).ToList(),
        };
    }
}
