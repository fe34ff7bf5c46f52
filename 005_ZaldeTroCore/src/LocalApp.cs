namespace ZaldeTro.Core;

/// <summary>
/// An app added by file path. AppUserModelId is left unset for apps added by file path.
/// </summary>
public record LocalApp(string Id, string Name, string ExecutablePath, string? AppUserModelId = null);

public record AddFileResult(LocalApp? App, string? Error);
