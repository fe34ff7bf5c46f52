using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Runs an external tool without a window. Core never spawns processes directly, so tests stay hermetic.</summary>
public interface IProcessRunner
{
    Task<int> RunAsync(string executable, IReadOnlyList<string> arguments, string workingDirectory,
        CancellationToken ct);

    /// <summary>Runs a tool and collects what it printed.</summary>
    Task<CommandOutput> CaptureAsync(string executable, IReadOnlyList<string> arguments, CancellationToken ct);

    /// <summary>Starts a program and keeps it running. Null when it would not start.</summary>
    int? Start(string fileName, IReadOnlyList<string> arguments, string workingDirectory, bool useShell);
}

/// <summary>Ensures the PC is on the right display for this session (kit attached, or sharing the family screen). Never throws. Keep sessions behave as Extend.</summary>
public interface IDisplayLayout
{
    /// <param name="opening">True when the request is a newly opened cartridge, which allows pinning onto the family display; false when changing a live session, which only ever releases it.</param>
    Task<bool> ApplyAsync(LayoutMode mode, string cartridgeDisplayId, bool opening, CancellationToken ct);

    /// <summary>True when the cartridge display is missing but a connected PC display could stand in.</summary>
    bool PcDisplayAvailable(string cartridgeDisplayId);
}

/// <summary>The outcome of sending a game away.</summary>
public enum UploadOutcome
{
    Unchanged,
    /// <summary>There is nothing to send: no local save, or the hub's copy was later and was taken instead.</summary>
    NothingToUpload,
    Uploaded,
    KeptBoth,
    /// <summary>Saved for when the hub is next reachable; the device agent keeps trying.</summary>
    Queued
}

/// <summary>What happened when sending one game away.</summary>
public enum SendStatus
{
    Uploaded,
    /// <summary>Neither side was ahead; both versions are kept on the hub and the highest is named as ahead.</summary>
    KeptBoth,
    /// <summary>This PC had nothing changed.</summary>
    AlreadySynced,
    /// <summary>The hub's copy was later, so it was taken and the local copy restored.</summary>
    TookHub,
    /// <summary>The hub is not reachable; the save is kept locally and sent on a later attempt.</summary>
    Offline,
    Rejected
}

/// <summary>
/// Reads and writes save files by running the bundled Ludusavi. What a game's save means is hers, so
/// this program never reads the save and never guesses where one is.
/// </summary>
public interface ILudusavi
{
    /// <summary>True when the bundled Ludusavi is present.</summary>
    bool IsAvailable { get; }

    Task<SaveSource> FindAsync(Game game, CancellationToken ct);

    Task<BackupOutcome> BackupAsync(Game game, SaveSource source, string folder, CancellationToken ct);

    Task<bool> RestoreAsync(Game game, SaveSource source, string folder, CancellationToken ct);
}

/// <summary>Where a family's games come from.</summary>
public interface IHouseholdClient
{
    Task<ApiResult<Household>> OverviewAsync(Account account, CancellationToken ct);
    Task<ApiResult<PlaythroughVersion[]>> VersionsAsync(Account account, Guid playthroughId, CancellationToken ct);
    Task<ApiResult<DownloadedSave>> DownloadAsync(Account account, Guid playthroughId, int? revision, CancellationToken ct);
    Task<ApiResult<PlaythroughInfo>> CopyAsync(Account account, Guid playthroughId, string name, CancellationToken ct);
}


/// <summary>Where one game's playthroughs are read and changed.</summary>
public interface IPlaythroughClient
{
    Task<ApiResult<GamePlaythroughs>> ListAsync(Account account, string gameId, CancellationToken ct);
    Task<ApiResult<PlaythroughInfo>> CreateAsync(Account account, string gameId,
        CreatePlaythroughRequest request, CancellationToken ct);

    Task<ApiResult<GamePlaythroughs>> SelectAsync(Account account, string gameId, Guid playthroughId,
        CancellationToken ct);

    Task<ApiResult<PlaythroughInfo>> RenameAsync(Account account, Guid playthroughId, string name,
        CancellationToken ct);

    Task<ApiResult<GamePlaythroughs>> HideAsync(Account account, Guid playthroughId, CancellationToken ct);
    Task<ApiResult<PlaythroughVersion[]>> VersionsAsync(Account account, Guid playthroughId, CancellationToken ct);

    Task<ApiResult<DownloadedSave>> DownloadAsync(Account account, Guid playthroughId, int? revision,
        CancellationToken ct);

    Task<ApiResult<PlaythroughVersion>> UploadAsync(Account account, Guid playthroughId, SaveUpload upload,
        CancellationToken ct);

    Task<ApiResult<PlaythroughInfo>> CreateBranchAsync(Account account, string gameId, BranchUpload branch,
        CancellationToken ct);

    Task<ApiResult<PlaythroughInfo>> AddPlayAsync(Account account, Guid playthroughId,
        PlaythroughPlayUpdate update, CancellationToken ct);
}

