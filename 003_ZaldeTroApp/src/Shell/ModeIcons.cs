/*
 * Loads one window icon per AppMode value from avares assets when the object is built, so For is
 * only a dictionary lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Platform;
using ZaldeTro.Core;

namespace ZaldeTro.App.Shell;

public sealed class ModeIcons
{
    private readonly Dictionary<AppMode, WindowIcon> _icons = Enum.GetValues<AppMode>().ToDictionary(mode => mode, Load);

    public WindowIcon For(AppMode mode) => _icons[mode];

    private static WindowIcon Load(AppMode mode)
        => new(AssetLoader.Open(new Uri($"avares://ZaldeTro/Assets/{AppModeIcon.FileFor(mode)}")));
}
