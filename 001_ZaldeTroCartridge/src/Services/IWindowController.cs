/*
 * Abstracts window control: minimizing, restoring, and presenting with a display identifier
 * string.
 */
namespace ZaldeTro.Cartridge.Services;

public interface IWindowController
{
    void Minimize();
    void Restore();
    void Present(string displayId);
}
