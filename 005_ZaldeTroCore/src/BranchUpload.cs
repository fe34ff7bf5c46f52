namespace ZaldeTro.Core;

/// <summary>A save zip to upload to a named playthrough, optionally branched from another.</summary>
public record BranchUpload(Guid Id, string Name, Guid? FromId, int? FromRevision, string ZipPath, string Sha256, string ContentHash, bool Select = true);
