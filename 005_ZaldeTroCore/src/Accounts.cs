using System.Text.Json.Serialization;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// One account: a named user on one server. The same person on two servers is two
/// accounts. Nothing here talks to the server.
/// </summary>
/// <param name="ServerUrl">The server's address.</param>
/// <param name="UserId">The account's own id, as the server names it.</param>
/// <param name="Name">The account's name.</param>
/// <param name="Email">The account's email, if it gave one.</param>
/// <param name="IsAdmin">True for an account that can manage other accounts.</param>
/// <param name="DeviceName">The device name this account signs in with.</param>
/// <param name="ProfileId">The playing profile in use, empty for none.</param>
public record Account(
    string ServerUrl,
    Guid UserId,
    string Name,
    string? Email,
    bool IsAdmin,
    string? DeviceName,
    string ProfileId
)
{
    /// <summary>The account's identity, across servers: {Server, User}.</summary>
    [JsonIgnore]
    public string Key => AccountKey.Of(ServerUrl, UserId);

    /// <summary>
    /// Everyone running on this shared profile, as the group owner names them.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<Guid> Group { get; init; }

    /// <summary>
    /// This account playing on a group's profile, with that group's members.
    /// </summary>
    public Account ForGroup(GroupOwner owner) => this with { ProfileId = owner.Id, Group = owner.UserIds };

    /// <summary>
    /// Where a request for playing data goes: the route scoped to the group.
    /// </summary>
    public string Scope(string route) => PlayGroups.Scope(route, Group);

    /// <summary>A full URL for the route, on the server the profile belongs to.</summary>
    public string Url(string route) => ServerUrl + Scope(route);
}

/// <summary>The client's own set of accounts and which account is current.</summary>
/// <param name="Accounts">Every account.</param>
/// <param name="CurrentKey">The Key of the current account, or null.</param>
public record AccountData(IReadOnlyList<Account> Accounts, string? CurrentKey);

/// <summary>A server's public facts.</summary>
/// <param name="Url">The server's address.</param>
/// <param name="Features">Switches and caps.</param>
/// <param name="Config">The public parts of the server's configuration.</param>
public record ServerInfo(string Url, ServerFeatures Features, ServerConfig Config);

/// <summary>Statuses of <see cref="ApiResult{T}.Status"/> that are not the server's own.</summary>
public static class ApiStatus
{
    /// <summary>The server could not be reached at all.</summary>
    public const int Unreachable = 0;
}

/// <summary>The answer to one server request: a value, or why there is not one.</summary>
/// <param name="Value">The server's answer, when it gave one.</param>
/// <param name="Error">Why there is no answer, in words a person would use.</param>
/// <param name="Status">The status the server answered with, or zero when it could not be reached at all. Lets a caller tell a bad request from a missing book from a server that is down.</param>
public record ApiResult<T>(T? Value, string? Error, int Status = 0)
{
    /// <summary>True when the request was answered and is not an error.</summary>
    public bool IsOk => Error == null && Value != null;

    /// <summary>The reason to give a person: the server's own, or what could not be reached at all.</summary>
    public string Problem => ProblemOr(HubApi.Unreachable);

    /// <summary>
    /// The reason to give a person, when something other than "the server is down" is
    /// the better thing to say.
    /// </summary>
    public string ProblemOr(string fallback) => Error ?? fallback;

    /// <summary>Wraps a value that needed no request.</summary>
    public static ApiResult<T> Ok(T value) => new(value, null);

    /// <summary>Carries this result's failure on a value of another type, and maps the value when there is one.</summary>
    public ApiResult<TOut> Map<TOut>(Func<T, TOut> map)
    {
        var value = Value;
        return value is null || Error != null
            ? new ApiResult<TOut>(default, Error, Status)
            : ApiResult<TOut>.Ok(map(value));
    }

    /// <summary>This result's failure, or success when it had none.</summary>
    public ApiResult<bool> AsOk() => IsOk ? ApiResult<bool>.Ok(true) : ApiResult<bool>.Fail(Problem, Status);

    /// <summary>
    /// Wraps a failure in words a person would use, with the status the server
    /// answered with when there was one.
    /// </summary>
    public static ApiResult<T> Fail(string error, int status = 0) => new(default, error, status);
}
