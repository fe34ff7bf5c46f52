using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Sets the signed-in person's PIN, and signs a household member in with
/// theirs.</summary>
public sealed class PinClient
{
    public PinClient(AccountApi api, AppChannel channel)
    {
        Accounts = api;
        Channel = channel;
    }

    private AccountApi Accounts { get; }
    private AppChannel Channel { get; }

    /// <summary>Replaces the signed-in person's PIN.</summary>
    public Task<ApiResult<PinStatus>> SetAsync(Account account, string currentPin, string newPin, CancellationToken ct)
        => Accounts.PutAsync<PinStatus>(account, "/api/users/me/pin", new SetPinRequest(currentPin, newPin), ct);

    /// <summary>Signs a household member in with their PIN, on behalf of the account
    /// already signed in on this device.</summary>
    public Task<ApiResult<LoginResponse>> SignInAsync(Account signedIn, Guid userId, string pin, CancellationToken ct)
        => Accounts.PostAsync<LoginResponse>(signedIn, "/api/auth/pin-login", new PinLoginRequest(userId, pin, DeviceName.For(Channel)), ct);
}
