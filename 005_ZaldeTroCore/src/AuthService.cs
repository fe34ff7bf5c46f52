using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Signing in, signing up as an administrator, and signing out against the server at the given address.
///
/// Returns the server's own reasons as-is, so the screen can show them instead of guessing its own
/// wording. The server address is taken as a parameter on every call.
/// </summary>
public sealed class AuthService
{
    private readonly HubApi _api;
    private readonly AppChannel _channel;

    public AuthService(HubApi api, AppChannel channel)
    {
        _api = api;
        _channel = channel;
    }

    public Task<ApiResult<LoginResponse>> LoginAsync(string serverUrl, string email, string password, CancellationToken ct)
    {
        if (email.Trim().Length == 0 || password.Length == 0)
            return Task.FromResult(ApiResult<LoginResponse>.Fail("Enter your email and password.", status: 0));

        var request = new LoginRequest(email.Trim(), password, DeviceName.For(_channel));
        return _api.PostAsync<LoginResponse>(serverUrl + "/api/auth/login", request, token: null, ct);
    }

    public async Task<ApiResult<bool>> SignUpAdminAsync(
        string serverUrl, AdminSignUpRequest request, CancellationToken ct) =>
        (await _api.PostAsync<UserDto>(serverUrl + "/api/auth/admin-sign-up", request, token: null, ct)).AsOk();

    public async Task LogoutAsync(string serverUrl, string token, CancellationToken ct) =>
        await _api.PostAsync<LogoutResponse>(serverUrl + "/api/auth/logout", body: null, token, ct);
}
