/*
 * Carries the email, name, password, admin flag and forced-password-change flag for creating a
 * user.
 */
namespace ZaldeTro.Contracts;

public record CreateUserRequest(
    string Email,
    string Name,
    string Password,
    bool IsAdmin,
    bool ShouldChangePassword);
