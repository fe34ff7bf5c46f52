/*
 * Registers the save engine, hub clients, conflict handling, launch hooks, the household and
 * play-history services and the Ludusavi runner in one service collection, each as a singleton.
 * The whole container therefore shares one instance of each type, and any state one of them holds
 * lasts as long as the container and is seen by every consumer. The call returns the same
 * collection, so a host can keep chaining registrations after it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ZaldeTro.Core;

/// <summary>Registration of the save engine and play-history sync, Ludusavi included.</summary>
public static class SaveServices
{
    /// <summary>
    /// A type resolves only if every constructor parameter is registered too. For example,
    /// SaveSender needs IPlaythroughClient, ConflictResolver, CurrentPlaythroughs and
    /// SyncStateStore, and all four are registered in this chain. Five interfaces are mapped to
    /// implementations: playthrough, household and play-history clients, the game launch hook and
    /// Ludusavi. Consumers ask for the interface, not the class. The last line registers a factory,
    /// so LudusaviLocation.NextToApp runs when that location is first resolved, not here, and its
    /// result is then kept for the container's lifetime.
    /// </summary>
    public static IServiceCollection AddSaveServices(this IServiceCollection services) =>
        services.AddSingleton<SaveArchive>()
            .AddSingleton<SaveWorkFolder>()
            .AddSingleton<HubSaveDownload>()
            .AddSingleton<SavePacker>()
            .AddSingleton<DataLocation>()
            .AddSingleton<VersionStore>()
            .AddSingleton<VersionFetcher>()
            .AddSingleton<QueuedZips>()
            .AddSingleton<InstalledGames>()
            .AddSingleton<DownloadPlanner>()
            .AddSingleton<SaveDownloadStatus>()
            .AddSingleton<SaveDownloader>()
            .AddSingleton<LocationCopier>()
            .AddSingleton<QueueRelocator>()
            .AddSingleton<DataLocationChanger>()
            .AddSingleton<LaunchHead>()
            .AddSingleton<SaveBackupService>()
            .AddSingleton<SaveZipRestorer>()
            .AddSingleton<HubBinaryApi>()
            .AddSingleton<IPlaythroughClient, PlaythroughClient>()
            .AddSingleton<IHouseholdClient, HouseholdClient>()
            .AddSingleton<SyncStateStore>()
            .AddSingleton<SaveGroupStore>()
            .AddSingleton<SaveGroups>()
            .AddSingleton<GroupSavesClient>()
            .AddSingleton<GroupStart>()
            .AddSingleton<SaveContextResolver>()
            .AddSingleton<CurrentPlaythroughs>()
            .AddSingleton<VersionToLocalRestorer>()
            .AddSingleton<ConflictKeeper>()
            .AddSingleton<ConflictResolver>()
            .AddSingleton<BranchNotices>()
            .AddSingleton<SaveSender>()
            .AddSingleton<SaveQueue>()
            .AddSingleton<SaveUploader>()
            .AddSingleton<UploadPlanner>()
            .AddSingleton<PlaytimeSync>()
            .AddSingleton<HubCatchUp>()
            .AddSingleton<SaveLaunchPreparer>()
            .AddSingleton<SaveExitSync>()
            .AddSingleton<UnsyncedNotice>()
            .AddSingleton<IGameLaunchHook, SaveSyncHook>()
            .AddSingleton<PendingSync>()
            .AddSingleton<SaveStatusService>()
            .AddSingleton<SavesCatalog>()
            .AddSingleton<HubPlaythroughs>()
            .AddSingleton<PlaythroughSwitcher>()
            .AddSingleton<VersionRevertService>()
            .AddSingleton<CopySources>()
            .AddSingleton<HouseholdCache>()
            .AddSingleton<HouseholdMirror>()
            .AddSingleton<HouseholdRefresher>()
            .AddSingleton<ProfileChoices>()
            .AddSingleton<PlaythroughCopyService>()
            .AddPlayHistoryServices()
            .AddSingleton<ILudusavi, LudusaviRunner>()
            .AddSingleton<LudusaviConfig>()
            .AddSingleton(_ => LudusaviLocation.NextToApp());

    /// <summary>
    /// Play history: the hub's ledger client, its sync, the per-profile history and this
    /// machine's session credit.
    /// </summary>
    private static IServiceCollection AddPlayHistoryServices(this IServiceCollection services) =>
        services.AddSingleton<IPlayHistoryClient, PlayHistoryClient>()
            .AddSingleton<PlayHistorySync>()
            .AddSingleton<ProfilePlayHistory>()
            .AddSingleton<SessionPlayCredit>();
}
