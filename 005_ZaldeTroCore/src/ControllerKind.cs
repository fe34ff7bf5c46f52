/*
 * Families of game pad, with Other for any pad not named.
 */
namespace ZaldeTro.Core;

public enum ControllerKind
{
    Xbox,
    PlayStation,
    Switch,
    Other
}
