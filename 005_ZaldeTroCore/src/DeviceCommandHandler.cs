using System.ComponentModel;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core
{
    /// Carries out what the server tells this device to do, and reports the result back. Kind is a string on
    /// the wire and checked here rather than left to the serialiser, so a command added on the server appears as an
    /// unknown command to a client that predates it, which then fails the one command instead of the whole message.
    public sealed class DeviceCommandHandler
    {
        private IAppController _apps;
        private IDevicePlatform _platform;
        private DevicePower _power;
        private DeviceTimings _timings;

        public DeviceCommandHandler(IAppController apps, IDevicePlatform platform, DevicePower power, DeviceTimings timings)
        {
            _apps = apps;
            _platform = platform;
            _power = power;
            _timings = timings;
        }

        public async Task<DeviceResult> HandleAsync(DeviceCommand command, CancellationToken ct)
        {
            try
            {
                if (command.Kind == "addApp")
                {
                    return await AddAppAsync(command, ct);
                }

                var error = await RunAsync(command, ct);
                return new DeviceResult(command.CommandId, error is null, error, null);
            }
            catch (Exception e) when (e is Win32Exception or IOException or InvalidOperationException or UnauthorizedAccessException)
            {
                return new DeviceResult(command.CommandId, false, "command_failed", null);
            }
        }

        private async Task<DeviceResult> AddAppAsync(DeviceCommand command, CancellationToken ct)
        {
            var result = command.Path is { } path ? await _apps.AddFileAsync(path, ct) : new AddFileResult(null, "invalid_path");
            return result.App is { } added ? new DeviceResult(command.CommandId, true, null, new DeviceApp(added.Id, added.Name)) : new DeviceResult(command.CommandId, false, result.Error, null);
        }

        private async Task<string?> RunAsync(DeviceCommand command, CancellationToken ct)
        {
            if (command.Kind == "sleep")
            {
                _ = SleepSoonAsync();
                return null;
            }

            return command.Kind switch
            {
                "openApp" when command.AppId is { } app && command.DisplayId is { } display => await _apps.OpenAsync(app, display, ct),
                "closeApp" when command.AppId is { } app => await _apps.CloseAsync(app, ct),
                "openApp" or "closeApp" => "invalid_command",
                _ => "unknown_command",
            };
        }

        /// Gives the result that triggered this a moment to reach the server before this machine goes down.
        private async Task SleepSoonAsync()
        {
            await Task.Delay(_timings.SleepDelay);

            try
            {
                await _power.SuspendAsync();
                _platform.Sleep();
            }
            finally
            {
                _power.Resume();
            }
        }
    }
}