public interface IPlayHistoryClient
{
    Task<ApiResult<GamePlayInfo[]>> ListAsync(Account account, CancellationToken ct);
    Task<ApiResult<GamePlayInfo>> PutAsync(Account account, string gameId, GamePlayUpdate update, CancellationToken ct);
}

/// <summary>Why saves are not syncing, if they are not.</summary>
public enum SaveStatus
{
    Synced,
    WaitingToSync,
    LocalOnly,
    NotSignedIn,
    WaitingForSignIn,
    NotSetUp,
    SignedOut,
    ServerChanged
}

/// <summary>Whether saves can be synced at all.</summary>
public enum SaveAvailability
{
    Ready,
    NoAccount,
    NotSetUp
}

/// <summary>The words sync shows, kept here so every surface says the same thing.</summary>
public static class SaveTexts
{
    public const string LocalOnly = "Saved on this PC only";
    public const string NotSynced = "Saves are not synced for this game.";
    public const string NoAccount = "Add an account first.";
}

/// <summary>Reads and writes a single registry setting holding a plain number.</summary>
public interface IDwordSetting
{
    int? Read();
    void Write(int value);

    void Delete();
}

/// <summary>Windows' own controller navigation switch (HKLM ControllerToVKMapping Enabled).</summary>
public interface IControllerNavigationSetting : IDwordSetting { }

/// <summary>Game Bar's own Guide shortcut switch (HKCU GameBar UseNexusForGameBarEnabled).</summary>
public interface IGameBarSetting : IDwordSetting { }

/// <summary>Registers a program to open at every sign-in. The registry is Windows state and lives outside core.</summary>
public interface IRunKey
{
    string? Read(string name);
    void Write(string name, string command);
    void Delete(string name);
}

/// <summary>
/// How the Kit window is brought to the front when an account needs signing in. The cartridge
/// session is a separate process, so this program is what creates and shows that window.
/// </summary>
public interface IKitSignIn
{
    /// <summary>Creates the hidden Kit window and opens its sign-in panel.</summary>
    void Begin(string serverUrl);
}

/// <summary>The app's visible and hidden windows, for the family menu.</summary>
public interface IMainWindowHost
{
    bool IsShown { get; }
    void ShowKit();
    void ShowCartridge(string displayDeviceName);
    void HideToTray();
}

/// <summary>Shows the Kit window.</summary>
public interface IKitWindowOpener
{
    void Show();
}

/// <summary>Turns the pads currently connected into the player list. Reading the hardware stays in the host.</summary>
public interface IPadSource
{
    IReadOnlyList<ControllerPad> Read();
}

/// <summary>A game session this program is running.</summary>
public interface IOwnGameSession
{
    /// <summary>The game being played, for waiting on it. Never null while active.</summary>
    Game Current { get; }

    Task Work { get; }
}

/// <summary>Whether the hub can be reached, for the offline and degraded states.</summary>
public interface IHubReachability
{
    Task<bool> IsReachableAsync(string serverUrl, CancellationToken ct);
}

public interface ITokenProtector
{
    byte[] Protect(byte[] data);
    byte[] Unprotect(byte[] data);
}

/// <summary>Reports the window currently in the foreground.</summary>
public interface IForegroundApp
{
    ForegroundWindow Window();
}

/// <summary>Runs around one game launch: before it starts and after it exits.</summary>
public interface IGameLaunchHook
{
    Task BeforeLaunchAsync(GameLaunch launch, CancellationToken ct);
    Task AfterExitAsync(GameLaunch launch, GameSession session, CancellationToken ct);
}

/// <summary>
/// Brings a running game to the front and closes it, by the process it was launched as and by what
/// it is called.
/// </summary>
public interface IGameWindows
{
    /// <summary>True while a window for this game is open anywhere.</summary>
    Task<bool> IsRunningAsync(Game game, CancellationToken ct);

    /// <summary>True when a window for the game was found and brought forward.</summary>
    Task<bool> FocusAsync(Game game, CancellationToken ct);

    Task<bool> CloseAsync(Game game, TimeSpan timeout, CancellationToken ct);
}

/// <summary>Runs elevated work.</summary>
public interface IElevatedLauncher
{
    /// <summary>True = the work ran (elevated or not); false = launcher unavailable or timed out.</summary>
    Task<bool> RunAsync(string argument, CancellationToken ct);
}

public enum NavigationSetupResult { NothingToDo, Done, Failed }

/// <summary>The outcome of checking a PIN.</summary>
public enum PinResult
{
    Accepted,
    WrongPin,
    Locked,
    Unavailable
}

/// <summary>The power transitions a holder of the console can choose to make.</summary>
public enum PowerAction
{
    Sleep,
    Restart,
    ShutDown
}

/// <summary>Carries a power request out. Never throws - a declined or failed request is reported, not raised.</summary>
public interface IPowerActions
{
    Task<bool> RunAsync(PowerAction action, CancellationToken ct);
}

/// <summary>Which screen layout the cartridge asks for, mirroring Kit's Display modes.</summary>
public enum LayoutMode
{
    Keep,
    Extend,
    Duplicate,
    CartridgeOnly,
    PcOnly,
}
