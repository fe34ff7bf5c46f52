using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Every profile on this app's account, and the one used last, so another profile can be picked without signing
/// anyone out.
/// </summary>
public record ProfileData(IReadOnlyList<Profile> Profiles, string? LastUsedId);

/// <summary>
/// A profile to use now, and why switching to it did nothing when it could not be had.
/// </summary>
public record ProfileResult(Profile? Profile, string? Error);
