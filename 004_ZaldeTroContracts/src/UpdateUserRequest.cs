/*
 * Carries changes to a user, with every field nullable so a request may hold any subset.
 */
namespace ZaldeTro.Contracts;

public record UpdateUserRequest(
    string? Name,
    string? Email,
    bool? IsAdmin,
    bool? ShouldChangePassword,
    string? Password);
