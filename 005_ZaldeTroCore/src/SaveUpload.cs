namespace ZaldeTro.Core;

/// <summary>A save zip to upload on top of a known revision.</summary>
public record SaveUpload(int BaseRevision, string ZipPath, string Sha256, string? Device = null, string? ContentHash = null);
