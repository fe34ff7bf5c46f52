// Stand-in for the hub server (shared/HUB.md §1.2 rows 38-54, §1.3), not the real one: playthroughs, their save
// versions, play time, play history, the household's playthroughs and play groups, kept in memory.
using System.Security.Cryptography;
using ZaldeTro.Contracts;

namespace ZaldeTro.Hub;

/// <summary>One stored save revision: what the client is told about it, and the zip itself.</summary>
public sealed record StoredSave(PlaythroughVersion Info, byte[] Zip);

/// <summary>A named series of save revisions of one game, owned by a user or by a play group.</summary>
public sealed class Playthrough(Guid id, string owner, string gameId, string name)
{
    public Guid Id => id;
    /// <summary>The user id ("D"), or "group:" and the group's key.</summary>
    public string Owner => owner;
    public string GameId => gameId;
    public string Name { get; set; } = name;
    public DateTimeOffset CreatedAt { get; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    public bool Hidden { get; set; }
    public long PlayedSeconds { get; set; }
    public DateTimeOffset? LastPlayed { get; set; }
    public int PlayRevision { get; set; }
    public List<StoredSave> Versions { get; } = [];
    public Guid? BranchedFromId { get; init; }
    public int? BranchedFromRevision { get; init; }

    public StoredSave? Latest => Versions.Count == 0 ? null : Versions[^1];
    public int LatestRevision => Latest?.Info.Revision ?? 0;
}

/// <summary>Whose playthroughs a call works on: the caller's own, or a play group's (the <c>?group=</c> query).</summary>
public sealed record Owner(string Key, IReadOnlyList<Guid> Members);

public sealed class SaveStore
{
    private static readonly NameFormat Numbered = new(number => $" {number}", PlaythroughNaming.MaxLength, true);

    private readonly Lock gate = new();
    private readonly Dictionary<Guid, Playthrough> playthroughs = [];
    private readonly Dictionary<(string Owner, string GameId), Guid> current = [];
    private readonly Dictionary<string, IReadOnlyList<Guid>> groups = [];
    private readonly Dictionary<(Guid User, string GameId), GamePlayInfo> history = [];

    /// <summary>The owner a call is scoped to; a group must hold the caller and only accounts that exist.</summary>
    public Owner OwnerOf(HttpContext http, State state)
    {
        var me = http.Me();
        var query = http.Request.Query[HubProtocol.GroupQuery].ToString();
        if (query.Length == 0)
            return new Owner(UserKey(me.Id), [me.Id]);
        var members = PlayGroups.Parse(query) ?? throw new HubError(400, "The play group is not 2 to 4 different account ids.");
        if (!members.Contains(me.Id))
            throw new HubError(403, "You are not in this play group.");
        if (members.FirstOrDefault(id => !state.Exists(id)) is var missing && missing != Guid.Empty)
            throw new HubError(400, $"The play group names an account that does not exist ({missing}).");
        var key = "group:" + PlayGroups.Key(members);
        lock (gate) groups[key] = members;
        return new Owner(key, members);
    }

    public static string UserKey(Guid id) => id.ToString("D");

    // ---- a game's playthroughs

    public GamePlaythroughs List(Owner owner, string gameId)
    {
        CheckGame(gameId);
        lock (gate) return ListOf(owner.Key, gameId);
    }

    public PlaythroughInfo Create(Owner owner, string gameId, CreatePlaythroughRequest request)
    {
        CheckGame(gameId);
        lock (gate)
        {
            var taken = Of(owner.Key, gameId).Select(p => p.Name).ToList();
            string name;
            if (string.IsNullOrWhiteSpace(request.Name))
            {
                // The first playthrough of a game is "Main"; after that "Playthrough N".
                name = taken.Count == 0 ? "Main" : "Playthrough " + (taken.Count + 1);
                for (var n = taken.Count + 2; taken.Contains(name, StringComparer.OrdinalIgnoreCase); n++)
                    name = "Playthrough " + n;
            }
            else
            {
                name = NameUniquifier.Next(CheckName(request.Name), "", taken, Numbered);
            }
            var playthrough = Add(new Playthrough(Guid.NewGuid(), owner.Key, gameId, name), request.Select);
            return Info(playthrough);
        }
    }

    public GamePlaythroughs Select(Owner owner, string gameId, Guid id)
    {
        CheckGame(gameId);
        lock (gate)
        {
            var playthrough = Find(owner, id);
            if (playthrough.GameId != gameId || playthrough.Hidden)
                throw new HubError(404, "That playthrough is not there any more.");
            current[(owner.Key, gameId)] = id;
            return ListOf(owner.Key, gameId);
        }
    }

