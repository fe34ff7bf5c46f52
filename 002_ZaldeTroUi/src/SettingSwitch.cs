/*
 * Turns a ToggleButton into a setting row. It shares Title, Subtitle and IsEdited with
 * SettingControl through AddOwner, so the same styles and bindings apply to both kinds of setting.
 * IsEdited can only be read from outside and is recomputed here whenever IsChecked or SavedValue
 * changes.
 */
using System;

using Avalonia;
using Avalonia.Controls.Primitives;

namespace ZaldeTro.Ui;

/// <summary>
/// An on/off setting, marked edited while it differs from its saved state.
/// </summary>
public class SettingSwitch : ToggleButton
{
	public static readonly StyledProperty<string?> TitleProperty =
		SettingControl.TitleProperty.AddOwner<SettingSwitch>();

	public static readonly StyledProperty<string?> SubtitleProperty =
		SettingControl.SubtitleProperty.AddOwner<SettingSwitch>();

	public static readonly StyledProperty<bool?> SavedValueProperty =
		AvaloniaProperty.Register<SettingSwitch, bool?>(nameof(SavedValue));

	public static readonly StyledProperty<bool> IsEditedProperty =
		SettingControl.IsEditedProperty.AddOwner<SettingSwitch>();

	public string? Title
	{
		get => GetValue(TitleProperty);
		set => SetValue(TitleProperty, value);
	}

	public string? Subtitle
	{
		get => GetValue(SubtitleProperty);
		set => SetValue(SubtitleProperty, value);
	}

	public bool? SavedValue
	{
		get => GetValue(SavedValueProperty);
		set => SetValue(SavedValueProperty, value);
	}

	/// <summary>
	/// Read-only from outside; only OnPropertyChanged below writes it.
	/// </summary>
	public bool IsEdited => GetValue(IsEditedProperty);

	protected override Type StyleKeyOverride => typeof(SettingSwitch);

	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		// A null SavedValue means the switch is never edited. An indeterminate IsChecked (null)
		// counts as off. So saved false with IsChecked null is not edited, while saved true with
		// IsChecked null is.
		if (change.Property == IsCheckedProperty || change.Property == SavedValueProperty)
			SetValue(IsEditedProperty, SavedValue is { } saved && saved != (IsChecked ?? false));
	}
}
