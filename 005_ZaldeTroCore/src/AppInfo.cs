/*
 * Names for the app; Name appears in sign-in prompts.
 */
namespace ZaldeTro.Core;

public static class AppInfo
{
    public const string Name = "Selmenex's Console";
    
    public const string ProcessName = "ZaldeTro";
    
    public const string Id = "ZaldeTro";
}
