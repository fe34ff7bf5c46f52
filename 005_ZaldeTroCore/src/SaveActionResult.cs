using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The outcome of a playthrough action: done, or the message to show the player.
/// </summary>
public record SaveActionResult(string? Error)
{
    public static SaveActionResult Ok { get; } = new((string?)null);

    public bool IsOk => Error is null;

    public static SaveActionResult Fail(string error) => new(error);

    public static SaveActionResult Of<T>(ApiResult<T> result) => result.IsOk ? Ok : Fail(result.Problem);
}
