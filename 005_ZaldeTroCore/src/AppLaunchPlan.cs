namespace ZaldeTro.Core;

/// <summary>Everything needed to start a scanned app, decided once so the choice is checkable without starting a process.</summary>
public record AppLaunchPlan(string FileName, string WorkingDirectory, bool UseShell)
{
    public static AppLaunchPlan For(LocalApp app) =>
        new(app.ExecutablePath,
            Path.GetDirectoryName(app.ExecutablePath) ?? "",
            !AppFiles.IsProgram(app.ExecutablePath));
}
