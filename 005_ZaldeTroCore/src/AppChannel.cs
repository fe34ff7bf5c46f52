using System.Reflection;

namespace ZaldeTro.Core;

/// <summary>
/// What program this is: the product proper, or the Alpha build of it.
///
/// One channel string decides all of it. An empty channel is the product proper. A channel of
/// its own gets separate data folders and a title carrying the channel name, and the Alpha
/// channel gets no updates.
/// </summary>
public sealed record AppChannel(string Name)
{
    public static AppChannel Prod { get; } = new("");

    private const string MetadataKey = "CarlsChannel";
    private const string AlphaName = "Alpha";

    public bool IsAlpha => Name == AlphaName;

    /// <summary>
    /// Auto-update is on for every channel but Alpha. Not a setting.
    /// </summary>
    public bool UpdatesEnabled => !IsAlpha;

    public string? UpdateFeedUrl => UpdatesEnabled
        ? $"https://updates.example/zaldetro/app/{(Name.Length == 0 ? "prod" : Name.ToLowerInvariant())}/"
        : null;

    /// <summary>"Selmenex's Console", followed by the channel name when there is one.</summary>
    public string DisplayName => TitleFor("Selmenex's Console");

    public string TitleFor(string product) =>
        Name.Length == 0 ? product : $"{product} {Name}";

    /// <summary>
    /// Where this channel keeps its own data, so that a channel's settings are not shared with
    /// the product proper.
    /// </summary>
    public string DataFolderName =>
        Name.Length == 0 ? "ZaldeTro" : $"ZaldeTro-{Name}";

    /// <summary>
    /// Read from the assembly's metadata rather than handed down, so it is available before
    /// dependency injection has been built.
    /// </summary>
    public static AppChannel FromAssembly(Assembly assembly)
    {
        var value = assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == MetadataKey)?.Value;

        return new AppChannel(value?.Trim() ?? "");
    }
}

/// <summary>
/// Where one channel's data lives.
///
/// Two places: the roaming application data folder for everything but the saves, and the
/// local application data folder for the saves.
/// </summary>
public sealed class AppDataPaths
{
    public AppDataPaths(string root, string defaultSavesRoot)
    {
        Root = root;
        DefaultSavesRoot = defaultSavesRoot;
    }

    /// <summary>Per-user, follows the roaming profile. Holds everything but the saves.</summary>
    public string Root { get; }

    /// <summary>Per-machine.</summary>
    public string DefaultSavesRoot { get; }

    public string ProfilesFile => Path.Combine(Root, "profiles.json");
    public string AccountsFile => Path.Combine(Root, "accounts.json");
    public string TokensFile => Path.Combine(Root, "tokens.json");
    public string HouseholdFile => Path.Combine(Root, "household.json");
    public string SettingsFile => Path.Combine(Root, "settings.json");

    public string ProfilesFolder => Path.Combine(Root, "profiles");
    public string ProfileFolder(string profileId) => Path.Combine(ProfilesFolder, profileId);
    public string PlayHistoryFile(string profileId) => Path.Combine(ProfileFolder(profileId), "play-history.json");
    public string GameOverridesFile => Path.Combine(Root, "game-overrides.json");

    public string SyncStateFile(string profileId) => Path.Combine(ProfileFolder(profileId), "save-sync.json");
    public string SaveGroupsFile => Path.Combine(Root, "save-groups.json");
    public string SaveWorkRoot => Path.Combine(Root, "save-work");
    public string LudusaviConfigFolder => Path.Combine(Root, "ludusavi-config");

    public string NativeNavigationFile => Path.Combine(Root, "native-navigation.json");
    public string GameBarFile => Path.Combine(Root, "game-bar.json");
    public string CoversFolder => Path.Combine(Root, "covers");
    public string DeviceFile => Path.Combine(Root, "device.json");
    public string LocalAppsFile => Path.Combine(Root, "local-apps.json");
    public string DisplayMemoryFile => Path.Combine(Root, "display-before-cartridge.json");

    public static AppDataPaths For(AppChannel channel) => new(
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), channel.DataFolderName),
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), $"{channel.DataFolderName}-Saves"));
}
