namespace ZaldeTro.Core;

/// <summary>
/// What the appliance should show next, decided from the state of the sign-in. Kept separate from the
/// screens and the timers, because choosing the step is the part worth getting right.
/// </summary>
public enum AccessStep
{
    Play,
    SignIn,
    PinOnline,
    PinOffline,
    Connect
}
