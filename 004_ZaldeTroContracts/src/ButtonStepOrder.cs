namespace ZaldeTro.Contracts;

/// <summary>
/// The rules a button's steps must obey. Each method names the actual problem, or returns null when the steps
/// are fine.
/// </summary>
public static class ButtonStepOrder
{
    public static string? Size(IReadOnlyCollection<ButtonStep> steps)
        => steps.Count is 0 ? "A button needs at least one step." :
           steps.Count is <= ButtonStepKinds.MaxSteps ? null : $"A button can have at most {ButtonStepKinds.MaxSteps} steps.";

    /// <summary>
    /// A PC sleep ends the button, happens at most once, and rules out opening apps; each app appears at most
    /// once. Null when the order is sendable.
    /// </summary>
    public static string? Order(IReadOnlyList<ButtonStep> steps)
    {
        var sleeps = steps.Count(step => step.Kind is ButtonStepKinds.PcSleep);
        if (sleeps > 1) return "A button can only sleep a PC once.";
        if (sleeps is 1 && steps[^1].Kind is not ButtonStepKinds.PcSleep) return "Sleep must be the last step.";
        if (sleeps is 1 && steps.Any(step => step.Kind is ButtonStepKinds.OpenApp)) return "A button that sleeps a PC cannot open apps.";
        var apps = steps
            .Where(step => step.Kind is ButtonStepKinds.OpenApp or ButtonStepKinds.CloseApp)
            .Select(step => (step.DeviceId, step.AppId))
            .ToList();
        return apps.Distinct().Count() == apps.Count ? null : "Each app can appear only once in a button.";
    }
}
