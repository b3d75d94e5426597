namespace Lunacy.Gdf.Abstract;

/// <summary>
/// A notification that services raise for every open document tab; this program has one window,
/// so the handlers run once.
/// </summary>
public sealed class LunacyEvent
{
    public event Action? Invoked;

    public void InvokeForAllTabs() => Invoked?.Invoke();

    public void SubscribeGlobal(Action handler) => Invoked += handler;

    public void UnsubscribeGlobal(Action handler) => Invoked -= handler;
}
