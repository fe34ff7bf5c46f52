namespace ZaldeTro.Contracts;

/// <summary>What a new password must meet, and the message when it does not.</summary>
public static class PasswordRules
{
    public const int MinLength = 8;

    public const string Mismatch = "The passwords do not match.";

    public const string NoCurrent = "Enter your current password.";

    public static string TooShort => $"The password must be at least {MinLength} characters.";

    public static string? Check(string? password) => password is { Length: >= MinLength } ? null : TooShort;

    /// <summary>Null when a password change is acceptable, otherwise why not.</summary>
    public static string? CheckChange(string current, string? password, string? confirm)
        => current.Length != 0 ? Check(password, confirm) : NoCurrent;

    /// <summary>Null when the pair is acceptable, otherwise why not.</summary>
    public static string? Check(string? password, string? confirm)
        => Check(password) is string why ? why
            : password != confirm ? Mismatch
            : null;
}
