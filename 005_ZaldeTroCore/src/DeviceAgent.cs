/*
 * Runs one background loop that picks an account, holds a connection to that account's server, and
 * pauses between tries. Refresh, Resume and stopping can end a pause early through a shared
 * completion source. Refresh and stopping can also cancel the running attempt through its linked
 * token source. Suspending closes the connection and keeps the loop parked until the machine
 * resumes. Start subscribes to power events and launches the loop, and StopAsync cancels the loop
 * and waits for it to finish.
 */
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core
{
    /// Keeps this machine connected to its server so it can be controlled from elsewhere.
    public sealed class DeviceAgent
    {
        private DeviceAccounts _accounts;
        private DeviceConnection _connection;
        private DevicePower _power;
        private DeviceTimings _timings;
            private readonly CancellationTokenSource _stopping;
            /// <summary>
            /// Token source of the running attempt, kept so RefreshAsync can cancel it;
            /// AttemptAsync disposes it when the attempt returns.
            /// </summary>
            private CancellationTokenSource? _attempt;
            /// <summary>
            /// Completed by Refresh or Resume to end the current pause; LoopAsync replaces it
            /// before each attempt.
            /// </summary>
            private TaskCompletionSource _refresh;
            private Task _loop;
            /// <summary>
            /// Account key of the live connection, null between attempts; lets RefreshAsync skip
            /// the restart when the preferred account is already in use.
            /// </summary>
            private string? _connectedKey;
            /// <summary>
            /// Written by power events and read by the loop on another thread.
            /// </summary>
            private volatile bool _suspended;
            private TaskCompletionSource _resumed;

        public DeviceAgent(
            DeviceAccounts accounts,
            DeviceConnection connection,
            DevicePower power,
            DeviceTimings timings)
        {
            _accounts = accounts;
            _connection = connection;
            _power = power;
            _timings = timings;
            _stopping = new CancellationTokenSource();
            _refresh = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _loop = Task.CompletedTask;
            _resumed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public void Start()
        {
            _power.Suspending += SuspendAsync;
            _power.Resuming += Resume;
            _loop = Task.Run(() => LoopAsync(_stopping.Token));
        }

        /// Re-checks which account this device should use right now.
            public void Refresh() => _ = RefreshAsync();

            /// <summary>
            /// Any difference, including no preferred account at all, ends a pause and cancels the
            /// attempt. AttemptAsync turns that cancellation into Wait.None, so the loop chooses an
            /// account again without delay.
            /// </summary>
            private async Task RefreshAsync()
            {
                var preferred = await _accounts.PreferredAsync(CancellationToken.None);
                if (preferred is not null && preferred.Key == _connectedKey)
                {
                    return;
                }

                _refresh.TrySetResult();
                try
                {
                    _attempt?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    // The attempt ended on its own a moment after it was chosen.
                }
            }

            private async Task SuspendAsync()
            {
                // Replaced before the flag is set, so WhileSuspendedAsync waits on a source that
                // no earlier Resume has already completed.
                _resumed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                _suspended = true;
                // Closing ends RunAsync; the loop then sees the flag and waits for resume instead
                // of retrying.
                await _connection.CloseAsync(_stopping.Token);
            }

            private void Resume()
            {
                _suspended = false;
                _resumed.TrySetResult();
                // Also ends any retry or account pause, so the loop reconnects right after waking.
                _refresh.TrySetResult();
            }

            private async Task WhileSuspendedAsync(CancellationToken ct)
            {
                while (_suspended && !ct.IsCancellationRequested)
                {
                    // The infinite delay ends only through ct, so stopping also wakes this; the
                    // flag is checked again after each wake.
                    await Task.WhenAny(_resumed.Task, Task.Delay(Timeout.InfiniteTimeSpan, ct));
                }
            }

        public async Task StopAsync()
        {
            await _stopping.CancelAsync();
            await _loop;
        }

        private async Task LoopAsync(CancellationToken ct)
        {
            var failures = 0;
            while (!ct.IsCancellationRequested)
            {
                await WhileSuspendedAsync(ct);
                // A fresh source for each iteration drops signals from before the attempt, while a
                // signal that arrives during the attempt still skips the pause after it.
                _refresh = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                var wait = await AttemptAsync(failures, ct);
                // A connection that got established resets the count. For example, three tries
                // that never connect leave failures at 3, which goes to RetryAfter and then to the
                // next ChooseAsync.
                failures = _connection.Established ? 0 : failures + 1;

                // Closing for sleep ends the attempt like a failure, so the pause is skipped and
                // the next iteration waits in WhileSuspendedAsync.
                if (_suspended)
                {
                    continue;
                }

                if (wait == Wait.Retry)
                {
                    await PauseAsync(_timings.RetryAfter(failures), ct);
                }
                else if (wait == Wait.ForAccount)
                {
                    // No usable account: wait until Refresh or Resume signals, or until stop.
                    await PauseAsync(Timeout.InfiniteTimeSpan, ct);
                }
            }
        }

        private async Task<Wait> AttemptAsync(int failures, CancellationToken ct)
        {
            // Linked to the stop token, so both stopping and RefreshAsync cancel this attempt.
            using var attempt = CancellationTokenSource.CreateLinkedTokenSource(ct);
            _attempt = attempt;
            try
            {
                var login = await _accounts.ChooseAsync(failures, attempt.Token);
                if (login is null)
                {
                    return Wait.ForAccount;
                }

                _connectedKey = login.Account.Key;
                try
                {
                    await _connection.RunAsync(AddressOf(login.Account.ServerUrl), login.Token, _timings.Ping, attempt.Token);
                }
                finally
                {
                    _connectedKey = null;
                }
                // A connection that ended by itself is retried after the backoff.
                return Wait.Retry;
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                // A newer account became preferable mid-attempt; the loop re-chooses at once.
                return Wait.None;
            }
            catch (Exception e) when (e is WebSocketException or HttpRequestException or IOException or UriFormatException or OperationCanceledException)
            {
                // Network and address errors land here, and so does cancellation from stopping,
                // after which the loop condition ends the loop.
                return Wait.Retry;
            }
        }

        /// <summary>
        /// Task.WhenAny does not throw when the delay is cancelled, so stopping returns from the
        /// pause normally.
        /// </summary>
        private async Task PauseAsync(TimeSpan time, CancellationToken ct)
            => await Task.WhenAny(_refresh.Task, Task.Delay(time, ct));

        /// The device address for a server at the given base URL, with the scheme swapped to its WebSocket form.
        public static Uri AddressOf(string serverUrl)
        {
            // Trimming a trailing slash avoids a doubled slash before the fixed path.
            var builder = new UriBuilder(serverUrl.TrimEnd('/') + "/api/devices/connect");
            // Only https maps to wss; every other scheme, http included, becomes ws.
            builder.Scheme = builder.Scheme == Uri.UriSchemeHttps ? "wss" : "ws";
            return builder.Uri;
        }

        /// <summary>
        /// None tries again at once, Retry waits the backoff, and ForAccount waits for a signal.
        /// </summary>
        private enum Wait { None, Retry, ForAccount }
    }
}
