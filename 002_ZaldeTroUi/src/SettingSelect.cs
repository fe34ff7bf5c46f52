/*
 * Holds a string Value picked from Options next to a SavedValue, and recomputes the IsEdited flag
 * it inherits from SettingControl whenever either of those two values changes. Options is only
 * stored for the template to list. No code checks that Value is one of the options.
 */
using System;
using System.Collections.Generic;

using Avalonia;

namespace ZaldeTro.Ui;

/// <summary>
/// A setting chosen from a fixed set of options, marked edited while it differs from its saved value.
/// </summary>
public class SettingSelect : SettingControl
{
	public static readonly StyledProperty<IEnumerable<string>?> OptionsProperty =
		AvaloniaProperty.Register<SettingSelect, IEnumerable<string>?>(nameof(Options));

	/// <summary>
	/// Binds two-way by default, so a selection made in the template flows back to the bound source
	/// without setting a mode.
	/// </summary>
	public static readonly StyledProperty<string?> ValueProperty =
		AvaloniaProperty.Register<SettingSelect, string?>(nameof(Value), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

	public static readonly StyledProperty<string?> SavedValueProperty =
		AvaloniaProperty.Register<SettingSelect, string?>(nameof(SavedValue));

	public IEnumerable<string>? Options
	{
		get => GetValue(OptionsProperty);
		set => SetValue(OptionsProperty, value);
	}

	public string? Value
	{
		get => GetValue(ValueProperty);
		set => SetValue(ValueProperty, value);
	}

	public string? SavedValue
	{
		get => GetValue(SavedValueProperty);
		set => SetValue(SavedValueProperty, value);
	}

	protected override Type StyleKeyOverride => typeof(SettingSelect);

	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		// Edited only when there is a saved value to compare against. For example, saved "High"
		// with value "Low" is edited. A null SavedValue never counts as edited, whatever Value
		// holds.
		if (change.Property == ValueProperty || change.Property == SavedValueProperty)
			SetValue(IsEditedProperty, SavedValue is not null && SavedValue != Value);
	}
}
