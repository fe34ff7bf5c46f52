/*
 * A titled group of buttons, kept in list order.
 */
namespace ZaldeTro.Contracts;

public record ButtonSection(string Title, List<ButtonDef> Buttons);
