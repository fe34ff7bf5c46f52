// Stand-in for the hub server (shared/HUB.md §1), not the real one: its accounts, sessions, PINs and system
// configuration, kept in memory for as long as the process runs.
using System.Security.Cryptography;
using ZaldeTro.Contracts;

namespace ZaldeTro.Hub;

/// <summary>A refusal to answer with: the status and the <c>{"message"}</c> the client shows, and a short code for operations.</summary>
public sealed class HubError(int status, string message, string? code = null) : Exception(message)
{
    public int Status => status;
    public string Code => code ?? "failed";
}

/// <summary>One account on the hub.</summary>
public sealed class User(Guid id, string email, string name)
{
    public Guid Id => id;
    public string Email { get; set; } = email;
    public string Name { get; set; } = name;
    /// <summary>PBKDF2 of the password (the PinCodes scheme); null for an account made by an outside sign-in.</summary>
    public PinVerifier? Password { get; set; }
    public bool IsAdmin { get; set; }
    public bool ShouldChangePassword { get; set; }
    public string? OauthId { get; set; }
    public DateTimeOffset CreatedAt { get; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    public PinVerifier? Pin { get; set; }
    public int PinMisses { get; set; }
    public DateTimeOffset PinLockedUntil { get; set; }

    public UserDto ToDto() => new(Id, Email, Name, IsAdmin, ShouldChangePassword, OauthId, CreatedAt, UpdatedAt, Pin is not null);
}

/// <summary>One signed-in device of a user, found by its bearer token.</summary>
public sealed class Session(Guid userId, string token, string deviceName)
{
    public Guid Id { get; } = Guid.NewGuid();
    public Guid UserId => userId;
    public string Token => token;
    public string DeviceName { get; set; } = deviceName;
    public DateTimeOffset CreatedAt { get; } = DateTimeOffset.UtcNow;
    public DateTimeOffset LastSeenAt { get; set; } = DateTimeOffset.UtcNow;
}

/// <summary>Who made an authenticated call.</summary>
public sealed record Caller(User User, Session Session)
{
    public Guid Id => User.Id;
}

/// <summary>A household member as the household overview shows them.</summary>
public sealed record Member(Guid Id, string Name, PinVerifier? Pin);

/// <summary>Accounts, sessions, PINs and the system configuration.</summary>
public sealed class State
{
    private const int PasswordIterations = 100_000;
    private const int PinTries = 5;
    private static readonly TimeSpan PinLock = TimeSpan.FromMinutes(5);

    private readonly Lock gate = new();
    private readonly Dictionary<Guid, User> users = [];
    private readonly Dictionary<string, Session> sessions = new(StringComparer.Ordinal);
    private SystemConfig config = SystemConfig.Default;

    public SystemConfig Config { get { lock (gate) return config; } }

    public bool IsInitialized { get { lock (gate) return users.Values.Any(u => u.IsAdmin); } }

    public ServerFeatures Features()
    {
        var c = Config;
        return new ServerFeatures(c.PasswordLogin.Enabled, c.Oauth.Enabled, c.Oauth.AutoLaunch);
    }

    public ServerConfig PublicConfig()
    {
        var c = Config;
        return new ServerConfig(IsInitialized, c.Oauth.ButtonText, c.Server.LoginPageMessage);
    }

    // ---- signing in and out

    public UserDto SignUpAdmin(AdminSignUpRequest request)
    {
        lock (gate)
        {
            if (users.Values.Any(u => u.IsAdmin))
                throw new HubError(409, "This server already has an administrator. Sign in instead.");
            if (PasswordRules.Check(request.Password) is { } why)
                throw new HubError(400, why);
            return Add(request.Email, request.Name, request.Password, admin: true, mustChange: false).ToDto();
        }
    }

    public LoginResponse Login(LoginRequest request)
    {
        if (!Config.PasswordLogin.Enabled)
            throw new HubError(403, "Signing in with a password is turned off on this server.");
        User? user;
        lock (gate) user = users.Values.FirstOrDefault(u => SameEmail(u.Email, request.Email));
        // The hash is worked out of the lock: it is slow on purpose.
        if (user?.Password is not { } password || !PinCodes.Matches(password, request.Password ?? ""))
            throw new HubError(401, "The email or password is not right.");
        lock (gate) return Open(user, request.DeviceName);
    }

    public LogoutResponse Logout(Caller caller)
    {
        lock (gate) sessions.Remove(caller.Session.Token);
        return new LogoutResponse(true, "");
    }

    /// <summary>The caller behind a bearer token, or null when the token is unknown or its user is gone.</summary>
    public Caller? Resolve(string? token)
    {
        if (string.IsNullOrEmpty(token)) return null;
        lock (gate)
        {
            if (!sessions.TryGetValue(token, out var session) || !users.TryGetValue(session.UserId, out var user))
                return null;
            session.LastSeenAt = DateTimeOffset.UtcNow;
            return new Caller(user, session);
        }
    }

