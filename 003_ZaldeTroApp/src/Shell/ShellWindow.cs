using Avalonia.Controls;
using Avalonia.Input;
using ZaldeTro.Core;
using ZaldeTro.Kit;
using ZaldeTro.Ui;

namespace ZaldeTro.App.Shell;

public sealed class ShellWindow : Window
{
    public ShellWindow(WindowHandle handle, AppChannel channel)
    {
        Title = channel.DisplayName;
        Width = 1280;
        Height = 860;
        MinWidth = 960;
        MinHeight = 640;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        // XYFocus: directional focus from keyboard, gamepad and remote. Set here
        // rather than in XAML so the decision lives with the rest of the window wiring.
        XYFocus.SetNavigationModes(this, XYFocusNavigationModes.Enabled);

        // The one place an HWND enters the system.
        handle.Attach(this);
    }
}
