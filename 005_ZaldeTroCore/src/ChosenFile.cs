using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

// A file chosen to hand to an app, with its path and the reason it could
// not be used when there is one.
public record ChosenFile(
    DeviceApp App,
    string Path,
    string? Error);