    public UserDto ChangePassword(Caller caller, ChangePasswordRequest request)
    {
        var current = caller.User.Password;
        if (current is not null && !PinCodes.Matches(current, request.Password ?? ""))
            throw new HubError(403, "The current password is not right.");
        if (PasswordRules.Check(request.NewPassword) is { } why)
            throw new HubError(400, why);
        var hashed = PinCodes.Create(request.NewPassword, PasswordIterations);
        lock (gate)
        {
            var user = caller.User;
            user.Password = hashed;
            user.ShouldChangePassword = false;
            user.UpdatedAt = DateTimeOffset.UtcNow;
            if (request.InvalidateSessions)
                foreach (var other in sessions.Values.Where(s => s.UserId == user.Id && s.Id != caller.Session.Id).ToList())
                    sessions.Remove(other.Token);
            return user.ToDto();
        }
    }

    public UserDto Me(Caller caller)
    {
        lock (gate) return caller.User.ToDto();
    }

    // ---- PINs

    public PinStatus SetPin(Caller caller, SetPinRequest request)
    {
        if (!PinCodes.IsValid(request.NewPin))
            throw new HubError(400, "A PIN is 4 digits.");
        if (caller.User.Pin is { } pin && !PinCodes.Matches(pin, request.CurrentPin ?? ""))
            throw new HubError(403, "The current PIN is not right.");
        var verifier = PinCodes.Create(request.NewPin);
        lock (gate)
        {
            caller.User.Pin = verifier;
            caller.User.PinMisses = 0;
            caller.User.PinLockedUntil = default;
            caller.User.UpdatedAt = DateTimeOffset.UtcNow;
        }
        return new PinStatus(true);
    }

    /// <summary>Signs a member in with their PIN, asked by any device already signed in on this hub.</summary>
    public LoginResponse PinLogin(PinLoginRequest request)
    {
        User user;
        PinVerifier pin;
        lock (gate)
        {
            user = users.GetValueOrDefault(request.UserId) ?? throw new HubError(400, "There is no such member on this server.");
            pin = user.Pin ?? throw new HubError(409, $"{user.Name} has no PIN yet.");
            if (user.PinLockedUntil > DateTimeOffset.UtcNow)
                throw new HubError(429, $"Too many wrong PINs. Try again in {Minutes(user.PinLockedUntil)}.");
        }
        var right = PinCodes.IsValid(request.Pin) && PinCodes.Matches(pin, request.Pin);
        lock (gate)
        {
            if (right)
            {
                user.PinMisses = 0;
                return Open(user, request.DeviceName);
            }
            if (++user.PinMisses < PinTries)
                throw new HubError(401, "Wrong PIN.");
            user.PinMisses = 0;
            user.PinLockedUntil = DateTimeOffset.UtcNow + PinLock;
            throw new HubError(429, $"Too many wrong PINs. Try again in {Minutes(user.PinLockedUntil)}.");
        }
    }

    public IReadOnlyList<Member> Members()
    {
        lock (gate) return [.. users.Values.OrderBy(u => u.CreatedAt).Select(u => new Member(u.Id, u.Name, u.Pin))];
    }

    public bool Exists(Guid userId)
    {
        lock (gate) return users.ContainsKey(userId);
    }

    public string NameOf(Guid userId)
    {
        lock (gate) return users.TryGetValue(userId, out var user) ? user.Name : "Removed account";
    }

    // ---- sessions

    public IReadOnlyList<SessionInfo> Sessions(Caller caller)
    {
        lock (gate)
            return [.. sessions.Values.Where(s => s.UserId == caller.Id).OrderBy(s => s.CreatedAt)
                .Select(s => new SessionInfo(s.Id, s.DeviceName, s.CreatedAt, s.LastSeenAt, s.Id == caller.Session.Id))];
    }

    public void EndSession(Caller caller, Guid id)
    {
        lock (gate)
        {
            var session = sessions.Values.FirstOrDefault(s => s.Id == id && s.UserId == caller.Id)
                ?? throw new HubError(404, "That session has already ended.");
            sessions.Remove(session.Token);
        }
    }

    public void RenameSession(Caller caller, SessionRenameRequest request)
    {
        var name = request.DeviceName?.Trim() ?? "";
        if (name.Length is 0 or > 200)
            throw new HubError(400, "A device name needs 1 to 200 characters.");
        lock (gate) caller.Session.DeviceName = name;
    }

    // ---- administration of accounts

