namespace ZaldeTro.Core;

/// <summary>
/// A feature that drives the screen from the pad, advanced once per frame.
/// </summary>
public interface IControllerFeature
{
    bool Enabled { get; set; }

    /// <summary>Applies settings saved since, so an edit is felt.</summary>
    void Apply(AppSettings settings);

    Task TickAsync(ControllerFrame? frame);
}
