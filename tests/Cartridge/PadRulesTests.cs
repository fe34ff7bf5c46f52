using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using ZaldeTro.Cartridge.Input;
using ZaldeTro.Cartridge.Keyboard;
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
        Assert.Empty(At(3400, right));
        Assert.Equal([NavAction.Right], At(3450, right));  // directions repeat after a delay...
        Assert.Equal([NavAction.Right], At(3570, right));  // ...then steadily
        Assert.Equal([NavAction.Down], At(3600, new ControllerFrame(LeftY: 0.9f)));
    }

    [AvaloniaFact]
    public void The_keyboard_session_types_into_a_text_box()
    {
        using var host = new CartridgeHost();
        var session = host.Get<KeyboardSession>();
        var keyboard = new OnScreenKeyboard();
        var box = new TextBox();
        var window = new Window { Content = new StackPanel { Children = { box, keyboard } } };
        window.Show();
        session.Attach(keyboard);

        session.Open(box);
        Assert.True(session.IsOpen && keyboard.IsVisible);
        foreach (var action in new[] { NavAction.Accept, NavAction.Right, NavAction.ButtonLt, NavAction.Accept, NavAction.ButtonY, NavAction.Down, NavAction.Accept })
            Assert.True(session.Handle(action));
        Assert.Equal("qW s", box.Text);

        session.Handle(NavAction.ButtonX);
        Assert.Equal("qW ", box.Text);
        Assert.Equal("qW │", keyboard.Preview);

        session.Handle(NavAction.Back);
        Assert.False(session.IsOpen || keyboard.IsVisible);
        Assert.False(session.Handle(NavAction.Accept));
        Assert.Equal("qW ", box.Text);
        window.Close();
    }
}
