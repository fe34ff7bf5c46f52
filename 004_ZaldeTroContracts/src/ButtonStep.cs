/*
 * One button step; ButtonStepOrder matches apps by DeviceId and AppId.
 */
namespace ZaldeTro.Contracts;

public record ButtonStep(string Kind, string? DeviceId = null, string? AppId = null, string? DisplayId = null, string? Input = null);
