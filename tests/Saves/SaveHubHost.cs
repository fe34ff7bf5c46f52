using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Tests.Core;

namespace ZaldeTro.Tests.Saves;

/// <summary>
/// One PC: Core as <see cref="CoreServices.AddCoreServices"/> joins it over a temporary data folder, talking to the
/// hub stand-in and running the Ludusavi stand-in placed beside the tests. Only the network (which a test can take
/// down) and token protection are replaced. Its game is a shell script "Quest.exe" that, run with a line, waits while a
/// file "line.hold" is in its folder (touching "line.playing"), then adds the line to saves/slot.txt. Ludusavi puts a save
/// back at the path it was backed up from, so a second PC on this machine plays the first one's game folder.
/// </summary>
public sealed class SaveHubHost : IDisposable
{
    public const string GameId = "quest";

    public SaveHubHost(SaveHubHost? sameGameAs = null)
    {
        Root = Directory.CreateTempSubdirectory("zaldetro-saves-").FullName;
        var paths = new AppDataPaths(Path.Combine(Root, "data"), Path.Combine(Root, "saves"));
        Services = new ServiceCollection()
            .AddSingleton(AppChannel.Prod)
            .AddCoreServices(paths)
            .AddSingleton(new HttpClient(Network))
            .AddSingleton<ITokenProtector, PlainTokens>()
            .BuildServiceProvider();
        if (sameGameAs is not null)
        {
            Game = sameGameAs.Game;
            return;
        }

        var folder = Path.Combine(Root, "games", "Quest");
        Directory.CreateDirectory(Path.Combine(folder, "saves"));
        var exe = Path.Combine(folder, "Quest.exe");
        File.WriteAllText(exe, "#!/bin/sh\nwhile [ -e \"$1.hold\" ]; do touch \"$1.playing\"; sleep 0.05; done\necho \"$1\" >> saves/slot.txt\n");
        File.SetUnixFileMode(exe, (UnixFileMode)0b111_101_101);
        Game = new Game(GameId, "Quest", folder, exe, null) { SaveFolder = Path.Combine(folder, "saves") };
    }

    public string Root { get; }
    public ServiceProvider Services { get; }
    public Game Game { get; }
    public NetworkSwitch Network { get; } = new();
    public string ProfileId { get; private set; } = "";
    public string SavePath => Path.Combine(Game.Folder, "saves", "slot.txt");

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// Signs this PC in as <paramref name="name"/> and seats their profile as the player. Ann is the hub's administrator,
    /// made on the first sign-in; anyone else is made by her.
    /// </summary>
    public async Task SignInAsync(string hubUrl, string name = "Ann")
    {
        const string password = "Quest-Pass-1234";
        var auth = Get<AuthService>();
        await auth.SignUpAdminAsync(hubUrl, new AdminSignUpRequest("ann@example.test", "Ann", password), default);
        var email = name.ToLowerInvariant() + "@example.test";
        if (name != "Ann")
        {
            var admin = (await auth.LoginAsync(hubUrl, "ann@example.test", password, default)).Value!;
            await Get<HubApi>().PostAsync<UserDto>(hubUrl + "/api/admin/users",
                new CreateUserRequest(email, name, password, false, false), admin.AccessToken, default);
        }
        var login = await auth.LoginAsync(hubUrl, email, password, default);
        var account = await Get<SignInService>().RememberAsync(hubUrl, login.Value!, default);
        ProfileId = account.ProfileId;
        var profile = (await Get<ProfileStore>().ListAsync(default)).Single(p => p.Id == ProfileId);
        Get<PlayerRoster>().Join(PlayerRoster.Seat, profile);
    }

    /// <summary>Plays the game as the program does, with the given line for it to save.</summary>
    public Task<LaunchResult> PlayAsync(string line) =>
        Get<GamePlayer>().PlayAsync(Game with { LaunchOptions = line }, ProfileId, default);

    public void Dispose()
    {
        Services.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}

/// <summary>The network: while <see cref="Down"/>, every request fails as a refused connection does.</summary>
public sealed class NetworkSwitch() : DelegatingHandler(new SocketsHttpHandler())
{
    public bool Down { get; set; }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
        Down ? throw new HttpRequestException("Connection refused", new SocketException((int)SocketError.ConnectionRefused))
             : base.SendAsync(request, ct);
}
