/*
 * Immutable user record, with HasPin defaulting to false when callers omit it.
 */
namespace ZaldeTro.Contracts;

public record UserDto(
    Guid Id,
    string Email,
    string? Name,
    bool IsAdmin,
    bool ShouldChangePassword,
    string? OauthId,
    DateTimeOffset CreatedAt,
    DateTimeOffset UpdatedAt,
    bool HasPin = false
);
