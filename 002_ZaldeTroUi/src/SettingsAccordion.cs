/*
 * Shows a collapsible group of settings and keeps MatchesSearch up to date against the query it
 * inherits from an ancestor through the SettingsSearch attached property. A page only sets the
 * query on itself. Each group then recomputes its own flag when the inherited query, its title,
 * its subtitle or Searchable changes. IsExpanded binds two-way, so the template's expander and a
 * bound source stay in step.
 */
using System;

using Avalonia;
using Avalonia.Controls;

namespace ZaldeTro.Ui;

/// <summary>
/// A group of settings under an icon, a title and a subtitle that can be expanded, and that
/// tells whether it matches the current <see cref="SettingsSearch"/> query.
/// </summary>
public class SettingsAccordion : ContentControl
{
	public static readonly StyledProperty<string?> IconProperty =
		AvaloniaProperty.Register<SettingsAccordion, string?>(nameof(Icon));

	public static readonly StyledProperty<string?> TitleProperty =
		AvaloniaProperty.Register<SettingsAccordion, string?>(nameof(Title));

	public static readonly StyledProperty<string?> SubtitleProperty =
		AvaloniaProperty.Register<SettingsAccordion, string?>(nameof(Subtitle));

	public static readonly StyledProperty<bool> IsExpandedProperty =
		AvaloniaProperty.Register<SettingsAccordion, bool>(nameof(IsExpanded), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

	/// <summary>
	/// Defaults to true. Setting it to false makes the group match every query, so it stays visible
	/// during a search.
	/// </summary>
	public static readonly StyledProperty<bool> SearchableProperty =
		AvaloniaProperty.Register<SettingsAccordion, bool>(nameof(Searchable), true);

	/// <summary>
	/// Starts true, so the group counts as matching before any query or title change has been seen.
	/// </summary>
	public static readonly StyledProperty<bool> MatchesSearchProperty =
		AvaloniaProperty.Register<SettingsAccordion, bool>(nameof(MatchesSearch), true);

	public string? Icon
	{
		get => GetValue(IconProperty);
		set => SetValue(IconProperty, value);
	}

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

	public bool IsExpanded
	{
		get => GetValue(IsExpandedProperty);
		set => SetValue(IsExpandedProperty, value);
	}

	public bool Searchable
	{
		get => GetValue(SearchableProperty);
		set => SetValue(SearchableProperty, value);
	}

	/// <summary>
	/// Read-only from outside; only OnPropertyChanged writes it.
	/// </summary>
	public bool MatchesSearch => GetValue(MatchesSearchProperty);

	protected override Type StyleKeyOverride => typeof(SettingsAccordion);

	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		// Changes to the inherited attached query arrive here like local ones. Matches trims the
		// query, and a blank query matches everything. For example, " net " becomes "net" and
		// matches the title "Network", ignoring case.
		if (change.Property == SettingsSearch.QueryProperty
			|| change.Property == TitleProperty
			|| change.Property == SubtitleProperty
			|| change.Property == SearchableProperty)
			SetValue(MatchesSearchProperty, !Searchable || SettingsSearch.Matches(GetValue(SettingsSearch.QueryProperty), Title, Subtitle));
	}
}
