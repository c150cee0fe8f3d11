/*
 * Names the companions as enum values, numbered 0 to 4 in declared order.
 */
namespace UsurperRemake.Systems;

public enum CompanionId
{
    Aldric,
    Vex,
    Lyris,
    Mira,
    Melodia,
}
