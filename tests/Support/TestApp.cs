using Avalonia;
using Avalonia.Headless;
using ZaldeTro.App;
using ZaldeTro.Tests.Support;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace ZaldeTro.Tests.Support;

/// <summary>The program's own Application (its theme and styles) on Avalonia's headless platform.</summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        // What the stand-ins keep per user goes to a folder of the test run's own.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("zaldetro-config-").FullName);
        return AppBuilder.Configure<ConsoleApp>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }
}
