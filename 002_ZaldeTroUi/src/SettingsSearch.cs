using Avalonia;
using Avalonia.Controls;

namespace ZaldeTro.Ui;

/// <summary>
/// The query the settings page filters itself down to. A page sets it on itself so everything
/// inside inherits it.
/// </summary>
public static class SettingsSearch
{
	public static readonly AttachedProperty<string?> QueryProperty =
		AvaloniaProperty.RegisterAttached<Control, string?>("Query", typeof(SettingsSearch), string.Empty, inherits: true);

	public static string? GetQuery(Control control) => control.GetValue(QueryProperty);
	public static void SetQuery(Control control, string? value) => control.SetValue(QueryProperty, value);

	public static bool Matches(string? query, string? title, string? subtitle)
	{
		var trimmed = query?.Trim() ?? string.Empty;

		return trimmed.Length == 0
			|| title?.Contains(trimmed, System.StringComparison.OrdinalIgnoreCase) == true
			|| subtitle?.Contains(trimmed, System.StringComparison.OrdinalIgnoreCase) == true;
	}
}
