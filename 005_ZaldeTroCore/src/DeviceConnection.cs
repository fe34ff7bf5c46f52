using System.Net.WebSockets;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core
{
    /// One held-open WebSocket to the server: announces this machine, then carries commands and results until the
    /// connection ends. The socket is abstracted so the protocol can be run against a fake without a network.
    public sealed class DeviceConnection
    {
        private static readonly TimeSpan CloseWait = TimeSpan.FromSeconds(3);

        private IDeviceSocketFactory _sockets;
        private DeviceHelloBuilder _hello;
        private DeviceCommandHandler _commands;
        private DeviceStateSource _state;
        private IDeviceSocket? _socket;
        private TaskCompletionSource _ended;

        public DeviceConnection(
            IDeviceSocketFactory sockets,
            DeviceHelloBuilder hello,
            DeviceCommandHandler commands,
            DeviceStateSource state)
        {
            _sockets = sockets;
            _hello = hello;
            _commands = commands;
            _state = state;
            _ended = Done();
        }

        /// Raised once commands have been accepted, which is the earliest a server can mean when it treats this
        /// machine as online. It says nothing about what the server has been sent since.
        public event Action? Connected;

        /// Whether the current attempt reached the point the server can identify it from. A device that reaches it
        /// is genuinely online even if the connection then drops, and its next attempt must not wait as one that
        /// never connected at all.
        public bool Established { get; private set; }

        /// Runs until the connection ends or <paramref name="ct"/> fires.
        public async Task RunAsync(Uri address, string token, TimeSpan ping, CancellationToken ct)
        {
            Established = false;
            var ended = _ended = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            using var socket = _sockets.Create();
            await socket.ConnectAsync(address, token, ct);
            _socket = socket;
            Established = true;
            Connected?.Invoke();

            using var stop = CancellationTokenSource.CreateLinkedTokenSource(ct);
            void onState(DeviceState changed) => _ = SendQuietlyAsync(StateMessage(), stop.Token);
            void onHello() => _ = RefreshHelloAsync(stop.Token);
            _state.Changed += onState;
            _hello.Changed += onHello;
            try
            {
                await SendAsync(socket, HelloMessage(await _hello.BuildAsync(ct)), ct);
                await SendAsync(socket, StateMessage(), ct);

                var pinging = PingAsync(ping, stop.Token);
                await ReadAsync(socket, ct);
                await stop.CancelAsync();
                await pinging;
            }
            finally
            {
                await stop.CancelAsync();
                _state.Changed -= onState;
                _hello.Changed -= onHello;
                _socket = null;
                ended.TrySetResult();
            }
        }

        /// Ends the open connection cleanly and waits for it to finish, for going to sleep without the server
        /// reading an ordinary pause as the machine having gone offline. A connection that is already gone is the
        /// state this is meant to reach.
        public async Task CloseAsync(CancellationToken ct)
        {
            var socket = _socket;
            if (socket is null)
            {
                return;
            }

            var ended = _ended;
            try
            {
                await socket.CloseAsync(ct);
                await ended.Task.WaitAsync(CloseWait, ct);
            }
            catch (Exception e) when (e is WebSocketException or ObjectDisposedException or InvalidOperationException or TimeoutException)
            {
                // Nothing to close, or the peer is already gone: either way there is nothing left to go offline with.
            }
        }

        private static TaskCompletionSource Done()
        {
            var done = new TaskCompletionSource();
            done.SetResult();
            return done;
        }

        /// Resends what the server knows about this machine, because the apps behind DeviceAppsAsync have changed.
        public async Task RefreshHelloAsync(CancellationToken ct)
            => await SendQuietlyAsync(HelloMessage(await _hello.BuildAsync(ct)), ct);

        private async Task ReadAsync(IDeviceSocket socket, CancellationToken ct)
        {
            while (await socket.ReceiveAsync(ct) is { } text)
            {
                if (DeviceJson.Read(text) is { Type: "command", Command: { } command })
                {
                    var result = await _commands.HandleAsync(command, ct);
                    await SendAsync(socket, new DeviceMessage("result", null, null, null, result), ct);
                }
            }
        }

        private async Task PingAsync(TimeSpan every, CancellationToken ct)
        {
            try
            {
                while (true)
                {
                    await Task.Delay(every, ct);
                    await SendQuietlyAsync(DeviceJson.Of("ping"), ct);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private static DeviceMessage HelloMessage(DeviceHello value) => new("hello", value, null, null, null);
        private DeviceMessage StateMessage() => new("state", null, _state.Current, null, null);

        private static Task SendAsync(IDeviceSocket socket, DeviceMessage message, CancellationToken ct)
            => socket.SendAsync(DeviceJson.Write(message), ct);

        /// A send that cannot succeed because the connection is gone or never came is dropped rather than thrown.
        private async Task SendQuietlyAsync(DeviceMessage message, CancellationToken ct)
        {
            try
            {
                if (_socket is { } socket)
                {
                    await SendAsync(socket, message, ct);
                }
            }
            catch (Exception e) when (e is WebSocketException or ObjectDisposedException or InvalidOperationException or OperationCanceledException)
            {
            }
        }
    }
}
