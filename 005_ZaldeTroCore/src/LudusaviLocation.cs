using System;
using System.IO;

namespace ZaldeTro.Core;

/// <summary>
/// Where Selmenex's Console expects to find Ludusavi: in a tools folder that sits with the program itself.
/// </summary>
public sealed class LudusaviLocation
{
    private string folder;

    public LudusaviLocation(string folder) { this.folder = folder; }

    /// <summary>The normal place next to the .exe.</summary>
    public static LudusaviLocation NextToApp() =>
        new(Path.Combine(AppContext.BaseDirectory, "tools", "ludusavi"));

    public string Executable => Path.Combine(folder, "ludusavi.exe");
    public string Manifest => Path.Combine(folder, "manifest.yaml");
    public bool IsAvailable => File.Exists(Executable);
}
