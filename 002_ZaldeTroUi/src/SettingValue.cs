/*
 * Shows a label beside a value the user can't change. The two string properties only feed the
 * control template. StyleKeyOverride makes styles select SettingValue itself rather than
 * TemplatedControl.
 */
using System;

using Avalonia;
using Avalonia.Controls.Primitives;

namespace ZaldeTro.Ui;

/// <summary>
/// A read-only setting: a label and its value.
/// </summary>
public class SettingValue : TemplatedControl
{
	public static readonly StyledProperty<string?> LabelProperty =
		AvaloniaProperty.Register<SettingValue, string?>(nameof(Label));

	public static readonly StyledProperty<string?> ValueProperty =
		AvaloniaProperty.Register<SettingValue, string?>(nameof(Value));

	public string? Label
	{
		get => GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	public string? Value
	{
		get => GetValue(ValueProperty);
		set => SetValue(ValueProperty, value);
	}

	protected override Type StyleKeyOverride => typeof(SettingValue);
}
