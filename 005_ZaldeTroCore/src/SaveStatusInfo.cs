namespace ZaldeTro.Core;

/// <summary>
/// What to show for a game profile's saves, as one line and, when needed, the
/// reason behind it. Most paths have a sentence; the line always has one.
/// </summary>
public record SaveStatusInfo(SaveStatus Status, SaveContext? Context)
{
    public string Text => Status switch
    {
        SaveStatus.LocalOnly => SaveTexts.LocalOnly,
        SaveStatus.Synced => "Synced",
        SaveStatus.WaitingToSync => "Waiting to sync",
        SaveStatus.NotSignedIn => "Not signed in",
        SaveStatus.WaitingForSignIn => "Saves waiting to be sent",
        SaveStatus.SignedOut => "Signed out",
        SaveStatus.ServerChanged => "Server changed",
        _ => "Not set up",
    };

    public string? Problem => Status switch
    {
        SaveStatus.LocalOnly => "Sign in to Selmenex's Console to sync saves. They stay on this PC for now.",
        SaveStatus.NotSetUp => SaveTexts.NotSynced,
        SaveStatus.WaitingToSync => "Waiting for the server. Saves sync when it is back.",
        SaveStatus.NotSignedIn => "Not signed in on this PC. Saves are kept here and sent after signing in online with the PIN.",
        SaveStatus.WaitingForSignIn => "Saves are kept on this PC and sent the next time this profile signs in online with its PIN.",
        SaveStatus.SignedOut => "This profile is signed out. Sign in again to sync its saves.",
        SaveStatus.ServerChanged => "This profile's account is on another server now. Sign in there to sync its saves.",
        _ => null,
    };
}
