namespace ZaldeTro.Core;

public interface IDevicePlatform
{
    string MacAddress();
    
    IReadOnlyList<LocalDisplay> Displays();
    
    /// <summary>
    /// Suspends the appliance, where that means something. True when it was asked.
    /// </summary>
    bool Sleep();
}
