namespace ZaldeTro.Core
{
    /// Lets the parts that hold the connection get ready before this machine sleeps, and hear when it wakes again.
    public sealed class DevicePower
    {
        public event Func<Task>? Suspending;
        public event Action? Resuming;

        public Task SuspendAsync() => Task.WhenAll(Suspending?.GetInvocationList().Cast<Func<Task>>().Select(listener => listener()) ?? Array.Empty<Task>());

        public void Resume() => Resuming?.Invoke();
    }
}
