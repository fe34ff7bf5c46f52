namespace ZaldeTro.Core;

/// <summary>
/// Words the kit and the appliance agree on.
/// </summary>
public static class TelevisionTexts
{
    public const string NoTv = "No TV";
    public const string KeepInput = "Do not switch the input";

    public static string SignInTo(string what) => $"Sign in to {AppInfo.Name} to {what}.";

    public static string ControlTv => SignInTo("control the TV");
}
