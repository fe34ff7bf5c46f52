/*
 * A PC display's identity, position and pixel size, such as 1920x1080.
 */
namespace ZaldeTro.Core;

public record LocalDisplay(
    string Id,
    string Name,
    string DeviceName,
    int X,
    int Y,
    int Width,
    int Height)
{
    public string Size => $"{Width}x{Height}";
}
