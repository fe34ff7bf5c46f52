using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The words the library shows about where the files are and what just moved.
///
/// Building the sentence from a <see cref="LocationState"/> or a <see cref="LocationChange"/>
/// is pure, so it can be tested without a dialog.
/// </summary>
public static class SavesLocationText
{
    /// <summary>
    /// What the library's note under the folder says, in plain words — including the case
    /// where the chosen folder cannot be reached and the saves are kept in the default folder.
    /// </summary>
    public static string Note(LocationState state)
    {
        if (state.UsesFallback)
        {
            return "This folder cannot be reached right now. "
                + $"Saves are kept in {state.Default.Root} until it is back, and nothing is lost.";
        }

        return state.Configured is not null
            ? "The folder you chose."
            : "The default folder on this PC.";
    }

    /// <summary>What the dialog says once the folder has been changed.</summary>
    /// <remarks>
    /// When files were moved it says how many, and that the old folders were kept.
    /// </remarks>
    public static string Changed(LocationChange change)
    {
        if (change.OldFolders.Count == 0)
        {
            return "Saved";
        }

        return $"Copied {Plural.Of(change.FilesCopied, "file")}. "
             + $"The old folder was kept and can be removed by hand when you no longer need it: "
             + string.Join(", ", change.OldFolders);
    }

    /// <summary>
    /// The library's line about the background downloads. The counts are the snapshot's,
    /// taken when this is asked for.
    /// </summary>
    public static string Downloads(DownloadSnapshot snapshot)
    {
        if (snapshot.Running)
        {
            return snapshot.Total == 0
                ? "Checking saves..."
                : $"Downloading saves... {snapshot.Done} of {snapshot.Total}";
        }

        if (snapshot.GamesKept == 0 && snapshot.Waiting == 0)
        {
            return "No saves downloaded yet.";
        }

        // The end of a run says how many arrived.
        var arrived = Plural.Of(snapshot.GamesKept, "save") + " downloaded.";
        return snapshot.Waiting == 0
            ? arrived
            : $"{arrived} {snapshot.Waiting} waiting for the server.";
    }
}
