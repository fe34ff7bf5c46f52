namespace ZaldeTro.Core;

/// <summary>What a send came back with.</summary>
public record SendResult(
    SendStatus Status,
    Guid? PlaythroughId = null,
    int Revision = 0,
    string? NewName = null)
{
    public static SendResult Failed(int status) => new(status == ApiStatus.Unreachable ? SendStatus.Offline : SendStatus.Rejected);

    /// <summary>The send is settled and the queue can stop.</summary>
    public bool IsDone => Status is SendStatus.Uploaded or SendStatus.KeptBoth or SendStatus.TookHub or SendStatus.AlreadySynced;

    /// <summary>The save was stored by the server as a version of its own.</summary>
    public bool BecameVersion => Status is SendStatus.Uploaded or SendStatus.KeptBoth;

    /// <summary>The server holds this content, so the next version needs a new base.</summary>
    public bool Advances => Status is SendStatus.Uploaded or SendStatus.KeptBoth or SendStatus.TookHub;
}
