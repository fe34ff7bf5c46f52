/*
 * Shows ShelfEntry records as ShelfItem tiles laid out by a ShelfPanel. Each entry gets a fresh
 * ShelfItem, whose properties are copied from the entry when the container is prepared. A
 * ShelfItem placed directly in Items acts as its own container.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace ZaldeTro.Ui;

/// <summary>
/// A row of cover tiles, one <see cref="ShelfItem"/> per <see cref="ShelfEntry"/>,
/// laid out by a <see cref="ShelfPanel"/>.
/// </summary>
public sealed class Shelf : ItemsControl
{
	public Shelf()
	{
		ItemsPanel = new FuncTemplate<Panel?>(() => new ShelfPanel());
	}

	/// <summary>
	/// Styles resolve against the base ItemsControl theme rather than a Shelf-specific one.
	/// </summary>
	protected override Type StyleKeyOverride => typeof(ItemsControl);

	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
	{
		// No recycle key is given, so containers are not grouped for reuse by item kind.
		recycleKey = null;
		return item is not ShelfItem;
	}

	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => new ShelfItem();

	protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
	{
		base.PrepareContainerForItemOverride(container, item, index);

		// Items that are neither ShelfEntry nor ShelfItem still get an empty ShelfItem from the
		// base preparation alone.
		if (container is ShelfItem shelfItem && item is ShelfEntry entry)
		{
			shelfItem.Title = entry.Title;
			shelfItem.Cover = entry.Cover;
			shelfItem.Glyph = entry.Glyph;
			shelfItem.Command = entry.Command;
			shelfItem.CommandParameter = entry.Parameter;
			FocusKeys.SetKey(shelfItem, entry.Key);
		}
	}
}

public record ShelfEntry(
	string Key,
	string Title,
	Avalonia.Media.IImage? Cover,
	string? Glyph,
	System.Windows.Input.ICommand? Command,
	object? Parameter);
