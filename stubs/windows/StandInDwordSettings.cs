// Stands in for: the two registry DWORDs behind Core's RegistryDwordValue - Game Bar's Guide shortcut
// (HKCU GameBar UseNexusForGameBarEnabled) and Windows' controller navigation (HKLM ControllerToVKMapping
// Enabled). Absent at first, as on a Windows that never set them.
using System.Text.Json.Nodes;
using ZaldeTro.Core;

namespace ZaldeTro.WindowsStandIns;

public abstract class StandInDwordSetting(StandInRegistry registry, string key, string name) : IDwordSetting
{
    // As the registry's own, a value that is not a number reads as nothing.
    public int? Read() => registry.Read(key, name) is JsonValue value && value.TryGetValue<int>(out var number) ? number : null;

    public void Write(int value) => registry.Write(key, name, JsonValue.Create(value));

    public void Delete() => registry.Delete(key, name);
}

public sealed class StandInGameBarSetting(StandInRegistry registry)
    : StandInDwordSetting(registry, @"HKEY_CURRENT_USER\Software\Microsoft\GameBar", "UseNexusForGameBarEnabled"),
      IGameBarSetting;

public sealed class StandInControllerNavigationSetting(StandInRegistry registry)
    : StandInDwordSetting(registry,
        @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Input\Settings\ControllerProcessor\ControllerToVKMapping", "Enabled"),
      IControllerNavigationSetting;
