/*
 * A button: title, optional icon and width, hidden flag, ordered steps.
 */
namespace ZaldeTro.Contracts;

public record ButtonDef(string Id, string Title, string? Icon, string? Width, bool Hidden, List<ButtonStep> Steps);
