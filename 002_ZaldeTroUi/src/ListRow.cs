/*
 * A content row that raises a bubbling Activated event when tapped, or when Enter or Space is
 * pressed on it, but only while it has the row style class.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace ZaldeTro.Ui;

public class ListRow : ContentControl
{
    public static readonly RoutedEvent<RoutedEventArgs> ActivatedEvent =
        RoutedEvent.Register<ListRow, RoutedEventArgs>(nameof(Activated), RoutingStrategies.Bubble);

    public event System.EventHandler<RoutedEventArgs> Activated
    {
        add => AddHandler(ActivatedEvent, value);
        remove => RemoveHandler(ActivatedEvent, value);
    }

    protected override void OnTapped(TappedEventArgs e)
    {
        base.OnTapped(e);
        if (Classes.Contains("row"))
            RaiseEvent(new RoutedEventArgs(ActivatedEvent, e.Source));
    }

    /// <summary>
    /// Key activation needs the event to come from the row itself and not be handled already, so
    /// keys pressed in a focused child never activate the row.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Handled || !Classes.Contains("row")
            || (e.Key is not Key.Return and not Key.Space) || e.Source != this)
            return;

        e.Handled = true; // deeper consumers (e.g. a select ComboBox) keep their own Enter
        RaiseEvent(new RoutedEventArgs(ActivatedEvent, this));
    }
}
