namespace Lunacy.Base;

/// <summary>
/// Tells when the machine has woken from sleep: a timer that stops while the machine sleeps finds
/// far more wall-clock time gone than its period.
/// </summary>
public sealed class SleepDetector
{
    private static readonly TimeSpan Period = TimeSpan.FromSeconds(10);

    private readonly Timer _timer;
    private DateTime _last = DateTime.UtcNow;

    public SleepDetector(Action resumed)
    {
        _timer = new Timer(_ =>
        {
            var now = DateTime.UtcNow;
            if (now - _last > Period * 3)
                resumed();
            _last = now;
        }, null, Period, Period);
    }
}
