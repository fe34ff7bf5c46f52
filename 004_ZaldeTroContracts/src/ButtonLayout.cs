/*
 * A versioned layout of button sections; Empty starts at revision zero.
 */
namespace ZaldeTro.Contracts;

public record ButtonLayout(int Revision, List<ButtonSection> Sections)
{
    public static ButtonLayout Empty { get; } = new(0, []);
}
