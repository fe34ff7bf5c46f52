namespace ZaldeTro.Contracts;

/// <summary>
/// One step of a pressed button: its position in the sequence, its kind, and whether it ran, was
/// skipped, failed, or is still running.
/// </summary>
public record StepResult(int Index, string Kind, string State, string? Error = null, string? Message = null);

/// <summary>
/// One operation: which button it ran, what state it is in, its steps so far, and - once settled - whether it
/// succeeded and what it said.
/// </summary>
public record OperationInfo(
    string Id,
    string? ButtonId,
    string? ButtonTitle,
    string State,
    string? Error,
    string? Message,
    DateTimeOffset StartedAt,
    DateTimeOffset? FinishedAt,
    List<StepResult> Steps);

/// <summary>A button press that was accepted.</summary>
public record PressResponse(string OperationId);

/// <summary>A button press rejected because an operation is already running.</summary>
public record PressRejected(string Message, int StatusCode, string RunningOperationId);
