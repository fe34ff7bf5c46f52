using Avalonia.Controls;

namespace ZaldeTro.Ui;

/// <summary>Holds the app's one main window, attached by the shell that creates it.</summary>
public sealed class WindowHandle
{
    public Window? Window { get; private set; }

    public void Attach(Window window) => Window = window;
}
