using System.Net.NetworkInformation;
using Lunacy.API.Client;

namespace Lunacy.Base;

public interface INetworkService
{
    bool IsNetworkAvailable { get; }

    /// <summary>
    /// Completes when the first check is done.
    /// </summary>
    Task WaitForInitialize();

    /// <summary>
    /// Completes when the network is available.
    /// </summary>
    Task WaitForInternetConnection();

    /// <summary>
    /// Checks the network again.
    /// </summary>
    void Update();

    /// <summary>
    /// Checks again and opens new connections, for when the old ones may have gone stale.
    /// </summary>
    void Refresh();
}

/// <summary>
/// Follows the machine's network interfaces: available when one besides loopback is up.
/// </summary>
public sealed class NetworkService : INetworkService
{
    private readonly object _lock = new();
    private readonly Task _initialized;
    private TaskCompletionSource _available = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public NetworkService()
    {
        NetworkChange.NetworkAvailabilityChanged += (_, _) => Update();
        _initialized = Task.Run(Update);
    }

    public bool IsNetworkAvailable { get; private set; }

    public Task WaitForInitialize() => _initialized;

    public async Task WaitForInternetConnection()
    {
        await _initialized;
        Task available;
        lock (_lock)
            available = _available.Task;
        await available;
    }

    public void Update()
    {
        lock (_lock)
        {
            IsNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            if (IsNetworkAvailable)
                _available.TrySetResult();
            else if (_available.Task.IsCompleted)
                _available = new(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }

    public void Refresh()
    {
        ApiHttp.Renew();
        Update();
    }
}
