namespace ZaldeTro.Core;

/// <summary>
/// The save side of launching: bring Ludusavi current before the game and upload after it.
/// </summary>
public sealed class SaveSyncHook : IGameLaunchHook
{
    private readonly SaveLaunchPreparer _preparer;
    private readonly SaveExitSync _exit;
    private readonly UnsyncedNotice _notice;
    private readonly SessionPlayCredit _credit;

    public SaveSyncHook(SaveLaunchPreparer preparer, SaveExitSync exit, UnsyncedNotice notice, SessionPlayCredit credit)
    {
        _preparer = preparer;
        _exit = exit;
        _notice = notice;
        _credit = credit;
    }

    public async Task BeforeLaunchAsync(GameLaunch launch, CancellationToken ct)
    {
        try { await _preparer.PrepareAsync(launch, ct); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or HttpRequestException)
        {
            // A sync problem never stops the game.
        }
    }

    public async Task AfterExitAsync(GameLaunch launch, GameSession? session, CancellationToken ct)
    {
        if (session is null) return;

        var timeToGroup = false;
        try
        {
            var outcome = await _exit.ExitAsync(launch, session, ct);
            timeToGroup = outcome.TimeToGroup;
            if (outcome.Availability == SaveAvailability.NotSetUp)
                await _notice.NoteAsync(launch.OwnerId, launch.Game.Id, ct);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or HttpRequestException)
        {
            // A failed exit sync never stops the play credit below.
        }

        try { await _credit.CreditAsync(launch, session, timeToGroup, ct); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or HttpRequestException)
        {
            // Credit is accounting, never part of playing.
        }
    }
}
