/*
 * Records the launched game on the shared state source before launch and clears it after exit.
 * Each real change raises the state event, which an open connection forwards to the server.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core
{
    /// Keeps the device state current, which is what the server shows for this machine.
    public sealed class DeviceStateHook : IGameLaunchHook
    {
        private DeviceStateSource _state;

        public DeviceStateHook(DeviceStateSource state)
        {
            _state = state;
        }

        public Task BeforeLaunchAsync(GameLaunch launch, CancellationToken ct)
        {
            // The with copy keeps the other fields, and Set raises Changed only when the new
            // record differs from the current one.
            _state.Set(_state.Current with { CurrentGameId = launch.Game.Id, CurrentGameTitle = launch.Game.Title });
            return Task.CompletedTask;
        }

        public Task AfterExitAsync(GameLaunch launch, GameSession session, CancellationToken ct)
        {
            _state.Set(_state.Current with { CurrentGameId = null, CurrentGameTitle = null });
            return Task.CompletedTask;
        }
    }
}
