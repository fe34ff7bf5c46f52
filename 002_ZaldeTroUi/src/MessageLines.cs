/*
 * Abstract templated base exposing optional Error and Status strings as styled properties for a
 * subclass's template to display; it holds no logic of its own.
 */
using Avalonia;
using Avalonia.Controls.Primitives;

namespace ZaldeTro.Ui;

public abstract class MessageLines : TemplatedControl
{
    public static readonly StyledProperty<string?> ErrorProperty =
        AvaloniaProperty.Register<MessageLines, string?>(nameof(Error));

    public static readonly StyledProperty<string?> StatusProperty =
        AvaloniaProperty.Register<MessageLines, string?>(nameof(Status));

    public string? Error
    {
        get => GetValue(ErrorProperty);
        set => SetValue(ErrorProperty, value);
    }

    public string? Status
    {
        get => GetValue(StatusProperty);
        set => SetValue(StatusProperty, value);
    }
}
