/*
 * Checks two controller rules the Cartridge screens depend on. A translator turns successive pad
 * frames into navigation actions over time. The on-screen keyboard, opened from a focused text
 * field on the library screen, edits that field and closes without leaving the screen.
 */
using Avalonia.VisualTree;
using Avalonia.Headless.XUnit;
using ZaldeTro.Cartridge.Input;
using ZaldeTro.Cartridge.Keyboard;
using ZaldeTro.Cartridge.Screens;
using ZaldeTro.Core;
using ZaldeTro.Ui;

namespace ZaldeTro.Tests.Cartridge;

/// <summary>The pad rules the screens rest on.</summary>
public class PadRulesTests
{
    [Fact]
    public void A_pad_frame_becomes_navigation_actions_once_held_buttons_do_not_repeat_and_directions_do()
    {
        var pad = new GamepadTranslator();
        // One translator serves every call, so it remembers what was held in the previous frame;
        // the milliseconds passed in are the frame's timestamp, which the repeat timing is
        // measured against.
        NavAction[] At(int ms, ControllerFrame frame) => [.. pad.Translate(frame, TimeSpan.FromMilliseconds(ms))];
        var a = new ControllerFrame(South: true);
        var right = new ControllerFrame(Right: true);

        Assert.Empty(At(0, a));                            // held when the pad appeared: not a press
        Assert.Empty(At(30, new ControllerFrame()));
        Assert.Equal([NavAction.Accept], At(60, a));
        Assert.Empty(At(90, a));
        Assert.Empty(At(2000, a));                         // held buttons do not repeat
        Assert.Equal([NavAction.Back, NavAction.Menu], At(2030, new ControllerFrame(East: true, Start: true)));

        Assert.Equal([NavAction.Right], At(3000, right));
        // The first repeat comes between 400 ms and 450 ms after the first Right and the next one
        // 120 ms later, while a new direction, Down from the stick at 3600, is reported at once.
        Assert.Empty(At(3400, right));
        Assert.Equal([NavAction.Right], At(3450, right));  // directions repeat after a delay...
        Assert.Equal([NavAction.Right], At(3570, right));  // ...then steadily
        Assert.Equal([NavAction.Down], At(3600, new ControllerFrame(LeftY: 0.9f)));
    }

    [AvaloniaFact]
    public async Task The_on_screen_keyboard_opened_on_a_text_field_types_into_it()
    {
        using var host = await CartridgeHost.AtHomeAsync("Star Quest");
        await host.OpenLibraryAsync();
        var box = host.Window.GetVisualDescendants().OfType<PillTextBox>().Single();
        var keyboard = host.Window.GetVisualDescendants().OfType<OnScreenKeyboard>().Single();
        box.Focus();

        await host.PressAsync(NavAction.Accept);
        Assert.True(keyboard.IsVisible);
        // The whole sequence must end as "qW s", so a change to where the keyboard's selection
        // starts or to what these buttons do shows up here.
        await host.PressAsync(NavAction.Accept, NavAction.Right, NavAction.ButtonLt, NavAction.Accept, NavAction.ButtonY, NavAction.Down, NavAction.Accept);
        Assert.Equal("qW s", box.Text);

        await host.PressAsync(NavAction.ButtonX);
        Assert.Equal("qW ", box.Text);
        // The preview is the field's text followed by a cursor mark.
        Assert.Equal("qW │", keyboard.Preview);

        await host.PressAsync(NavAction.Back);
        // Back is taken by the keyboard: it closes the session and hides the keyboard, but the
        // library stays current and the typed text is kept.
        Assert.False(host.Get<KeyboardSession>().IsOpen || keyboard.IsVisible);
        Assert.IsType<LibraryViewModel>(host.Main.Current);
        Assert.Equal("qW ", box.Text);
    }
}
