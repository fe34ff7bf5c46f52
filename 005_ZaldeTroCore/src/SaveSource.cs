using ZaldeTro.Core;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Where one game's saves come from: a Ludusavi manifest key, or custom
/// search paths.</summary>
public record SaveSource(string ManifestName, IReadOnlyList<string> Paths, bool IsCustom);
