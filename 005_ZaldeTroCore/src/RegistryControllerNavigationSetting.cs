namespace ZaldeTro.Core;

/// <summary>The local machine's <c>ControllerToVKMapping</c> <c>Enabled</c> value, behind the seam the elevated helper moves.</summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public sealed class RegistryControllerNavigationSetting()
    : RegistryDwordValue(Microsoft.Win32.RegistryHive.LocalMachine,
        @"SOFTWARE\Microsoft\Input\Settings\ControllerProcessor\ControllerToVKMapping", "Enabled"),
      IControllerNavigationSetting;
