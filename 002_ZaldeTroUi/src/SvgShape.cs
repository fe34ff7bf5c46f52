using Avalonia.Media;

namespace ZaldeTro.Ui;

/// <summary>
/// One path out of an SVG, drawn with a brush of its own.
/// </summary>
public record SvgShape(Geometry Geometry, IBrush Fill);
