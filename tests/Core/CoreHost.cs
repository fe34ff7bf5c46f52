using System.Collections.Concurrent;
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using ZaldeTro.Contracts;
using ZaldeTro.Core;

namespace ZaldeTro.Tests.Core;

/// <summary>
/// Core as <see cref="CoreServices.AddCoreServices"/> joins it, in a temporary data folder, with only
/// the outside seams replaced: the hub's playthrough client and HTTP, Ludusavi, token protection and
/// the display layout.
/// </summary>
public sealed class CoreHost : IDisposable
{
    public const string ServerUrl = "http://hub.test";

    public CoreHost(Action<IServiceCollection>? more = null)
    {
        Root = Directory.CreateTempSubdirectory("zaldetro-test-").FullName;
        Paths = new AppDataPaths(Path.Combine(Root, "data"), Path.Combine(Root, "saves"));
        var services = new ServiceCollection()
            .AddSingleton(AppChannel.Prod)
            .AddCoreServices(Paths)
            .AddSingleton(new HttpClient(Http))
            .AddSingleton<ITokenProtector, PlainTokens>()
            .AddSingleton<ILudusavi, FolderLudusavi>()
            .AddSingleton<IPlaythroughClient>(Hub)
            .AddSingleton<IDisplayLayout>(Layout);
        more?.Invoke(services);
        Services = services.BuildServiceProvider();
    }

    public string Root { get; }
    public AppDataPaths Paths { get; }
    public ServiceProvider Services { get; }
    public MemoryHub Hub { get; } = new();
    public RecordingHttp Http { get; } = new();
    public RecordingLayout Layout { get; } = new();

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>A signed-in account on <see cref="ServerUrl"/>, made current.</summary>
    public async Task<Account> SignInAsync(string profileId = "ann")
    {
        var account = new Account(ServerUrl, Guid.NewGuid(), "Ann", "ann@example.test", false, "PC", profileId);
        var accounts = Get<AccountStore>();
        await accounts.AddAsync(account, "token", CancellationToken.None);
        await accounts.SelectAsync(account.Key, CancellationToken.None);
        return account;
    }

    /// <summary>A game folder under <paramref name="library"/> holding an executable and a save folder.</summary>
    public static string MakeGame(string library, string folderName, string exe, string save = "level 1")
    {
        var folder = Path.Combine(library, folderName);
        Directory.CreateDirectory(Path.Combine(folder, "saves"));
        File.WriteAllText(Path.Combine(folder, exe), "binary");
        File.WriteAllText(Path.Combine(folder, "saves", "slot1.sav"), save);
        return folder;
    }

    public void Dispose()
    {
        Services.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}

public sealed class PlainTokens : ITokenProtector
{
    public byte[] Protect(byte[] data) => data;
    public byte[] Unprotect(byte[] data) => data;
}

/// <summary>Ludusavi in the test: a game's saves are the files in its "saves" folder.</summary>
public sealed class FolderLudusavi : ILudusavi
{
    public bool IsAvailable => true;

    public Task<SaveSource> FindAsync(Game game, CancellationToken ct) =>
        Task.FromResult(new SaveSource(game.Title, [Path.Combine(game.Folder, "saves")], true));

    public Task<BackupOutcome> BackupAsync(Game game, SaveSource source, string folder, CancellationToken ct)
    {
        var files = Directory.GetFiles(source.Paths[0]);
        foreach (var file in files) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
        return Task.FromResult(files.Length == 0 ? BackupOutcome.NothingToBackUp : BackupOutcome.Done);
    }

    public Task<bool> RestoreAsync(Game game, SaveSource source, string folder, CancellationToken ct)
    {
        foreach (var file in Directory.GetFiles(folder)) File.Copy(file, Path.Combine(source.Paths[0], Path.GetFileName(file)), true);
        return Task.FromResult(true);
    }
}

public sealed class RecordingLayout : IDisplayLayout
{
    public List<(LayoutMode Mode, bool Opening)> Applied { get; } = [];

    public Task<bool> ApplyAsync(LayoutMode mode, string cartridgeDisplayId, bool opening, CancellationToken ct)
    {
        Applied.Add((mode, opening));
        return Task.FromResult(mode != LayoutMode.Keep);
    }

    public bool PcDisplayAvailable(string cartridgeDisplayId) => true;
}

/// <summary>The hub's HTTP side: records each request's method and path and answers 204.</summary>
public sealed class RecordingHttp : HttpMessageHandler
{
    public ConcurrentQueue<string> Requests { get; } = new();

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Requests.Enqueue($"{request.Method} {request.RequestUri!.AbsolutePath}");
        return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NoContent));
    }
}

