namespace ZaldeTro.Core;

/// <summary>The per-user <c>UseNexusForGameBarEnabled</c> dword behind the Game Bar seam.</summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public sealed class RegistryGameBarSetting()
    : RegistryDwordValue(Microsoft.Win32.RegistryHive.CurrentUser,
        @"Software\Microsoft\GameBar", "UseNexusForGameBarEnabled"),
      IGameBarSetting;
