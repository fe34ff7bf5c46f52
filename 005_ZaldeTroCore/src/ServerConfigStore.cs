using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>The family home server's own settings, held so an edit only changes what it
/// is about.
///
/// A screen applies its edit on top of what was last read from the server before
/// writing back, so settings it does not show are not overwritten.</summary>
public sealed class ServerConfigStore
{
    public ServerConfigStore(SystemConfigService service)
    {
        Service = service;
        Current = SystemConfig.Default;
    }

    private SystemConfigService Service { get; }

    /// <summary>The server's own settings as last known - the defaults until loaded.</summary>
    public SystemConfig Current { get; private set; }

    /// <summary>Reads them in, and returns what got it wrong.</summary>
    public async Task<string?> LoadAsync(Account admin, CancellationToken ct)
    {
        ApiResult<SystemConfig> read = await Service.GetAsync(admin, ct);
        if (read.Value is { } config) Current = config;
        return read.Error;
    }

    /// <summary>Applies an edit on top of what is there now and writes it back - but not if
    /// that edit is refused, so a wrong entry doesn't reach the server, and not if the
    /// read of what is there now fails.</summary>
    public async Task<string?> SaveAsync(
        Account admin, Func<SystemConfig, ApiResult<SystemConfig>> change, CancellationToken ct)
    {
        if (change(Current).Error is { } rejected) return rejected;

        string? missing = await LoadAsync(admin, ct);
        if (missing is not null) return missing;

        ApiResult<SystemConfig> applied = change(Current);
        if (applied.Value is not { } merged) return applied.Problem;

        ApiResult<SystemConfig> answered = await Service.SaveAsync(admin, merged, ct);
        if (answered.Value is { } saved) Current = saved;
        return answered.Error;
    }
}
