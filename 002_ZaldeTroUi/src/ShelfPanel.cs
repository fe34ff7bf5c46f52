using Avalonia;
using Avalonia.Controls;

namespace ZaldeTro.Ui;

/// <summary>
/// Lays a <see cref="Shelf"/> out in a row, each tile widened from its idle to its selected
/// size by its expansion.
/// </summary>
public sealed class ShelfPanel : Panel
{
	private const double Idle = 176;
	private const double Selected = 256;
	private const double Gap = 12;

	protected override Size MeasureOverride(Size availableSize)
	{
		const double tallest = 345.30232558139534;

		foreach (var child in Children)
			child.Measure(new Size(Selected, tallest));

		return new Size(Children.Count == 0 ? 0 : Children.Count * (Idle + Gap) - Gap + (Selected - Idle), Children.Count == 0 ? 0 : tallest);
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		const double tallest = 345.30232558139534;
		double x = 0;

		foreach (var child in Children)
		{
			var expansion = (child as ShelfItem)?.Expansion ?? 0;
			var width = Idle + (Selected - Idle) * expansion;

			child.Arrange(new Rect(x, 0, width, width * tallest / Selected));
			x += width + Gap;
		}

		return finalSize;
	}
}
