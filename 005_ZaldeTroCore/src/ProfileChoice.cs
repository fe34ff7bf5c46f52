namespace ZaldeTro.Core;

using ZaldeTro.Contracts;

/// <summary>One profile as a player sees it on the choice screen, with the session this device holds for it, if any.</summary>
public record ProfileChoice(string ServerUrl, Guid UserId, string Name, string ProfileId, bool HasPin, PinVerifier? Pin, Account? Account)
{
    public bool HasSession => Account is not null;
    public string Key => AccountKey.Of(ServerUrl, UserId);

    public Profile ToProfile() => new(ProfileId, Name, 0);
}

/// <summary>Joining what this device knows of the profiles with the sessions it is signed in to.</summary>
public sealed class ProfileChoices(AccountStore accounts, HouseholdCache household, ProfileStore profiles)
{
    public async Task<string?> LastUsedProfileIdAsync(CancellationToken ct)
    {
        var recorded = await profiles.GetLastUsedAsync(ct);
        return recorded?.Id ?? (await accounts.GetCurrentAsync(ct))?.ProfileId;
    }

    public async Task<IReadOnlyList<ProfileChoice>> ListAsync(CancellationToken ct)
    {
        var signedIn = await accounts.ListAsync(ct);
        var byKey = signedIn.ToDictionary(a => a.Key);
        var choices = new List<ProfileChoice>();

        foreach (var person in await household.ListAsync(ct))
        {
            byKey.Remove(person.Key, out var session);
            choices.Add(new ProfileChoice(
                person.ServerUrl, person.UserId, person.Name,
                session?.ProfileId ?? person.ProfileId, person.HasPin, person.Pin, session));
        }

        // A session the household cache does not know, so the player still sees the profile.
        choices.AddRange(byKey.Values.Select(a => new ProfileChoice(
            a.ServerUrl, a.UserId, NameOf(a), a.ProfileId, HasPin: true, Pin: null, Account: a)));

        return choices.OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    private static string NameOf(Account account) => string.IsNullOrWhiteSpace(account.Name) ? account.Email : account.Name;
}