/// <summary>The hub's playthroughs, in memory: revisions follow on, a stale base is refused with 409.</summary>
public sealed class MemoryHub : IPlaythroughClient
{
    private readonly Dictionary<string, List<PlaythroughInfo>> _games = [];
    private readonly Dictionary<Guid, List<PlaythroughVersion>> _versions = [];

    public IReadOnlyList<PlaythroughVersion> Versions(Guid id) => _versions.GetValueOrDefault(id) ?? [];
    public IReadOnlyList<PlaythroughInfo> Playthroughs(string gameId) => _games.GetValueOrDefault(gameId) ?? [];

    public Task<ApiResult<GamePlaythroughs>> ListAsync(Account account, string gameId, CancellationToken ct) =>
        Task.FromResult(ApiResult<GamePlaythroughs>.Ok(List(gameId)));

    public Task<ApiResult<PlaythroughInfo>> CreateAsync(Account account, string gameId, CreatePlaythroughRequest request, CancellationToken ct)
    {
        var list = _games.TryGetValue(gameId, out var found) ? found : _games[gameId] = [];
        var now = DateTimeOffset.UtcNow;
        var made = new PlaythroughInfo(Guid.NewGuid(), gameId, request.Name ?? $"Playthrough {list.Count + 1}",
            now, now, list.Count == 0 || request.Select, 0, null, 0, null!);
        list.Add(made);
        return Task.FromResult(ApiResult<PlaythroughInfo>.Ok(made));
    }

    public Task<ApiResult<PlaythroughVersion[]>> VersionsAsync(Account account, Guid playthroughId, CancellationToken ct) =>
        Task.FromResult(ApiResult<PlaythroughVersion[]>.Ok([.. Versions(playthroughId)]));

    public Task<ApiResult<PlaythroughVersion>> UploadAsync(Account account, Guid playthroughId, SaveUpload upload, CancellationToken ct)
    {
        var versions = _versions.TryGetValue(playthroughId, out var found) ? found : _versions[playthroughId] = [];
        if (upload.BaseRevision != versions.Count)
            return Task.FromResult(ApiResult<PlaythroughVersion>.Fail("Someone saved first.", 409));
        var version = new PlaythroughVersion(versions.Count + 1, new FileInfo(upload.ZipPath).Length, "PC",
            DateTimeOffset.UtcNow, upload.Sha256, upload.ContentHash);
        versions.Add(version);
        Update(playthroughId, p => p with { Latest = version });
        return Task.FromResult(ApiResult<PlaythroughVersion>.Ok(version));
    }

    public Task<ApiResult<PlaythroughInfo>> AddPlayAsync(Account account, Guid playthroughId, PlaythroughPlayUpdate update, CancellationToken ct) =>
        Task.FromResult(ApiResult<PlaythroughInfo>.Ok(Update(playthroughId, p => p with
        {
            PlayedSeconds = p.PlayedSeconds + update.AddSeconds, PlayRevision = p.PlayRevision + 1,
        })));

    private GamePlaythroughs List(string gameId)
    {
        var list = Playthroughs(gameId);
        return new GamePlaythroughs(gameId, list.FirstOrDefault(p => p.IsCurrent)?.Id, list);
    }

    private PlaythroughInfo Update(Guid id, Func<PlaythroughInfo, PlaythroughInfo> change)
    {
        var list = _games.Values.First(l => l.Any(p => p.Id == id));
        var index = list.FindIndex(p => p.Id == id);
        return list[index] = change(list[index]);
    }

    public Task<ApiResult<GamePlaythroughs>> SelectAsync(Account account, string gameId, Guid playthroughId, CancellationToken ct) => throw new NotSupportedException();
    public Task<ApiResult<PlaythroughInfo>> RenameAsync(Account account, Guid playthroughId, string name, CancellationToken ct) => throw new NotSupportedException();
    public Task<ApiResult<GamePlaythroughs>> HideAsync(Account account, Guid playthroughId, CancellationToken ct) => throw new NotSupportedException();
    public Task<ApiResult<DownloadedSave>> DownloadAsync(Account account, Guid playthroughId, int? revision, CancellationToken ct) => throw new NotSupportedException();
    public Task<ApiResult<PlaythroughInfo>> CreateBranchAsync(Account account, string gameId, BranchUpload branch, CancellationToken ct) => throw new NotSupportedException();
}
