using ZaldeTro.Core;

namespace ZaldeTro.App;

// Last-resort crash trail for startup failures that happen before any service
// logging can be wired.
public static class StartupLog
{
    public static void Write(AppChannel channel, Exception error)
    {
        try
        {
            var folder = Path.Combine(AppDataPaths.For(channel).Root, "logs");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "startup.log"), $"{DateTimeOffset.Now:O} {error}{Environment.NewLine}");
        }
        catch (IOException) { }
    }
}