    public IReadOnlyList<UserDto> Users()
    {
        lock (gate) return [.. users.Values.OrderBy(u => u.CreatedAt).Select(u => u.ToDto())];
    }

    public UserDto Create(CreateUserRequest request)
    {
        if (PasswordRules.Check(request.Password) is { } why)
            throw new HubError(400, why);
        lock (gate) return Add(request.Email, request.Name, request.Password, request.IsAdmin, request.ShouldChangePassword).ToDto();
    }

    public UserDto Update(Guid id, UpdateUserRequest request)
    {
        var hashed = request.Password is { Length: > 0 } password
            ? PasswordRules.Check(password) is { } why ? throw new HubError(400, why) : PinCodes.Create(password, PasswordIterations)
            : null;
        lock (gate)
        {
            var user = users.GetValueOrDefault(id) ?? throw new HubError(404, "There is no such account.");
            if (request.Name is not null) user.Name = CheckName(request.Name);
            if (request.Email is not null) user.Email = CheckEmail(request.Email, except: user);
            if (request.IsAdmin is false && user.IsAdmin && users.Values.Count(u => u.IsAdmin) == 1)
                throw new HubError(409, "The server needs at least one administrator.");
            if (request.IsAdmin is { } admin) user.IsAdmin = admin;
            if (request.ShouldChangePassword is { } mustChange) user.ShouldChangePassword = mustChange;
            if (hashed is not null) user.Password = hashed;
            user.UpdatedAt = DateTimeOffset.UtcNow;
            return user.ToDto();
        }
    }

    public UserDto Delete(Caller caller, Guid id)
    {
        lock (gate)
        {
            var user = users.GetValueOrDefault(id) ?? throw new HubError(404, "There is no such account.");
            if (user.Id == caller.Id)
                throw new HubError(409, "You cannot delete your own account.");
            users.Remove(id);
            foreach (var session in sessions.Values.Where(s => s.UserId == id).ToList())
                sessions.Remove(session.Token);
            return user.ToDto();
        }
    }

    // ---- system configuration

    /// <summary>The configuration as an administrator reads it, the OAuth client secret masked.</summary>
    public SystemConfig MaskedConfig() => Masked(Config);

    public SystemConfig SaveConfig(SystemConfig sent)
    {
        lock (gate)
        {
            var oauth = sent.Oauth ?? config.Oauth;
            oauth = oauth with
            {
                ClientSecret = oauth.ClientSecret == OauthConfig.SecretMask ? config.Oauth.ClientSecret : oauth.ClientSecret ?? "",
                ButtonText = string.IsNullOrWhiteSpace(oauth.ButtonText) ? OauthConfig.DefaultButtonText : oauth.ButtonText,
            };
            var ha = sent.HomeAssistant ?? config.HomeAssistant;
            var mqtt = sent.Mqtt ?? config.Mqtt;
            var next = new SystemConfig(sent.PasswordLogin ?? config.PasswordLogin, oauth,
                new ServerSettings(sent.Server?.LoginPageMessage ?? config.Server.LoginPageMessage))
            {
                // Missing texts read as empty, so nothing later trips over a null.
                HomeAssistant = ha with
                {
                    BaseUrl = ha.BaseUrl?.Trim() ?? "", Token = ha.Token ?? "", TvEntityId = ha.TvEntityId ?? "",
                    TvInput = ha.TvInput ?? "", WakeBroadcastAddress = ha.WakeBroadcastAddress ?? "",
                },
                Mqtt = mqtt with
                {
                    Host = mqtt.Host?.Trim() ?? "", Username = mqtt.Username ?? "", Password = mqtt.Password ?? "",
                    DiscoveryPrefix = mqtt.DiscoveryPrefix ?? "",
                },
            };
            if (Problem(next) is { } why)
                throw new HubError(400, why);
            config = next;
            return Masked(config);
        }
    }

    private static SystemConfig Masked(SystemConfig c) =>
        c with { Oauth = c.Oauth with { ClientSecret = c.Oauth.ClientSecret.Length > 0 ? OauthConfig.SecretMask : "" } };

    private static string? Problem(SystemConfig c)
    {
        if (c.Mqtt.Port is < 1 or > 65535) return "The MQTT port must be between 1 and 65535.";
        if (c.Mqtt.Enabled && string.IsNullOrWhiteSpace(c.Mqtt.Host)) return "Enter the MQTT broker's host name.";
        if (c.HomeAssistant.BaseUrl.Length > 0 && !Probes.IsWebAddress(c.HomeAssistant.BaseUrl))
            return "The Home Assistant address must be a full http or https address.";
        if (c.HomeAssistant.Enabled && c.HomeAssistant.BaseUrl.Length == 0) return "Enter the Home Assistant address.";
        if (c.Oauth.Timeout <= 0) return "The OAuth timeout must be more than 0 milliseconds.";
        if (c.Oauth.TokenEndpointAuthMethod is not (OauthConfig.PostAuth or OauthConfig.BasicAuth))
            return $"The token endpoint method must be {OauthConfig.PostAuth} or {OauthConfig.BasicAuth}.";
        if (!c.PasswordLogin.Enabled && !c.Oauth.Enabled) return "Leave at least one way to sign in turned on.";
        return null;
    }

