namespace ZaldeTro.Core;

/// <summary>Opens a web address in the Browser app. Fire and forget.</summary>
public interface IBrowserOpener
{
    void Open(string url);
}
