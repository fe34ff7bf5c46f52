using System;
using System.Collections.Generic;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Where Selmenex's Console keeps its data: what the config file says, what the app is using, and whether
/// that spot is really there.
/// </summary>
public record LocationState(
    string Configured,
    LocationLayout Active,
    LocationLayout Default,
    bool Reachable)
{
    /// <summary>
    /// True when the configured path cannot be used, so the app is running from the default.
    /// </summary>
    public bool UsesFallback => !Reachable;

    /// <summary>The folders to read from, configured location first and then the default.</summary>
    public IReadOnlyList<LocationLayout> Readable => Active.Root == Default.Root
        ? [Active]
        : [Active, Default];
}
