namespace ZaldeTro.Core;

/// <summary>Asks whether a profile's server can be reached, and says where to send the player.</summary>
public sealed class ProfileOpener(IHubReachability hub)
{
    public async Task<AccessStep> StepForAsync(ProfileChoice choice, CancellationToken ct) =>
        choice.HasSession
            ? AccessStep.Play
            : ProfileAccess.Decide(choice, await hub.IsReachableAsync(choice.ServerUrl, ct));
}
