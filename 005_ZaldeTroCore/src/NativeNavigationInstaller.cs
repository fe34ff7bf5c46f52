/*
 * Sets the machine's controller navigation value to 0 through an elevated helper and later puts
 * the earlier value back, keeping a stored record of that value in between. Each method judges
 * success by reading the setting again afterwards, not by what the helper returns.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Asks for one elevated helper process run, recording the value before and keeping it exactly if that run matched the intent.
/// </summary>
public sealed class NativeNavigationInstaller(IControllerNavigationSetting setting,
    NativeNavigationRecordStore store, IElevatedLauncher launcher)
{
    public async Task<NavigationSetupResult> EnableAsync(CancellationToken ct)
    {
        if (setting.Read() is 0)
        {
            return NavigationSetupResult.NothingToDo;
        }

        // An existing record was saved before an earlier disable, so it already holds the original
        // value and must not be overwritten with a later reading.
        var recorded = await store.LoadAsync(ct) is not null;
        if (!recorded)
        {
            await store.SaveAsync(new NativeNavigationRecord(setting.Read()), ct);
        }

        await launcher.RunAsync(NativeNavigationCommand.Disable, ct);
        if (setting.Read() is 0)
        {
            return NavigationSetupResult.Done;
        }

        // Only a record this call wrote is discarded; an older one still holds the original value.
        if (!recorded)
        {
            store.Delete();
        }
        return NavigationSetupResult.Failed;
    }

    public async Task<NavigationSetupResult> RestoreAsync(CancellationToken ct)
    {
        var record = await store.LoadAsync(ct);
        if (record is null)
        {
            return NavigationSetupResult.NothingToDo;
        }

        if (setting.Read() is not 0)
        {
            store.Delete();
            return NavigationSetupResult.NothingToDo;
        }

        await launcher.RunAsync(NativeNavigationCommand.Restore(record.Prior), ct);
        // On a mismatch the record stays, so a later call can try the restore again.
        if (setting.Read() != record.Prior)
        {
            return NavigationSetupResult.Failed;
        }
        store.Delete();
        return NavigationSetupResult.Done;
    }
}
