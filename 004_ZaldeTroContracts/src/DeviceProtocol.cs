namespace ZaldeTro.Contracts;

/// <summary>The text protocol between the device and the server, over WebSocket.</summary>
public static class DeviceProtocol
{
    // Device messages.
    public const string Hello = "hello";
    public const string Welcome = "welcome";
    public const string State = "state";
    public const string Command = "command";
    public const string Result = "result";
    public const string Ping = "ping";
    public const string Pong = "pong";

    // Commands.
    public const string OpenApp = "openApp";
    public const string CloseApp = "closeApp";
    public const string Sleep = "sleep";
    public const string AddApp = "addApp";

    /// <summary>Sent to browser clients when their device disconnects.</summary>
    public const string DeviceOffline = "device_offline";

    /// <summary>The app id of the built-in cartridge entry.</summary>
    public const string CartridgeAppId = "cartridge";
}

/// <summary>Button step kinds, as they appear in JSON.</summary>
public static class ButtonStepKinds
{
    public const string PcWake = "pcWake";
    public const string PcSleep = "pcSleep";
    public const string TvOn = "tvOn";
    public const string TvOff = "tvOff";
    public const string OpenApp = "openApp";
    public const string CloseApp = "closeApp";

    // How wide a button is.
    public const string WidthSmall = "small";
    public const string WidthHalf = "half";
    public const string WidthFull = "full";

    public const int MaxSteps = 20;
    public const int MaxButtons = 100;
    public const int MaxSections = 100;
    public const int MaxTitle = 80;
    public const int MaxSectionTitle = 60;
}

/// <summary>Operation lifecycle states.</summary>
public static class OperationStates
{
    public const string Running = "running";
    public const string Succeeded = "succeeded";
    public const string Failed = "failed";
    public const string StepPending = "pending";
    public const string StepRunning = "running";
    public const string StepOk = "ok";
    public const string StepFailed = "failed";
    public const string StepSkipped = "skipped";
}
