using Avalonia;
using Avalonia.Controls.Primitives;

namespace ZaldeTro.Ui;

/// <summary>
/// A setting row: a title and a subtitle, marked edited while it differs from its saved value.
/// </summary>
public abstract class SettingControl : TemplatedControl
{
	public static readonly StyledProperty<string?> TitleProperty =
		AvaloniaProperty.Register<SettingControl, string?>(nameof(Title));

	public static readonly StyledProperty<string?> SubtitleProperty =
		AvaloniaProperty.Register<SettingControl, string?>(nameof(Subtitle));

	public static readonly StyledProperty<bool> IsEditedProperty =
		AvaloniaProperty.Register<SettingControl, bool>(nameof(IsEdited));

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

	public bool IsEdited => GetValue(IsEditedProperty);
}
