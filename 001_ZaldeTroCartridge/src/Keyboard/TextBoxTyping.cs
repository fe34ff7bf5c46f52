using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ZaldeTro.Ui;

namespace ZaldeTro.Cartridge.Keyboard;

// Types an action into a TextBox by raising the same text-input and
// key-down events a real keyboard would.
public static class TextBoxTyping
{
	public static void Apply(TextBox box, KeyboardAction action)
	{
		switch (action.Kind)
		{
			case KeyboardActionKind.Character:
				Type(box, action.Text!);
				break;

			case KeyboardActionKind.Delete:
				Key(box, Avalonia.Input.Key.Back);
				break;

			case KeyboardActionKind.Left:
				Key(box, Avalonia.Input.Key.Left);
				break;

			case KeyboardActionKind.Right:
				Key(box, Avalonia.Input.Key.Right);
				break;
		}
	}

	// The end of what has been typed, with the caret marked. Masked boxes
	// report the mask, so a password draws as its mask characters.
	public static string Preview(TextBox box, int visible = 48)
	{
		string content = box.Text ?? string.Empty;
		if (box.PasswordChar != default)
		{
			content = new string(box.PasswordChar, content.Length);
		}

		int caret = Math.Clamp(box.CaretIndex, 0, content.Length);
		int start = Math.Max(0, caret - visible);

		return (start > 0 ? "…" : string.Empty) + content[start..caret] + "│" + content[caret..];
	}

	private static void Type(TextBox box, string text)
	{
		box.RaiseEvent(new TextInputEventArgs { RoutedEvent = InputElement.TextInputEvent, Text = text });
	}

	private static void Key(TextBox box, Key key)
	{
		box.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = key, KeyDeviceType = KeyDeviceType.Keyboard });
	}
}
