namespace ZaldeTro.Core;

/// <summary>The bool-toggled remainder of <see cref="IControllerFeature"/>, shared by the features switched the same way.</summary>
public abstract class SwitchedFeature : IControllerFeature
{
    // Written on the UI thread and observed by whichever thread delivers the next chord, so a plain
    // read there could go on forwarding from before the switch was thrown.
    private volatile bool _enabled;

    public abstract void Apply(AppSettings settings);

    public abstract Task TickAsync(ControllerFrame? frame);

    /// <inheritdoc cref="IControllerFeature.Enabled"/>
    public bool Enabled { get => _enabled; set => _enabled = value; }
}
