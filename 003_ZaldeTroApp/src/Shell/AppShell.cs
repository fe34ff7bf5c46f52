using ZaldeTro.Core;
using ZaldeTro.Kit.Shell;

namespace ZaldeTro.App.Shell;

// Cross-cutting host services: heartbeat, PC settings apply/release, and launch-option
// handling. Window content owns the window title/icon; main-window close means
// hide-to-tray. Tray/App own app lifetime.
public sealed class AppShell
{
    private readonly WindowPresenter _presenter;
    private readonly PcSettingsApplier _applier;
    private readonly ControllerTicker _ticker;
    private readonly LaunchRequests _requests;

    public AppShell(WindowPresenter presenter, PcSettingsApplier applier, ControllerTicker ticker,
        LaunchRequests requests)
    {
        _presenter = presenter;
        _applier = applier;
        _ticker = ticker;
        _requests = requests;
    }

    // Run inside the Dispatcher: services touch visual elements.
    public async Task StartAsync(IReadOnlyList<string> args)
    {
        _presenter.Attach();
        await _applier.ApplyAsync(CancellationToken.None);
        _ticker.Start();
        if (!LaunchArguments.Has(args, LaunchArguments.Background)) _presenter.Show();
        await _requests.RunAsync(args);
    }

    // Turn a forwarded second-launch back into the same mode behaviour, except it is
    // always allowed to bring the window up — the user just asked for it.
    public async Task HandleAsync(IReadOnlyList<string> args)
    {
        if (!await _requests.RunAsync(args)) _presenter.Show();
    }

    public async Task StopAsync()
    {
        _ticker.Stop();
        await _applier.ReleaseAsync(CancellationToken.None);
    }
}