    public PlaythroughInfo Rename(Owner owner, Guid id, RenamePlaythroughRequest request)
    {
        var name = CheckName(request.Name);
        lock (gate)
        {
            var playthrough = Find(owner, id);
            if (Of(owner.Key, playthrough.GameId).Any(p => p.Id != id && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new HubError(409, $"Another playthrough of this game is already called {name}.");
            playthrough.Name = name;
            playthrough.UpdatedAt = DateTimeOffset.UtcNow;
            return Info(playthrough);
        }
    }

    /// <summary>Hides a playthrough; when it was the current one, the most recently changed visible one takes its place.</summary>
    public GamePlaythroughs Hide(Owner owner, Guid id)
    {
        lock (gate)
        {
            var playthrough = Find(owner, id);
            playthrough.Hidden = true;
            playthrough.UpdatedAt = DateTimeOffset.UtcNow;
            var key = (owner.Key, playthrough.GameId);
            if (current.GetValueOrDefault(key) == id)
            {
                var next = Of(owner.Key, playthrough.GameId).Where(p => !p.Hidden).MaxBy(p => p.UpdatedAt);
                if (next is null) current.Remove(key);
                else current[key] = next.Id;
            }
            return ListOf(owner.Key, playthrough.GameId);
        }
    }

    // ---- save versions

    public IReadOnlyList<PlaythroughVersion> Versions(Owner owner, Guid id)
    {
        lock (gate) return VersionsOf(Find(owner, id));
    }

    public PlaythroughVersion Upload(Owner owner, Guid id, int? baseRevision, Upload upload)
    {
        lock (gate)
        {
            var playthrough = Find(owner, id);
            if (baseRevision is not { } revision)
                throw new HubError(400, "Say which revision the save was made on top of (baseRevision).");
            if (revision != playthrough.LatestRevision)
                throw new HubError(409, $"The playthrough has moved on: revision {playthrough.LatestRevision} is the latest, not {revision}.");
            return Store(playthrough, upload).Info;
        }
    }

    public StoredSave Download(Owner owner, Guid id, string revision)
    {
        lock (gate) return VersionOf(Find(owner, id), revision);
    }

    /// <summary>
    /// Publishes a save under a playthrough the client names by id. Sending the same branch again is harmless: the
    /// same zip adds nothing, a different one becomes its next revision.
    /// </summary>
    public PlaythroughInfo Branch(Owner owner, string gameId, Guid branchId, string? name, bool select,
        Guid? from, int? fromRevision, Upload upload)
    {
        CheckGame(gameId);
        var wanted = CheckName(name);
        lock (gate)
        {
            if (playthroughs.TryGetValue(branchId, out var branch))
            {
                if (branch.Owner != owner.Key || branch.GameId != gameId)
                    throw new HubError(409, "That branch id is already used by another playthrough.");
                if (branch.Latest?.Info.Sha256 != upload.Sha256)
                    Store(branch, upload);
                branch.Hidden = false;
                if (select) current[(owner.Key, gameId)] = branch.Id;
                return Info(branch);
            }

            var taken = Of(owner.Key, gameId).Select(p => p.Name);
            branch = Add(new Playthrough(branchId, owner.Key, gameId, NameUniquifier.Next(wanted, "", taken, Numbered))
            {
                BranchedFromId = from,
                BranchedFromRevision = from is null ? null : fromRevision,
            }, select);
            Store(branch, upload);
            return Info(branch);
        }
    }

    // ---- play time

    public PlaythroughInfo AddPlay(Owner owner, Guid id, PlaythroughPlayUpdate update)
    {
        if (update.AddSeconds < 0)
            throw new HubError(400, "Play time cannot go backwards.");
        lock (gate)
        {
            var playthrough = Find(owner, id);
            if (update.BaseRevision != playthrough.PlayRevision)
                throw new HubError(409, $"The play time has moved on: revision {playthrough.PlayRevision} is the latest, not {update.BaseRevision}.");
            playthrough.PlayedSeconds += update.AddSeconds;
            if (playthrough.LastPlayed is not { } last || update.LastPlayed > last)
                playthrough.LastPlayed = update.LastPlayed;
            playthrough.PlayRevision++;
            playthrough.UpdatedAt = DateTimeOffset.UtcNow;
            return Info(playthrough);
        }
    }

    public IReadOnlyList<GamePlayInfo> History(Guid userId)
    {
        lock (gate) return [.. history.Where(h => h.Key.User == userId).Select(h => h.Value).OrderBy(h => h.GameId, StringComparer.Ordinal)];
    }

    /// <summary>Replaces a game's total play time; the client sends the new total, not what it adds.</summary>
    public GamePlayInfo PutHistory(Guid userId, string gameId, GamePlayUpdate update)
    {
        CheckGame(gameId);
        if (update.TotalSeconds < 0)
            throw new HubError(400, "Play time cannot be negative.");
        lock (gate)
        {
            var revision = history.TryGetValue((userId, gameId), out var known) ? known.Revision : 0;
            if (update.BaseRevision != revision)
                throw new HubError(409, $"The play history has moved on: revision {revision} is the latest, not {update.BaseRevision}.");
            return history[(userId, gameId)] = new GamePlayInfo(gameId, update.TotalSeconds, update.LastPlayed, revision + 1);
        }
    }

    // ---- the household and play groups

    public IReadOnlyList<HouseholdPlaythrough> OwnedBy(string ownerKey)
    {
        lock (gate)
            return [.. playthroughs.Values.Where(p => p.Owner == ownerKey).OrderBy(p => p.GameId, StringComparer.Ordinal)
                .ThenBy(p => p.CreatedAt).Select(Household)];
    }

    public IReadOnlyList<PlaythroughVersion> HouseholdVersions(Caller caller, Guid id)
    {
        lock (gate) return VersionsOf(Readable(caller, id));
    }

    public StoredSave HouseholdDownload(Caller caller, Guid id, string revision)
    {
        lock (gate) return VersionOf(Readable(caller, id), revision);
    }

    /// <summary>Copies a household playthrough's newest save into a new playthrough of the caller's (or their group's).</summary>
    public PlaythroughInfo Copy(Caller caller, Owner target, Guid sourceId, CopyPlaythroughRequest request)
    {
        var wanted = CheckName(request.Name);
        lock (gate)
        {
            var source = Readable(caller, sourceId);
            var latest = source.Latest ?? throw new HubError(409, "That playthrough has no save to copy yet.");
            var taken = Of(target.Key, source.GameId).Select(p => p.Name);
            var copy = Add(new Playthrough(Guid.NewGuid(), target.Key, source.GameId, NameUniquifier.Next(wanted, "", taken, Numbered))
            {
                BranchedFromId = source.Id,
                BranchedFromRevision = latest.Info.Revision,
            }, select: false);
            copy.Versions.Add(latest with { Info = latest.Info with { Revision = 1, CreatedAt = DateTimeOffset.UtcNow } });
            return Info(copy);
        }
    }

    public IReadOnlyList<PlayGroupInfo> Groups(Caller caller, State state)
    {
        List<(string Key, IReadOnlyList<Guid> Members)> mine;
        lock (gate) mine = [.. groups.Where(g => g.Value.Contains(caller.Id)).Select(g => (g.Key, g.Value))];
        return [.. mine.Select(g => new PlayGroupInfo(GroupId(g.Key),
            [.. g.Members.Select(id => new PlayGroupMember(id, state.NameOf(id)))], OwnedBy(g.Key)))];
    }

    /// <summary>Forgets a deleted account's own playthroughs and play history.</summary>
    public void Forget(Guid userId)
    {
        var key = UserKey(userId);
        lock (gate)
        {
            foreach (var p in playthroughs.Values.Where(p => p.Owner == key).ToList()) playthroughs.Remove(p.Id);
            foreach (var c in current.Keys.Where(c => c.Owner == key).ToList()) current.Remove(c);
            foreach (var h in history.Keys.Where(h => h.User == userId).ToList()) history.Remove(h);
        }
    }

    // ---- helpers (called under the lock)

    private IEnumerable<Playthrough> Of(string owner, string gameId) =>
        playthroughs.Values.Where(p => p.Owner == owner && p.GameId == gameId);

    private GamePlaythroughs ListOf(string owner, string gameId)
    {
        var visible = Of(owner, gameId).Where(p => !p.Hidden).OrderBy(p => p.CreatedAt).ToList();
        Guid? currentId = current.TryGetValue((owner, gameId), out var id) && visible.Any(p => p.Id == id) ? id : null;
        return new GamePlaythroughs(gameId, currentId, [.. visible.Select(Info)]);
    }

    private Playthrough Add(Playthrough playthrough, bool select)
    {
        playthroughs[playthrough.Id] = playthrough;
        var key = (playthrough.Owner, playthrough.GameId);
        if (select || !current.TryGetValue(key, out var id) || playthroughs[id].Hidden)
            current[key] = playthrough.Id;
        return playthrough;
    }

    private static StoredSave Store(Playthrough playthrough, Upload upload)
    {
        var save = new StoredSave(new PlaythroughVersion(playthrough.LatestRevision + 1, upload.Zip.LongLength, upload.Device,
            DateTimeOffset.UtcNow, upload.Sha256, upload.ContentHash), upload.Zip);
        playthrough.Versions.Add(save);
        playthrough.UpdatedAt = DateTimeOffset.UtcNow;
        return save;
    }

    private Playthrough Find(Owner owner, Guid id) =>
        playthroughs.TryGetValue(id, out var p) && p.Owner == owner.Key ? p : throw new HubError(404, "There is no such playthrough.");

    /// <summary>Any member's own playthrough, or one of a group the caller is in.</summary>
    private Playthrough Readable(Caller caller, Guid id)
    {
        if (playthroughs.TryGetValue(id, out var p) &&
            (Guid.TryParse(p.Owner, out _) || groups.GetValueOrDefault(p.Owner)?.Contains(caller.Id) == true))
            return p;
        throw new HubError(404, "There is no such playthrough in the household.");
    }

    private static IReadOnlyList<PlaythroughVersion> VersionsOf(Playthrough p) =>
        [.. p.Versions.Select(v => v.Info).Reverse()];

    private static StoredSave VersionOf(Playthrough p, string revision)
    {
        if (revision == "latest")
            return p.Latest ?? throw new HubError(404, "This playthrough has no save yet.");
        return int.TryParse(revision, out var number) && p.Versions.FirstOrDefault(v => v.Info.Revision == number) is { } save
            ? save
            : throw new HubError(404, $"This playthrough has no revision {revision}.");
    }

    private PlaythroughInfo Info(Playthrough p) => new(p.Id, p.GameId, p.Name, p.CreatedAt, p.UpdatedAt,
        current.GetValueOrDefault((p.Owner, p.GameId)) == p.Id && !p.Hidden, p.PlayedSeconds, p.LastPlayed, p.PlayRevision,
        p.Latest?.Info!, p.BranchedFromId, p.BranchedFromRevision);

    private HouseholdPlaythrough Household(Playthrough p) => new(p.Id, p.GameId, p.Name,
        current.GetValueOrDefault((p.Owner, p.GameId)) == p.Id && !p.Hidden, p.Hidden, p.PlayedSeconds, p.LastPlayed, p.Latest?.Info);

    private static Guid GroupId(string key) => new(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(key))[..16]);

    private static void CheckGame(string gameId)
    {
        if (!SafeId.IsValid(gameId))
            throw new HubError(400, "That is not a valid game id.");
    }

    private static string CheckName(string? name)
    {
        var trimmed = name?.Trim() ?? "";
        return PlaythroughNaming.Validate(trimmed) is { } why ? throw new HubError(400, why) : trimmed;
    }
}

/// <summary>A save zip as it arrived, checked against the SHA-256 the client said it has (§1.3).</summary>
public sealed record Upload(byte[] Zip, string Sha256, string Device, string? ContentHash)
{
    public static async Task<Upload> ReadAsync(HttpRequest request)
    {
        using var body = new MemoryStream();
        await request.Body.CopyToAsync(body, request.HttpContext.RequestAborted);
        var zip = body.ToArray();
        var said = request.Headers[HubProtocol.ContentSha256Header].ToString().Trim();
        if (said.Length == 0)
            throw new HubError(400, $"Send the save's SHA-256 in {HubProtocol.ContentSha256Header}.");
        if (zip.Length == 0)
            throw new HubError(400, "The save is empty.");
        var actual = Convert.ToHexStringLower(SHA256.HashData(zip));
        if (!string.Equals(said, actual, StringComparison.OrdinalIgnoreCase))
            throw new HubError(400, "The save did not arrive whole: its SHA-256 does not match the one sent with it.");
        var contentHash = request.Headers[HubProtocol.ContentHashHeader].ToString().Trim();
        return new Upload(zip, actual, request.Headers[HubProtocol.DeviceHeader].ToString(), contentHash.Length == 0 ? null : contentHash);
    }
}

public static class SaveRoutes
{
    /// <summary>Maps the playthrough, save, play-time, household and group routes onto the signed-in group.</summary>
    public static void MapSaves(this RouteGroupBuilder api)
    {
        api.MapGet("/games/{gameId}/playthroughs", (string gameId, HttpContext http, SaveStore saves, State state) =>
            saves.List(saves.OwnerOf(http, state), gameId));
        api.MapPost("/games/{gameId}/playthroughs", (string gameId, CreatePlaythroughRequest request, HttpContext http, SaveStore saves, State state) =>
            saves.Create(saves.OwnerOf(http, state), gameId, request));
        api.MapPut("/games/{gameId}/playthroughs/current", (string gameId, SelectPlaythroughRequest request, HttpContext http, SaveStore saves, State state) =>
            saves.Select(saves.OwnerOf(http, state), gameId, request.PlaythroughId));
        api.MapPut("/games/{gameId}/branches/{branchId:guid}", async (string gameId, Guid branchId, string? name, string? select,
            Guid? from, int? fromRevision, HttpContext http, SaveStore saves, State state) =>
        {
            var upload = await Upload.ReadAsync(http.Request);
            return saves.Branch(saves.OwnerOf(http, state), gameId, branchId, name, bool.TryParse(select, out var yes) && yes,
                from, fromRevision, upload);
        });

        api.MapPut("/playthroughs/{id:guid}", (Guid id, RenamePlaythroughRequest request, HttpContext http, SaveStore saves, State state) =>
            saves.Rename(saves.OwnerOf(http, state), id, request));
        api.MapDelete("/playthroughs/{id:guid}", (Guid id, HttpContext http, SaveStore saves, State state) =>
            saves.Hide(saves.OwnerOf(http, state), id));
        api.MapGet("/playthroughs/{id:guid}/versions", (Guid id, HttpContext http, SaveStore saves, State state) =>
            saves.Versions(saves.OwnerOf(http, state), id));
        api.MapPut("/playthroughs/{id:guid}/versions", async (Guid id, int? baseRevision, HttpContext http, SaveStore saves, State state) =>
        {
            var upload = await Upload.ReadAsync(http.Request);   // read whole before any answer, a refusal included
            return saves.Upload(saves.OwnerOf(http, state), id, baseRevision, upload);
        });
        api.MapGet("/playthroughs/{id:guid}/versions/{revision}", (Guid id, string revision, HttpContext http, SaveStore saves, State state) =>
            Zip(http, saves.Download(saves.OwnerOf(http, state), id, revision)));
        api.MapPut("/playthroughs/{id:guid}/play", (Guid id, PlaythroughPlayUpdate update, HttpContext http, SaveStore saves, State state) =>
            saves.AddPlay(saves.OwnerOf(http, state), id, update));

        api.MapGet("/play-history", (HttpContext http, SaveStore saves) => saves.History(http.Me().Id));
        api.MapPut("/play-history/{gameId}", (string gameId, GamePlayUpdate update, HttpContext http, SaveStore saves) =>
            saves.PutHistory(http.Me().Id, gameId, update));

        api.MapGet("/household", (SaveStore saves, State state) => new Household([.. state.Members().Select(m =>
            new HouseholdUser(m.Id, m.Name, m.Pin is not null, m.Pin, saves.OwnedBy(SaveStore.UserKey(m.Id))))]));
        api.MapGet("/household/playthroughs/{id:guid}/versions", (Guid id, HttpContext http, SaveStore saves) =>
            saves.HouseholdVersions(http.Me(), id));
        api.MapGet("/household/playthroughs/{id:guid}/versions/{revision}", (Guid id, string revision, HttpContext http, SaveStore saves) =>
            Zip(http, saves.HouseholdDownload(http.Me(), id, revision)));
        api.MapPost("/household/playthroughs/{id:guid}/copy", (Guid id, CopyPlaythroughRequest request, HttpContext http, SaveStore saves, State state) =>
            saves.Copy(http.Me(), saves.OwnerOf(http, state), id, request));

        api.MapGet("/groups", (HttpContext http, SaveStore saves, State state) => saves.Groups(http.Me(), state));
    }

    /// <summary>A save zip with the SHA-256 the client checks it against.</summary>
    private static IResult Zip(HttpContext http, StoredSave save)
    {
        http.Response.Headers[HubProtocol.ContentSha256Header] = save.Info.Sha256;
        return Results.Bytes(save.Zip, HubProtocol.BinaryContentType);
    }
}
