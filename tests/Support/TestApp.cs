using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using ZaldeTro.App;
using ZaldeTro.Tests.Support;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace ZaldeTro.Tests.Support;

/// <summary>The program's own Application (its theme and styles) on Avalonia's headless platform.</summary>
public static class TestApp
{
    /// <summary>What the stand-ins and the example game keep per user goes to a home of the test run's own.</summary>
    [ModuleInitializer]
    internal static void OwnHome()
    {
        var home = Directory.CreateTempSubdirectory("zaldetro-home-").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<ConsoleApp>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
