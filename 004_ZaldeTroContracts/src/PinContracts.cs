/*
 * Immutable data records for a stored PIN verifier, PIN change and login requests, and PIN status.
 */
namespace ZaldeTro.Contracts;

public record PinVerifier(string Salt, int Iterations, string Hash);

public record SetPinRequest(string CurrentPin, string NewPin);

public record PinStatus(bool HasPin);

public record PinLoginRequest(Guid UserId, string Pin, string DeviceName);