    // ---- outside sign-in (the identity comes from OAuthFlow, after its PKCE check)

    public LoginResponse SignInOutside(string identity, string deviceName)
    {
        lock (gate)
        {
            var user = users.Values.FirstOrDefault(u => u.OauthId == identity);
            if (user is null)
            {
                if (!config.Oauth.AutoRegister)
                    throw new HubError(403, "No account is linked to this sign-in. Sign in with your password and link it first.");
                if (users.Values.Any(u => SameEmail(u.Email, identity)))
                    throw new HubError(409, "An account with this email already exists. Sign in with its password and link the outside sign-in.");
                user = Add(identity, identity.Split('@')[0], password: null, admin: false, mustChange: false);
                user.OauthId = identity;
            }
            return Open(user, deviceName);
        }
    }

    public UserDto Link(Caller caller, string identity)
    {
        lock (gate)
        {
            if (users.Values.Any(u => u.OauthId == identity && u.Id != caller.Id))
                throw new HubError(409, "This sign-in is already linked to another account.");
            caller.User.OauthId = identity;
            caller.User.UpdatedAt = DateTimeOffset.UtcNow;
            return caller.User.ToDto();
        }
    }

    public UserDto Unlink(Caller caller)
    {
        lock (gate)
        {
            var user = caller.User;
            if (user.OauthId is null)
                throw new HubError(409, "This account is not linked to an outside sign-in.");
            if (user.Password is null)
                throw new HubError(409, "This account has no password yet; set one before unlinking, or you could not sign in any more.");
            user.OauthId = null;
            user.UpdatedAt = DateTimeOffset.UtcNow;
            return user.ToDto();
        }
    }

    public int UnlinkAll()
    {
        lock (gate)
        {
            var linked = users.Values.Where(u => u.OauthId is not null).ToList();
            foreach (var user in linked)
            {
                user.OauthId = null;
                user.UpdatedAt = DateTimeOffset.UtcNow;
            }
            return linked.Count;
        }
    }

    // ---- helpers (called under the lock)

    private User Add(string email, string name, string? password, bool admin, bool mustChange)
    {
        var checkedEmail = CheckEmail(email, except: null);
        var checkedName = CheckName(name);
        if (password is not null && PasswordRules.Check(password) is { } why)
            throw new HubError(400, why);
        var user = new User(Guid.NewGuid(), checkedEmail, checkedName)
        {
            Password = password is null ? null : PinCodes.Create(password, PasswordIterations),
            IsAdmin = admin,
            ShouldChangePassword = mustChange,
        };
        users[user.Id] = user;
        return user;
    }

    private LoginResponse Open(User user, string? deviceName)
    {
        var session = new Session(user.Id, Tokens.New(32), string.IsNullOrWhiteSpace(deviceName) ? "Unnamed device" : deviceName.Trim());
        sessions[session.Token] = session;
        return new LoginResponse(session.Token, user.Id, user.Email, user.Name, user.IsAdmin, user.ShouldChangePassword);
    }

    private string CheckEmail(string? email, User? except)
    {
        var trimmed = email?.Trim() ?? "";
        if (trimmed.Length is 0 or > 200 || !trimmed.Contains('@'))
            throw new HubError(400, "Enter a valid email address.");
        if (users.Values.Any(u => u != except && SameEmail(u.Email, trimmed)))
            throw new HubError(409, "Another account already uses this email.");
        return trimmed;
    }

    private static string CheckName(string? name)
    {
        var trimmed = name?.Trim() ?? "";
        return trimmed.Length is 0 or > 100 ? throw new HubError(400, "A name needs 1 to 100 characters.") : trimmed;
    }

    private static bool SameEmail(string a, string? b) => string.Equals(a, b?.Trim(), StringComparison.OrdinalIgnoreCase);

    private static string Minutes(DateTimeOffset until)
    {
        var minutes = Math.Max(1, (int)Math.Ceiling((until - DateTimeOffset.UtcNow).TotalMinutes));
        return minutes == 1 ? "1 minute" : $"{minutes} minutes";
    }
}

/// <summary>Random URL-safe strings for tokens, codes and ids.</summary>
public static class Tokens
{
    public static string New(int bytes) => Base64Url(RandomNumberGenerator.GetBytes(bytes));

    public static string Base64Url(byte[] data) =>
        Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
