using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The account management a group's administrator performs on the Hub — one method per
/// <c>/api/admin/users</c> call.
///
/// The Hub does the checking; this service adds none.
/// </summary>
public sealed class AdminUserService
{
    private readonly AccountApi _api;

    public AdminUserService(AccountApi api) => _api = api;

    /// <summary>Every account in the administrator's group.</summary>
    public Task<ApiResult<List<UserDto>>> ListAsync(Account admin, CancellationToken ct) =>
        _api.GetAsync<List<UserDto>>(admin, "/api/admin/users", ct);

    /// <summary>Creates an account in the administrator's group.</summary>
    public Task<ApiResult<UserDto>> CreateAsync(Account admin, CreateUserRequest request, CancellationToken ct) =>
        _api.PostAsync<UserDto>(admin, "/api/admin/users", request, ct);

    /// <summary>Changes an account with the given request.</summary>
    public Task<ApiResult<UserDto>> UpdateAsync(Account admin, Guid userId, UpdateUserRequest request, CancellationToken ct) =>
        _api.PutAsync<UserDto>(admin, HubProtocol.AdminUserRoute(userId), request, ct);

    /// <summary>Deletes an account.</summary>
    public Task<ApiResult<UserDto>> DeleteAsync(Account admin, Guid userId, CancellationToken ct) =>
        _api.DeleteAsync<UserDto>(admin, HubProtocol.AdminUserRoute(userId), ct);
}
