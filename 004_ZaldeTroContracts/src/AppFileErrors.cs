/*
 * Turns file error codes into messages shown to the user.
 */
namespace ZaldeTro.Contracts;

public static class AppFileErrors
{
    public const string FileNotFound = "file_not_found";
    public const string InvalidPath = "invalid_path";

    /// <summary>
    /// Null or unrecognized codes, including other casings, since string matching is
    /// case-sensitive, return fallback.
    /// </summary>
    public static string Message(string? code, string fallback) => code switch
    {
        FileNotFound => "The file was not found on the PC.",
        InvalidPath => "Enter the full path of a file on the PC, for example C:\\Folder\\Book.xlsx.",
        _ => fallback
    };
}
