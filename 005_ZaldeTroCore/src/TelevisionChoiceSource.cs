/*
 * Fetches the televisions and their inputs for the current account through the television API and
 * turns every outcome into a list plus a note for the settings picker. Both methods first look up
 * the signed-in account, and without one they return an empty list and a sign-in prompt instead of
 * calling the server.
 */
namespace ZaldeTro.Core;

using ZaldeTro.Contracts;

/// <summary>
/// The televisions Home Assistant reports, for the settings page's picker.
/// </summary>
public sealed record TelevisionPlayerList(IReadOnlyList<HaEntityChoice> Players, string Note);

public sealed record TelevisionInputList(IReadOnlyList<string> Inputs, string Note);

public sealed class TelevisionChoiceSource
{
    private AccountStore accounts;
    private TelevisionApi api;

    public TelevisionChoiceSource(AccountStore accounts, TelevisionApi api)
    {
        this.accounts = accounts;
        this.api = api;
    }

    public async Task<TelevisionPlayerList> PlayersAsync(CancellationToken ct)
    {
        var account = await accounts.GetCurrentAsync(ct);

        if (account is null)
        {
            return new TelevisionPlayerList(Array.Empty<HaEntityChoice>(), TelevisionTexts.SignInTo("choose a TV"));
        }

        var result = await api.PlayersAsync(account, ct);

        // A 404 status gets its own note asking for a server update instead of the generic problem
        // text; InputsAsync has no such case.
        if (result.Status == 404)
        {
            return new TelevisionPlayerList(Array.Empty<HaEntityChoice>(), "This server cannot list TVs yet. Update the server.");
        }

        var listed = result.Value;

        // With no value, the call's Problem becomes the note; otherwise a null Error leaves the
        // note empty.
        return listed is null
            ? new TelevisionPlayerList(Array.Empty<HaEntityChoice>(), result.Problem)
            : new TelevisionPlayerList(listed.Players, listed.Error ?? string.Empty);
    }

    public async Task<TelevisionInputList> InputsAsync(string entity, CancellationToken ct)
    {
        var account = await accounts.GetCurrentAsync(ct);

        if (account is null)
        {
            return new TelevisionInputList(Array.Empty<string>(), TelevisionTexts.SignInTo("choose an input"));
        }

        var result = await api.InputsAsync(account, entity, ct);
        var listed = result.Value;

        return listed is null
            ? new TelevisionInputList(Array.Empty<string>(), result.Problem)
            : new TelevisionInputList(listed.Inputs, listed.Error ?? string.Empty);
    }
}
