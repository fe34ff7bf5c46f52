using System;
using System.Collections.Generic;
using System.IO;
using System.Security;

namespace ZaldeTro.Core;

/// <summary>Command-line work performed only by a consent-elevated child process.</summary>
public sealed class ElevatedNavigationRunner
{
    readonly IControllerNavigationSetting _setting;
    const int Failed = 1;
    // Returned when the arguments do not form a valid request.
    const int Refused = 2;

    public ElevatedNavigationRunner(IControllerNavigationSetting setting) => _setting = setting;

    /// <summary>Executes a native navigation command, or returns null on an ordinary launch.</summary>
    public static int? RunIfRequested(IReadOnlyList<string> args) =>
        RunIfRequested(args, ControllerNavigationSettings.Create);

    /// <summary>Variant that supplies the mode registry gateway explicitly.</summary>
    public static int? RunIfRequested(IReadOnlyList<string> args, Func<IControllerNavigationSetting> setting) =>
        !NativeNavigationCommand.IsRequested(args)
            ? null
            : NativeNavigationCommand.TryParse(args) is { } operation
                ? new ElevatedNavigationRunner(setting()).Execute(operation)
                : Refused;

    /// <summary>Applies one native-navigation operation to the policy.</summary>
    public int Execute(NativeNavigationOperation operation)
    {
        try
        {
            Apply(operation);
            return 0;
        }
        // Write failures are reported as an exit code instead of crashing the elevated child.
        catch (Exception e) when (e is UnauthorizedAccessException or SecurityException or IOException) { return Failed; }
    }

    void Apply(NativeNavigationOperation operation)
    {
        // A prior value of zero is meaningful and must be restored as written.
        if (!operation.Restore) _setting.Write(0);
        else if (operation.Prior is { } value) _setting.Write(value);
        else _setting.Delete();
    }

}
