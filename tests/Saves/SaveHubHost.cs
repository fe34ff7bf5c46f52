using System.Net;
using System.Net.Sockets;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Tests.Support;

namespace ZaldeTro.Tests.Saves;

/// <summary>
/// One PC: the app as it builds itself (<see cref="AppHost"/>), talking to the hub stand-in and running the Ludusavi
/// stand-in placed beside the tests. Its game "Quest" is a shell script that, run with a line, waits while a file
/// "line.hold" is in its folder (touching "line.playing"), then adds the line to saves/slot.txt, the save folder the Games
/// page would set. Ludusavi puts a save back at the path it was backed up from, so a second PC on this machine plays the
/// first one's game folder, and the example game's save in this test run's home.
/// </summary>
public sealed class SaveHubHost : IDisposable
{
    public const string GameId = "quest";
    private const string Password = "Quest-Pass-1234";

    public SaveHubHost(SaveHubHost? sameGameAs = null)
    {
        if (sameGameAs is not null)
        {
            Game = sameGameAs.Game;
            return;
        }

        var folder = Path.Combine(Host.Root, "games", "Quest");
        Directory.CreateDirectory(Path.Combine(folder, "saves"));
        var exe = Path.Combine(folder, "Quest.exe");
        File.WriteAllText(exe, "#!/bin/sh\nwhile [ -e \"$1.hold\" ]; do touch \"$1.playing\"; sleep 0.05; done\n[ -z \"$1\" ] || echo \"$1\" >> saves/slot.txt\n");
        File.SetUnixFileMode(exe, (UnixFileMode)0b111_101_101);
        Game = new Game(GameId, "Quest", folder, exe, null) { SaveFolder = Path.Combine(folder, "saves") };
    }

    public AppHost Host { get; } = new();
    public Game Game { get; }
    public Account Account { get; private set; } = null!;
    public string SavePath => Path.Combine(Game.Folder, "saves", "slot.txt");

    /// <summary>Where the example game (stubs/example-games) keeps its save.</summary>
    public static string ExampleSave =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "ExampleQuest");

    public T Get<T>() where T : notnull => Host.Get<T>();

    /// <summary>
    /// Signs this PC in as <paramref name="name"/> and seats their profile as the player. Ann is the hub's administrator,
    /// made on the first sign-in; anyone else is made by her.
    /// </summary>
    public async Task<Account> SignInAsync(string hubUrl, string name = "Ann")
    {
        Account = await Host.SignInAdminAsync(hubUrl, "ann@example.test", "Ann", Password);
        if (name != "Ann") Account = await Host.SignInMemberAsync(Account, name.ToLowerInvariant() + "@example.test", name, Password);
        await SeatAsync(PlayerRoster.Seat, Account);
        return Account;
    }

    /// <summary>Seats <paramref name="account"/>'s profile on a pad, as a pad's pick on Profiles does.</summary>
    public async Task SeatAsync(int padId, Account account) =>
        Get<PlayerRoster>().Join(padId, (await Get<ProfileStore>().ListAsync(default)).Single(p => p.Id == account.ProfileId));

    /// <summary>Plays the game as the program does, with the given line for it to save.</summary>
    public Task<LaunchResult> PlayAsync(string line) =>
        Get<GamePlayer>().PlayAsync(Game with { LaunchOptions = line }, Account.ProfileId, default);

    /// <summary>Plays the example game from the game folder, as the Cartridge plays it for the players seated.</summary>
    public async Task<Game> PlayExampleQuestAsync()
    {
        var examples = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/example-games"));
        await Get<SettingsStore>().SaveAsync(new AppSettings([examples]), default);
        var quest = (await Get<InstalledGames>().ListAsync(default)).Single();
        Assert.Null((await Get<GameSessionRunner>().RunAsync(quest, default))!.Error);
        return quest;
    }

    public async Task<IReadOnlyList<PlaythroughInfo>> PlaythroughsAsync(string gameId = GameId, Account? owner = null) =>
        (await Get<IPlaythroughClient>().ListAsync(owner ?? Account, gameId, default)).Value!.Playthroughs;

    public void Dispose() => Host.Dispose();
}

/// <summary>
/// The network between the PCs and the hub: a relay on a loopback port of its own. While <see cref="Down"/>, it refuses
/// connections and drops the open ones, as a hub that cannot be reached does.
/// </summary>
public sealed class HubLink : IDisposable
{
    private readonly int _hubPort;
    private readonly List<Socket> _open = [];
    private TcpListener _listener;

    public HubLink(string hubUrl)
    {
        _hubPort = new Uri(hubUrl).Port;
        _listener = new TcpListener(IPAddress.Loopback, 0);
        _listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}";
        _ = RelayAsync(_listener);
    }

    public string Url { get; }

    public bool Down
    {
        set
        {
            if (value)
            {
                _listener.Stop();
                lock (_open) _open.ForEach(s => s.Dispose());
                return;
            }
            _listener = new TcpListener(IPAddress.Loopback, new Uri(Url).Port);
            _listener.Start();
            _ = RelayAsync(_listener);
        }
    }

    private async Task RelayAsync(TcpListener listener)
    {
        while (true)
        {
            Socket pc;
            try
            {
                pc = await listener.AcceptSocketAsync();
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException)
            {
                return;
            }
            _ = PipeAsync(pc, await ConnectAsync());
        }
    }

    private async Task<Socket> ConnectAsync()
    {
        var hub = new Socket(SocketType.Stream, ProtocolType.Tcp);
        await hub.ConnectAsync(IPAddress.Loopback, _hubPort);
        return hub;
    }

    // Both ways until either side closes, then both close.
    private async Task PipeAsync(Socket pc, Socket hub)
    {
        lock (_open) _open.AddRange([pc, hub]);
        using NetworkStream a = new(pc, ownsSocket: true), b = new(hub, ownsSocket: true);
        try
        {
            await Task.WhenAny(a.CopyToAsync(b), b.CopyToAsync(a));
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException)
        {
        }
    }

    public void Dispose() => Down = true;
}
