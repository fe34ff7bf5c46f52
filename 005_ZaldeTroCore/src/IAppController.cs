namespace ZaldeTro.Core;

/// <summary>
/// What this screen does to an installed app, named for the appliance's point of view.
/// </summary>
public interface IAppController
{
    /// <summary>Opens a kit app here.</summary>
    Task<string> OpenAsync(string appId, string displayId, CancellationToken ct);

    Task<AddFileResult> AddFileAsync(string path, CancellationToken ct);

    /// <summary>What closing left: blank, or why the app would not.</summary>
    Task<string> CloseAsync(string appId, CancellationToken ct);
}
