namespace ZaldeTro.Core;

/// <summary>
/// Hands a URL to the system so it opens in the default browser.
/// </summary>
public sealed class SystemBrowserOpener : IBrowserOpener
{
    private IProcessRunner _runner;

    public SystemBrowserOpener(IProcessRunner runner) => _runner = runner;

    public void Open(string url) =>
        _runner.Start(url, Array.Empty<string>(), string.Empty, true);
}
