namespace ZaldeTro.Core;

/// <summary>The one decision of how a profile may be opened.</summary>
public static class ProfileAccess
{
    public static AccessStep Decide(ProfileChoice choice, bool online)
    {
        if (choice.HasSession)
        {
            return AccessStep.Play;
        }

        if (online)
        {
            return choice.HasPin ? AccessStep.PinOnline : AccessStep.SignIn;
        }

        return choice.HasPin && choice.Pin is not null ? AccessStep.PinOffline : AccessStep.Connect;
    }
}
