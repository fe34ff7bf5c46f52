namespace ZaldeTro.Core;

using ZaldeTro.Contracts;

public record GamePlay(DateTimeOffset LastPlayed, TimeSpan TotalPlaytime);

/// <summary>
/// The pads connected right now, at most four, in the order they arrived.
/// </summary>
public sealed class PadConnections
{
    private readonly List<int> _connected = new();

    public int Count => _connected.Count;

    public IReadOnlyList<int> Ids => _connected.ToList();

    public bool Has(int padId) => _connected.Contains(padId);

    /// <summary>
    /// Takes the pads present now; returns the ones that went and the ones
    /// that were added (oldest first, up to four in all).
    /// </summary>
    public (IReadOnlyList<int> Gone, IReadOnlyList<int> Joined) Update(IReadOnlyList<int> ids)
    {
        var gone = _connected.Where(id => !ids.Contains(id)).ToList();
        _connected.RemoveAll(gone.Contains);
        var joined = ids.Where(id => !_connected.Contains(id)).Take(PlayerRoster.MaxPlayers - _connected.Count).ToList();
        _connected.AddRange(joined);
        return (gone, joined);
    }
}

/// <summary>
/// Which pad acts: at most one pad holds the turn; pads asking for one
/// wait in order. CanBegin says a turn can open (someone is waiting and
/// nobody holds it), CanOperate whether a pad's buttons count right now.
/// </summary>
public sealed class PadTurns
{
    private PlayerRoster players;
    private PadConnections connections;
    private readonly List<int> _waiting = new();

    public PadTurns(PlayerRoster players, PadConnections connections) =>
        (this.players, this.connections) = (players, connections);

    public event Action? Changed;

    public int? Turn { get; private set; }

    public bool CanBegin => Turn == null && _waiting.Count > 0;

    /// <summary>Nobody here yet: the first press opens the seat.</summary>
    public bool IsFirst => players.Count == 0;

    /// <summary>A turn is on while someone is already seated.</summary>
    public bool IsJoining => Turn != null && players.Count > 0;

    /// <summary>More than one pad connected, or someone seated.</summary>
    public bool IsNumbered => connections.Count > 1 || players.Count > 0;

    public int PlayerNumber => players.NextNumber;

    public bool IsTaken(string profileId) => players.IsTaken(profileId);

    public bool CanOperate(int padId) => Turn is { } turn ? turn == padId : players.Has(padId);

    /// <summary>
    /// Syncs with the pads present: gone pads leave, new ones take over the
    /// quiet seat or wait. Returns whether the pad holding the turn went.
    /// </summary>
    public bool Update(IReadOnlyList<int> ids)
    {
        var turnLost = false;
        var (gone, joined) = connections.Update(ids);
        foreach (var id in gone)
        {
            _waiting.Remove(id);
            players.Leave(id);
            if (Turn == id)
            {
                Turn = null;
                turnLost = true;
            }
        }
        foreach (var id in joined)
        {
            if (!players.Adopt(id)) _waiting.Add(id);
        }
        return turnLost;
    }

    /// <summary>The first waiting pad takes the turn.</summary>
    public void Begin()
    {
        Turn = _waiting[0];
        _waiting.RemoveAt(0);
        Changed?.Invoke();
    }

    /// <summary>
    /// Another pad wants a turn: it waits unless it holds the turn, already
    /// waits or is seated.
    /// </summary>
    public void Request(int padId)
    {
        if (connections.Has(padId) && Turn != padId && !_waiting.Contains(padId) && !players.Has(padId)) _waiting.Add(padId);
    }

    /// <summary>The turn ends without a choice.</summary>
    public void Decline()
    {
        Turn = null;
        Changed?.Invoke();
    }

    /// <summary>The turn's pad (or the first waiting one) joins with the chosen profile.</summary>
    public void Complete(Profile profile)
    {
        var padId = Turn ?? (_waiting.Count > 0 ? _waiting[0] : PlayerRoster.Seat);
        _waiting.Remove(padId);
        Turn = null;
        players.Join(padId, profile);
        Changed?.Invoke();
    }

    /// <summary>
    /// After a game: the roster is cleared, every connected pad waits again
    /// and nobody holds a turn.
    /// </summary>
    public void StartOver()
    {
        players.Clear();
        _waiting.Clear();
        _waiting.AddRange(connections.Ids);
        Turn = null;
        Changed?.Invoke();
    }
}

public record Player(int Number, int PadId, Profile Profile);

public record PlayerGroup(IReadOnlyList<Profile> Members)
{
    public Profile? Host => Members.Count > 0 ? Members[0] : null;

    /// <summary>The members' profile ids, ordered and joined with "+".</summary>
    public string Key => string.Join("+", Members.Select(m => m.Id).Order(StringComparer.Ordinal));
}

public sealed class PlayerRoster
{
    public const int Seat = -1;
    public const int MaxPlayers = 4;
    private readonly List<Player> _players = new();

    public event Action? Changed;

    public IReadOnlyList<Player> Players => _players.ToList();
    public int Count => _players.Count;
    /// <summary>The first player's profile, or null.</summary>
    public Profile? Host => _players.Count > 0 ? _players[0].Profile : null;

    /// <summary>The players' profiles as a group.</summary>
    public PlayerGroup Group => new(_players.Select(p => p.Profile).ToList());

    /// <summary>Lowest number no player holds, 1–4; 4 when all are taken.</summary>
    public int NextNumber => Enumerable.Range(1, MaxPlayers).FirstOrDefault(n => _players.All(p => p.Number != n), MaxPlayers);

    public bool Has(int padId) => _players.Any(p => p.PadId == padId);

    public bool IsTaken(string profileId) => _players.Any(p => p.Profile.Id == profileId);

    /// <summary>
    /// A pad and who it chose. A seated pad swaps its profile; a new pad
    /// gets the lowest free number, unless four are seated or the profile
    /// is taken.
    /// </summary>
    public void Join(int padId, Profile profile)
    {
        var existing = _players.FindIndex(p => p.PadId == padId);
        if (existing >= 0) _players[existing] = _players[existing] with { Profile = profile };
        else if (_players.Count >= MaxPlayers || IsTaken(profile.Id)) return;
        else _players.Add(new Player(NextNumber, padId, profile));
        Publish();
    }

    /// <summary>
    /// A pad left. A pad nobody knows changes nothing. With one player
    /// standing the seat survives on no pad (Seat), so a pad connecting
    /// later can take it over via Adopt.
    /// </summary>
    public void Leave(int padId)
    {
        var i = _players.FindIndex(p => p.PadId == padId);
        if (i < 0) return;
        if (_players.Count == 1) _players[0] = _players[0] with { PadId = Seat };
        else _players.RemoveAt(i);
        Publish();
    }

    /// <summary>
    /// A new pad takes over the quiet seat when exactly one player is
    /// standing on it. True when taken.
    /// </summary>
    public bool Adopt(int padId)
    {
        if (_players is not [{ PadId: Seat } only]) return false;
        _players[0] = only with { PadId = padId };
        return true;
    }

    public void Clear()
    {
        _players.Clear();
        Publish();
    }

    private void Publish() => Changed?.Invoke();
}
