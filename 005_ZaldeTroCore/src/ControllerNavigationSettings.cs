using System;

namespace ZaldeTro.Core;

public static class ControllerNavigationSettings
{
    /// <exception cref="PlatformNotSupportedException">Windows is the only place this setting exists.</exception>
    public static IControllerNavigationSetting Create()
    {
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException(
            "Windows' controller navigation is a Windows setting.");
        return new RegistryControllerNavigationSetting();
    }
}
