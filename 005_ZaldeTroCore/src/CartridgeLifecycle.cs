using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The session around the console app: the display layout and the television, together.
/// </summary>
public sealed class CartridgeLifecycle(CartridgeLayout layout, TelevisionSwitch television)
{
}
