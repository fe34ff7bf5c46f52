namespace ZaldeTro.Core;

/// <summary>The key that names one account on one server.</summary>
public static class AccountKey
{
    public static string Of(string serverUrl, Guid userId) => $"{serverUrl}|{userId:N}";
}
